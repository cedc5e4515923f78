using System.Data;
using System.Data.SqlClient;
using BLL;
using Model;
using Xunit;

public class DatabaseTests
{
    private readonly string pub = Databases.Public, shop = Databases.Make();

    private static DataRowCollection Rows(DataSet set) => set.Tables[0].Rows;

    private static Trade Trade(long tid, string status) => new Trade { shopid = 7, tid = tid, status = status, payment = 59m, created = new DateTime(2026, 12, 1, 9, 0, 0) };

    [Fact]
    public void PublicListsVersionsAndErrorRecords()
    {
        Databases.Run(pub, "INSERT INTO News VALUES (1,'Sale','x',0,'2026-12-01'); INSERT INTO News VALUES (2,'How to print','y',1,'2026-12-01');" +
            "INSERT INTO Version VALUES (1,'1.0','a','2026-01-01'); INSERT INTO Version VALUES (2,'2.0','b','2026-06-01');" +
            "INSERT INTO UpdateFile VALUES (1,1,'old.dll'); INSERT INTO UpdateFile VALUES (2,1,'new.dll'); INSERT INTO UpdateFile VALUES (3,2,'other.dll');");
        Assert.Equal("Sale", Rows(new NewsStore().GetNewsPaple())[0]["title"]);
        Assert.Equal("How to print", Rows(new NewsStore().GetHelpNew())[0]["title"]);
        Assert.Equal("2.0", Rows(new UpdateVersion().GetLastVersion())[0]["version"]);
        var files = Rows(new ClientUpdate().GetUpdate());
        Assert.Equal("new.dll", Assert.Single(files.Cast<DataRow>())["filename"]);
        Assert.Equal(1, ErrorMessage.PutErrorMessage("timeout", "SELECT 1", DateTime.Now));
        Assert.Equal(1L, Rows(new HisMainTable().GetPrintInfo(pub, "SELECT COUNT(*) FROM ErrorRecord WHERE sqltext='SELECT 1'"))[0][0]);
    }

    [Fact]
    public void LoginChecksPasswordAndRecordsActivity()
    {
        Databases.Run(pub, "INSERT INTO Users (userid,username,password) VALUES (11,'seller','secret')");
        var users = new UserInfoDemo();
        Assert.Equal(1, users.CheckUser("seller", "secret"));
        Assert.Equal(0, users.CheckUser("seller", "wrong"));
        Assert.Equal(1, users.UpdateLoginTime(11));
        Assert.Equal(1, users.InsertLogin(11, "127.0.0.1"));
        Assert.NotEqual(DBNull.Value, Rows(users.GetUserInfo("seller"))[0]["login_time"]);
    }

