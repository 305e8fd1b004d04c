/*
 * Tests the game data that startup builds. Startup pushes excel.json to the data repository, loads
 * server-side sheets into the PostgreSQL excel schema, and fills the in-memory Statics tables. The
 * tests read the pushed file with git show and query the tables directly. The download protocol is
 * also checked: it returns that file gzip-compressed and base64-encoded, but only to a client on a
 * different version.
 */
using System.IO.Compression;
using System.Text;
using Newtonsoft.Json.Linq;
using Npgsql;
using Server.Git;
using Server.System;
using Xunit;

namespace Server.Tests;

[Collection("server")]
public class GameDataTests(ServerFixture server)
{
    /// <summary>
    /// Reads excel.json as committed on main in the fixture's bare repository.
    /// </summary>
    string PushedExcelJson() => ServerFixture.Run("git", $"-C {server.remote} show main:excel.json");

    [Fact]
    public void Start_PushesExcelJsonUploadsServerSheetsAndFillsTheTables()
    {
        // After startup, main holds exactly two commits, one line each in oneline format.
        Assert.Equal(2, ServerFixture.Run("git", $"-C {server.remote} log --oneline main").Trim().Split('\n').Length);
        JObject excel = JObject.Parse(PushedExcelJson());
        // excel.json holds only these four sheets. ResetShopItemData below is in the database but
        // not in the file.
        Assert.Equal(["ConsumableItemData", "EquipmentData", "RewardData", "ShopItemData"], excel.Properties().Select(sheet => sheet.Name).Order());
        Assert.Equal(["index", "item_type", "name"], ((JObject)excel["ConsumableItemData"]["30003"]).Properties().Select(column => column.Name));

        using var connection = new NpgsqlConnection(Statics.EXCEL_SQL_URL);
        connection.Open();
        // excel.rewarddata has 11 rows.
        Assert.Equal(11L, new NpgsqlCommand("SELECT count(*) FROM excel.rewarddata", connection).ExecuteScalar());
        Assert.Equal("Weekly box", new NpgsqlCommand("SELECT name FROM excel.resetshopitemdata WHERE index = 60003", connection).ExecuteScalar());
        // The database copy of equipmentdata has only the columns index and part.
        Assert.Equal(["index", "part"], ColumnNames(connection, "equipmentdata"));

        // These lookups hit the in-memory Statics tables, not the database.
        Assert.Equal(20001, Statics.rewardExcel.getRewardData(6).return_item);
        Assert.Equal(1, Statics.consumableItemExcel.getConsumableItemData(30003).reward);
        Assert.Equal(3, Statics.randomRewardExcel.getRandomRewardDataGroup(1).Count);
    }

    [Fact]
    public void ExcelSQL_UploadsASheetWithNoRowsBesideTheOthers()
    {
        var rows = new Dictionary<long, Dictionary<string, object>> { [1] = new() { ["index"] = 1L, ["name"] = "one" } };
        // A sheet whose row dictionary is empty is uploaded in the same call as a sheet with one
        // row.
        new ExcelSQL([new Sheet("EmptyData", ["index", "name"], ["server", "server"], ["long", "string"], new()),
            new Sheet("FullData", ["index", "name"], ["server", "server"], ["long", "string"], rows)]).DataUpdate();

        using var connection = new NpgsqlConnection(Statics.EXCEL_SQL_URL);
        connection.Open();
        Assert.Equal(0L, new NpgsqlCommand("SELECT count(*) FROM excel.emptydata", connection).ExecuteScalar());
        Assert.Equal("one", new NpgsqlCommand("SELECT name FROM excel.fulldata", connection).ExecuteScalar());
        // All tests share the excel schema, so it must be rebuilt from the startup data for the
        // other tests.
        new XlsxToJson().ChangeScript();                               // the start's sheets back for the other tests
    }

    /// <summary>
    /// Reads column names from the result set, which works even when the table has no rows.
    /// </summary>
    static List<string> ColumnNames(NpgsqlConnection connection, string table)
    {
        using var reader = new NpgsqlCommand($"SELECT * FROM excel.{table}", connection).ExecuteReader();
        return Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToList();
    }

    [Fact]
    public void Downlode_SendsTheDataOnlyToAnOtherVersion()
    {
        // Version "1" matches the server's, so data comes back empty and the version is echoed.
        JObject current = server.Post(Protocol.Downlode, new { version = "1" });
        Assert.Equal(("", "1"), ((string)current["data"], (string)current["version"]));

        JObject old = server.Post(Protocol.Downlode, new { version = "0" });
        // Any other version gets base64 gzip of UTF-8 text equal to the pushed excel.json.
        using var gzip = new GZipStream(new MemoryStream(Convert.FromBase64String((string)old["data"])), CompressionMode.Decompress);
        Assert.Equal(PushedExcelJson(), new StreamReader(gzip, Encoding.UTF8).ReadToEnd());
    }
}
