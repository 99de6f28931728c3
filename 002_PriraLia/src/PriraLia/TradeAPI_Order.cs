/*
 * Fills the user and account fields of a prepared futures/options or stock order from the login
 * state and publishes it. Order picks MB230 when OrgWebID is set and MB200 otherwise. Both take
 * the ID and certificate from the main login for the is_first account and from the account itself
 * for any other. A Publish result of 0 maps to ORDER_SUCCESS and any other value to UNKNOWN_ERROR.
 */
using System;
using VelneNo;

namespace PriraLia
{
    public partial class TradeAPI : MomClient
    {
        /// <summary>
        /// 期貨/選擇權下單: 補齊使用者與帳號欄位後送出 MB200 (有原網單編號時為 MB230)
        /// </summary>
        public ORDER_RETURN_CODE Order(OrderObject order)
        {
            Account acc = order.account;
            // A missing account returns CK004 here but RESULT_FAID_NO_ACCOUNT in Order_Stock.
            if (acc == null)
                return ORDER_RETURN_CODE.CK004;

            string id = acc.is_first ? _login_id : acc.login_id;
            string cert = acc.is_first ? certNo : acc.ca_cert_no;
            MomBase mb;
            string topic;
            if (!string.IsNullOrEmpty(order.OrgWebID))
            {
                MB230 mb230 = order.mb230;
                mb230.UserNo = UserNo;
                mb230.IP = IP;
                mb230.Source = _source_id;
                mb230.ID = id;
                // MB230 gets "" for a null certificate, while MB200 below receives the value as it
                // is.
                mb230.CertNo = cert ?? "";
                mb230.BranchID = acc.branch_code.Trim();
                mb230.AcNo = acc.account_id;
                mb230.AcNoFlag = ' ';
                mb230.SubAcNo = acc.subaccount_id.Trim();
                // A null sequence number is replaced by "", and any value the caller set is kept.
                mb230.SeqNo = mb230.SeqNo ?? "";
                mb230.OrgWebID = order.OrgWebID;
                // Only 'Y' calls SetForSpeedyAlternative; any other value leaves the message as
                // built.
                if (order.speedyAccount == 'Y')
                    mb230.SetForSpeedyAlternative();
                mb = mb230;
                topic = mb230.Topic;
            }
            else
            {
                MB200 mb200 = order.mb200;
                mb200.user_no = UserNo;
                mb200.ip = IP;
                mb200.source = _source_id;
                mb200.id = id;
                mb200.cert_no = cert;
                mb200.branch_id = acc.branch_code.Trim();
                mb200.acno = acc.account_id;
                mb200.acno_flag = ' ';
                mb200.sub_acno = acc.subaccount_id.Trim();
                mb200.seq_no = mb200.seq_no ?? "";
                if (order.speedyAccount == 'Y')
                    mb200.SetForSpeedyAlternative();
                mb = mb200;
                topic = mb200.topic;
            }

            sbyte res = Publish(topic, mb.dataType, mb.toBytes());
            Log(string.Format("[T]期權下單 res:{0} log:{1}", res, mb.toLog()));
            return res == 0 ? ORDER_RETURN_CODE.ORDER_SUCCESS : ORDER_RETURN_CODE.UNKNOWN_ERROR;
        }

        /// <summary>
        /// 證券下單: 補齊使用者與帳號欄位後送出 MB400
        /// </summary>
        public ORDER_RETURN_CODE Order_Stock(OrderObject_Stock order)
        {
            Account acc = order.account;
            if (acc == null)
                return ORDER_RETURN_CODE.RESULT_FAID_NO_ACCOUNT;

            MB400 mb = order.mb400;
            mb.UserNo = UserNo;
            mb.IP = IP;
            mb.Source = _source_id;
            mb.ID = acc.is_first ? _login_id : acc.login_id;
            mb.CertNo = (acc.is_first ? certNo : acc.ca_cert_no) ?? "";
            mb.BranchID = acc.branch_code.Trim();
            mb.AccountNo = acc.account_id;
            // The subaccount is right-padded with spaces to at least seven characters, e.g. "01"
            // becomes "01" followed by five spaces; longer values are kept whole.
            mb.SubAccountNo = acc.subaccount_id.PadRight(7);
            // Null SalesNo and UserDef become "", so neither is null when the message is
            // serialized.
            mb.SalesNo = mb.SalesNo ?? "";
            mb.UserDef = mb.UserDef ?? "";

            sbyte res = Publish(mb.Topic, mb.dataType, mb.toBytes());
            Log(string.Format("[T]證券下單 res:{0} log:{1}", res, mb.toLog()));
            return res == 0 ? ORDER_RETURN_CODE.ORDER_SUCCESS : ORDER_RETURN_CODE.UNKNOWN_ERROR;
        }
    }
}
