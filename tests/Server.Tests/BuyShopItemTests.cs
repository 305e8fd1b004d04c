/*
 * Tests for buying shop items and granting rewards. The buy tests post protocol requests through
 * the shared ServerFixture and then log in again, which shows the charge and the new equipment
 * were stored and not only echoed back. The reward tests call ItemManager in process on a User
 * loaded from Statics.userSQL. ItemManager collects grants in its box until SaveSQL writes them,
 * and it changes the User's money fields directly. Every test makes its own user, so tests sharing
 * the one database do not see each other's changes.
 */
using Newtonsoft.Json.Linq;
using Server.Manager;
using Server.SQL;
using Server.System;
using Xunit;

namespace Server.Tests;

[Collection("server")]
public class BuyShopItemTests(ServerFixture server)
{
    /// <summary>
    /// Serializes the anonymous object, so the JSON field names are exactly uuid and shopItemIndex,
    /// and returns the parsed response.
    /// </summary>
    JObject Buy(string uuid, long shopItemIndex) => server.Post(Protocol.BuyShopItem, new { uuid, shopItemIndex });

    [Fact]
    public void BuyShopItem_PaysEachBuyTypeAndSavesTheReward()
    {
        string uuid = (string)server.NewUser()["uuid"];
        // Gives exactly 1000 gold and 500 free cash, which pays for item 1003 and then item 1004
        // with nothing left over.
        server.GiveGoldAndCash(uuid);

        JObject withGold = Buy(uuid, 1003);                         // gold 1000: 2 x equipment 20001
        // Compared as a tuple: gold 1000 - 1000 = 0, and cash is still the 500 from the fixture.
        Assert.Equal((0, 500), ((int)withGold["gold"], (int)withGold["cash"]));
        Assert.Equal([20001L, 20001L], withGold["equipment"].Select(item => (long)item["equipment_data_id"]));
        JObject withCash = Buy(uuid, 1004);                         // cash 500: equipment 20002
        Assert.Equal(0, (int)withCash["cash"]);
        Assert.Equal(20002, (long)Assert.Single(withCash["equipment"])["equipment_data_id"]);

        // A fresh login reads the account back from storage. The equipment list is sorted because
        // the test does not rely on the server's order.
        JObject login = server.Post(Protocol.Login, new { uuid });
        Assert.Equal((0, 0), ((int)login["gold"], (int)login["cash"]));
        Assert.Equal([20001L, 20001L, 20002L], login["equipment"].Select(item => (long)item["equipment_data_id"]).Order());
    }

    [Fact]
    public void BuyShopItem_RefusesWhenGoldOrCashIsShortOrTheItemIsForRealMoney()
    {
        string uuid = (string)server.NewUser()["uuid"];
        // A new user has no gold or cash, so every item gives nogold, including the real-money
        // items 1001 and 1002.
        Assert.Equal((int)Error.nogold, (int)Buy(uuid, 1001)["status"]);   // money: gold 1000, never paid here
        Assert.Equal((int)Error.nogold, (int)Buy(uuid, 1002)["status"]);   // money: 500 free cash
        Assert.Equal((int)Error.nogold, (int)Buy(uuid, 1003)["status"]);
        Assert.Equal((int)Error.nogold, (int)Buy(uuid, 1004)["status"]);
        // Login after the four refusals shows that nothing was charged or granted along the way.
        JObject login = server.Post(Protocol.Login, new { uuid });
        Assert.Equal((0, 0), ((int)login["gold"], (int)login["cash"]));
        Assert.Empty(login["equipment"]);
    }

    [Fact]
    public void AddReward_GivesEachRewardType()
    {
        // The web app runs in this test process, so Statics.userSQL is the same store the server
        // uses.
        User user = Statics.userSQL.SelectUuid((string)server.NewUser()["uuid"]);
        var itemManager = new ItemManager(user);
        // Reward 7 is given twice. Each 7 adds 2 of consumable 30001, so 7 + 7 gives the count 4
        // checked below.
        foreach (long reward in new long[] { 1, 2, 3, 4, 5, 6, 7, 7, 8, 10 })
            itemManager.addReward(reward);

        Assert.Equal(1000, user.gold);
        Assert.Equal(500 + 2500, user.free_cash);                    // unit 100001 is owned: 2500 free cash instead
        Assert.Equal(300, user.pay_cash);
        Assert.Contains(itemManager.box.addDeckUnitInfo, unit => unit.unit_data_id == 100010);
        Assert.Equal(2, itemManager.box.addEquipment.Count(item => item.equipment_data_id == 20001));
        // Assert.Equal compares the two sequences in order, so the box must list 30001 before
        // 30002.
        Assert.Equal([(30001L, 4), (30002L, 1)], itemManager.box.consumableItem.Select(item => (item.consumable_item_data_id, item.count)));
        Assert.Equal((50001L, 5), itemManager.box.etcItem.Select(item => (item.etc_item_data_id, item.count)).Single());
        // Until SaveSQL runs, the box contents exist only in memory.
        itemManager.box.SaveSQL();

        // A second manager on the same user. At login the saved stacks are added to, not
        // duplicated: 30001 becomes 4 + 2 = 6, and etc item 50001 becomes 5 + 5 = 10 in a single
        // row.
        var again = new ItemManager(user);
        again.addReward(7);
        again.addReward(10);
        again.box.SaveSQL();
        JObject login = server.Post(Protocol.Login, new { uuid = user.uuid });
        Assert.Equal(6, (int)login["consumable_item"].Single(item => (long)item["consumable_item_data_id"] == 30001)["count"]);
        Assert.Equal(10, (int)Assert.Single(login["etc_item"])["count"]);
        // 10 units: the 9 starting units plus unit 100010 from the first batch of rewards.
        Assert.Equal(10, login["deck_unit"].Count());
    }

    [Fact]
    public void RandomItem_GivesAlwaysGivenThenDrawsByProbWithZeroAsFallback()
    {
        User user = Statics.userSQL.SelectUuid((string)server.NewUser()["uuid"]);
        var itemManager = new ItemManager(user);

        // group 1: free cash 10 (prob -1), gold 1 (prob 1 of 10000), gold 100 (prob 0, the fallback)
        itemManager.addReward(9);                                   // a random consumable x 3 opens at once
        // Three opens each add the always-given 10 free cash (prob -1): 3 x 10 = 30.
        Assert.Equal(30, user.free_cash);
        // Each open gives gold 100 from the fallback, or gold 1 on the rare hit. The totals can be
        // 300, 201, 102 or 3, so this range allows at most one rare hit.
        Assert.InRange(user.gold, 201, 300);
        // The random consumables were opened on the spot, not stored.
        Assert.Empty(itemManager.box.consumableItem);

        // Ten more draws from group 1: free cash rises by 10 x 10 to 130, and gold rises by 901 to
        // 1000.
        itemManager.randomItem(1, 10);
        Assert.Equal(130, user.free_cash);
        Assert.InRange(user.gold, 201 + 901, 300 + 1000);

        // group 2: etc item 50001 with prob 10000
        itemManager.randomItem(2, 2);
        // Prob 10000 makes the draw certain, and both copies land in one stack with count 2.
        Assert.Equal((50001L, 2), itemManager.box.etcItem.Select(item => (item.etc_item_data_id, item.count)).Single());
    }
}
