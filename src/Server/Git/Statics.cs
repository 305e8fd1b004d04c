public enum Error
{
    RuntimeException = -1,
    None,
    success = 200,
    notFound = 404,
    unknown = 500,
    errordata = 501,
    crypto = 800,
    nodata = 900,
    nogold,
};

public enum Protocol
{
    Test,
    AddUser,
    Downlode = 100,
    Login,
    EquipChange = 200,
    DeckChange,
    NicknameChange,
    BuyShopItem = 300,
    BuyShopGacha,
    UseItem,
};
