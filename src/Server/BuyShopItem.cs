/*
 * Sells a shop item for gold or cash. Process loads the user by uuid and the item's row from the
 * shop sheet, then deducts the price according to the buy type. It hands the reward to an
 * ItemManager, saves, and returns the new balances with the item lists from the manager's box.
 * Requst must run first, because Process reads the req field that Requst fills. A price or balance
 * failure throws before any reward is granted or saved.
 */
using NLog;
using Server.Manager;
using Server.SQL;
using Server.System;

namespace Server.Service
{
    public class BuyShopItem : AbstractService
    {
        static readonly ILogger logger = LogManager.GetCurrentClassLogger();
        BuyShopItemReq req;


        /// <summary>
        /// Commits the user's changed balance through the user context first, then asks the box to
        /// save the items it holds.
        /// </summary>
        void SaveSQL(ItemManager item)
        {
            Statics.userSQL.SaveChanges();
            item.box.SaveSQL();
        }
        public override string Process()
        {
            SQL.User user = Statics.userSQL.SelectUuid(req.uuid);
            // An index missing from the sheet makes the dictionary lookup throw
            // KeyNotFoundException before anything is charged.
            ShopItemData data = Statics.shopItemExcel.getShopItemData(req.shopItemIndex);

            switch (data.buy_type)
            {
                 case eBuyType.gold:
                    // Gold is compared and then subtracted directly: with 100 gold, a price of 120
                    // throws nogold, while a price of 80 leaves 20.
                    if (user.gold < data.buy) throw new RuntimeException("Not gold", Error.nogold);
                    user.gold -= data.buy;
                    break;
                case eBuyType.cash:
                    // buyCash spends free cash before paid cash and leaves both unchanged when
                    // their sum is short; that shortfall is reported with the nogold code as well.
                    if (!user.buyCash(data.buy)) throw new RuntimeException("Not cash", Error.nogold);
                    break;
                case eBuyType.money:
                    throw new RuntimeException("Not paid", Error.nogold); // no store payment check here, so a real-money item is not granted
                default:
                    throw new RuntimeException("Not case", Error.nodata);
            }
        
            ItemManager itemManager = new ItemManager(user);
            // A reward of 0 grants nothing and only logs an error, yet the purchase is still saved
            // and reported as a success.
            if (data.reward != 0) itemManager.addReward(data.reward);
            else logger.Error("처리 필요");

            SaveSQL(itemManager);
            
            return makeResp(user,itemManager);
        }
        public override Protocol ProtocolValue() => Protocol.BuyShopItem;
        public override Req Requst(string json)
        {
            req = Newtonsoft.Json.JsonConvert.DeserializeObject<BuyShopItemReq>(json);
            return req;
        }
        private string makeResp( SQL.User user, ItemManager itemManager)
        {
            BuyShopItemResp response = new BuyShopItemResp();
            response.status = (int)Error.success;
            response.gold = user.gold;
            // The cash sent back is the combined free and paid balance.
            response.cash = user.free_cash  + user.pay_cash;

            response.deck_unit = itemManager.box.addDeckUnitInfo;
            response.equipment = itemManager.box.addEquipment;
            response.consumableItem = itemManager.box.addConsumableItem;
            response.etcItem = itemManager.box.addEtcItem;

            return response.ToJson();
        }

    }

    public class BuyShopItemReq : Req
    {
        public string uuid;
        public long shopItemIndex;
        public override bool IsReceivedAllField()
        {
            
            if (uuid == "" || shopItemIndex == 0) return false;
            return true;
        }
    }
    public class BuyShopItemResp : Resp
    {
        public long gold;
        public long cash;
        public List<DeckUnitInfo> deck_unit;
        public List<Equipment> equipment;
        public List<ConsumableItem> consumableItem;
        public List<EtcItem> etcItem;
    }
}
