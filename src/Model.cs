/*
 * Entity classes filled from the marketplace's answers and stored in the shop database. Property
 * names are the marketplace's own field names, which are also the column names in sql/schema.sql.
 */
using System;

namespace Model
{
    /// <summary>A trade header (table HisMain).</summary>
    public class Trade
    {
        public long shopid { get; set; }
        public long tid { get; set; }
        public string status { get; set; }
        public string buyer_nick { get; set; }
        public decimal payment { get; set; }
        public DateTime created { get; set; }
        public DateTime modified { get; set; }
        public string receiver_name { get; set; }
        public string receiver_address { get; set; }
        public string receiver_mobile { get; set; }
        public string out_sid { get; set; }
        public string company_code { get; set; }
    }

    /// <summary>One item of a trade (table HisChild).</summary>
    public class TradeDetail
    {
        public long shopid { get; set; }
        public long tid { get; set; }
        public long oid { get; set; }
        public long num_iid { get; set; }
        public long sku_id { get; set; }
        public string title { get; set; }
        public decimal price { get; set; }
        public int num { get; set; }
        public string status { get; set; }
    }

    /// <summary>The shipping of a trade (table Logistics).</summary>
    public class Logistics
    {
        public long shopid { get; set; }
        public long tid { get; set; }
        public string out_sid { get; set; }
        public string company_code { get; set; }
        public string status { get; set; }
        public DateTime modified { get; set; }
    }

    /// <summary>A shop's item on sale (table Commondity).</summary>
    public class Commondity
    {
        public long shopid { get; set; }
        public long num_iid { get; set; }
        public string title { get; set; }
        public decimal price { get; set; }
        public int num { get; set; }
        public string approve_status { get; set; }
        public DateTime modified { get; set; }
    }

    /// <summary>A stock-keeping unit of an item (table Sku).</summary>
    public class Sku
    {
        public long shopid { get; set; }
        public long num_iid { get; set; }
        public long sku_id { get; set; }
        public string properties_name { get; set; }
        public decimal price { get; set; }
        public int quantity { get; set; }
        public DateTime modified { get; set; }
    }

    /// <summary>A row of the public database's Shop table.</summary>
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
