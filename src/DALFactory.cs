// Marketplace clients: each call posts to the REST gateway (setting MarketplaceGateway), adds the Model
// objects built from the answer to the caller's list, and returns false when the answer is an error.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using DAL;
using Model;
using static DALFactory.Marketplace;

namespace DALFactory
{
    internal static class Marketplace
    {
        /// <summary>
        /// Read on each call; when it is unset, requests go to port 8090 of the local machine.
        /// </summary>
        public static string Gateway => Environment.GetEnvironmentVariable("MarketplaceGateway") ?? "http://localhost:8090/router/rest";
        /// <summary>
        /// One HttpClient serves all calls.
        /// </summary>
        private static readonly HttpClient http = new HttpClient();
        /// <summary>
        /// Rows asked for per page; a page with fewer rows ends paging in Pages.
        /// </summary>
        private const int PageSize = 100;

        private static string Time(DateTime time) => time.ToString("yyyy-MM-dd HH:mm:ss");

        // The body of the answer, or null when it is an error.
        public static JsonElement? Call(string method, string appKey, string appsecret, string session, params (string name, object value)[] fields)
        {
            // Fields are kept sorted by ordinal key, the order the signature is built in.
            var form = new SortedDictionary<string, string>(StringComparer.Ordinal) { ["method"] = method, ["app_key"] = appKey, ["timestamp"] = Time(DateTime.Now), ["format"] = "json", ["v"] = "2.0", ["sign_method"] = "md5", ["session"] = session };
            // Dates are sent as text in the timestamp's format; null values stay null and are
            // removed below.
            foreach (var (name, value) in fields) form[name] = value is DateTime time ? Time(time) : value?.ToString();
            // Empty and null fields are dropped before signing, so a null session, as GetDate
            // sends, or an empty status filter is neither sent nor signed.
            foreach (var name in form.Where(f => string.IsNullOrEmpty(f.Value)).Select(f => f.Key).ToList()) form.Remove(name);
            // The signature is the upper-case hex MD5 of the secret, then each key followed by its
            // value in key order, then the secret again; with only a=1 and b=2 it would hash
            // secret+"a1b2"+secret.
            form["sign"] = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(appsecret + string.Concat(form.Select(f => f.Key + f.Value)) + appsecret)));
            // Blocks on the request. The answer's first property decides: error_response gives
            // null, and anything else gives its inner object. Text that is not JSON, or an empty
            // object, throws.
            var answer = JsonDocument.Parse(http.PostAsync(Gateway, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result).RootElement.EnumerateObject().First();
            return answer.Name == "error_response" ? null : answer.Value;
        }

        // The rows of a list such as {"trades":{"trade":[...]}}.
        private static IEnumerable<JsonElement> Rows(JsonElement answer, string row)
            => answer.TryGetProperty(row + "s", out var rows) && rows.TryGetProperty(row, out var array) ? array.EnumerateArray() : Enumerable.Empty<JsonElement>();

        // All rows of a list call, page after page until a page is not full; null on an error.
        public static List<JsonElement> Pages(string method, string appKey, string appsecret, string session, string row, params (string, object)[] fields)
        {
            var all = new List<JsonElement>();
            for (int page = 1; ; page++)
            {
                // Page numbers start at 1, and page_no and page_size are appended to the caller's
                // fields on each call.
                var answer = Call(method, appKey, appsecret, session, fields.Append(("page_no", page)).Append(("page_size", PageSize)).ToArray());
                // An error on any page drops the rows gathered so far.
                if (answer == null) return null;
                var rows = Rows(answer.Value, row).ToList();
                all.AddRange(rows);
                // Example: 250 rows come as 100, 100 and 50, and paging stops after the third
                // call; exactly 200 rows need a third call that returns none.
                if (rows.Count < PageSize) return all;
            }
        }

        // The one row of an answer such as {"trade":{...}}; null on an error.
        public static List<JsonElement> One(string row, string method, string appKey, string appsecret, string session, params (string, object)[] fields)
            => Call(method, appKey, appsecret, session, fields) is JsonElement answer ? new List<JsonElement> { answer.GetProperty(row) } : null;

        /// <summary>
        /// Trades modified within the window; AddItems reads their orders from inside each trade.
        /// </summary>
        public static List<JsonElement> Trades(string appKey, string appsecret, string session, DateTime startTime, DateTime endTime)
            => Pages("taobao.trades.sold.increment.get", appKey, appsecret, session, "trade", ("start_modified", startTime), ("end_modified", endTime));

        /// <summary>
        /// One trade by tid, as a one-row list so it feeds the same Add helpers as a page of
        /// trades; GetProperty throws when the answer lacks the trade.
        /// </summary>
        public static List<JsonElement> FullTrade(string appKey, string appsecret, string session, long tid) => One("trade", "taobao.trade.fullinfo.get", appKey, appsecret, session, ("tid", tid));

