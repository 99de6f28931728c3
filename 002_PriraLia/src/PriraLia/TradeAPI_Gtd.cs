/*
 * Sends overseas-futures GTD orders and the queries around them. Each public method looks up the
 * account by broker, account and subaccount, fills user and account fields from the login state,
 * and publishes one message. The two list queries go through PublishMultiPacketQuery, which
 * registers the reply type and user-def before sending. A Publish result of 0 maps to
 * ORDER_SUCCESS and any other value to UNKNOWN_ERROR.
 */
using System;
using VelneNo;

namespace PriraLia
{
    public partial class TradeAPI : MomClient
    {
        /// <summary>
        /// 外期長效單(GTD)下單: 以外期委託 MB500 的內容補齊使用者欄位後送出 MB601, 回覆 MB602
        /// </summary>
        /// <param name="order">外期委託 (分公司、帳號、部門、子帳號、商品、價量等)</param>
        /// <param name="startDate">生效起日 yyyyMMdd</param>
        /// <param name="endDate">生效迄日 yyyyMMdd</param>
        /// <returns>VelneNo.ORDER_RETURN_CODE==0成功</returns>
        public ORDER_RETURN_CODE Order_GTD(MB500 order, string startDate, string endDate)
        {
            // The key is the three trimmed parts joined with no separator, e.g. "F001" + "1234567"
            // + "" gives "F0011234567"; it must match the key under which the account was stored
            // in accounts.
            string actNumber = order.BranchID.Trim() + order.AccountNo.Trim() + order.SubAccountNo.Trim();
            if (!accounts.ContainsKey(actNumber))
            {
                // Unlike the query methods below, a missing account here is only logged, raises no
                // status event, and reports RESULT_FAID_NO_ACCOUNT.
                Log("[T](Order_GTD)查無帳號:" + actNumber);
                return ORDER_RETURN_CODE.RESULT_FAID_NO_ACCOUNT;
            }

            Account acc = accounts[actNumber];
            order.UserNo = UserNo;
            order.IP = IP;
            order.Source = _source_id;
            // The account marked is_first sends the main login ID; any other account sends the ID
            // it logged in with.
            order.ID = acc.is_first ? _login_id : acc.login_id;

            MB601 mb = new MB601(order, startDate, endDate);
            sbyte res = Publish(mb.Topic, mb.dataType, mb.toBytes());
            Log(string.Format("[T]外期長效單下單 res:{0} log:{1}", res, mb.toLog()));
            return res == 0 ? ORDER_RETURN_CODE.ORDER_SUCCESS : ORDER_RETURN_CODE.UNKNOWN_ERROR;
        }

        /// <summary>
        /// 外期長效單(GTD)查詢: 送出 MB603, 回覆 MB604 (分包)
        /// </summary>
        /// <param name="brokerId">分公司</param>
        /// <param name="account">帳號</param>
        /// <param name="subaccount">子帳號</param>
        /// <param name="type">查詢類別</param>
        /// <param name="startDate">起日 yyyyMMdd</param>
        /// <param name="endDate">迄日 yyyyMMdd</param>
        /// <param name="department">部門 (專版時才需放入, 預設為帳號的公司別前4碼)</param>
        /// <returns>VelneNo.ORDER_RETURN_CODE==0成功</returns>
        public ORDER_RETURN_CODE RetrieveMB603(string brokerId, string account, string subaccount, char type, string startDate, string endDate, string department = "")
        {
            string actNumber = brokerId.Trim() + account.Trim() + subaccount.Trim();
            if (!accounts.ContainsKey(actNumber))
            {
                // A missing account raises a SYSTEM status message and returns
                // ORDER_ERR_NO_SUBACCT.
                LogAndPrompt("[T](RetrieveMB603)查無帳號:" + actNumber, MESSAGE_TYPE.SYSTEM);
                return ORDER_RETURN_CODE.ORDER_ERR_NO_SUBACCT;
            }

            Account acc = accounts[actNumber];
            // GetRetrieveQueueIdx supplies the last constructor argument from the query name; the
            // resulting mb.UserDef is the key under which the reply is registered.
            MB603 mb = new MB603(UserNo, acc.branch_code, acc.account_id, GetDepartment(acc, department), acc.subaccount_id,
                type, startDate, endDate, GetRetrieveQueueIdx("MB603"));
            // Reply type 604 is registered together with mb.UserDef before the request is
            // published.
            sbyte res = PublishMultiPacketQuery(mb.Topic, mb, 604, mb.UserDef);
            Log(string.Format("[T]外期長效單查詢 res:{0} log:{1}", res, mb.toLog()));
            return res == 0 ? ORDER_RETURN_CODE.ORDER_SUCCESS : ORDER_RETURN_CODE.UNKNOWN_ERROR;
        }

