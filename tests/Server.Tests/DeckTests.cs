/*
 * Tests deck and equipment changes over HTTP. Each test starts from new users, who come with one
 * deck and nine units. Success cases check the response, a repeat of the request and a later
 * login. Error cases check the status code for a unit, deck or equipment that belongs to another
 * user, and for a deck list of the wrong length.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace Server.Tests;

[Collection("server")]
public class DeckChangeTests(ServerFixture server)
{
    [Fact]
    public void DeckChange_SetsTheDeckFromOwnedUnits()
    {
        JObject user = server.NewUser();
        string uuid = (string)user["uuid"];
        long deck_id = (long)user["deck_info"][0]["id"];
        long[] units = user["deck_unit"].Select(unit => (long)unit["id"]).ToArray();
        // Nine slots, where 0 leaves a slot empty. The units can go in any slot and in any order.
        long[] deck_unit = [units[8], units[7], 0, 0, 0, 0, 0, 0, units[0]];

        JObject changed = server.Post(Protocol.DeckChange, new { uuid, deck_id, deck_unit });
        // The response carries the slots as deck_unit0_id through deck_unit8_id.
        Assert.Equal(deck_unit, Enumerable.Range(0, 9).Select(i => (long)changed["deck_info"][$"deck_unit{i}_id"]));
        // Sending the same change again gives a response identical to the first.
        Assert.True(JToken.DeepEquals(changed, server.Post(Protocol.DeckChange, new { uuid, deck_id, deck_unit })));
        // Login returns the same deck, so the change was stored.
        Assert.True(JToken.DeepEquals(changed["deck_info"], server.Post(Protocol.Login, new { uuid })["deck_info"][0]));
    }

    [Fact]
    public void DeckChange_Errors()
    {
        JObject user = server.NewUser(), other = server.NewUser();
        string uuid = (string)user["uuid"];
        long deck_id = (long)user["deck_info"][0]["id"];
        long otherUnit = (long)other["deck_unit"][0]["id"];

        // A unit owned by another user gives nodata.
        Assert.Equal((int)Error.nodata, (int)server.Post(Protocol.DeckChange, new { uuid, deck_id, deck_unit = new long[] { otherUnit, 0, 0, 0, 0, 0, 0, 0, 0 } })["status"]);
        // Another user's deck id gives nodata, even with all nine slots empty.
        Assert.Equal((int)Error.nodata, (int)server.Post(Protocol.DeckChange, new { uuid, deck_id = (long)other["deck_info"][0]["id"], deck_unit = new long[9] })["status"]);
        // Eight slots instead of nine gives errordata.
        Assert.Equal((int)Error.errordata, (int)server.Post(Protocol.DeckChange, new { uuid, deck_id, deck_unit = new long[8] })["status"]);
    }
}

[Collection("server")]
public class EquipChangeTests(ServerFixture server)
{
    // A new user with 2 x equipment 20001 and 1 x 20002, all of part 0.
    (string uuid, long unit, long[] equipment) UserWithEquipment()
    {
        // The fixture's gold and cash pay for exactly items 1003 and 1004, which give three part-0
        // pieces.
        JObject user = server.NewUser();
        string uuid = (string)user["uuid"];
        server.GiveGoldAndCash(uuid);
        foreach (long shopItemIndex in new long[] { 1003, 1004 })
            server.Post(Protocol.BuyShopItem, new { uuid, shopItemIndex });
        // Sorting by data id gives [20001, 20001, 20002], so equipment[2] is the single 20002
        // piece.
        long[] equipment = server.Post(Protocol.Login, new { uuid })["equipment"]
            .OrderBy(item => (long)item["equipment_data_id"]).Select(item => (long)item["id"]).ToArray();
        // The target unit is the user's first deck unit.
        return (uuid, (long)user["deck_unit"][0]["id"], equipment);
    }

    [Fact]
    public void EquipChange_EquipsSwapsTheSlotMovesToAnotherUnitAndTakesOff()
    {
        (string uuid, long unit_id, long[] equipment) = UserWithEquipment();

        // The slot was empty, so change_equipment comes back null.
        JObject first = server.Post(Protocol.EquipChange, new { uuid, unit_id, equipment_id = equipment[0], is_equipment = true });
        Assert.Equal(unit_id, (long)first["equipment"]["equip_unit"]);
        Assert.Equal(equipment[0], (long)first["deck_unit_info"]["equip0_id"]);
        Assert.Equal(JTokenType.Null, first["change_equipment"].Type);

        // A second part-0 piece on the same unit replaces the first one. The replaced piece comes
        // back in change_equipment with equip_unit 0.
        JObject swap = server.Post(Protocol.EquipChange, new { uuid, unit_id, equipment_id = equipment[2], is_equipment = true });
        Assert.Equal(equipment[2], (long)swap["deck_unit_info"]["equip0_id"]);
        Assert.Equal((equipment[0], 0L), ((long)swap["change_equipment"]["id"], (long)swap["change_equipment"]["equip_unit"]));

        JObject login = server.Post(Protocol.Login, new { uuid });
        Assert.Equal(equipment[2], (long)login["deck_unit"].Single(unit => (long)unit["id"] == unit_id)["equip0_id"]);
        // Only one piece across the whole account still points at a unit.
        Assert.Equal([unit_id], login["equipment"].Select(item => (long)item["equip_unit"]).Where(equip_unit => equip_unit != 0));

        long other_unit = (long)login["deck_unit"].First(unit => (long)unit["id"] != unit_id)["id"];
        // Equipping a piece that is already on one unit onto another unit moves it.
        Assert.Equal(other_unit, (long)server.Post(Protocol.EquipChange, new { uuid, unit_id = other_unit, equipment_id = equipment[2], is_equipment = true })["equipment"]["equip_unit"]);
        // After the move, only other_unit has a piece in slot 0.
        Assert.Equal([(other_unit, equipment[2])], server.Post(Protocol.Login, new { uuid })["deck_unit"]
            .Where(unit => (long)unit["equip0_id"] != 0).Select(unit => ((long)unit["id"], (long)unit["equip0_id"])));

        // With is_equipment false the piece is taken off, and both the piece and the unit's slot
        // go back to 0.
        JObject off = server.Post(Protocol.EquipChange, new { uuid, unit_id = other_unit, equipment_id = equipment[2], is_equipment = false });
        Assert.Equal((0L, 0L), ((long)off["equipment"]["equip_unit"], (long)off["deck_unit_info"]["equip0_id"]));
    }

    [Fact]
    public void EquipChange_RefusesWhatIsNotThePlayers()
    {
        (string uuid, long unit_id, long[] equipment) = UserWithEquipment();
        JObject other = server.NewUser();
        long otherUnit = (long)other["deck_unit"][0]["id"];

        // Another user's uuid and unit cannot take this user's equipment.
        Assert.Equal((int)Error.nodata, (int)server.Post(Protocol.EquipChange, new { uuid = (string)other["uuid"], unit_id = otherUnit, equipment_id = equipment[0], is_equipment = true })["status"]);
        // This user cannot equip a piece onto another user's unit.
        Assert.Equal((int)Error.nodata, (int)server.Post(Protocol.EquipChange, new { uuid, unit_id = otherUnit, equipment_id = equipment[0], is_equipment = true })["status"]);
    }
}