        /// <summary>
        /// shopid comes from the argument, not the JSON; every other property takes the JSON field
        /// of its name as text, which Build converts, for example 123 to a long.
        /// </summary>
        public static T To<T>(JsonElement row, long shopid) where T : new()
            => SqlHelper.Build<T>(name => name == "shopid" ? shopid : row.TryGetProperty(name, out var value) ? value.ToString() : null);

        /// <summary>
        /// The ids already stored for this shop, read with one query.
        /// </summary>
        private static HashSet<long> Stored(string con, long shopid, string id, string table)
            => SqlHelper.Fill(con, $"SELECT {id} FROM {table} WHERE shopid=@shopid", new { shopid }).Tables[0].Rows.Cast<DataRow>().Select(r => Convert.ToInt64(r[0])).ToHashSet();

        /// <summary>
        /// rows is null only after an error answer, which gives false and leaves list unchanged;
        /// otherwise the rows are converted, and those passing keep are appended.
        /// </summary>
        public static bool Add<T>(List<T> list, List<JsonElement> rows, long shopid, Func<T, bool> keep = null) where T : new()
        {
            if (rows == null) return false;
            list.AddRange(rows.Select(r => To<T>(r, shopid)).Where(keep ?? (item => true)));
            return true;
        }

        // Adds the trades that are (stored) or are not yet (!stored) in the shop database of con.
        public static bool AddTrades(List<Trade> list, List<JsonElement> trades, long shopid, string con, bool stored)
        {
            // Example: with stored false, a trade whose tid is already in HisMain is skipped, so
            // only new trades are added.
            var ids = Stored(con, shopid, "tid", "HisMain");
            return Add(list, trades, shopid, t => ids.Contains(t.tid) == stored);
        }

