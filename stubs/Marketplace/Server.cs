// Stand-in for the marketplace's REST gateway, which can't be had here: serves the methods that DALFactory
// calls from a JSON file of one shop (shop.json), checks app key, md5 signature and session, filters, pages
// and records shipments. Run: dotnet run --project stubs/Marketplace [prefix]
using System.Collections.Specialized;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Web;

namespace Marketplace
{
    public static class Server
    {
        public static void Main(string[] args)
        {
            Start(args.Length > 0 ? args[0] : "http://localhost:8090/");
            Thread.Sleep(Timeout.Infinite);
        }

        public static void Start(string prefix)
        {
            var shop = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "shop.json"))).AsObject();
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var context = listener.GetContext();
                    var form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
                    lock (shop) context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(Answer(shop, form).ToJsonString()));
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        private static JsonObject Error(int code, string msg) => new JsonObject { ["error_response"] = new JsonObject { ["code"] = code, ["msg"] = msg } };

        private static string Now() => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

        private static JsonObject Answer(JsonObject shop, NameValueCollection form)
        {
            string method = form["method"] ?? "";
            var signed = form.AllKeys.Where(k => k != "sign").OrderBy(k => k, StringComparer.Ordinal).Select(k => k + form[k]);
            string secret = (string)shop["app_secret"];
            // Checks the app key and signature only. The timestamp is signed but not checked here,
            // unlike the real gateway, which refuses requests whose timestamp is too far from its
            // own clock.
            if (form["app_key"] != (string)shop["app_key"] || form["sign"] != Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(secret + string.Concat(signed) + secret)))) return Error(25, "Invalid app key or signature");
            if (method != "taobao.time.get" && form["session"] != (string)shop["session"]) return Error(27, "Invalid session");
            JsonNode body = method switch
            {
                "taobao.time.get" => new JsonObject { ["time"] = Now() },
                "taobao.tmc.user.permit" => new JsonObject { ["is_success"] = true },
                "taobao.logistics.offline.send" => Send(shop, form),
                "taobao.trade.fullinfo.get" => One(shop, "trade", form),
                "taobao.item.get" => One(shop, "item", form),
                "taobao.trades.sold.increment.get" => Page(shop, "trade", form),
                "taobao.logistics.orders.detail.get" => Page(shop, "shipping", form),
                "taobao.items.onsale.get" => Page(shop, "item", form),
                "taobao.item.skus.get" => Page(shop, "sku", form),
                _ => Error(22, "Invalid method")
            };
            if (body == null) return Error(15, "Remote service error: not found");
            return body["error_response"] != null ? body.AsObject() : new JsonObject { [method.Substring(7).Replace('.', '_') + "_response"] = body };
        }

        private static JsonArray Rows(JsonObject shop, string row) => shop[row + "s"].AsArray();

        // start_X and end_X bound field X, num_iids lists num_iid, any other field of the row must be equal.
        private static List<JsonNode> Matching(JsonObject shop, string row, NameValueCollection form)
        {
            return Rows(shop, row).Where(r => form.AllKeys.All(key =>
            {
                string value = form[key], field = key.StartsWith("start_") ? key.Substring(6) : key.StartsWith("end_") ? key.Substring(4) : key;
                if (key == "num_iids") return value.Split(',').Contains(r["num_iid"].ToString());
                if (r[field] == null) return true;
                int order = string.CompareOrdinal(r[field].ToString(), value);
                return key.StartsWith("start_") ? order >= 0 : key.StartsWith("end_") ? order <= 0 : order == 0;
            })).ToList();
        }

        private static JsonNode One(JsonObject shop, string row, NameValueCollection form)
            => Matching(shop, row, form).FirstOrDefault() is JsonNode found ? new JsonObject { [row] = found.DeepClone() } : null;

        private static JsonNode Page(JsonObject shop, string row, NameValueCollection form)
        {
            var rows = Matching(shop, row, form);
            int number = int.Parse(form["page_no"] ?? "1"), size = int.Parse(form["page_size"] ?? rows.Count.ToString());
            var page = rows.Skip((number - 1) * size).Take(size).Select(r => r.DeepClone());
            return new JsonObject { [row + "s"] = new JsonObject { [row] = new JsonArray(page.ToArray()) }, ["total_results"] = rows.Count };
        }

        private static JsonNode Send(JsonObject shop, NameValueCollection form)
        {
            var trade = Rows(shop, "trade").FirstOrDefault(t => t["tid"].ToString() == form["tid"]);
            if (trade == null) return null;
            trade["status"] = "WAIT_BUYER_CONFIRM_GOODS";
            trade["modified"] = Now();
            Rows(shop, "shipping").Add(new JsonObject { ["tid"] = trade["tid"].DeepClone(), ["out_sid"] = form["out_sid"], ["company_code"] = form["company_code"], ["status"] = "CREATED", ["modified"] = Now() });
            return new JsonObject { ["shipping"] = new JsonObject { ["is_success"] = true } };
        }
    }
}
