// Data-access classes: without a connection they use the public database (setting PublicConnectionString).
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Model;
using static DAL.SqlHelper;

namespace DAL
{
    internal static class SqlHelper
    {
        /// <summary>
        /// Read on every use, so a change to the environment variable counts from the next call;
        /// when it is unset, the file public.db is used.
        /// </summary>
        public static string Public => Environment.GetEnvironmentVariable("PublicConnectionString") ?? "Data Source=public.db";

        /// <summary>
        /// Returns an open connection that the caller must dispose.
        /// </summary>
        private static SqlConnection Open(string con)
        {
            var connection = new SqlConnection(con);
            connection.Open();
            return connection;
        }

        private static SqlCommand Command(SqlConnection connection, string sql, object[] args)
        {
            var command = new SqlCommand(sql, connection);
            foreach (var arg in args.Where(a => a != null))
                foreach (var p in arg.GetType().GetProperties().Where(p => !command.Parameters.Contains("@" + p.Name)))
                    command.Parameters.AddWithValue("@" + p.Name, p.GetValue(arg) ?? DBNull.Value);
            return command;
        }

        /// <summary>
        /// Returns the rows affected; the connection must already be open.
        /// </summary>
        public static long Execute(SqlConnection connection, string sql, params object[] args) => Command(connection, sql, args).ExecuteNonQuery();

        /// <summary>
        /// Opens a connection for this one statement and disposes it afterwards.
        /// </summary>
        public static long Execute(string con, string sql, params object[] args)
        {
            using (var connection = Open(con)) return Execute(connection, sql, args);
        }

        /// <summary>
        /// Runs sql once per item on one shared connection and returns the sum of affected rows, 0
        /// for an empty list. args goes ahead of the item, so its properties override the item's of
        /// the same name.
        /// </summary>
        public static long Each<T>(string con, string sql, List<T> list, object args = null)
        {
            using (var connection = Open(con)) return list.Sum(item => Execute(connection, sql, args, item));
        }

        /// <summary>
        /// SqlDataAdapter.Fill opens a closed connection for the fill and closes it again, so
        /// connection need not be open.
        /// </summary>
        public static DataSet Fill(SqlConnection connection, string sql, params object[] args)
        {
            var set = new DataSet();
            new SqlDataAdapter(Command(connection, sql, args)).Fill(set);
            return set;
        }

        public static DataSet Fill(string con, string sql, params object[] args)
        {
            // The connection is not opened here; Fill opens and closes it.
            using (var connection = new SqlConnection(con)) return Fill(connection, sql, args);
        }

        // Builds a T from the values that value gives for its property names (null or DBNull: left unset).
        public static T Build<T>(Func<string, object> value) where T : new()
        {
            var item = new T();
            foreach (var p in typeof(T).GetProperties())
                if (value(p.Name) is object v && v != DBNull.Value) p.SetValue(item, Convert.ChangeType(v, p.PropertyType));
            return item;
        }

        /// <summary>
        /// Only the first table is read; a property with no column of its name is left unset.
        /// </summary>
        public static List<T> Read<T>(DataSet set) where T : new()
            => set.Tables[0].Rows.Cast<DataRow>().Select(row => Build<T>(name => row.Table.Columns.Contains(name) ? row[name] : null)).ToList();

        private static IEnumerable<string> Names(Type type) => type.GetProperties().Select(p => p.Name);

        private static string Pairs(IEnumerable<string> names, string separator) => string.Join(separator, names.Select(n => n + "=@" + n));

        private static string Insert(string table, IEnumerable<string> names) => $"INSERT INTO {table} ({string.Join(",", names)}) VALUES (@{string.Join(",@", names)})";

        /// <summary>
        /// more names columns that T lacks, such as Is_Syn, whose values must then come from an
        /// args object passed with each item.
        /// </summary>
        public static string Insert<T>(string table, params string[] more) => Insert(table, Names(typeof(T)).Concat(more));

        /// <summary>
        /// The row is found by shopid and key, and the SET list also holds those two columns,
        /// writing back the values they matched on. Example: Update&lt;Trade&gt;("HisMain", "tid")
        /// rewrites every Trade column of the row with the item's shopid and tid.
        /// </summary>
        public static string Update<T>(string table, string key, params string[] more) => $"UPDATE {table} SET {Pairs(Names(typeof(T)).Concat(more), ",")} WHERE shopid=@shopid AND {key}=@{key}";

