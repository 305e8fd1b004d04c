/*
 * Grants rewards to one user: gold and cash go onto the User object, and items go into the ItemBox
 * built for that user. addReward looks up a reward row and grants its item type. Rewards of the
 * random consumable type hand off to randomItem, which grants rows marked as guaranteed and then
 * makes weighted draws from a reward group. Nothing here writes to the database; the changes stay
 * on user and box until box.SaveSQL is called, as Login does after addUnit.
 */
using Server.SQL;
using Server.System;
using System;
using System.Collections.Generic;

namespace Server.Manager
{
    public class ItemManager
    {
        /// <summary>
        /// Shared with the box, which saves this object in SaveSQL.
        /// </summary>
        private User user;

        public ItemBox box;

        public ItemManager(User user)
        {
            this.user = user;

            box = new ItemBox(user);
        }

        /// <summary>
        /// The argument is a reward data id, and return_count is read as an amount for currencies
        /// or as a number of pieces for items.
        /// </summary>
        public void addReward(long reward)
        {
            RewardData rewardData = Statics.rewardExcel.getRewardData(reward);

            switch (rewardData.reward_item_type)
            {
                case eRewardItemType.gold:
                    user.gold += rewardData.return_count;
                    break;
                case eRewardItemType.freecash:
                    user.free_cash += rewardData.return_count;
                    break;
                case eRewardItemType.paycash:
                    user.pay_cash += rewardData.return_count;
                    break;
                case eRewardItemType.character:
                    {
                        DeckUnitInfo item = new DeckUnitInfo();
                        item.user_id = user.id;
                        item.unit_data_id = rewardData.return_item;

                        // A duplicate unit is turned into 2500 free cash instead.
                        if (!box.Add(item)) user.free_cash += 2500;
                    }
                    break;
                case eRewardItemType.equipment:
                    {
                        Random crandom = new Random();

                        for (int i = 0; i < rewardData.return_count; i++)
                        {
                            Equipment item = new Equipment();
                            item.user_id = user.id;
                            item.equip_unit = 0;
                            // Each piece gets its own roll from 0 to 4.
                            item.rand_stats = crandom.Next(5);      //임시 5종류
                            item.equipment_data_id = rewardData.return_item;

                            if (!box.Add(item)) throw new RuntimeException("Unknown Error [box.Add(equipment)]", Error.RuntimeException);
                        }
                    }
                    break;
                case eRewardItemType.consumable:              
                    {
                        // The consumable's own data decides whether it is stacked in the box or
                        // opened into random rewards.
                        var consumableData = Statics.consumableItemExcel.getConsumableItemData(rewardData.return_item);
                        switch (consumableData.item_type)
                        {
                            case eItemType.consumable_fixed_option:
                            case eItemType.gacha:
                                {
                                    ConsumableItem item = new ConsumableItem();
                                    item.user_id = user.id;
                                    item.consumable_item_data_id = rewardData.return_item;
                                    item.count = rewardData.return_count;

                                    if (!box.Add(item)) throw new RuntimeException("Unknown Error [box.Add(consumableItem)]", Error.RuntimeException);
                                }
                                break;
                            case eItemType.random:
                                {
                                    // The consumable's reward field names the random group, and
                                    // return_count is how many times that group is drawn.
                                    randomItem(consumableData.reward, rewardData.return_count);
                                }
                                break;
                        }
                    }
                    break;
                case eRewardItemType.etc:
                    {
                        EtcItem item = new EtcItem();
                        item.user_id = user.id;
                        item.etc_item_data_id = rewardData.return_item;
                        item.count = rewardData.return_count;

                        if (!box.Add(item)) throw new RuntimeException("Unknown Error [box.Add(etcItem)]", Error.RuntimeException);
                    }
                    break;
                default:
                    // An unknown reward type throws, and gold, cash or items granted earlier in
                    // the same request stay in memory.
                    throw new RuntimeException("Not case", Error.nodata);
            }
        }
        /// <summary>
        /// Grants one unit, or pays 2500 free cash when the box already holds that unit.
        /// </summary>
        public void addUnit(long unitDataId)
        {
            DeckUnitInfo item = new DeckUnitInfo();
            item.user_id = user.id;
            item.unit_data_id = unitDataId;

            if (!box.Add(item)) user.free_cash += 2500;
        }
        /// <summary>
        /// Grants from one random reward group, count times over. In a row, prob -1 marks a
        /// guaranteed reward and 0 marks a fallback row; a positive prob is a weight measured
        /// against 10000.
        /// </summary>
        public void randomItem(int group, int count)
        {
            List<RandomRewardData> rewardData = Statics.randomRewardExcel.getRandomRewardDataGroup(group);

            int maxProb = 0;
            List<int> probList = new List<int>();
            List<int> zeroProbList = new List<int>();

            for (int i = 0; i < rewardData.Count; i++)
            {
                // Guaranteed rows are granted once for the whole call, with the amount multiplied
                // by count; for example, return_count 50 with count 3 gives 150.
                if (rewardData[i].prob == -1)
                {
                    switch (rewardData[i].reward_item_type)
                    {
                        case eRewardItemType.gold:
                            user.gold += rewardData[i].return_count*count;
                            break;
                        case eRewardItemType.freecash:
                            user.free_cash += rewardData[i].return_count*count;
                            break;
                        case eRewardItemType.paycash:
                            user.pay_cash += rewardData[i].return_count*count;
                            break;
                        // A guaranteed unit is granted once, whatever count is, because a second
                        // copy would only be a duplicate.
                        case eRewardItemType.character:
                            {
                                DeckUnitInfo item = new DeckUnitInfo();
                                item.user_id = user.id;
                                item.unit_data_id = rewardData[i].reward;

                                if (!box.Add(item)) user.free_cash += 2500;
                            }
                            break;
                        case eRewardItemType.equipment:
                            {
                                Random crandom = new Random();

                                for (int j = 0; j < rewardData[i].return_count * count; j++)
                                {
                                    Equipment item = new Equipment();
                                    item.user_id = user.id;
                                    item.equip_unit = 0;
                                    item.rand_stats = crandom.Next(5);      //임시 5종류
                                    item.equipment_data_id = rewardData[i].reward;

                                    if (!box.Add(item)) throw new RuntimeException("Unknown Error [box.Add(equipment)]", Error.RuntimeException);
                                }
                            }
                            break;
                        case eRewardItemType.consumable:
                            {
                                ConsumableItem item = new ConsumableItem();
                                item.user_id = user.id;
                                item.consumable_item_data_id = rewardData[i].reward;
                                item.count = rewardData[i].return_count*count;

                                if (!box.Add(item)) throw new RuntimeException("Unknown Error [box.Add(consumableItem)]", Error.RuntimeException);
                            }
                            break;
                        case eRewardItemType.etc:
                            {
                                EtcItem item = new EtcItem();
                                item.user_id = user.id;
                                item.etc_item_data_id = rewardData[i].reward;
                                item.count = rewardData[i].return_count*count;

                                if (!box.Add(item)) throw new RuntimeException("Unknown Error [box.Add(etcItem)]", Error.RuntimeException);
                            }
                            break;
                        default:
                            throw new RuntimeException("Not case", Error.nodata);
                    }


                    // Removing the row and stepping i back keeps the loop on the row that slides
                    // into this slot. Only rows after i shift, and indexes into probList and
                    // zeroProbList are recorded only for rows already passed, so those indexes
                    // stay valid. For example, with weights [5, -1, 3] the third row is recorded
                    // as index 1.
                    rewardData.RemoveAt(i);
                    i--;
                }
                else if(rewardData[i].prob == 0)
                {
                    // Fallback rows are only reached through the leftover share of the roll, or
                    // through the uniform draw when no row has a weight.
                    zeroProbList.Add(i);
                }
                else
                {
                    // The row's index is repeated prob times, so a roll into probList picks each
                    // row in proportion to its weight.
                    maxProb += rewardData[i].prob;

                    for(int j=0; j< rewardData[i].prob; j++)
                    {
                        probList.Add(i);
                    }
                }
            }

            // Skipped when the group had only guaranteed rows.
            if(rewardData.Count!= 0)
            {
                Random crandom = new Random();

                // When no row has a weight, every remaining row gets one slot and the draw is
                // uniform. Otherwise the roll runs over 10000, whatever the weights add up to.
                if (maxProb == 0)
                {
                    maxProb = rewardData.Count;
                    for(int i=0; i < maxProb; i++)
                    {
                        probList.Add(i);
                    }
                }
                else
                    maxProb = 10000;

                for(int i=0; i < count; i++)
                {
                    int prob = crandom.Next(maxProb);
                    int select = 0;
                    // Example: weights 6000 and 3000 with two fallback rows give rolls 0 to 5999
                    // for the first row and 6000 to 8999 for the second, and 9000 to 9999 pick one
                    // fallback row at random.
                    if (prob<probList.Count)
                    {
                        select = probList[prob];
                    }
                    else
                    {
                        prob = crandom.Next(zeroProbList.Count);
                        select = zeroProbList[prob];
                    }

                    // Each draw grants the row's return_count once; the multiplication by count
                    // only applies to guaranteed rows.
                    switch (rewardData[select].reward_item_type)
                    {
                        case eRewardItemType.gold:
                            user.gold += rewardData[select].return_count;
                            break;
                        case eRewardItemType.freecash:
                            user.free_cash += rewardData[select].return_count;
                            break;
                        case eRewardItemType.paycash:
                            user.pay_cash += rewardData[select].return_count;
                            break;
                        case eRewardItemType.character:
                            {
                                DeckUnitInfo item = new DeckUnitInfo();
                                item.user_id = user.id;
                                item.unit_data_id = rewardData[select].reward;

                                if (!box.Add(item)) user.free_cash += 2500;
                            }
                            break;
                        case eRewardItemType.equipment:
                            {
                                for (int j = 0; j < rewardData[select].return_count; j++)
                                {
                                    Equipment item = new Equipment();
                                    item.user_id = user.id;
                                    item.equip_unit = 0;
                                    item.rand_stats = crandom.Next(5);      //임시 5종류
                                    item.equipment_data_id = rewardData[select].reward;

                                    if (!box.Add(item)) throw new RuntimeException("Unknown Error [box.Add(equipment)]", Error.RuntimeException);
                                }
                            }
                            break;
                        case eRewardItemType.consumable:
                            {
                                ConsumableItem item = new ConsumableItem();
                                item.user_id = user.id;
                                item.consumable_item_data_id = rewardData[select].reward;
                                item.count = rewardData[select].return_count;

                                if (!box.Add(item)) throw new RuntimeException("Unknown Error [box.Add(consumableItem)]", Error.RuntimeException);
                            }
                            break;
                        case eRewardItemType.etc:
                            {
                                EtcItem item = new EtcItem();
                                item.user_id = user.id;
                                item.etc_item_data_id = rewardData[select].reward;
                                item.count = rewardData[select].return_count;

                                if (!box.Add(item)) throw new RuntimeException("Unknown Error [box.Add(etcItem)]", Error.RuntimeException);
                            }
                            break;
                        default:
                            throw new RuntimeException("Not case", Error.nodata);
                    }
                }
            }
        }
    }
}
