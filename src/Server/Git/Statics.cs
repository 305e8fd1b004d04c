/// <summary>
/// Declares shared result codes and request identifiers, and in Server.System a static holder of
/// connection settings plus one shared instance of each SQL access class and each spreadsheet-table
/// loader. The settings are read from environment variables once, when the type initializes, and
/// fall back to local defaults when a variable is unset.
/// </summary>
public enum Error
{
    RuntimeException = -1,
    /// <summary>
    /// None is implicitly 0 because it follows RuntimeException = -1. In the same way, nogold below
    /// takes 901, one past nodata.
    /// </summary>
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
    /// <summary>
    /// Requests are grouped in blocks of 100, and unnumbered members count up from the start of
    /// their block. So Login is 101, DeckChange is 201 and UseItem is 302.
    /// </summary>
    Downlode = 100,
    Login,
    EquipChange = 200,
    DeckChange,
    NicknameChange,
    BuyShopItem = 300,
    BuyShopGacha,
    UseItem,
};

namespace Server.System
{
    public static class Statics
    {
        public static string SQL_URL = Environment.GetEnvironmentVariable("SQL_URL") ?? "Host=localhost;Username=manager;Password=manager;Database=game";
        public static string EXCEL_SQL_URL = Environment.GetEnvironmentVariable("EXCEL_SQL_URL") ?? "Host=localhost;Username=manager;Password=manager;Database=excel";
        /// <summary>
        /// AbstractGit.Pull uses this as the clone source when the local excel folder does not
        /// exist yet.
        /// </summary>
        public static string remoteUrl = Environment.GetEnvironmentVariable("REMOTE_URL") ?? "/tmp/game-data.git";

        public static SQL.UserSQL userSQL = new SQL.UserSQL();
        public static SQL.DeckInfoSQL deckInfoSQL = new SQL.DeckInfoSQL();
        public static SQL.DeckUnitInfoSQL deckUnitInfoSQL = new SQL.DeckUnitInfoSQL();
        public static SQL.EquipmentSQL equipmentrSQL = new SQL.EquipmentSQL();
        public static SQL.ConsumableItemSQL consumableItemSQL = new SQL.ConsumableItemSQL();
        public static SQL.EtcItemSQL etcItemSQL = new SQL.EtcItemSQL();
        public static SQL.DynamicDataSQL dynamicDataSQL = new SQL.DynamicDataSQL();
        public static SQL.ResetShopItemSQL resetShopItemSQL = new SQL.ResetShopItemSQL();
        public static SQL.ShopItemSQL shopItemSQL = new SQL.ShopItemSQL();

        /// <summary>
        /// AbstractGit.DataSet matches each of these loaders to a sheet by its sheetName and passes
        /// that sheet to its init.
        /// </summary>
        public static SQL.EquipmentDataExcel equipmentExcel = new SQL.EquipmentDataExcel();
        public static SQL.RandomRewardDataExcel randomRewardExcel = new SQL.RandomRewardDataExcel();
        public static SQL.RewardDataExcel rewardExcel = new SQL.RewardDataExcel();
        public static SQL.ShopItemDataExcel shopItemExcel = new SQL.ShopItemDataExcel();
        public static SQL.ConsumableItemDataExcel consumableItemExcel = new SQL.ConsumableItemDataExcel();
        public static SQL.ResetShopItemDataExcel resetShopItemExcel = new SQL.ResetShopItemDataExcel();
    }
}