        /// <summary>
        /// Always writes to the public database, one column per property of args.
        /// </summary>
        public static long Insert(string table, object args) => Execute(Public, Insert(table, Names(args.GetType())), args);

        public static long Save(string table, object args, params string[] keys)
        {
            long rows = Execute(Public, $"UPDATE {table} SET {Pairs(Names(args.GetType()).Except(keys), ",")} WHERE {Pairs(keys, " AND ")}", args);
            return rows > 0 ? rows : Insert(table, args);
        }
    }

    /// <summary>
    /// Both lists read the News table of the public database, split by type, newest first.
    /// </summary>
    public class NewsInfo
    {
        public DataSet GetNewList() => Fill(Public, "SELECT * FROM News WHERE type=0 ORDER BY time DESC");

        public DataSet GetHelpList() => Fill(Public, "SELECT * FROM News WHERE type=1 ORDER BY time DESC");
    }

    public class ErrorRecord
    {
        public long InsertError(string message, string sqltext, DateTime time) => Insert("ErrorRecord", new { message, sqltext, time });
    }

    public class UpdateVersion
    {
        /// <summary>
        /// The subquery picks the highest id, so at most one row comes back, and none when the
        /// table is empty.
        /// </summary>
        public DataSet GetLastVersion() => Fill(Public, "SELECT * FROM Version WHERE id=(SELECT MAX(id) FROM Version)");
    }

    public class ClientUpdate
    {
        public DataSet GetLastVersion(int type) => Fill(Public, "SELECT * FROM UpdateFile WHERE type=@type AND id=(SELECT MAX(id) FROM UpdateFile WHERE type=@type)", new { type });
    }

    /// <summary>
    /// These use the caller's connection: Fill works on a closed one, but Execute needs it open,
    /// since ExecuteNonQuery throws on a closed connection.
    /// </summary>
    public class QueryInformation
    {
        public DataSet QueryTradeDetail(string tid, string oid, long shopid, SqlConnection connection) => Fill(connection, "SELECT * FROM HisChild WHERE shopid=@shopid AND tid=@tid AND oid=@oid", new { tid, oid, shopid });

        public DataSet QueryTrade(string tid, long shopid, SqlConnection connection) => Fill(connection, "SELECT * FROM HisMain WHERE shopid=@shopid AND tid=@tid", new { tid, shopid });

        public long DeleteTrade(string tid, long shopid, SqlConnection connection) => Execute(connection, "DELETE FROM HisMain WHERE shopid=@shopid AND tid=@tid", new { tid, shopid });

        public long DeleteTradeDetail(string tid, string oid, long shopid, SqlConnection connection) => Execute(connection, "DELETE FROM HisChild WHERE shopid=@shopid AND tid=@tid AND oid=@oid", new { tid, oid, shopid });

        public DataSet GetLogistics(string tid, long shopid, SqlConnection connection) => Fill(connection, "SELECT * FROM Logistics WHERE shopid=@shopid AND tid=@tid", new { tid, shopid });
    }

    /// <summary>
    /// Works on the shop database named by con; each list method runs one statement per item and
    /// returns the total rows affected.
    /// </summary>
    public class SetHisMainInformation
    {
        /// <summary>
        /// Shared by both UpdateLogic methods below: out_sid and company_code come from each
        /// Logistics item, and the row keys come from the args object.
        /// </summary>
        private const string SetShipping = "UPDATE HisMain SET out_sid=@out_sid,company_code=@company_code WHERE shopid=@shopid AND tid=@tid";

        public long GetTradingList(List<Trade> list, string con) => Each(con, Insert<Trade>("HisMain"), list);

        /// <summary>
        /// Because tid comes from args, every item writes to the same trade, and the last item's
        /// values remain.
        /// </summary>
        public long UpdateLogicSingleInfo(List<Logistics> list, long shopid, string tid, string con) => Each(con, SetShipping, list, new { shopid, tid });

        public long UpdateTradeList(List<Trade> list, string con) => Each(con, Update<Trade>("HisMain", "tid"), list);

        /// <summary>
        /// Only shopid is fixed here, so each item's own tid picks its trade.
        /// </summary>
        public long UpdateLogicImportInfo(List<Logistics> list, long shopid, string con) => Each(con, SetShipping, list, new { shopid });

        public long DeleteMainTrade(List<Trade> list, string con) => Each(con, "DELETE FROM HisMain WHERE shopid=@shopid AND tid=@tid", list);

        /// <summary>
        /// sql runs as given, with no parameters.
        /// </summary>
        public DataSet GetPrintInfo(string con, string sql) => Fill(con, sql);

