/*
 * Groups thin business-layer wrappers. Each wrapper owns one data-access object and forwards each
 * call to it, returning that object's result as is. Wrappers over DALFactory types take
 * marketplace credentials (app key, secret, session key) and often a shop id, a start and end time
 * or a trade id, together with a list of Model objects that the caller supplies. Wrappers over DAL
 * types take lists or ids plus a connection string or an open SqlConnection, and return a long or
 * a DataSet. No wrapper keeps state beyond its data-access object, and none checks its arguments,
 * so null, empty or out-of-range input reaches the data layer exactly as given.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Model;
using DAL;

namespace BLL
{
    /// <summary>
    /// Reads list data through one NewsInfo instance that is created with the wrapper; both methods
    /// return the DataSet it gives back.
    /// </summary>
    public class NewsStore
    {
        private readonly NewsInfo news = new NewsInfo();

        public DataSet GetNewsPaple()
        {
            return news.GetNewList();
        }


        public DataSet GetHelpNew()
        {
            return news.GetHelpList();
        }
    }

    /// <summary>
    /// Forwards order-item requests to one GetHisChild instance. Both methods pass the caller's
    /// List&lt;TradeDetail&gt; reference through, so the data layer works on the same list object
    /// the caller holds.
    /// </summary>
    public class MianChildTable
    {
        private readonly DALFactory.GetHisChild child = new DALFactory.GetHisChild();

        /// <summary>
        /// Passes the credentials, the startTime and endTime pair and shopid to
        /// TradeDetailInformation, and returns its bool unchanged.
        /// </summary>
        public bool GetHisChildTable(string appKey, string appsecret, string session, DateTime startTime, DateTime endTime, long shopid, List<TradeDetail> list)
        {

            return child.TradeDetailInformation(appKey, appsecret, session, startTime, endTime, shopid, list);
        }

        /// <summary>
        /// Single-trade variant keyed by tid. Here the list comes first, matching the order of
        /// GetSingleChildTrade rather than that of GetHisChildTable.
        /// </summary>
        public bool GetChildSingleList(List<TradeDetail> list, string appKey,string appsecret,string session,long shopid,long tid)
        {
            return child.GetSingleChildTrade(list, appKey, appsecret, session, shopid, tid);
        }


    }

    /// <summary>
    /// 启动个性化服务
    /// </summary>
    public class Message
    {
        /// <summary>
        /// Message and PostMessage each hold their own CustomizeMessage and call StartMessage with
        /// the same three arguments, so either wrapper reaches the same data-layer call.
        /// </summary>
        private readonly DALFactory.CustomizeMessage message = new DALFactory.CustomizeMessage();
        public bool CustomizMessage(string appkey, string appsecret, string sessionKey)
        {
            return message.StartMessage(appkey, appsecret, sessionKey);
        }
    }

    /// <summary>
    /// 将错误信息放入错误记录表中
    /// </summary>
    public static class ErrorMessage
    {
        /// <summary>
        /// Static, so one instance is shared by every caller in the process; it is created before
        /// the first PutErrorMessage call uses it.
        /// </summary>
        private static DAL.ErrorRecord rd = new DAL.ErrorRecord();
        /// <summary>
        /// Hands the message, the SQL text and the time to InsertError and returns its long result.
        /// Nothing is caught here, so an exception from the insert reaches the caller.
        /// </summary>
        public static long PutErrorMessage(string message,string sql,DateTime time)
        {
            return rd.InsertError(message, sql,time);
        }
    }

    /// <summary>
    /// 获取用户端的最新版本
    /// </summary>
    public class UpdateVersion
    {
        private readonly DAL.UpdateVersion ver = new DAL.UpdateVersion();

        /// <summary>
        /// Takes no arguments and returns the DataSet from DAL.UpdateVersion.GetLastVersion as is.
        /// </summary>
        public DataSet GetLastVersion()
        {
            return ver.GetLastVersion();
        }
    }

    /// <summary>
    /// 获取客户端升级的文件
    /// </summary>
    public class ClientUpdate
    {
        private readonly DAL.ClientUpdate update = new DAL.ClientUpdate();
        public DataSet GetUpdate()
        {
            // Calls GetLastVersion on DAL.ClientUpdate with the fixed argument 1, so callers
            // cannot pass another value. UpdateVersion above uses a different DAL class with no
            // argument.
            return update.GetLastVersion(1);
        }
    }

    /// <summary>
    /// 获取异常订单数据
    /// </summary>
    public class CheckAll
    {
        /// <summary>
        /// Every CheckAll method takes an SqlConnection from the caller and passes it on. This
        /// class neither opens nor disposes it, so the caller owns the connection's lifetime.
        /// </summary>
        private readonly DAL.QueryInformation query = new DAL.QueryInformation();

        /// <summary>
        /// Tid and Oid are strings here, while most other classes use long ids, so a caller holding
        /// a long must convert it first.
        /// </summary>
        public DataSet FindTradDetail(string Tid, string Oid, long shopid, SqlConnection connection)
        {
            return query.QueryTradeDetail(Tid, Oid, shopid, connection);
        }

        public DataSet FindTrade(string Tid, long shopid, SqlConnection connection)
        {
            return query.QueryTrade(Tid, shopid, connection);
        }


        /// <summary>
        /// Makes only the one DeleteTrade call and returns its long. Item rows go through
        /// DeleteTradDetail, which is a separate call.
        /// </summary>
        public long DeleteTrade(String Tid, long shopid, SqlConnection connection)
        {
            return query.DeleteTrade(Tid, shopid, connection);
        }

        public long DeleteTradDetail(string Tid, string Oid, long shopid, SqlConnection connection)
        {
            return query.DeleteTradeDetail(Tid, Oid, shopid, connection);
        }


        /// <summary>
        /// Uses the same Tid and shopid keys as FindTrade and returns the DataSet from GetLogistics.
        /// </summary>
        public DataSet GetGgetLogsic(string Tid, long shopid, SqlConnection connection)
        {
            return query.GetLogistics(Tid, shopid, connection);
        }



    }

    /// <summary>
    /// 设置HisMain入库
    /// </summary>
    public class HisMainTable
    {
        /// <summary>
        /// Every method here takes the connection as the string con rather than as an open
        /// connection.
        /// </summary>
        private readonly DAL.SetHisMainInformation main = new DAL.SetHisMainInformation();
        public long SetHisMainInformation(List<Trade> list, string con)
        {
            // Passes the whole Trade list to GetTradingList in one call.
            return main.GetTradingList(list, con);
        }

        public long UpdateLogicToTradeInfo(List<Logistics> list, long shopid, string tid, string con)
        {
            // Targets one trade by the string tid. UpdateImportInfo below applies a Logistics list
            // to a shop without any tid.
            return main.UpdateLogicSingleInfo(list, shopid, tid, con);
        }

        public long UpdateTradLists(List<Trade> list, string con)
        {
            return main.UpdateTradeList(list, con);
        }

        public long UpdateImportInfo(List<Logistics> list, long shopid, string con)
        {
            return main.UpdateLogicImportInfo(list, shopid, con);
        }

        public long DeleteMainTrad(List<Trade> list, string con)
        {
            return main.DeleteMainTrade(list, con);
        }

        public DataSet GetPrintInfo(string con,string sql)
        {
            // The caller builds the SQL text. It goes to the data layer unchanged together with
            // con, and the rows come back as a DataSet.
            return main.GetPrintInfo(con, sql);
        }

        public long UpdateStatue(string con, long shopid, long tid, string statue)
        {
            // Here tid is a long, while UpdateLogicToTradeInfo takes it as a string; statue is
            // passed as text.
            return main.UpdateTradeStatus(con, shopid, tid, statue);
        }


    }

    /// <summary>
    /// 设置HisChild入库
    /// </summary>
    public class HisChildStore
    {
        /// <summary>
        /// Mirrors HisMainTable for order items: insert, update and delete by list, caller-built
        /// SQL for printing, and a status update by shopid and tid.
        /// </summary>
        private readonly DAL.SetHisChildInformation child = new DAL.SetHisChildInformation();
        public long SetHisChildInformation(List<TradeDetail> list, string con)
        {
            return child.GetTradeDetail(list, con);
        }

        public long UpdateChildList(List<TradeDetail> list, string con)
        {
            return child.UpdateOrderList(list, con);
        }

        public long DeleteChildTrade(List<TradeDetail> list,string con)
        {
            return child.DeleteChildTrade(list, con);
        }

        public DataSet GetPrintChiledInfo(string con,string sql)
        {
            // As with HisMainTable.GetPrintInfo, the sql string is built by the caller and passed
            // through unchanged.
            return child.GetPrintChildInfo(con, sql);
        }

        public long UpdateDeatilStatue(string con, long shopid, long tid, string statue)
        {
            // Only UpdateDetailStatus is called here. Header status goes through
            // HisMainTable.UpdateStatue, which is a separate call.
            return child.UpdateDetailStatus(con, shopid, tid, statue);
        }

    }

    /// <summary>
    /// 设置物流表
    /// </summary>
    public class LogicTable
    {
        private readonly DALFactory.GetLogistics log = new DALFactory.GetLogistics();
        /// <summary>
        /// IsDelivery is a string, not a bool, and reaches LogisticsInformation as given along with
        /// the time window and the caller's list.
        /// </summary>
        public bool SetLogicInformation(string appKey, string appsecret, string session, DateTime startTime, DateTime endTime, long shopid, List<Logistics> list, string IsDelivery)
        {
            return log.LogisticsInformation(appKey, appsecret, session, startTime, endTime, shopid, list, IsDelivery);
        }

        public bool GetLogicSingleInfo(List<Logistics> list, string appKey, string appsecret, string session, long shopid, long tid)
        {
            return log.GetSingleLogicTable(list, appKey, appsecret, session, shopid, tid);
        }

        public List<Logistics> GetImportData(List<string> list,long shopid,string con)
        {
            // Unlike the other LogicTable methods, this one takes a connection string and returns
            // the List<Logistics> from GetImportLogistics rather than a bool.
            return log.GetImportLogistics(list, shopid, con);
        }

        public bool SendGoods(String appKey, string appsecret, string session, long tid, string out_sid, string company_code)
        {
            // Passes the trade id, out_sid and company_code to SendGoods and returns its bool.
            return log.SendGoods(appKey, appsecret, session, tid, out_sid, company_code);
        }
    }

    /// <summary>
    /// 入库Logic表
    /// </summary>
    public class LogicStore
    {
        private readonly DAL.SetLogicInformation logic = new DAL.SetLogicInformation();
        public long SetLogicInformation(List<Logistics> list, string infoTradeString)
        {
            return logic.GetShipping(list, infoTradeString);
        }

        public long UpdateLogicSingle(List<Logistics> list, long shopid, string tid, string con)
        {
            // Same argument shape as HisMainTable.UpdateLogicToTradeInfo, but it goes to
            // DAL.SetLogicInformation instead.
            return logic.UpdateLogicSingleInfo(list, shopid, tid, con);
        }

        public long UpdateImportLogic(List<Logistics> list, long shopid, string con)
        {
            return logic.UpdateLogicImportInfo(list, shopid, con);
        }

        public long DeleteSingleGic(long shopid, long tid, string con)
        {
            // Removes by shopid and tid through DeleteImportLogic; no list is needed.
            return logic.DeleteImportLogic(shopid, tid, con);
        }
    }

    /// <summary>
    /// 解析商品表
    /// </summary>
    public class GoodsTable
    {
        private readonly DALFactory.GetGood good = new DALFactory.GetGood();
        public bool GetGoodList(string appKey, string appsecret, string session, long shopid, List<Commondity> list)
        {
            // Gathers goods for one shop with no time range, unlike the order wrappers.
            return good.CommodityInformation(appKey, appsecret, session, shopid, list);
        }

        public bool GetSingleGoods(List<Commondity> list, long shopid, long num_iid, string appKey, string appsecret, string session)
        {
            // Fetches one item by num_iid; the list comes first here, as in GetSingleSku.
            return good.GetNewSingleGood(list, shopid, num_iid, appKey, appsecret, session);
        }

    }

    //將解析之後的產品表入庫
    public class GoodsStore
    {
        private readonly DAL.GetComInformation info = new DAL.GetComInformation();
        public long SetComIformation(List<Commondity> list, string con, int Is_Syn)
        {
            return info.GetList(list, con, Is_Syn);
        }

        public long UpdateCommon(List<Commondity> list, long shopid, string statue, string con, int Is_Syn)
        {
            return info.UpdateCommonList(list, shopid, statue, con, Is_Syn);
        }

        public long DeleteGoods(long num_iid,string con)
        {
            // Turns num_iid into its decimal text before the call, so 10086 becomes "10086", and
            // DeleteGoods receives a string. SkuStore.DeleteSkuInfo, by contrast, takes the long.
            return info.DeleteGoods(num_iid.ToString(), con);
        }

        public string GetGoodTitile(string con, string append)
        {
            // Passes append through with con and returns the string from GetGoodTitle unchanged.
            return info.GetGoodTitle(con, append);
        }
    }

    public class PostMessage
    {
        private readonly DALFactory.CustomizeMessage ms = new DALFactory.CustomizeMessage();
        public bool TakeCustomizeMessage(string appkey, string appsecret, string sessionkey)
        {
            return ms.StartMessage(appkey, appsecret, sessionkey);
        }
    }

    /// <summary>
    /// 對public庫進行操作
    /// </summary>
    public class AllConnection
    {
        private readonly DAL.GetPublicConnectionString con = new DAL.GetPublicConnectionString();
        public DataSet GetConnection()
        {
            // Takes no arguments, so the data layer alone decides which source GetConnection
            // reads, and returns its DataSet.
            return con.GetConnection();
        }

    }

    /// <summary>
    /// 进行更新处理的匹配
    /// </summary>
    public class HisChildIncrementalTable
    {
        /// <summary>
        /// Offers three entry points: a call over a time window, a single-trade call by tid, and a
        /// second time-window call that goes to GetNewIncrementalChildTradingDetailInformation.
        /// Unlike MianChildTable, each one also takes con.
        /// </summary>
        private readonly DALFactory.GetHisChildIncremental childIn = new DALFactory.GetHisChildIncremental();

        public bool GetHisChildIncrementalList(string appKey, string appsecret, string session, DateTime startTime, DateTime endTime, long shopid, List<TradeDetail> list, string con)
        {
            return childIn.IncrementalTradingInformation(appKey, appsecret, session, startTime, endTime, shopid, list, con);
        }

        public bool GetHisChildSingleIncrementalList(List<TradeDetail> list, string appKey, string appsecret, string session, long shopid, long tid, string con)
        {
            return childIn.GetSingleDetailTrade(list, appKey, appsecret, session, shopid, tid, con);
        }

        public bool GetNewHisChildIncrementalList(string appKey, string appsecret, string session, DateTime startTime, DateTime endTime, long shopid, List<TradeDetail> list, string con)
        {
            return childIn.GetNewIncrementalChildTradingDetailInformation(appKey, appsecret, session, startTime, endTime, shopid, list, con);
        }

    }



    /// <summary>
    /// 获取精确差异时间
    /// </summary>
    public class NowTime
    {
        private readonly DALFactory.GetNowTime now = new DALFactory.GetNowTime();

        public DateTime GetNowTimes(string appkey, string appsecret)
        {
            // Needs only appkey and appsecret, with no session key, and returns the DateTime from
            // GetDate.
            return now.GetDate(appkey, appsecret);
        }
    }


    /// <summary>
    /// 获取SKu项并入库处理
    /// </summary>
    public class SkuTable
    {
        private readonly DALFactory.GetSku sku = new DALFactory.GetSku();
        public bool GetSkuList(string appKey, string appsecret, string session, long shopid, List<Sku> list, DateTime LastSerTime, int LastSum)
        {
            // LastSerTime and LastSum go to SkuInformation alongside the other arguments; this
            // wrapper does not read them.
            return sku.SkuInformation(appKey, appsecret, session, shopid, list, LastSerTime, LastSum);
        }

        public bool GetSingleSku(List<Sku> list, long shopid, long num_iid, string appKey, string appsecret, string session)
        {
            // Single-item variant keyed by num_iid, with the list passed first.
            return sku.GetSingleSku(list, shopid, num_iid, appKey, appsecret, session);
        }
    }

    /// <summary>
    /// 获取SKU表内容并插入
    /// </summary>
    public class SkuStore
    {
        private readonly DAL.SetSkuInformation sku = new DAL.SetSkuInformation();
        public long SetSkuInformation(List<Sku> list, string con, int Is_Syn)
        {
            return sku.GetSkuList(list, con, Is_Syn);
        }

        public long UpdateSkuList(List<Sku> list, long shopid, string con, int Is_Syn)
        {
            return sku.UpdateSkuList(list, shopid, con, Is_Syn);
        }

        public long DeleteSkuInfo(long num_iid, string con)
        {
            // Passes num_iid as a long, unlike GoodsStore.DeleteGoods, which converts it to text.
            return sku.DeleteSkuInfo(num_iid, con);
        }
    }

    /// <summary>
    /// 解析订单增值服务进行入库
    /// </summary>
    public class HisMainIncrementalTable
    {
        private readonly DALFactory.GetNewHisMainIncremental mainIn = new DALFactory.GetNewHisMainIncremental();
        public bool GetHisMainIncrementalList(string appKey, string appsecret, string session, DateTime startTime, DateTime endTime, long shopid, List<Trade> list, string con)
        {
            // Passes the time window, shopid, the caller's Trade list and con to
            // IncrementalTradingDetailInformation and returns its bool.
            return mainIn.IncrementalTradingDetailInformation(appKey, appsecret, session, startTime, endTime, shopid, list, con);
        }

        public bool GetHisChilSingleIncremental(List<Trade> list, string appKey, string appsecret, string session, long shopid, long tid, string con)
        {
            // Takes a List<Trade> and forwards to UpdateSingleTrade for one tid, together with
            // con.
            return mainIn.UpdateSingleTrade(list, appKey, appsecret, session, shopid, tid, con);
        }

        public bool GetNewHisChilSingleIncremental(string appKey,string appsecret,string session,DateTime startTime,DateTime endTime,long shopid,List<Model.Trade> trad_list,string con)
        {
            // Same arguments as GetHisMainIncrementalList, but it goes to
            // GetNewIncrementalTradingDetailInformation.
            return mainIn.GetNewIncrementalTradingDetailInformation(appKey, appsecret, session, startTime, endTime, shopid, trad_list, con);
        }

    }

    /// <summary>
    /// 获取淘宝店铺列表
    /// </summary>
    public class GetShoplist
    {
        private readonly DAL.GetShopList shop = new DAL.GetShopList();
        public List<ShopInfo> GetShopList(long userid)
        {
            // Returns the List<ShopInfo> built by GetShopLists for the given user id.
            return shop.GetShopLists(userid);
        }

        public ShopInfo GetSingleShopInfo(long shopid)
        {
            return shop.GetSingleShopInfo(shopid);
        }



        //更新店铺简短信息
        public long UpdateShopInfo(long shopid, string username, string password, string appkey, string appsecret, string sessionkey, int allow)
        {
            // Takes the same seven arguments as InsertShopInfo. This wrapper does not check
            // whether the shop already exists, so the caller must choose between update and
            // insert.
            return shop.UpdateShopinfo(shopid, username, password, appkey, appsecret, sessionkey, allow);
        }

        public long InsertShopInfo(long shopid, string username, string password, string appkey, string appsecret, string sessionkey, int allow)
        {
            return shop.InsertShopinfo(shopid, username, password, appkey, appsecret, sessionkey, allow);
        }

        /// <summary>
        /// 删除授权期间之外所有数据
        /// </summary>
        public long DeleteAllNoneShop(long shopid, string con)
        {
            // Takes con along with shopid, while most other GetShoplist methods take no
            // connection.
            return shop.DeleteAllData(shopid, con);
        }

        /// <summary>
        /// 更新授权时候的时间直
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public long UpdateAuthorizeTime(DateTime dt, long shopid)
        {
            // Passes dt before shopid, so the order here is the reverse of the shopid-first
            // methods around it.
            return shop.UpdateAuthorizeTime(dt, shopid);
        }

        public long UpdateSessionKey(string session, long shopid)
        {
            return shop.UpdateSessionKey(session, shopid);
        }


        /// <summary>
        /// 更新位置信息处理
        /// </summary>
        /// <returns></returns>
        public long UpdateLocation(string company, string textbox, int x, int y, long shopid, int height, int length, string defaultString)
        {
            // Passes x, y, height and length as ints straight through. DeleteLocation below takes
            // the same company and shopid pair.
            return shop.UpdateLocation(company, textbox, x, y, shopid, height, length, defaultString);
        }

        public long DeleteLocation(string company, long shopid)
        {
            return shop.DeleteLocation(company, shopid);
        }


        /// <summary>
        /// 更新地址信息
        /// </summary>
        public long UpdateSendInfo(long shopid, string name, string phone, string checkname, string youzheng, string adress)
        {
            // Passes the six text and id arguments to UpdateSendInfo; GetSendInfo reads the same
            // shop by shopid.
            return shop.UpdateSendInfo(shopid, name, phone, checkname, youzheng, adress);
        }
        public DataSet GetSendInfo(long shopid)
        {
            return shop.GetSendInfo(shopid);
        }

        /// <summary>
        /// 更新out_sid
        /// </summary>
        public long Update_OutSid(long shopid, string out_sid, string company)
        {
            // Passes out_sid and company for one shop to UpdateOut_sid.
            return shop.UpdateOut_sid(shopid, out_sid, company);
        }


        /// <summary>
        /// 获取所有快递公司代码
        /// </summary>
        public DataSet GetAllData(String append)
        {
            // Passes append through to GetAllPost_code unchanged and returns the DataSet.
            return shop.GetAllPost_code(append);
        }


        /// <summary>
        /// 用于更新De图片信息
        /// </summary>
        public long UpdateImage_all(long shopid, string sql1, string sql2)
        {
            // sql1 and sql2 are text built by the caller and passed with shopid to
            // Update_ImageUrl.
            return shop.Update_ImageUrl(shopid, sql1, sql2);
        }

        public long DeleteFromPrintInfo(string sql)
        {
            // Runs whatever sql the caller gives through DeleteFromPrintInfo; no shop id is added
            // here.
            return shop.DeleteFromPrintInfo(sql);
        }

        public long InsertTabIndex(long shopid, int index)
        {
            return shop.InsertTabIndex(shopid, index);
        }
    }

    /// <summary>
    /// 进行登录操作
    /// </summary>
    public class UserInfoDemo
    {
        private readonly DAL.UserLogin log = new DAL.UserLogin();

        public int CheckUser(string username, string password)
        {
            // Returns the int from CheckUser, whereas the other UserInfoDemo methods return a
            // DataSet or a long.
            return log.CheckUser(username, password);
        }

        public DataSet GetUserInfo(string username)
        {
            return log.GetUserInfo(username);
        }

        public long UpdateLoginTime(long userid)
        {
            return log.UpdateUserLoginTime(userid);
        }

        public long UpdateLastServiceTime(long shopid, DateTime dt)
        {
            // Sits in the login wrapper but updates by shopid rather than by userid.
            return log.UpdateShopLastServiceTime(shopid, dt);
        }

        public long InsertLogin(long userid, string ip)
        {
            // Records userid and the ip text through InsertActivityUser and returns its long.
            return log.InsertActivityUser(userid, ip);
        }
    }

    /// <summary>
    /// 获取主信息表
    /// </summary>
    public class MainTable
    {
        private readonly DALFactory.GetHisMain his = new DALFactory.GetHisMain();
        public bool GetHisMainList(string appKey, string appsecret, string session, DateTime startTime, DateTime endTime, long shopid, List<Trade> list, string con)
        {
            // Handles trade headers for a time window and takes con, while GetSingleTrade below
            // does not.
            return his.TradingInformation(appKey, appsecret, session, startTime, endTime, shopid, list, con);
        }

        public bool GetSingleTrade(List<Trade> list, string appKey, string appsecret, string session, long shopid, long tid)
        {
            // Single-trade variant keyed by tid, with the caller's list passed first.
            return his.GetSingleTrade(list, appKey, appsecret, session, shopid, tid);
        }

    }
}
