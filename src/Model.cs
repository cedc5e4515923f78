// Entities filled from the marketplace's answers; property names are its field names and the columns in sql/schema.sql.
using System;

namespace Model
{
    /// <summary>
    /// Filled by To, which sets shopid from the caller rather than the JSON; the same class is the
    /// HisMain row for Insert and Update.
    /// </summary>
    public class Trade
    {
        public long shopid { get; set; }
        public long tid { get; set; }
        public string status { get; set; }
        public string buyer_nick { get; set; }
        public decimal payment { get; set; }
        /// <summary>
        /// Converted from the marketplace's time text by Convert.ChangeType; a missing field leaves
        /// DateTime.MinValue.
        /// </summary>
        public DateTime created { get; set; }
        public DateTime modified { get; set; }
        public string receiver_name { get; set; }
        public string out_sid { get; set; }
        public string company_code { get; set; }
    }

    /// <summary>
    /// AddItems overwrites tid with the tid of the enclosing trade.
    /// </summary>
    public class TradeDetail
    {
        public long shopid { get; set; }
        public long tid { get; set; }
        public long oid { get; set; }
        public long num_iid { get; set; }
        public long sku_id { get; set; }
        public string status { get; set; }
    }

    public class Logistics
    {
        public long shopid { get; set; }
        public long tid { get; set; }
        public string out_sid { get; set; }
        public string company_code { get; set; }
        public string status { get; set; }
        public DateTime modified { get; set; }
    }

    public class Commondity
    {
        public long shopid { get; set; }
        public long num_iid { get; set; }
        public string title { get; set; }
        /// <summary>
        /// UpdateCommonList replaces this with its status argument for every item.
        /// </summary>
        public string approve_status { get; set; }
        public DateTime modified { get; set; }
    }

    public class Sku
    {
        public long shopid { get; set; }
        public long num_iid { get; set; }
        public long sku_id { get; set; }
        public int quantity { get; set; }
    }

    /// <summary>
    /// Read from the Shop table of the public database; a property with no column, or a NULL value,
    /// keeps its default.
    /// </summary>
    public class ShopInfo
    {
        public long shopid { get; set; }
        public string username { get; set; }
        public string password { get; set; }
        public string appkey { get; set; }
        public string appsecret { get; set; }
        public string sessionkey { get; set; }
        public int allow { get; set; }
        public DateTime authorize_time { get; set; }
        public DateTime last_service_time { get; set; }
        public string con { get; set; }
    }
}