        /// <summary>
        /// Returns 0 when no stored trade has that tid.
        /// </summary>
        public long UpdateTradeStatus(string con, long shopid, long tid, string status) => Execute(con, "UPDATE HisMain SET status=@status WHERE shopid=@shopid AND tid=@tid", new { shopid, tid, status });
    }

    public class SetHisChildInformation
    {
        public long GetTradeDetail(List<TradeDetail> list, string con) => Each(con, Insert<TradeDetail>("HisChild"), list);

        public long UpdateOrderList(List<TradeDetail> list, string con) => Each(con, Update<TradeDetail>("HisChild", "oid"), list);

        /// <summary>
        /// Items are matched by shopid and oid only.
        /// </summary>
        public long DeleteChildTrade(List<TradeDetail> list, string con) => Each(con, "DELETE FROM HisChild WHERE shopid=@shopid AND oid=@oid", list);

        public DataSet GetPrintChildInfo(string con, string sql) => Fill(con, sql);

        /// <summary>
        /// Sets the status of every item of the trade at once.
        /// </summary>
        public long UpdateDetailStatus(string con, long shopid, long tid, string status) => Execute(con, "UPDATE HisChild SET status=@status WHERE shopid=@shopid AND tid=@tid", new { shopid, tid, status });
    }

    public class SetLogicInformation
    {
        public long GetShipping(List<Logistics> list, string con) => Each(con, Insert<Logistics>("Logistics"), list);

        /// <summary>
        /// args fixes shopid and tid for all items, so every item updates the same Logistics rows.
        /// </summary>
        public long UpdateLogicSingleInfo(List<Logistics> list, long shopid, string tid, string con) => Each(con, Update<Logistics>("Logistics", "tid"), list, new { shopid, tid });

        public long UpdateLogicImportInfo(List<Logistics> list, long shopid, string con) => Each(con, Update<Logistics>("Logistics", "tid"), list, new { shopid });

        public long DeleteImportLogic(long shopid, long tid, string con) => Execute(con, "DELETE FROM Logistics WHERE shopid=@shopid AND tid=@tid", new { shopid, tid });
    }

    public class GetComInformation
    {
        /// <summary>
        /// Is_Syn is appended as a column and takes the same value for every row.
        /// </summary>
        public long GetList(List<Commondity> list, string con, int Is_Syn) => Each(con, Insert<Commondity>("Commondity", "Is_Syn"), list, new { Is_Syn });

        /// <summary>
        /// args overrides each item's shopid and approve_status and adds Is_Syn; rows are matched
        /// by shopid and num_iid.
        /// </summary>
        public long UpdateCommonList(List<Commondity> list, long shopid, string status, string con, int Is_Syn) => Each(con, Update<Commondity>("Commondity", "num_iid", "Is_Syn"), list, new { shopid, approve_status = status, Is_Syn });

        public long DeleteGoods(string num_iid, string con) => Execute(con, "DELETE FROM Commondity WHERE num_iid=@num_iid", new { num_iid });

        /// <summary>
        /// append is joined to the SQL as it stands; the first row's title is returned, or null
        /// when there are no rows.
        /// </summary>
        public string GetGoodTitle(string con, string append) => Fill(con, "SELECT title FROM Commondity " + append).Tables[0].Rows.Cast<DataRow>().Select(r => r[0] as string).FirstOrDefault();
    }

    public class GetPublicConnectionString
    {
        public DataSet GetConnection() => Fill(Public, "SELECT shopid,con FROM Shop");
    }

    public class SetSkuInformation
    {
        public long GetSkuList(List<Sku> list, string con, int Is_Syn) => Each(con, Insert<Sku>("Sku", "Is_Syn"), list, new { Is_Syn });

        /// <summary>
        /// Rows are matched by shopid and sku_id, with shopid taken from args.
        /// </summary>
        public long UpdateSkuList(List<Sku> list, long shopid, string con, int Is_Syn) => Each(con, Update<Sku>("Sku", "sku_id", "Is_Syn"), list, new { shopid, Is_Syn });

        public long DeleteSkuInfo(long num_iid, string con) => Execute(con, "DELETE FROM Sku WHERE num_iid=@num_iid", new { num_iid });
    }

    public class GetShopList
    {
        /// <summary>
        /// A shop belongs to the user whose username equals the shop's username.
        /// </summary>
        public List<ShopInfo> GetShopLists(long userid) => Read<ShopInfo>(Fill(Public, "SELECT Shop.* FROM Shop JOIN Users ON Users.username=Shop.username WHERE Users.userid=@userid", new { userid }));

