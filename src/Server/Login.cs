/*
 * Signs a player in by uuid, or by mail when no uuid is sent, and creates a new account when a
 * mail address matches no user. A new account gets a generated uuid, the default nickname, nine
 * starting units and one deck made from them. On every login, the reset shop is then stocked for
 * each of the daily, weekly and monthly shop indexes that have no rows for this user. Requst must
 * run before Process, because Process reads the stored request. Game data from the dynamic data
 * store, the unit box, the decks and both shop lists are then packed into one JSON response.
 */
using Newtonsoft.Json;
using Server.Manager;
using Server.SQL;
using Server.System;
using System;
using System.Collections.Generic;

namespace Server.Service
{
    public class Login : AbstractService
    {
        /// <summary>
        /// Set by Requst and read by Process, so Requst has to be called first on each instance.
        /// </summary>
        private LoginReq req;
        public override string Process()
        {
            User user;
            bool newUser = false;
            // Loaded on every login, whichever path is taken, and passed through unchanged to the
            // response.
            List<DynamicData> dynamicData = Statics.dynamicDataSQL.Select();
            List<DeckInfo> deckInfo = null;
            ItemManager itemManager = null;

            // With no uuid the mail address is the key, and a miss here is not an error: user
            // stays null and the account is created further down.
            if (string.IsNullOrEmpty(req.uuid))
            {
                user = Statics.userSQL.SelectMail(req.mail);

                if (user != null)
                {
                    deckInfo = Statics.deckInfoSQL.SelectUid(user.id);
                    itemManager = new ItemManager(user);
                }
            }
            else
            {
                // An unknown uuid fails at once, so a new account can only be created through the
                // mail path.
                user = Statics.userSQL.SelectUuid(req.uuid);
                if (user == null)
                {
                    throw new RuntimeException("Not User", Error.nodata);
                }

                deckInfo = Statics.deckInfoSQL.SelectUid(user.id);
                itemManager = new ItemManager(user);
            }

            // 신규 유저 생성
            if (user == null)
            {
                // Reached with a null user only from the mail path; an empty mail cannot create an
                // account and is reported the same way as an unknown uuid.
                if (string.IsNullOrEmpty(req.mail))
                {
                    throw new RuntimeException("Not User", Error.nodata);
                }

                newUser = true;
                user = new User();
                user.mail = req.mail;
                // The new uuid is returned to the client in resp.uuid and is the key for its later
                // uuid logins.
                user.uuid = Guid.NewGuid().ToString();
                // Takes its value from the dynamic data row named "defaultNick"; NicknameChange
                // refuses that value as a new name and makes the first change from it free.
                user.nickname = Statics.dynamicDataSQL.SelectName("defaultNick").value;
                // The user row is inserted and saved before the ItemManager and the deck are
                // built, since both are keyed by user.id.
                Statics.userSQL.Insert(user);
                Statics.userSQL.SaveChanges();

                itemManager = new ItemManager(user);
                // Grants the nine unit data ids 100001 through 100009; addUnit gives 2500 free
                // cash in place of any unit the box already holds.
                for (long unitDataId = 100001; unitDataId <= 100009; unitDataId++)
                {
                    itemManager.addUnit(unitDataId);
                }
                // Writes the user and the new units to the database before the deck reads the
                // units' ids below.
                itemManager.box.SaveSQL();

                // The deck reads deckUnitInfo[0] through [8], so the box must hold at least nine
                // units here; the nine grants above give exactly that when the box starts empty.
                DeckInfo deck = new DeckInfo();
                deck.user_id = user.id;
                deck.deck_type = 1;
                deck.deck_unit0_id = itemManager.box.deckUnitInfo[0].id;
                deck.deck_unit1_id = itemManager.box.deckUnitInfo[1].id;
                deck.deck_unit2_id = itemManager.box.deckUnitInfo[2].id;
                deck.deck_unit3_id = itemManager.box.deckUnitInfo[3].id;
                deck.deck_unit4_id = itemManager.box.deckUnitInfo[4].id;
                deck.deck_unit5_id = itemManager.box.deckUnitInfo[5].id;
                deck.deck_unit6_id = itemManager.box.deckUnitInfo[6].id;
                deck.deck_unit7_id = itemManager.box.deckUnitInfo[7].id;
                deck.deck_unit8_id = itemManager.box.deckUnitInfo[8].id;
                Statics.deckInfoSQL.Insert(deck);
                Statics.deckInfoSQL.SaveChanges();

                // The new account has exactly this one deck, so the list is built here rather than
                // read back from the store.
                deckInfo = new List<DeckInfo>() { deck };
            }

            // Rows this user already has; a shop index that appears here is kept as it is and is
            // not restocked.
            List<ResetShopItem> resetShopItem = Statics.resetShopItemSQL.SelectUid(user.id);
            List<ResetShopItem> resetAddItem = new List<ResetShopItem>();
            // Loaded at most once, by the first shop block that needs it, and then shared by the
            // other two blocks.
            List<ResetShopItemData> resetShopItemDatas = null;
            Random crandom = new Random();

            // Daily shop (index 10001): stocked only when the user has no row at all for it.
            if (resetShopItem.FindIndex((data) => data.shop_index == 10001) == -1)
            {
                if (resetShopItemDatas==null) resetShopItemDatas = Statics.resetShopItemExcel.getResetShopItemData();
                List<ResetShopItemData> shopList = new List<ResetShopItemData>();
                foreach(var d in resetShopItemDatas)
                {
                    if (d.shop_index == 10001)
                    {
                        shopList.Add(d);
                    }
                }
                // The buy_count of the first matching data row sets how many draws are made. If no
                // data row has this shop index, indexing [0] throws.
                int dailyCount = shopList[0].buy_count;
                // Expires exactly 24 hours after this login, not at a fixed time of day.
                DateTime dailyResetTime = DateTime.UtcNow.AddDays(1);
                for(int i=0; i<dailyCount; i++)
                {
                    // Draws uniformly and with replacement, so the same data row can come up more
                    // than once.
                    int select = crandom.Next(0, shopList.Count);

                    // A repeat draw raises the count of the row already made instead of adding a
                    // second row; for example, draws A, B, A give two rows, A with count 2 and B
                    // with count 1.
                    var index = resetAddItem.FindIndex((data) => data.reset_shop_item_data_id == shopList[select].index);
                    if (index == -1)
                    {
                        var add = new ResetShopItem();
                        add.user_id = user.id;
                        add.reset_shop_item_data_id = shopList[select].index;
                        add.name = shopList[select].name;
                        add.shop_index = shopList[select].shop_index;
                        add.buy_type = shopList[select].buy_type;
                        add.buy = shopList[select].buy;
                        add.reward = shopList[select].reward;
                        add.buy_count = shopList[select].buy_count;
                        add.count = 1;
                        add.end_date = dailyResetTime;

                        resetAddItem.Add(add);
                    }
                    else
                    {
                        resetAddItem[index].count++;
                    }                   
                }
            }

            // Weekly shop (index 10002): the same draw-and-merge scheme as the daily block, but
            // with a different expiry.
            if (resetShopItem.FindIndex((data) => data.shop_index == 10002) == -1)
            {
                if (resetShopItemDatas == null) resetShopItemDatas = Statics.resetShopItemExcel.getResetShopItemData();
                List<ResetShopItemData> shopList = new List<ResetShopItemData>();
                foreach (var d in resetShopItemDatas)
                {
                    if (d.shop_index == 10002)
                    {
                        shopList.Add(d);
                    }
                }
                int weeklyCount = shopList[0].buy_count;
                DateTime nowTime = DateTime.UtcNow;

                // 이번 주 수요일 계산
                int daysUntilWednesday = (int)DayOfWeek.Wednesday - (int)nowTime.DayOfWeek;

                // 이미 수요일이면 +7일 (다음 주 수요일)
                if (daysUntilWednesday <= 0)
                    daysUntilWednesday += 7;

                // Lands on the next Wednesday and keeps the current time of day. Monday gives 3 -
                // 1 = 2 days, Friday gives 3 - 5 = -2 and then 5, and a Wednesday gives 0 and then
                // 7, which is a full week and never the same day.
                DateTime weeklyResetTime = nowTime.AddDays(daysUntilWednesday);

                for (int i = 0; i < weeklyCount; i++)
                {
                    int select = crandom.Next(0, shopList.Count);

                    var index = resetAddItem.FindIndex((data) => data.reset_shop_item_data_id == shopList[select].index);
                    if (index == -1)
                    {
                        var add = new ResetShopItem();
                        add.user_id = user.id;
                        add.reset_shop_item_data_id = shopList[select].index;
                        add.name = shopList[select].name;
                        add.shop_index = shopList[select].shop_index;
                        add.buy_type = shopList[select].buy_type;
                        add.buy = shopList[select].buy;
                        add.reward = shopList[select].reward;
                        add.buy_count = shopList[select].buy_count;
                        add.count = 1;
                        add.end_date = weeklyResetTime;

                        resetAddItem.Add(add);
                    }
                    else
                    {
                        resetAddItem[index].count++;
                    }
                }
            }

            // Monthly shop (index 10003): the same scheme again, expiring at the start of the next
            // month.
            if (resetShopItem.FindIndex((data) => data.shop_index == 10003) == -1)
            {
                if (resetShopItemDatas == null) resetShopItemDatas = Statics.resetShopItemExcel.getResetShopItemData();
                List<ResetShopItemData> shopList = new List<ResetShopItemData>();
                foreach (var d in resetShopItemDatas)
                {
                    if (d.shop_index == 10003)
                    {
                        shopList.Add(d);
                    }
                }

                int monthlyCount = shopList[0].buy_count;
                DateTime nowTime = DateTime.UtcNow;

                // 다음 달 1일 0시 리셋
                int resetYear = nowTime.Year;
                int resetMonth = nowTime.Month;

                if (resetMonth == 12)
                {
                    resetYear++;
                    resetMonth = 1;
                }
                else
                {
                    resetMonth++;
                }
                // Midnight UTC on the 1st of the following month; month 12 rolls over to month 1
                // of the next year, and every other month simply adds one.
                DateTime monthlyResetTime = new DateTime(resetYear, resetMonth, 1, 0, 0, 0, DateTimeKind.Utc);

                for (int i = 0; i < monthlyCount; i++)
                {
                    int select = crandom.Next(0, shopList.Count);

                    var index = resetAddItem.FindIndex((data) => data.reset_shop_item_data_id == shopList[select].index);
                    if (index == -1)
                    {
                        var add = new ResetShopItem();
                        add.user_id = user.id;
                        add.reset_shop_item_data_id = shopList[select].index;
                        add.name = shopList[select].name;
                        add.shop_index = shopList[select].shop_index;
                        add.buy_type = shopList[select].buy_type;
                        add.buy = shopList[select].buy;
                        add.reward = shopList[select].reward;
                        add.buy_count = shopList[select].buy_count;
                        add.count = 1;
                        add.end_date = monthlyResetTime;

                        resetAddItem.Add(add);
                    }
                    else
                    {
                        resetAddItem[index].count++;
                    }
                }
            }

            // Rows from all three blocks are inserted and saved in one batch, then appended so the
            // response shows old and new rows together.
            if (resetAddItem.Count != 0)
            {
                Statics.resetShopItemSQL.Insert(resetAddItem);
                Statics.resetShopItemSQL.SaveChanges();
                resetShopItem.AddRange(resetAddItem);
            }


            List<ShopItem> shopItem = Statics.shopItemSQL.SelectUid(user.id);


            // itemManager is set on every path that gets this far, so makeResp can read its box
            // without a null check.
            return makeResp(user, dynamicData, deckInfo, itemManager, newUser, resetShopItem, shopItem);
        }
        public override Protocol ProtocolValue() => Protocol.Login;
        public override Req Requst(string json)
        {
            req = JsonConvert.DeserializeObject<LoginReq>(json)!;
            return req;
        }
        private string makeResp(User user, List<DynamicData> dynamicData, List<DeckInfo> deckInfo, ItemManager itemManager, bool newUser,
            List<ResetShopItem> resetShopItem, List<ShopItem> shopItem)
        {
            LoginResp resp = new LoginResp();
            resp.nickname = user.nickname;
            resp.uuid = user.uuid;
            // The stored gold is cast to ulong for the response.
            resp.gold = (ulong)user.gold;
            // The client sees one cash figure: the free and paid balances added together.
            resp.cash = (ulong)(user.free_cash + user.pay_cash);
            resp.new_user = newUser;

            resp.dynamic_data = dynamicData;
            // The unit list comes from the box, so for a new account it already holds the nine
            // granted units.
            resp.deck_unit = itemManager.box.deckUnitInfo;
            resp.deck_info = deckInfo;

            resp.equipment = itemManager.box.equipment;
            resp.consumable_item = itemManager.box.consumableItem;
            resp.etc_item = itemManager.box.etcItem;
            resp.reset_shop_item = resetShopItem;
            resp.shop_item = shopItem;

            resp.status = (int)Error.success;

            return resp.ToJson();
        }
    }
    #region Json
    public class LoginReq : Req
    {
        public string? mail;
        public string? uuid;


        /// <summary>
        /// Rejects a request only when both keys are null; an empty string passes here and is then
        /// handled by the IsNullOrEmpty checks in Process.
        /// </summary>
        public override bool IsReceivedAllField()
        {
            if (mail == null && uuid == null) return false;

            return true;
        }
    }
    public class LoginResp : Resp
    {
        public string uuid;
        public string nickname;        
        public ulong gold;
        public ulong cash;
        public bool new_user;            //true 신규 false 기존
        
        public List<DynamicData> dynamic_data;

        public List<DeckUnitInfo> deck_unit;
        public List<DeckInfo> deck_info;

        public List<Equipment> equipment;
        public List<ConsumableItem> consumable_item;
        public List<EtcItem> etc_item;

        public List<ResetShopItem> reset_shop_item;
        public List<ShopItem> shop_item;
    }
    #endregion
}
