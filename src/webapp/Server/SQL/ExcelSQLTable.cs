/*
 * Enumerations for purchase currency, reward item category and item kind, each numbered from 1.
 */
namespace Server.SQL;

public enum eBuyType
{
    gold = 1,
    cash,
    money
}

public enum eRewardItemType
{
    gold = 1,
    freecash,
    paycash,
    character,
    equipment,
    consumable,
    etc
}

public enum eItemType
{
    exp = 1,
    package,
    random,
    consumable_fixed_option,
    gacha
}
