/*
 * Drives the marketplace client classes against a local HTTP server started once for the class,
 * whose gateway URL is handed over through the MarketplaceGateway environment variable. Each test
 * gets a database already holding trade 1001 and its item 10011. The incremental calls can thus be
 * checked as splitting remote records into stored ones and new ones. Most calls fill a
 * caller-supplied list and return success, a shape that Read and Ids wrap.
 */
using BLL;
using Model;
using Xunit;

public class MarketplaceTests
{
    /// <summary>
    /// The local server accepts these values; the last test shows that changing the session or
    /// secret makes calls fail.
    /// </summary>
    private const string Key = "12345678", Secret = "stand-in-secret", Session = "stand-in-session";
    private static readonly DateTime December = new DateTime(2026, 12, 1), End = new DateTime(2026, 12, 31);
    private readonly string shop = DatabaseTests.Make("INSERT INTO HisMain (shopid,tid) VALUES (7,1001); INSERT INTO HisChild (shopid,oid) VALUES (7,10011);");

    static MarketplaceTests()
    {
        // The server is started before the gateway is published, and the static constructor runs
        // once, before the first test instance.
        Marketplace.Server.Start("http://localhost:8091/");
        Environment.SetEnvironmentVariable("MarketplaceGateway", "http://localhost:8091/router/rest");
    }

    /// <summary>
    /// Asserts the call reported success before handing back the list it filled.
    /// </summary>
    private static List<T> Read<T>(Func<List<T>, bool> call)
    {
        var list = new List<T>();
        Assert.True(call(list));
        return list;
    }

    private static long[] Ids<T>(Func<List<T>, bool> call, Func<T, long> id) => Read(call).Select(id).ToArray();

    [Fact]
    public void TradesAndItemsNotStoredAndChanged()
    {
        var trade = Read<Trade>(l => new MainTable().GetHisMainList(Key, Secret, Session, December, End, 7, l, shop)).Last();
        Assert.Equal((7L, 1003L, 40m, "Wang Wu"), (trade.shopid, trade.tid, trade.payment, trade.receiver_name));
        var changed = new HisMainIncrementalTable();
        // Only trades already in the database come back from the incremental list, while the "New"
        // variant returns the ones not yet stored.
        Assert.Equal(new long[] { 1001 }, Ids<Trade>(l => changed.GetHisMainIncrementalList(Key, Secret, Session, December, End, 7, l, shop), t => t.tid));
        Assert.Equal(new long[] { 1002, 1003 }, Ids<Trade>(l => changed.GetNewHisChilSingleIncremental(Key, Secret, Session, December, End, 7, l, shop), t => t.tid));
        Assert.Equal(new long[] { 1001 }, Ids<Trade>(l => changed.GetHisChilSingleIncremental(l, Key, Secret, Session, 7, 1001, shop), t => t.tid));

        var items = Read<TradeDetail>(l => new MianChildTable().GetHisChildTable(Key, Secret, Session, December, End, 7, l));
        // The first tuple's long literals fix the element type, so the remaining int literals
        // widen to long; items are expected ordered by trade then item.
        Assert.Equal(new[] { (1001L, 10011L), (1001, 10012), (1002, 10021), (1003, 10031) }, items.Select(i => (i.tid, i.oid)));
        var changedItems = new HisChildIncrementalTable();
        Assert.Equal(new long[] { 10011 }, Ids<TradeDetail>(l => changedItems.GetHisChildIncrementalList(Key, Secret, Session, December, End, 7, l, shop), i => i.oid));
        Assert.Equal(new long[] { 10012, 10021, 10031 }, Ids<TradeDetail>(l => changedItems.GetNewHisChildIncrementalList(Key, Secret, Session, December, End, 7, l, shop), i => i.oid));
    }

    [Fact]
    public void ShippingGoodsSkusTimeAndMessages()
    {
        // The window starts a month earlier and is filtered on SIGNED, leaving only trade 1003.
        Assert.Equal(new long[] { 1003 }, Ids<Logistics>(l => new LogicTable().SetLogicInformation(Key, Secret, Session, December.AddMonths(-1), End, 7, l, "SIGNED"), s => s.tid));
        Assert.Equal(new long[] { 2001, 2002 }, Ids<Commondity>(l => new GoodsTable().GetGoodList(Key, Secret, Session, 7, l), g => g.num_iid));
        Assert.Equal(new long[] { 3003 }, Ids<Sku>(l => new SkuTable().GetSkuList(Key, Secret, Session, 7, l, new DateTime(2026, 11, 15), 0), s => s.sku_id));
        Assert.InRange(new NowTime().GetNowTimes(Key, Secret), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        // && short-circuits, so the second message call runs only if the first succeeds.
        Assert.True(new Message().CustomizMessage(Key, Secret, Session) && new PostMessage().TakeCustomizeMessage(Key, Secret, Session));
    }

    [Fact]
    public void SentTradeIsThenSeenAsSent()
    {
        // The server keeps state across requests: after shipping, later queries for 1001 must show
        // the new status and tracking number.
        Assert.True(new LogicTable().SendGoods(Key, Secret, Session, 1001, "ZT1", "ZTO"));
        Assert.Equal("WAIT_BUYER_CONFIRM_GOODS", Read<Trade>(l => new MainTable().GetSingleTrade(l, Key, Secret, Session, 7, 1001)).Single().status);
        Assert.Equal("ZT1", Read<Logistics>(l => new LogicTable().GetLogicSingleInfo(l, Key, Secret, Session, 7, 1001)).Single().out_sid);
    }

    [Fact]
    public void WrongSessionOrSecretIsRefused()
    {
        var list = new List<Trade>();
        // || runs the second call only when the first returns false; both must fail and neither
        // may add to the list.
        Assert.False(new MainTable().GetHisMainList(Key, Secret, "wrong", December, End, 7, list, shop) || new MainTable().GetSingleTrade(list, Key, "wrong", Session, 7, 1001));
        Assert.Empty(list);
    }
}