        /// <summary>
        /// Null when no shop has that id.
        /// </summary>
        public ShopInfo GetSingleShopInfo(long shopid) => Read<ShopInfo>(Fill(Public, "SELECT * FROM Shop WHERE shopid=@shopid", new { shopid })).FirstOrDefault();

        public long UpdateShopinfo(long shopid, string username, string password, string appkey, string appsecret, string sessionkey, int allow)
            => Execute(Public, "UPDATE Shop SET username=@username,password=@password,appkey=@appkey,appsecret=@appsecret,sessionkey=@sessionkey,allow=@allow WHERE shopid=@shopid",
                new { shopid, username, password, appkey, appsecret, sessionkey, allow });

        public long InsertShopinfo(long shopid, string username, string password, string appkey, string appsecret, string sessionkey, int allow)
            => Insert("Shop", new { shopid, username, password, appkey, appsecret, sessionkey, allow });

        public long DeleteAllData(long shopid, string con)
            => Execute(con, string.Concat(new[] { "HisMain", "HisChild", "Logistics", "Commondity", "Sku" }.Select(t => $"DELETE FROM {t} WHERE shopid=@shopid;")), new { shopid });

        public long UpdateAuthorizeTime(DateTime authorize_time, long shopid) => Execute(Public, "UPDATE Shop SET authorize_time=@authorize_time WHERE shopid=@shopid", new { authorize_time, shopid });

        public long UpdateSessionKey(string sessionkey, long shopid) => Execute(Public, "UPDATE Shop SET sessionkey=@sessionkey WHERE shopid=@shopid", new { sessionkey, shopid });

        /// <summary>
        /// Keyed by shopid, company and textbox, so each text box of a company's layout has one
        /// row.
        /// </summary>
        public long UpdateLocation(string company, string textbox, int x, int y, long shopid, int height, int length, string defaultString)
            => Save("PrintLocation", new { shopid, company, textbox, x, y, height, length, defaultString }, "shopid", "company", "textbox");

        public long DeleteLocation(string company, long shopid) => Execute(Public, "DELETE FROM PrintLocation WHERE shopid=@shopid AND company=@company", new { company, shopid });

        /// <summary>
        /// Keyed by shopid alone: one sender record per shop.
        /// </summary>
        public long UpdateSendInfo(long shopid, string name, string phone, string checkname, string youzheng, string adress)
            => Save("SendInfo", new { shopid, name, phone, checkname, youzheng, adress }, "shopid");

        public DataSet GetSendInfo(long shopid) => Fill(Public, "SELECT * FROM SendInfo WHERE shopid=@shopid", new { shopid });

        public long UpdateOut_sid(long shopid, string out_sid, string company) => Save("OutSid", new { shopid, company, out_sid }, "shopid", "company");

        public DataSet GetAllPost_code(string append) => Fill(Public, "SELECT * FROM PostCode " + append);

        public long Update_ImageUrl(long shopid, string sql1, string sql2) => Execute(Public, sql1, new { shopid }) + Execute(Public, sql2, new { shopid });

        public long DeleteFromPrintInfo(string sql) => Execute(Public, sql);

        public long InsertTabIndex(long shopid, int tab_index) => Insert("TabIndex", new { shopid, tab_index });
    }

    public class UserLogin
    {
        /// <summary>
        /// The number of users with exactly this name and password.
        /// </summary>
        public int CheckUser(string username, string password) => Convert.ToInt32(Fill(Public, "SELECT COUNT(*) FROM Users WHERE username=@username AND password=@password", new { username, password }).Tables[0].Rows[0][0]);

        public DataSet GetUserInfo(string username) => Fill(Public, "SELECT * FROM Users WHERE username=@username", new { username });

        /// <summary>
        /// The login time comes from the local clock.
        /// </summary>
        public long UpdateUserLoginTime(long userid) => Execute(Public, "UPDATE Users SET login_time=@login_time WHERE userid=@userid", new { userid, login_time = DateTime.Now });

        public long UpdateShopLastServiceTime(long shopid, DateTime last_service_time) => Execute(Public, "UPDATE Shop SET last_service_time=@last_service_time WHERE shopid=@shopid", new { shopid, last_service_time });

        public long InsertActivityUser(long userid, string ip) => Insert("UserActivity", new { userid, ip, time = DateTime.Now });
    }
}
