/*
 * Runs the data-access classes against new SQLite database files, each built from the schema
 * script beside the test binary plus optional extra SQL. One shared database is made once per run
 * and published through PublicConnectionString, and the calls that take no connection string see
 * rows seeded into it. Each test also gets its own shop database, passed in explicitly. Tests seed
 * rows with Run, call the store methods, then check the returned DataSets or affected-row counts.
 */
using System.Data;
using System.Data.SqlClient;
using BLL;
using Model;
using Xunit;

// Fresh database files from sql/schema.sql; the public one is set as PublicConnectionString.
public class DatabaseTests
{
    public static readonly string Public = Make();

    /// <summary>
    /// Static field initializers run before this body, so Public already names a schema-loaded file
    /// when it is published; rows seeded into it stay for every later test in the same run.
    /// </summary>
    static DatabaseTests() => Environment.SetEnvironmentVariable("PublicConnectionString", Public);

    public static string Make(string sql = "")
    {
        // The N format gives the Guid as 32 hex digits without hyphens, so every call names a new
        // file in the temp folder.
        string con = $"Data Source={Path.GetTempPath()}newsstore-{Guid.NewGuid():N}.db";
        // The extra sql is appended after the schema, so seed inserts run against the fresh tables
        // in the same batch; schema.sql must be copied to the output folder to be found here.
        Run(con, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")) + sql);
        return con;
    }

    public static void Run(string con, string sql)
    {
        // The using declaration disposes the connection when Run returns, so no file handle is
        // held between calls.
        using var connection = new SqlConnection(con);
        connection.Open();
        // Microsoft.Data.Sqlite executes each semicolon-separated statement of the text in order
        // within this one call.
        new SqlCommand(sql, connection).ExecuteNonQuery();
    }

    /// <summary>
    /// xUnit builds a new instance for each test, so each test works on its own empty shop
    /// database.
    /// </summary>
    private readonly string shop = Make();

    private static DataRow[] Rows(DataSet set) => set.Tables[0].Rows.Cast<DataRow>().ToArray();

    /// <summary>
    /// Flattens every column of every row in row order, so two rows of status,out_sid yield four
    /// values.
    /// </summary>
    private object[] Values(string sql) => Rows(new HisMainTable().GetPrintInfo(shop, sql)).SelectMany(r => r.ItemArray).ToArray();

    [Fact]
    public void PublicListsVersionsAndErrorRecords()
    {
        // The fourth News column separates the lists, with the 0 row expected from GetNewsPaple
        // and the 1 row from GetHelpNew; version 2.0 carries the later date and is expected as the
        // last version.
        Run(Public, "INSERT INTO News VALUES (1,'Sale','x',0,'2026-12-01'),(2,'Help','y',1,'2026-12-01'); INSERT INTO Version VALUES (1,'1.0','a','2026-01-01'),(2,'2.0','b','2026-06-01');" +
            "INSERT INTO UpdateFile VALUES (1,1,'old.dll'),(2,1,'new.dll'),(3,2,'other.dll')");
        Assert.Equal(("Sale", "Help"), (Rows(new NewsStore().GetNewsPaple())[0]["title"], Rows(new NewsStore().GetHelpNew())[0]["title"]));
        Assert.Equal("2.0", Rows(new UpdateVersion().GetLastVersion())[0]["version"]);
        Assert.Equal("new.dll", Assert.Single(Rows(new ClientUpdate().GetUpdate()))["filename"]);
        Assert.Equal(1, ErrorMessage.PutErrorMessage("timeout", "SELECT 1", DateTime.Now));
    }

    [Fact]
    public void UsersLogInAndReadTheirShops()
    {
        Run(Public, "INSERT INTO Users (userid,username,password) VALUES (12,'owner','pw'); INSERT INTO PostCode VALUES ('SF','SF Express'),('YTO','YTO Express')");
        var users = new UserInfoDemo();
        // CheckUser is expected to give 1 for a matching password and 0 for a wrong one.
        Assert.Equal((1, 0), (users.CheckUser("owner", "pw"), users.CheckUser("owner", "wrong")));
        Assert.Equal((1, 1), (users.UpdateLoginTime(12), users.InsertLogin(12, "127.0.0.1")));
        Assert.NotEqual(DBNull.Value, Rows(users.GetUserInfo("owner"))[0]["login_time"]);
        var shops = new GetShoplist();
        // Shop 21 is inserted and then overwritten, so the final check must see secret2 and allow
        // 0 rather than the first values.
        shops.InsertShopInfo(21, "owner", "pw", "key", "secret", "old", 1);
        shops.UpdateShopInfo(21, "owner", "pw", "key", "secret2", "old", 0);
        shops.UpdateSessionKey("new", 21);
        shops.UpdateAuthorizeTime(new DateTime(2026, 12, 1), 21);
        users.UpdateLastServiceTime(21, new DateTime(2026, 12, 2));
        var info = Assert.Single(shops.GetShopList(12));
        Assert.Equal(("secret2", "new", 0, new DateTime(2026, 12, 1), new DateTime(2026, 12, 2)), (info.appsecret, info.sessionkey, info.allow, shops.GetSingleShopInfo(21).authorize_time, info.last_service_time));
        // SQLite hands integer columns back as Int64, hence the cast to long.
        Assert.Contains(Rows(new AllConnection().GetConnection()), r => (long)r["shopid"] == 21);

        // A setting not stored yet is inserted, then changed.
        shops.UpdateSendInfo(21, "Li", "1380", "Li", "310000", "old");
        shops.UpdateSendInfo(21, "Li", "1380", "Li", "310000", "1 Road");
        Assert.Equal("1 Road", Assert.Single(Rows(shops.GetSendInfo(21)))["adress"]);
        // Tuple elements are evaluated left to right, so the location is updated before it is
        // deleted; each call is expected to touch one row.
        Assert.Equal((1, 1, 1, 1), (shops.UpdateLocation("SF", "name", 1, 2, 21, 10, 80, ""), shops.DeleteLocation("SF", 21), shops.Update_OutSid(21, "SF1", "SF"), shops.InsertTabIndex(21, 3)));
        Assert.Equal("SF Express", Assert.Single(Rows(shops.GetAllData("WHERE company_code='SF'")))["company_name"]);
        // Both statements bind @shopid to 21, and the count of 2 is one inserted row plus one
        // updated row.
        Assert.Equal(2, shops.UpdateImage_all(21, "INSERT INTO PrintInfo (shopid,tid) VALUES (@shopid,1)", "UPDATE PrintInfo SET image_url='a.png' WHERE shopid=@shopid"));
    }

    [Fact]
    public void TradesItemsAndShippingAreStoredUpdatedAndDeleted()
    {
        var main = new HisMainTable();
        main.SetHisMainInformation(new List<Trade> { new() { shopid = 7, tid = 1 }, new() { shopid = 7, tid = 2 } }, shop);
        main.UpdateTradLists(new List<Trade> { new() { shopid = 7, tid = 1, status = "CLOSED" } }, shop);
        main.UpdateStatue(shop, 7, 2, "SENT");
        main.UpdateLogicToTradeInfo(new List<Logistics> { new() { out_sid = "SF1" } }, 7, "2", shop);
        // Expected order is tid 1 then tid 2: trade 1 was only closed and has no out_sid, trade 2
        // got both its status and tracking number.
        Assert.Equal(new object[] { "CLOSED", DBNull.Value, "SENT", "SF1" }, Values("SELECT status,out_sid FROM HisMain ORDER BY tid"));

        var child = new HisChildStore();
        child.SetHisChildInformation(new List<TradeDetail> { new() { shopid = 7, tid = 1, oid = 11 }, new() { shopid = 7, tid = 1, oid = 12 } }, shop);
        // The status update covers both items of trade 1 (2 rows) and runs before the delete of
        // item 11 (1 row).
        Assert.Equal((2, 1), (child.UpdateDeatilStatue(shop, 7, 1, "SENT"), child.DeleteChildTrade(new List<TradeDetail> { new() { shopid = 7, oid = 11 } }, shop)));
        Assert.Equal("SENT", Rows(child.GetPrintChiledInfo(shop, "SELECT status FROM HisChild"))[0][0]);

        var logic = new LogicStore();
        logic.SetLogicInformation(new List<Logistics> { new() { shopid = 7, tid = 1 }, new() { shopid = 7, tid = 2 } }, shop);
        logic.UpdateLogicSingle(new List<Logistics> { new() { out_sid = "A2", company_code = "SF" } }, 7, "1", shop);
        // Only trades with a stored shipping row come back, so tid 3 yields nothing and the result
        // has two entries, the second without a tracking number.
        Assert.Equal(new[] { "A2", null }, new LogicTable().GetImportData(new List<string> { "1", "2", "3" }, 7, shop).Select(l => l.out_sid));
        Assert.Equal(1, logic.DeleteSingleGic(7, 2, shop));

        // CheckAll works on a connection the caller opens and owns.
        using var connection = new SqlConnection(shop);
        connection.Open();
        var check = new CheckAll();
        // Trade 2's shipping row was removed by DeleteSingleGic just before, so it is expected to
        // find no rows, while trade 2 and item 12 still exist.
        Assert.Equal((1, 1, 1, 0), (Rows(check.FindTrade("2", 7, connection)).Length, Rows(check.FindTradDetail("1", "12", 7, connection)).Length, Rows(check.GetGgetLogsic("1", 7, connection)).Length, Rows(check.GetGgetLogsic("2", 7, connection)).Length));
        Assert.Equal((1, 1), (check.DeleteTrade("2", 7, connection), check.DeleteTradDetail("1", "12", 7, connection)));
        main.DeleteMainTrad(new List<Trade> { new() { shopid = 7, tid = 1 } }, shop);
        // Trade 2 and item 12 went through CheckAll and item 11 earlier, so after trade 1 both
        // tables are expected to be empty.
        Assert.Empty(Values("SELECT tid FROM HisMain UNION ALL SELECT oid FROM HisChild"));
    }

    [Fact]
    public void GoodsAndSkusAreStoredUpdatedAndDeleted()
    {
        var goods = new GoodsStore();
        goods.SetComIformation(new List<Commondity> { new() { shopid = 7, num_iid = 5 }, new() { shopid = 7, num_iid = 6 } }, shop, 1);
        goods.UpdateCommon(new List<Commondity> { new() { num_iid = 5, title = "tea cup" } }, 7, "instock", shop, 2);
        var skus = new SkuStore();
        skus.SetSkuInformation(new List<Sku> { new() { shopid = 7, num_iid = 5, sku_id = 51 }, new() { shopid = 7, num_iid = 5, sku_id = 52 } }, shop, 1);
        skus.UpdateSkuList(new List<Sku> { new() { num_iid = 5, sku_id = 52 } }, 7, shop, 2);
        // The last argument is stored as Is_Syn: the updated goods 5 and sku 52 carry 2, the
        // untouched goods 6 and sku 51 keep 1.
        Assert.Equal(new object[] { 2L, 1L, 1L, 2L }, Values("SELECT Is_Syn FROM Commondity UNION ALL SELECT Is_Syn FROM Sku"));
        goods.DeleteGoods(6, shop);
        // GetGoodTitile is expected to give null once goods 6 has been deleted and nothing
        // matches.
        Assert.Equal(("tea cup", null), (goods.GetGoodTitile(shop, "WHERE approve_status='instock'"), goods.GetGoodTitile(shop, "WHERE num_iid=6")));
        Assert.Equal(2, skus.DeleteSkuInfo(5, shop));
        Assert.Equal(1, new GetShoplist().DeleteAllNoneShop(7, shop));
    }
}