    [Fact]
    public void ShopsAndTheirSettings()
    {
        Databases.Run(pub, "INSERT INTO Users (userid,username,password) VALUES (12,'owner','pw'); INSERT INTO PostCode VALUES ('SF','SF Express'); INSERT INTO PostCode VALUES ('YTO','YTO Express')");
        var shops = new GetShoplist();
        Assert.Equal(1, shops.InsertShopInfo(21, "owner", "pw", "key", "secret", "old", 1));
        Assert.Equal(1, shops.UpdateShopInfo(21, "owner", "pw", "key", "secret2", "old", 0));
        Assert.Equal(1, shops.UpdateSessionKey("new", 21));
        Assert.Equal(1, shops.UpdateAuthorizeTime(new DateTime(2026, 12, 1), 21));
        Assert.Equal(1, new UserInfoDemo().UpdateLastServiceTime(21, new DateTime(2026, 12, 2)));
        var info = Assert.Single(shops.GetShopList(12));
        Assert.Equal(("secret2", "new", 0, new DateTime(2026, 12, 2)), (info.appsecret, info.sessionkey, info.allow, info.last_service_time));
        Assert.Equal(new DateTime(2026, 12, 1), shops.GetSingleShopInfo(21).authorize_time);
        Assert.Null(shops.GetSingleShopInfo(99));
        Assert.Contains(Rows(new AllConnection().GetConnection()).Cast<DataRow>(), r => (long)r["shopid"] == 21);

        // An update of a setting that is not stored yet inserts it; a second one changes that row.
        Assert.Equal(1, shops.UpdateLocation("SF", "name", 1, 2, 21, 10, 80, ""));
        Assert.Equal(1, shops.UpdateLocation("SF", "name", 5, 6, 21, 10, 80, ""));
        Assert.Equal(1, shops.DeleteLocation("SF", 21));
        shops.UpdateSendInfo(21, "Li", "1380", "Li", "310000", "old");
        shops.UpdateSendInfo(21, "Li", "1380", "Li", "310000", "1 Road");
        Assert.Equal("1 Road", Assert.Single(Rows(shops.GetSendInfo(21)).Cast<DataRow>())["adress"]);
        Assert.Equal(1, shops.Update_OutSid(21, "SF100", "SF"));
        Assert.Equal(1, shops.Update_OutSid(21, "SF101", "SF"));
        Assert.Equal("SF Express", Assert.Single(Rows(shops.GetAllData("WHERE company_code='SF'")).Cast<DataRow>())["company_name"]);
        Assert.Equal(1, shops.InsertTabIndex(21, 3));
        Assert.Equal(2, shops.UpdateImage_all(21, "INSERT INTO PrintInfo (shopid,tid) VALUES (@shopid,1)", "UPDATE PrintInfo SET image_url='a.png' WHERE shopid=@shopid"));
        Assert.Equal(1, shops.DeleteFromPrintInfo("DELETE FROM PrintInfo WHERE image_url='a.png'"));
    }

    [Fact]
    public void TradesAreStoredUpdatedAndDeleted()
    {
        var main = new HisMainTable();
        Assert.Equal(2, main.SetHisMainInformation(new List<Trade> { Trade(1, "WAIT_SELLER_SEND_GOODS"), Trade(2, "WAIT_SELLER_SEND_GOODS") }, shop));
        Assert.Equal(1, main.UpdateTradLists(new List<Trade> { Trade(1, "TRADE_CLOSED") }, shop));
        Assert.Equal(1, main.UpdateStatue(shop, 7, 2, "WAIT_BUYER_CONFIRM_GOODS"));
        Assert.Equal(1, main.UpdateLogicToTradeInfo(new List<Logistics> { new Logistics { out_sid = "SF1", company_code = "SF" } }, 7, "2", shop));
        Assert.Equal(1, main.UpdateImportInfo(new List<Logistics> { new Logistics { tid = 1, out_sid = "YT1", company_code = "YTO" } }, 7, shop));
        var rows = Rows(main.GetPrintInfo(shop, "SELECT tid,status,out_sid,payment FROM HisMain ORDER BY tid"));
        Assert.Equal(("TRADE_CLOSED", "YT1", 59.0), ((string)rows[0]["status"], (string)rows[0]["out_sid"], Convert.ToDouble(rows[0]["payment"])));
        Assert.Equal(("WAIT_BUYER_CONFIRM_GOODS", "SF1"), ((string)rows[1]["status"], (string)rows[1]["out_sid"]));

        using var connection = new SqlConnection(shop);
        connection.Open();
        var check = new CheckAll();
        Assert.Single(Rows(check.FindTrade("2", 7, connection)).Cast<DataRow>());
        Assert.Empty(Rows(check.FindTrade("2", 8, connection)).Cast<DataRow>());
        Assert.Equal(1, check.DeleteTrade("2", 7, connection));
        Assert.Equal(1, main.DeleteMainTrad(new List<Trade> { Trade(1, null) }, shop));
        Assert.Empty(Rows(main.GetPrintInfo(shop, "SELECT * FROM HisMain")).Cast<DataRow>());
    }

