/*
 * Marketplace clients. Each call posts to the marketplace's REST gateway with the shop's app key,
 * session key and an md5 signature made with the app secret, and adds the Model objects built from
 * the answer to the caller's list. A call returns false when the marketplace answers with an error.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using DAL;
using Model;
using static DALFactory.Marketplace;

namespace DALFactory
{
    /// <summary>The gateway calls that every client shares.</summary>
    internal static class Marketplace
    {
        /// <summary>The gateway: the MarketplaceGateway environment variable, else this machine.</summary>
        public static string Gateway => Environment.GetEnvironmentVariable("MarketplaceGateway") ?? "http://localhost:8090/router/rest";

        private const int PageSize = 100;
        private static readonly HttpClient http = new HttpClient();
        private static readonly JsonSerializerOptions json = new JsonSerializerOptions { NumberHandling = JsonNumberHandling.AllowReadingFromString, Converters = { new TimeConverter() } };

        /// <summary>The marketplace writes times as "yyyy-MM-dd HH:mm:ss".</summary>
        private class TimeConverter : JsonConverter<DateTime>
        {
            public override DateTime Read(ref Utf8JsonReader reader, Type type, JsonSerializerOptions options) => DateTime.Parse(reader.GetString());

            public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options) => writer.WriteStringValue(Time(value));
        }

        private static string Time(DateTime time) => time.ToString("yyyy-MM-dd HH:mm:ss");

        /// <summary>Calls method and returns the body of its answer, or null when the answer is an error. Null or empty fields are left out.</summary>
        public static JsonElement? Call(string method, string appKey, string appsecret, string session, params (string name, object value)[] fields)
        {
            var form = new SortedDictionary<string, string>(StringComparer.Ordinal) { ["method"] = method, ["app_key"] = appKey, ["timestamp"] = Time(DateTime.Now), ["format"] = "json", ["v"] = "2.0", ["sign_method"] = "md5", ["session"] = session };
            foreach (var (name, value) in fields) form[name] = value is DateTime time ? Time(time) : value?.ToString();
            foreach (var name in form.Where(f => string.IsNullOrEmpty(f.Value)).Select(f => f.Key).ToList()) form.Remove(name);
            form["sign"] = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(appsecret + string.Concat(form.Select(f => f.Key + f.Value)) + appsecret)));
            var answer = JsonDocument.Parse(http.PostAsync(Gateway, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result).RootElement.EnumerateObject().First();
            return answer.Name == "error_response" ? null : answer.Value;
        }

        /// <summary>The rows of a list answer, which holds them as {"trades":{"trade":[...]}}.</summary>
        private static IEnumerable<JsonElement> Rows(JsonElement answer, string row)
        {
            return answer.TryGetProperty(row + "s", out var rows) && rows.TryGetProperty(row, out var array) ? array.EnumerateArray() : Enumerable.Empty<JsonElement>();
        }

        /// <summary>Calls method page after page until all its rows are read (a list without total_results is one page); null on an error.</summary>
        public static List<JsonElement> Pages(string method, string appKey, string appsecret, string session, string row, params (string, object)[] fields)
        {
            var all = new List<JsonElement>();
            for (int page = 1; ; page++)
            {
                var answer = Call(method, appKey, appsecret, session, fields.Append(("page_no", page)).Append(("page_size", PageSize)).ToArray());
                if (answer == null) return null;
                int before = all.Count;
                all.AddRange(Rows(answer.Value, row));
                if (all.Count == before || !answer.Value.TryGetProperty("total_results", out var total) || all.Count >= total.GetInt64()) return all;
            }
        }

        /// <summary>The one row of an answer such as {"trade":{...}}, as a list; null on an error.</summary>
        public static List<JsonElement> One(string row, string method, string appKey, string appsecret, string session, params (string, object)[] fields)
        {
            var answer = Call(method, appKey, appsecret, session, fields);
            return answer == null ? null : new List<JsonElement> { answer.Value.GetProperty(row) };
        }

        /// <summary>The trades created in the window, or with changed set, those modified in it.</summary>
        public static List<JsonElement> Trades(bool changed, string appKey, string appsecret, string session, DateTime startTime, DateTime endTime)
        {
            string by = changed ? "modified" : "created";
            return Pages(changed ? "taobao.trades.sold.increment.get" : "taobao.trades.sold.get", appKey, appsecret, session, "trade", ("start_" + by, startTime), ("end_" + by, endTime));
        }

        public static List<JsonElement> FullTrade(string appKey, string appsecret, string session, long tid) => One("trade", "taobao.trade.fullinfo.get", appKey, appsecret, session, ("tid", tid));

        public static T To<T>(JsonElement row, long shopid)
        {
            var item = row.Deserialize<T>(json);
            typeof(T).GetProperty("shopid").SetValue(item, shopid);
            return item;
        }

        /// <summary>Adds the rows that keep accepts to list; false when rows is null, that is, on an error.</summary>
        public static bool Add<T>(List<T> list, List<JsonElement> rows, long shopid, Func<T, bool> keep = null)
        {
            if (rows == null) return false;
            list.AddRange(rows.Select(r => To<T>(r, shopid)).Where(keep ?? (item => true)));
            return true;
        }

        /// <summary>Adds the items (orders) of the trades that keep accepts to list; false on an error.</summary>
        public static bool AddItems(List<TradeDetail> list, List<JsonElement> trades, long shopid, Func<TradeDetail, bool> keep)
        {
            if (trades == null) return false;
            foreach (var trade in trades)
                foreach (var item in Rows(trade, "order").Select(o => To<TradeDetail>(o, shopid)))
                {
                    item.tid = To<Trade>(trade, shopid).tid;
                    if (keep(item)) list.Add(item);
                }
            return true;
        }

        /// <summary>The ids that the sql reads from the shop database.</summary>
        private static HashSet<long> Ids(string con, string sql, long shopid)
        {
            return SqlHelper.Fill(con, sql, new { shopid }).Tables[0].Rows.Cast<DataRow>().Select(r => Convert.ToInt64(r[0])).ToHashSet();
        }

        public static HashSet<long> StoredTrades(string con, long shopid) => Ids(con, "SELECT tid FROM HisMain WHERE shopid=@shopid", shopid);

        public static HashSet<long> StoredItems(string con, long shopid) => Ids(con, "SELECT oid FROM HisChild WHERE shopid=@shopid", shopid);
    }

    public class GetHisMain
    {
        /// <summary>Adds the trades created in the window that the shop database does not hold yet.</summary>
        public bool TradingInformation(string appKey, string appsecret, string session, DateTime startTime, DateTime endTime, long shopid, List<Trade> list, string con)
        {
            var stored = StoredTrades(con, shopid);
            return Add(list, Trades(false, appKey, appsecret, session, startTime, endTime), shopid, t => !stored.Contains(t.tid));
        }

        public bool GetSingleTrade(List<Trade> list, string appKey, string appsecret, string session, long shopid, long tid)
            => Add(list, FullTrade(appKey, appsecret, session, tid), shopid);
    }

    /// <summary>Trades changed in a window: those stored already, to update, or those not stored yet.</summary>
    public class GetNewHisMainIncremental
    {
        public bool IncrementalTradingDetailInformation(string appKey, string appsecret, string session, DateTime startTime, DateTime endTime, long shopid, List<Trade> list, string con)
        {
            var stored = StoredTrades(con, shopid);
            return Add(list, Trades(true, appKey, appsecret, session, startTime, endTime), shopid, t => stored.Contains(t.tid));
        }

        public bool UpodateSingleTrade(List<Trade> list, string appKey, string appsecret, string session, long shopid, long tid, string con)
        {
            var stored = StoredTrades(con, shopid);
            return Add(list, FullTrade(appKey, appsecret, session, tid), shopid, t => stored.Contains(t.tid));
        }

        public bool GetNewIncrementalTradingDetailInformation(string appKey, string appsecret, string session, DateTime startTime, DateTime endTime, long shopid, List<Trade> list, string con)
        {
            var stored = StoredTrades(con, shopid);
            return Add(list, Trades(true, appKey, appsecret, session, startTime, endTime), shopid, t => !stored.Contains(t.tid));
        }
    }

    public class GetHisChild
    {
        public bool TradeDetailInformation(string appKey, string appsecret, string session, DateTime startTime, DateTime endTime, long shopid, List<TradeDetail> list)
            => AddItems(list, Trades(false, appKey, appsecret, session, startTime, endTime), shopid, item => true);

        public bool GetSingleChildTrade(List<TradeDetail> list, string appKey, string appsecret, string session, long shopid, long tid)
            => AddItems(list, FullTrade(appKey, appsecret, session, tid), shopid, item => true);
    }

    /// <summary>Items of trades changed in a window: those stored already, to update, or those not stored yet.</summary>
    public class GetHisChildIncremental
    {
        public bool IncrementalTradingInformation(string appKey, string appsecret, string session, DateTime startTime, DateTime endTime, long shopid, List<TradeDetail> list, string con)
        {
            var stored = StoredItems(con, shopid);
            return AddItems(list, Trades(true, appKey, appsecret, session, startTime, endTime), shopid, item => stored.Contains(item.oid));
        }

        public bool GetSingleDetailTrad(List<TradeDetail> list, string appKey, string appsecret, string session, long shopid, long tid, string con)
        {
            var stored = StoredItems(con, shopid);
            return AddItems(list, FullTrade(appKey, appsecret, session, tid), shopid, item => stored.Contains(item.oid));
        }

        public bool GetNewIncrementalChildTradingDetailInformation(string appKey, string appsecret, string session, DateTime startTime, DateTime endTime, long shopid, List<TradeDetail> list, string con)
        {
            var stored = StoredItems(con, shopid);
            return AddItems(list, Trades(true, appKey, appsecret, session, startTime, endTime), shopid, item => !stored.Contains(item.oid));
        }
    }

    public class GetLogistics
    {
        /// <summary>Adds the shipping modified in the window, with IsDelivery as the status asked for (empty: any).</summary>
        public bool LogisticsInformation(string appKey, string appsecret, string session, DateTime startTime, DateTime endTime, long shopid, List<Logistics> list, string IsDelivery)
            => Add(list, Pages("taobao.logistics.orders.detail.get", appKey, appsecret, session, "shipping", ("start_modified", startTime), ("end_modified", endTime), ("status", IsDelivery)), shopid);

        public bool GetSingleLogicTable(List<Logistics> list, string appKey, string appsecret, string session, long shopid, long tid)
            => Add(list, Pages("taobao.logistics.orders.detail.get", appKey, appsecret, session, "shipping", ("tid", tid)), shopid);

        /// <summary>The shipping rows of the listed trades that the shop database holds.</summary>
        public List<Logistics> GetImportLogistics(List<string> list, long shopid, string con)
            => list.SelectMany(tid => SqlHelper.Read<Logistics>(SqlHelper.Fill(con, "SELECT * FROM Logistics WHERE shopid=@shopid AND tid=@tid", new { shopid, tid }))).ToList();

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
        /// <summary>Adds the SKUs of the shop's items on sale modified since LastSerTime. LastSum is not read.</summary>
        public bool SkuInformation(string appKey, string appsecret, string session, long shopid, List<Sku> list, DateTime LastSerTime, int LastSum)
        {
            var items = Pages("taobao.items.onsale.get", appKey, appsecret, session, "item", ("start_modified", LastSerTime));
            // The marketplace takes at most 40 num_iids a call.
            return items != null && items.Select(i => To<Commondity>(i, shopid).num_iid).Chunk(40)
                .All(some => Add(list, Pages("taobao.item.skus.get", appKey, appsecret, session, "sku", ("num_iids", string.Join(",", some))), shopid));
        }

        public bool GetSingleSku(List<Sku> list, long shopid, long num_iid, string appKey, string appsecret, string session)
            => Add(list, Pages("taobao.item.skus.get", appKey, appsecret, session, "sku", ("num_iids", num_iid)), shopid);
    }

    public class GetNowTime
    {
        public DateTime GetDate(string appkey, string appsecret) => DateTime.Parse(Call("taobao.time.get", appkey, appsecret, null).Value.GetProperty("time").GetString());
    }

    /// <summary>Turns on the marketplace's message service for the shop.</summary>
    public class CustomizeMessage
    {
        public bool StartMessage(string appkey, string appsecret, string sessionKey)
            => Call("taobao.tmc.user.permit", appkey, appsecret, sessionKey)?.GetProperty("is_success").GetBoolean() == true;
    }
}
