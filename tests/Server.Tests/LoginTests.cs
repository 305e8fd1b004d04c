/*
 * Tests login and nickname changes over HTTP, plus User.buyCash in process. A first login by mail
 * creates a guest account with nine units, one full deck and reset shops. Later logins, by uuid or
 * by mail, return that same account unchanged.
 */
using Newtonsoft.Json.Linq;
using Server.SQL;
using Xunit;

namespace Server.Tests;

[Collection("server")]
public class LoginTests(ServerFixture server)
{
    [Fact]
    public void Login_NewAccountThenByUuidAndByMail()
    {
        // A unique mail on every run makes sure the login creates a new account.
        string mail = $"{Guid.NewGuid():N}@test";
        JObject created = server.Post(Protocol.Login, new { mail });

        Assert.Equal(200, (int)created["status"]);
        Assert.True((bool)created["new_user"]);
        Assert.Equal("Guest", (string)created["nickname"]);
        Assert.Equal(Enumerable.Range(100001, 9), created["deck_unit"].Select(unit => (int)unit["unit_data_id"]));
        JToken deck = Assert.Single(created["deck_info"]);
        Assert.NotEqual(0, (long)deck["id"]);
        Assert.Equal(1, (int)deck["deck_type"]);
        // The starting deck puts the nine units into its slots in order.
        Assert.Equal(created["deck_unit"].Select(unit => (long)unit["id"]), Enumerable.Range(0, 9).Select(i => (long)deck[$"deck_unit{i}_id"]));

        // For each shop index, takes the end_date of the first item.
        var shops = created["reset_shop_item"].GroupBy(item => (long)item["shop_index"]).ToDictionary(group => group.Key, group => (DateTime)group.First()["end_date"]);
        Assert.Equal([10001L, 10002L, 10003L], shops.Keys.Order());
        DateTime now = DateTime.UtcNow;
        // Shop 10001 ends within the next 24 hours. The 23-hour lower bound allows for time
        // passing during the test.
        Assert.InRange(shops[10001] - now, TimeSpan.FromHours(23), TimeSpan.FromDays(1));
        // Shop 10002 ends on a Wednesday within the next seven days.
        Assert.Equal(DayOfWeek.Wednesday, shops[10002].DayOfWeek);
        Assert.InRange(shops[10002] - now, TimeSpan.Zero, TimeSpan.FromDays(7));
        // Shop 10003 ends at midnight UTC on the first day of next month.
        Assert.Equal(new DateTime(now.AddMonths(1).Year, now.AddMonths(1).Month, 1, 0, 0, 0, DateTimeKind.Utc), shops[10003].ToUniversalTime());

        // Three ways back in: by uuid, by mail with an empty uuid, and by mail alone. Identical
        // item ids show the reset shops were not made again.
        foreach (JObject again in new[] { server.Post(Protocol.Login, new { uuid = (string)created["uuid"] }), server.Post(Protocol.Login, new { mail, uuid = "" }), server.Post(Protocol.Login, new { mail }) })
        {
            Assert.False((bool)again["new_user"]);
            Assert.Equal((string)created["uuid"], (string)again["uuid"]);
            Assert.True(JToken.DeepEquals(created["deck_info"], again["deck_info"]));
            Assert.True(JToken.DeepEquals(created["deck_unit"], again["deck_unit"]));
            Assert.Equal(created["reset_shop_item"].Select(item => (long)item["id"]), again["reset_shop_item"].Select(item => (long)item["id"]));
        }
    }

    [Fact]
    public void Login_Errors()
    {
        // Neither field gives errordata. An unknown uuid, or only empty strings, gives nodata.
        Assert.Equal((int)Error.errordata, (int)server.Post(Protocol.Login, new { })["status"]);
        Assert.Equal((int)Error.nodata, (int)server.Post(Protocol.Login, new { uuid = Guid.NewGuid().ToString() })["status"]);
        Assert.Equal((int)Error.nodata, (int)server.Post(Protocol.Login, new { mail = "", uuid = "" })["status"]);
        Assert.Equal((int)Error.nodata, (int)server.Post(Protocol.Login, new { uuid = "" })["status"]);
    }
}

[Collection("server")]
public class NicknameChangeTests(ServerFixture server)
{
    [Fact]
    public void NicknameChange_FirstIsFreeThenCostsCash()
    {
        string uuid = (string)server.NewUser()["uuid"];

        JObject first = server.Post(Protocol.NicknameChange, new { uuid, newNickname = "Hero" });
        Assert.Equal(200, (int)first["status"]);
        // The first rename charges nothing.
        Assert.Equal(0, (int)first["cash"]);

        server.GiveGoldAndCash(uuid);                                     // 500 free cash
        JObject second = server.Post(Protocol.NicknameChange, new { uuid, newNickname = "Hero 2" });
        Assert.Equal("Hero 2", (string)second["nickname"]);
        // The second rename costs 100: 500 - 100 = 400.
        Assert.Equal(400, (int)second["cash"]);

        JObject login = server.Post(Protocol.Login, new { uuid });
        Assert.Equal("Hero 2", (string)login["nickname"]);
        Assert.Equal(400, (int)login["cash"]);
    }

    [Fact]
    public void NicknameChange_RefusesBadNamesAndShortCash()
    {
        string uuid = (string)server.NewUser()["uuid"];
        // Refused names: the default Guest, one with punctuation, one of 1 letter and one of 17
        // letters.
        foreach (string name in new[] { "Guest", "Hero!", "H", "ABCDEFGHIJKLMNOPQ" })
            Assert.Equal((int)Error.errordata, (int)server.Post(Protocol.NicknameChange, new { uuid, newNickname = name })["status"]);

        Assert.Equal(200, (int)server.Post(Protocol.NicknameChange, new { uuid, newNickname = "Hero" })["status"]);
        // Using the current name again gives errordata.
        Assert.Equal((int)Error.errordata, (int)server.Post(Protocol.NicknameChange, new { uuid, newNickname = "Hero" })["status"]);
        // With no cash, nogold is returned and the name stays Hero.
        Assert.Equal((int)Error.nogold, (int)server.Post(Protocol.NicknameChange, new { uuid, newNickname = "Hero 2" })["status"]);
        Assert.Equal("Hero", (string)server.Post(Protocol.Login, new { uuid })["nickname"]);
    }

    [Fact]
    public void BuyCash_TakesFreeCashFirstAndRefusesWhenShort()
    {
        var user = new User { free_cash = 100, pay_cash = 50 };
        // 120 takes all 100 free cash, then 20 of the 50 pay cash, which leaves 30.
        Assert.True(user.buyCash(120));
        Assert.Equal((0, 30), (user.free_cash, user.pay_cash));

        // 31 is more than the 30 left, so buyCash fails and takes nothing.
        Assert.False(user.buyCash(31));
        Assert.Equal((0, 30), (user.free_cash, user.pay_cash));
    }
}