    [Fact]
    public void ItemsAreStoredUpdatedAndDeleted()
    {
        var child = new HisChildStore();
        TradeDetail Item(long oid, string status) => new TradeDetail { shopid = 7, tid = 1, oid = oid, num_iid = 5, title = "cup", num = 1, status = status };
        Assert.Equal(2, child.SetHisChildInformation(new List<TradeDetail> { Item(11, "WAIT"), Item(12, "WAIT") }, shop));
        Assert.Equal(1, child.UpdateChildList(new List<TradeDetail> { Item(12, "CLOSED") }, shop));
        Assert.Equal(2, child.UpdateDeatilStatue(shop, 7, 1, "SENT"));
        Assert.Equal(1, child.DeleteChildTrade(new List<TradeDetail> { Item(11, null) }, shop));
        Assert.Equal("SENT", Rows(child.GetPrintChiledInfo(shop, "SELECT status FROM HisChild WHERE oid=12"))[0][0]);

        using var connection = new SqlConnection(shop);
        connection.Open();
        Assert.Single(Rows(new CheckAll().FindTradDetail("1", "12", 7, connection)).Cast<DataRow>());
        Assert.Equal(1, new CheckAll().DeleteTradDetail("1", "12", 7, connection));
    }

    [Fact]
    public void ShippingIsStoredImportedAndDeleted()
    {
        var logic = new LogicStore();
        Assert.Equal(2, logic.SetLogicInformation(new List<Logistics> { new() { shopid = 7, tid = 1, out_sid = "A" }, new() { shopid = 7, tid = 2, out_sid = "B" } }, shop));
        Assert.Equal(1, logic.UpdateLogicSingle(new List<Logistics> { new() { out_sid = "A2", company_code = "SF" } }, 7, "1", shop));
        Assert.Equal(1, logic.UpdateImportLogic(new List<Logistics> { new() { tid = 2, out_sid = "B2" } }, 7, shop));
        var imported = new LogicTable().GetImportData(new List<string> { "1", "2", "3" }, 7, shop);
        Assert.Equal(new[] { "A2", "B2" }, imported.Select(l => l.out_sid));
        Assert.Equal(1, logic.DeleteSingleGic(7, 2, shop));

        using var connection = new SqlConnection(shop);
        Assert.Equal("SF", Rows(new CheckAll().GetGgetLogsic("1", 7, connection))[0]["company_code"]);
        Assert.Empty(Rows(new CheckAll().GetGgetLogsic("2", 7, connection)).Cast<DataRow>());
    }

    [Fact]
    public void GoodsAndSkusAreStoredUpdatedAndDeleted()
    {
        var goods = new GoodsStore();
        Assert.Equal(2, goods.SetComIformation(new List<Commondity> { new() { shopid = 7, num_iid = 5, title = "cup" }, new() { shopid = 7, num_iid = 6, title = "pot" } }, shop, 1));
        Assert.Equal(1, goods.UpdateCommon(new List<Commondity> { new() { num_iid = 5, title = "tea cup" } }, 7, "instock", shop, 1));
        Assert.Equal("tea cup", goods.GetGoodTitile(shop, "WHERE approve_status='instock' AND Is_Syn=0"));
        Assert.Equal(1, goods.DeleteGoods(6, shop));
        Assert.Null(goods.GetGoodTitile(shop, "WHERE num_iid=6"));

        var skus = new SkuStore();
        Assert.Equal(2, skus.SetSkuInformation(new List<Sku> { new() { shopid = 7, num_iid = 5, sku_id = 51 }, new() { shopid = 7, num_iid = 5, sku_id = 52 } }, shop, 1));
        Assert.Equal(1, skus.UpdateSkuList(new List<Sku> { new() { num_iid = 5, sku_id = 52, quantity = 9 } }, 7, shop, 1));
        Assert.Equal(9L, Rows(new HisMainTable().GetPrintInfo(shop, "SELECT quantity FROM Sku WHERE sku_id=52"))[0][0]);
        Assert.Equal(2, skus.DeleteSkuInfo(5, shop));

        Assert.Equal(1, new HisMainTable().SetHisMainInformation(new List<Trade> { Trade(1, "x") }, shop));
        Assert.Equal(2, new GetShoplist().DeleteAllNoneShop(7, shop));
    }
}