        // Adds the items (orders) of the trades; with con, only those that are (stored) or are not yet in its database.
        public static bool AddItems(List<TradeDetail> list, List<JsonElement> trades, long shopid, string con = null, bool stored = true)
        {
            // Without con, ids is null and the test becomes stored == stored, so every item is
            // kept.
            var ids = con == null ? null : Stored(con, shopid, "oid", "HisChild");
            foreach (var trade in trades ?? new List<JsonElement>())
                foreach (var item in Rows(trade, "order").Select(o => To<TradeDetail>(o, shopid)).Where(i => (ids?.Contains(i.oid) ?? stored) == stored))
                {
                    // Each item takes the tid of the trade it came from.
                    item.tid = trade.GetProperty("tid").GetInt64();
                    list.Add(item);
                }
            // False only when the trade call failed; trades without orders still give true.
            return trades != null;
        }
    }

    public class GetHisMain
    {
        /// <summary>
        /// Keeps only trades not yet stored in con's HisMain.
        /// </summary>
        public bool TradingInformation(string appKey, string appsecret, string session, DateTime startTime, DateTime endTime, long shopid, List<Trade> list, string con)
            => AddTrades(list, Trades(appKey, appsecret, session, startTime, endTime), shopid, con, false);

        public bool GetSingleTrade(List<Trade> list, string appKey, string appsecret, string session, long shopid, long tid)
            => Add(list, FullTrade(appKey, appsecret, session, tid), shopid);
    }

    public class GetNewHisMainIncremental
    {
        /// <summary>
        /// Keeps only trades already stored; the third method here makes the same call and keeps
        /// only those not yet stored.
        /// </summary>
        public bool IncrementalTradingDetailInformation(string appKey, string appsecret, string session, DateTime startTime, DateTime endTime, long shopid, List<Trade> list, string con)
            => AddTrades(list, Trades(appKey, appsecret, session, startTime, endTime), shopid, con, true);

        /// <summary>
        /// Keeps the trade only when it is already stored.
        /// </summary>
        public bool UpdateSingleTrade(List<Trade> list, string appKey, string appsecret, string session, long shopid, long tid, string con)
            => AddTrades(list, FullTrade(appKey, appsecret, session, tid), shopid, con, true);

        public bool GetNewIncrementalTradingDetailInformation(string appKey, string appsecret, string session, DateTime startTime, DateTime endTime, long shopid, List<Trade> list, string con)
            => AddTrades(list, Trades(appKey, appsecret, session, startTime, endTime), shopid, con, false);
    }

    public class GetHisChild
    {
        /// <summary>
        /// No database filter: every order of every trade in the window is added.
        /// </summary>
        public bool TradeDetailInformation(string appKey, string appsecret, string session, DateTime startTime, DateTime endTime, long shopid, List<TradeDetail> list)
            => AddItems(list, Trades(appKey, appsecret, session, startTime, endTime), shopid);

        public bool GetSingleChildTrade(List<TradeDetail> list, string appKey, string appsecret, string session, long shopid, long tid)
            => AddItems(list, FullTrade(appKey, appsecret, session, tid), shopid);
    }

    public class GetHisChildIncremental
    {
        public bool IncrementalTradingInformation(string appKey, string appsecret, string session, DateTime startTime, DateTime endTime, long shopid, List<TradeDetail> list, string con)
            => AddItems(list, Trades(appKey, appsecret, session, startTime, endTime), shopid, con, true);

        public bool GetSingleDetailTrade(List<TradeDetail> list, string appKey, string appsecret, string session, long shopid, long tid, string con)
            => AddItems(list, FullTrade(appKey, appsecret, session, tid), shopid, con, true);

        public bool GetNewIncrementalChildTradingDetailInformation(string appKey, string appsecret, string session, DateTime startTime, DateTime endTime, long shopid, List<TradeDetail> list, string con)
            => AddItems(list, Trades(appKey, appsecret, session, startTime, endTime), shopid, con, false);
    }

    public class GetLogistics
    {
        // IsDelivery is the shipping status asked for; empty asks for any.
        public bool LogisticsInformation(string appKey, string appsecret, string session, DateTime startTime, DateTime endTime, long shopid, List<Logistics> list, string IsDelivery)
            => Add(list, Pages("taobao.logistics.orders.detail.get", appKey, appsecret, session, "shipping", ("start_modified", startTime), ("end_modified", endTime), ("status", IsDelivery)), shopid);

        /// <summary>
        /// The same method filtered by tid instead of a time window.
        /// </summary>
        public bool GetSingleLogicTable(List<Logistics> list, string appKey, string appsecret, string session, long shopid, long tid)
            => Add(list, Pages("taobao.logistics.orders.detail.get", appKey, appsecret, session, "shipping", ("tid", tid)), shopid);

        /// <summary>
        /// Reads the shop database, one query per tid; a tid with no rows adds nothing.
        /// </summary>
        public List<Logistics> GetImportLogistics(List<string> list, long shopid, string con)
            => list.SelectMany(tid => SqlHelper.Read<Logistics>(SqlHelper.Fill(con, "SELECT * FROM Logistics WHERE shopid=@shopid AND tid=@tid", new { shopid, tid }))).ToList();

        /// <summary>
        /// True only when the answer is not an error and its shipping.is_success is true; a missing
        /// property throws.
        /// </summary>
        public bool SendGoods(string appKey, string appsecret, string session, long tid, string out_sid, string company_code)
            => Call("taobao.logistics.offline.send", appKey, appsecret, session, ("tid", tid), ("out_sid", out_sid), ("company_code", company_code))?.GetProperty("shipping").GetProperty("is_success").GetBoolean() == true;
    }

    public class GetGood
    {
        public bool CommodityInformation(string appKey, string appsecret, string session, long shopid, List<Commondity> list)
            => Add(list, Pages("taobao.items.onsale.get", appKey, appsecret, session, "item"), shopid);

        public bool GetNewSingleGood(List<Commondity> list, long shopid, long num_iid, string appKey, string appsecret, string session)
            => Add(list, One("item", "taobao.item.get", appKey, appsecret, session, ("num_iid", num_iid)), shopid);
    }

    public class GetSku
    {
        // The SKUs of the items on sale modified since LastSerTime, 40 items a call, as the marketplace allows.
        public bool SkuInformation(string appKey, string appsecret, string session, long shopid, List<Sku> list, DateTime LastSerTime, int LastSum)
        {
            var items = Pages("taobao.items.onsale.get", appKey, appsecret, session, "item", ("start_modified", LastSerTime));
            // Example: 95 items go out as 40, 40 and 15 ids in three SKU calls; All stops at the
            // first failing call, leaving the SKUs of earlier chunks in list. No items gives true.
            return items != null && items.Select(i => To<Commondity>(i, shopid).num_iid).Chunk(40)
                .All(some => Add(list, Pages("taobao.item.skus.get", appKey, appsecret, session, "sku", ("num_iids", string.Join(",", some))), shopid));
        }

        public bool GetSingleSku(List<Sku> list, long shopid, long num_iid, string appKey, string appsecret, string session)
            => Add(list, Pages("taobao.item.skus.get", appKey, appsecret, session, "sku", ("num_iids", num_iid)), shopid);
    }

    public class GetNowTime
    {
        /// <summary>
        /// Call drops the null session; an error answer makes Value throw, and the time text is
        /// parsed in the current culture.
        /// </summary>
        public DateTime GetDate(string appkey, string appsecret) => DateTime.Parse(Call("taobao.time.get", appkey, appsecret, null).Value.GetProperty("time").GetString());
    }

    public class CustomizeMessage
    {
        /// <summary>
        /// True only for a non-error answer whose is_success is true.
        /// </summary>
        public bool StartMessage(string appkey, string appsecret, string sessionKey)
            => Call("taobao.tmc.user.permit", appkey, appsecret, sessionKey)?.GetProperty("is_success").GetBoolean() == true;
    }
}
