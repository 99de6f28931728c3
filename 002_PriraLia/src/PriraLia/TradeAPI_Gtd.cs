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
            string actNumber = order.BranchID.Trim() + order.AccountNo.Trim() + order.SubAccountNo.Trim();
            if (!accounts.ContainsKey(actNumber))
            {
                Log("[T](Order_GTD)查無帳號:" + actNumber);
                return ORDER_RETURN_CODE.RESULT_FAID_NO_ACCOUNT;
            }

            Account acc = accounts[actNumber];
            order.UserNo = UserNo;
            order.IP = IP;
            order.Source = _source_id;
            order.ID = acc.is_first ? _login_id : acc.login_id;

            MB601 mb = new MB601(order, startDate, endDate);
            sbyte res = Publish(mb.Topic, mb.dataType, mb.toBytes());
            Log(string.Format("[T]外期長效單下單 res:{0} log:{1}", res, mb.toLog()));
            return res == 0 ? ORDER_RETURN_CODE.ORDER_SUCCESS : ORDER_RETURN_CODE.UNKNOWN_ERROR;
        }
    }
}
