// Example: a shop client's round through the BLL classes, against the marketplace stand-in started here,
// with public.db and shop.db made from sql/schema.sql.
using System.Data.SqlClient;
using BLL;
using Model;

// Deletes any earlier file and runs schema.sql plus the extra SQL, so each run starts from fresh
// tables; returns the connection string for that file.
string Make(string file, string sql = "")
{
    File.Delete(file);
    using var connection = new SqlConnection("Data Source=" + file);
    connection.Open();
    new SqlCommand(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")) + sql, connection).ExecuteNonQuery();
    return "Data Source=" + file;
}
Make("public.db", "INSERT INTO Users (userid,username,password) VALUES (1,'seller','secret');");
// shop.db holds the trades, items, shipping rows, goods and SKUs stored below.
string con = Make("shop.db");
// Start returns after launching its listener thread; with MarketplaceGateway unset, DALFactory
// posts under this prefix.
Marketplace.Server.Start("http://localhost:8090/");
// The key, secret and session must equal those in the stub's shop.json, since it answers any other
// with an error.
new GetShoplist().InsertShopInfo(7, "seller", "secret", "12345678", "stand-in-secret", "stand-in-session", 1);

if (new UserInfoDemo().CheckUser("seller", "secret") != 1) return;
// Single throws unless user 1 has exactly one shop.
var shop = new GetShoplist().GetShopList(1).Single();
string key = shop.appkey, secret = shop.appsecret, session = shop.sessionkey;
DateTime now = new NowTime().GetNowTimes(key, secret), from = new DateTime(2026, 11, 1);
var trades = new List<Trade>(); var items = new List<TradeDetail>(); var shipping = new List<Logistics>(); var goods = new List<Commondity>(); var skus = new List<Sku>();
new MainTable().GetHisMainList(key, secret, session, from, now, 7, trades, con);
new MianChildTable().GetHisChildTable(key, secret, session, from, now, 7, items);
new LogicTable().SetLogicInformation(key, secret, session, from, now, 7, shipping, "");
new GoodsTable().GetGoodList(key, secret, session, 7, goods);
new SkuTable().GetSkuList(key, secret, session, 7, skus, from, 0);
Console.WriteLine($"{now}: stored {new HisMainTable().SetHisMainInformation(trades, con)} trades, {new HisChildStore().SetHisChildInformation(items, con)} items, " +
    $"{new LogicStore().SetLogicInformation(shipping, con)} shipping rows, {new GoodsStore().SetComIformation(goods, con, 1)} goods, {new SkuStore().SetSkuInformation(skus, con, 1)} SKUs");

// First throws when no fetched trade waits for shipment.
long tid = trades.First(t => t.status == "WAIT_SELLER_SEND_GOODS").tid;
var sent = new List<Trade>();
// && refetches only after a successful send; sent[0] is then the trade with its new status.
if (new LogicTable().SendGoods(key, secret, session, tid, "ZT0001", "ZTO") && new MainTable().GetSingleTrade(sent, key, secret, session, 7, tid))
    new HisMainTable().UpdateStatue(con, 7, tid, sent[0].status);
foreach (System.Data.DataRow row in new HisMainTable().GetPrintInfo(con, "SELECT * FROM HisMain").Tables[0].Rows)
    Console.WriteLine(string.Join(" | ", row.ItemArray));