        /// <summary>
        /// 外期長效單(GTD)設為失效: 送出 MB605 (以 MB604 的 SeqKey、委託日、商品指定長效單), 回覆 MB606
        /// </summary>
        /// <param name="brokerId">分公司</param>
        /// <param name="account">帳號</param>
        /// <param name="subaccount">子帳號</param>
        /// <param name="seqKey">長效單序號 (MB604Detail.SeqKey)</param>
        /// <param name="date">委託日 yyyyMMdd (MB604Detail.OrderDate)</param>
        /// <param name="commodity">商品 (MB604Detail.Commodity)</param>
        /// <param name="user_def">自訂欄位</param>
        /// <param name="department">部門 (專版時才需放入, 預設為帳號的公司別前4碼)</param>
        /// <returns>VelneNo.ORDER_RETURN_CODE==0成功</returns>
        public ORDER_RETURN_CODE RetrieveMB605(string brokerId, string account, string subaccount, string seqKey, string date, string commodity, string user_def = "", string department = "")
        {
            string actNumber = brokerId.Trim() + account.Trim() + subaccount.Trim();
            if (!accounts.ContainsKey(actNumber))
            {
                LogAndPrompt("[T](RetrieveMB605)查無帳號:" + actNumber, MESSAGE_TYPE.SYSTEM);
                return ORDER_RETURN_CODE.ORDER_ERR_NO_SUBACCT;
            }

            Account acc = accounts[actNumber];
            MB605 mb = new MB605(UserNo, acc.branch_code, acc.account_id, GetDepartment(acc, department), acc.subaccount_id,
                seqKey, date, commodity, user_def);
            // Sent with a plain Publish, so nothing is registered in MultiPacketContents for the
            // MB606 reply.
            sbyte res = Publish(mb.Topic, mb.dataType, mb.toBytes());
            Log(string.Format("[T]外期長效單失效 res:{0} log:{1}", res, mb.toLog()));
            return res == 0 ? ORDER_RETURN_CODE.ORDER_SUCCESS : ORDER_RETURN_CODE.UNKNOWN_ERROR;
        }

        /// <summary>
        /// 外期雲端觸價單查詢: 送出 MB531, 回覆 MB532 (分包)
        /// </summary>
        /// <param name="brokerId">分公司</param>
        /// <param name="account">帳號</param>
        /// <param name="subaccount">子帳號</param>
        /// <param name="type">查詢類別</param>
        /// <param name="startDate">起日 yyyyMMdd</param>
        /// <param name="endDate">迄日 yyyyMMdd</param>
        /// <param name="department">部門 (專版時才需放入, 預設為帳號的公司別前4碼)</param>
        /// <returns>VelneNo.ORDER_RETURN_CODE==0成功</returns>
        public ORDER_RETURN_CODE RetrieveMB531(string brokerId, string account, string subaccount, char type, string startDate, string endDate, string department = "")
        {
            string actNumber = brokerId.Trim() + account.Trim() + subaccount.Trim();
            if (!accounts.ContainsKey(actNumber))
            {
                LogAndPrompt("[T](RetrieveMB531)查無帳號:" + actNumber, MESSAGE_TYPE.SYSTEM);
                return ORDER_RETURN_CODE.ORDER_ERR_NO_SUBACCT;
            }

            Account acc = accounts[actNumber];
            MB531 mb = new MB531(UserNo, acc.branch_code, acc.account_id, GetDepartment(acc, department), acc.subaccount_id,
                type, startDate, endDate, GetRetrieveQueueIdx("MB531"));
            // Same flow as RetrieveMB603, with reply type 532 registered for the touch-price order
            // list.
            sbyte res = PublishMultiPacketQuery(mb.Topic, mb, 532, mb.UserDef);
            Log(string.Format("[T]外期雲端觸價單查詢 res:{0} log:{1}", res, mb.toLog()));
            return res == 0 ? ORDER_RETURN_CODE.ORDER_SUCCESS : ORDER_RETURN_CODE.UNKNOWN_ERROR;
        }

        /// <summary>部門: 有子帳號時為指定值或帳號的公司別前4碼, 否則空白</summary>
        private static string GetDepartment(Account acc, string department)
        {
            // Without a subaccount the department is always empty, even when one was passed in.
            if (String.IsNullOrWhiteSpace(acc.subaccount_id)) return string.Empty;
            // Otherwise a blank argument falls back to the first four characters of comp_code,
            // e.g. "12345678" gives "1234"; comp_code must then have at least four characters or
            // Substring throws.
            return String.IsNullOrWhiteSpace(department) ? acc.comp_code.Substring(0, 4) : department;
        }

        /// <summary>多包查詢: 先登記再送出 (回覆可能早於 Publish 返回), 送出失敗即取消登記</summary>
        private sbyte PublishMultiPacketQuery(string topic, MomBase mb, int replyType, string userDef)
        {
            AddMultiPacketQuery(replyType, userDef);
            sbyte res = Publish(topic, mb.dataType, mb.toBytes());
            if (res != 0)
            {
                // The lock is taken on the dictionary object itself, and the entry is removed by
                // userDef, the same key that was passed to AddMultiPacketQuery.
                lock (MultiPacketContents)
                {
                    MultiPacketContents.Remove(userDef);
                }
            }
            return res;
        }
    }
}
