/*
 * Builds, serializes and publishes account queries: position sums, cover details, foreign-futures
 * trade records, stock inventory, statements and realized profit. It also runs the login dialog
 * and lists the loaded products. Each query checks its inputs and requires the key made by joining
 * the trimmed broker id, account and subaccount to exist in accounts. It then fills an MB message,
 * converts it with toBytes and sends it through Publish, mapping a zero result to ORDER_SUCCESS
 * and anything else to UNKNOWN_ERROR. Multi-packet queries also register a MultiPacketQueryResult
 * in the shared MultiPacketContents under the message's user-def value, locking that collection on
 * every add or remove.
 */
using System;
using VelneNo;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Collections.Generic;

namespace PriraLia
{
    public partial class TradeAPI : MomClient
    {
        #region 委託相關
        //VIP部位彙總查詢(特殊需求查詢優先權調高)
        public ORDER_RETURN_CODE RetrieveFVIPPositionSumEx(string brokerId, string account, string subaccount)
        {
            // The lookup key is the plain concatenation of the three trimmed parts with no
            // separator. For example, broker "01", account "234" and subaccount "5" give "012345".
            // Every query here builds its key the same way, so inputs split differently but
            // joining to the same text reach the same account, and a null argument throws on Trim.
            string accountKey = brokerId.Trim() + account.Trim() + subaccount.Trim();
            if (this.accounts.ContainsKey(accountKey))
            {
                Account acct = this.accounts[accountKey];

                // Only accounts flagged is_WLT == 'Y' may run this query. Any other value,
                // including a blank, returns RC_ERR_NO_PRIVILIGE before any message is built.
                if (acct.is_WLT != 'Y')
                {
                    this.LogAndPrompt("[T](RetrieveFVIPPositionSumEx)查無權限:" + accountKey, MESSAGE_TYPE.SYSTEM);
                    return ORDER_RETURN_CODE.RC_ERR_NO_PRIVILIGE;
                }

                MB321 mb = new MB321();

                mb.user_no = this.UserNo;
                mb.branch_code = brokerId.Trim();
                mb.comp_code = acct.comp_code.Trim();
                mb.account = account.Trim();
                mb.subaccount = subaccount.Trim();
                // GetRetrieveQueueIdx supplies the user_def value, and the same value later
                // becomes the key of this request's MultiPacketContents entry.
                mb.user_def = this.GetRetrieveQueueIdx("MB321");

                byte[] message;
                message = mb.toBytes();

                sbyte success = this.Publish(mb.topic, mb.dataType, message);

                // Here the pending entry is registered only after Publish returns zero, so a
                // failed send leaves nothing in MultiPacketContents. The later cover-detail
                // queries instead register first and remove the entry on failure.
                if (success == 0)
                {
                    // The new entry starts with no packets counted (CurrentNo and TotalNo zero),
                    // no data, and the current QueueUpdateTick. Its DataType 321 equals the
                    // request number.
                    MultiPacketQueryResult packet = new MultiPacketQueryResult();
                    packet.CurrentNo = 0;
                    packet.DataType = 321;
                    packet.MBdata = null;
                    packet.TotalNo = 0;
                    packet.UpdateTick = this.QueueUpdateTick;
                    packet.UserDef = mb.user_def;

                    // MultiPacketContents is shared by several query methods, so every add or
                    // remove in this file happens under a lock on that object.
                    lock (this.MultiPacketContents)
                    {
                        this.MultiPacketContents.Add(packet.UserDef, packet);
                    }
                }

                // This line is logged at DEBUG level whether or not Publish succeeded, so a failed
                // send still produces it before UNKNOWN_ERROR is returned.
                this.LogAndPrompt("[T]VIP部位彙總查詢(M):" + mb.toLog(), MESSAGE_TYPE.DEBUG);
                return success == 0 ? ORDER_RETURN_CODE.ORDER_SUCCESS : ORDER_RETURN_CODE.UNKNOWN_ERROR;
            }
            else
            {
                // An unknown account is logged as a SYSTEM message and reported as
                // ORDER_ERR_NO_SUBACCT.
                this.LogAndPrompt("[T](RetrieveFVIPPositionSumEx)查無帳號:" + accountKey, MESSAGE_TYPE.SYSTEM);
                return ORDER_RETURN_CODE.ORDER_ERR_NO_SUBACCT;
            }
        }


        //外期部位彙總查詢
        public ORDER_RETURN_CODE RetrieveFFPositionSumEx(string brokerId, string account, string subaccount, string exchange, string department = "")
        {
            // Follows the same flow as the VIP query, but gated on foreign-trading permission. The
            // key is rebuilt from the trimmed inputs at each use.
            if (this.accounts.ContainsKey(brokerId.Trim() + account.Trim() + subaccount.Trim()))
            {
                Account acct = this.accounts[brokerId.Trim() + account.Trim() + subaccount.Trim()];

                // An account without is_foreign == 'Y' is logged and reported as
                // ORDER_ERR_NO_SUBACCT, the same code as a missing account, so the return value
                // alone does not tell the two cases apart.
                if (acct.is_foreign != 'Y')
                {
                    this.LogAndPrompt("[T](Order)查無權限:[" + brokerId.Trim() + account.Trim() + subaccount.Trim() + "]", MESSAGE_TYPE.SYSTEM);
                    return ORDER_RETURN_CODE.ORDER_ERR_NO_SUBACCT;
                }

                MB512 mb = new MB512();

                mb.UserNo = this.UserNo;
                mb.BranchCode = brokerId.Trim();
                mb.Account = account.Trim();
                // Department is filled only when the account has a non-blank subaccount_id;
                // otherwise it keeps whatever MB512 starts with.
                if (!String.IsNullOrWhiteSpace(acct.subaccount_id))
                {
                    // A blank department argument falls back to the first four characters of
                    // comp_code, so "ABCDEFG" yields "ABCD". comp_code must then have at least
                    // four characters, or Substring throws ArgumentOutOfRangeException. A supplied
                    // department is sent untrimmed.
                    mb.Department = String.IsNullOrWhiteSpace(department) ? acct.comp_code.Substring(0, 4) : department;
                }
                mb.SubAccount = subaccount.Trim();
                mb.Exchange = exchange.Trim();
                // The "MB512" queue index supplies UserDef, which also keys the pending entry
                // registered below.
                mb.UserDef = this.GetRetrieveQueueIdx("MB512");
                
                byte[] message;
                message = mb.toBytes();

                sbyte success = this.Publish(mb.topic, mb.dataType, message);

                // Registration follows a successful Publish, with DataType 512 equal to the
                // request number.
                if (success == 0)
                {
                    MultiPacketQueryResult packet = new MultiPacketQueryResult();
                    packet.CurrentNo = 0;
                    packet.DataType = 512;
                    packet.MBdata = null;
                    packet.TotalNo = 0;
                    packet.UpdateTick = this.QueueUpdateTick;
                    packet.UserDef = mb.UserDef;

                    lock (this.MultiPacketContents)
                    {
                        this.MultiPacketContents.Add(packet.UserDef, packet);
                    }
                }

                // Uses Log rather than LogAndPrompt, so nothing is prompted. A missing account in
                // the else branch returns without any log at all.
                this.Log("[T]外期部位彙總查詢(M):" + mb.toLog());

                return success == 0 ? ORDER_RETURN_CODE.ORDER_SUCCESS : ORDER_RETURN_CODE.UNKNOWN_ERROR;
            }
            else
            {
                return ORDER_RETURN_CODE.ORDER_ERR_NO_SUBACCT;
            }
        }
        #endregion

        #region 查詢相關
        
        //客戶平倉明細查詢
        public ORDER_RETURN_CODE RetrieveCoverDetail(string brokerId, string account, string subaccount, char qtye, string startdate, string enddate, string orderno, string user_def = "")
        {
            if (this.accounts.ContainsKey(brokerId.Trim() + account.Trim() + subaccount.Trim()))
            {
                // For query type 'T', the date range is cleared to empty strings whatever the
                // caller passed. Other types send startdate and enddate unchanged and unchecked.
                if (qtye == 'T')
                {
                    startdate = "";
                    enddate = "";
                }

                Account acct = this.accounts[brokerId.Trim() + account.Trim() + subaccount.Trim()];

                MB304 mb = new MB304();

                mb.User_no = this.UserNo;
                mb.Branch_code = brokerId.Trim();
                mb.Account = account.Trim();
                mb.Qtype = qtye;
                mb.StartDate = startdate;
                mb.EndDate = enddate;
                // orderno and user_def go out untrimmed and unvalidated. user_def comes from the
                // caller rather than GetRetrieveQueueIdx, and no MultiPacketContents entry is made
                // for this request.
                mb.OrderNo = orderno;
                mb.User_def = user_def;
                
                byte[] message;
                message = mb.toBytes();

                sbyte success = this.Publish(mb.Topic, mb.dataType, message);

                this.Log("[T]客戶平倉明細查詢:" + mb.toLog());

                return success == 0 ? ORDER_RETURN_CODE.ORDER_SUCCESS : ORDER_RETURN_CODE.UNKNOWN_ERROR;
            }
            else
            {
                return ORDER_RETURN_CODE.ORDER_ERR_NO_SUBACCT;
            }
        }
        /// <summary>
        /// Picks one of two cover queries by type. '1' or '2' sends MB228 and registers DataType
        /// 229; every other value, including the default ' ', sends MB313 and registers DataType
        /// 314. Both branches register before Publish and remove the entry if Publish fails.
        /// </summary>
        public ORDER_RETURN_CODE RetrieveCoverDetailEx(string brokerId, string account, string subaccount, char type = ' ')
        {
            if (this.accounts.ContainsKey(brokerId.Trim() + account.Trim() + subaccount.Trim()))
            {
                Account acct = this.accounts[brokerId.Trim() + account.Trim() + subaccount.Trim()];
                
                string custgroup = "";
                // A subaccount longer than six characters after trimming is cut to the six
                // characters starting at index 1 of the untrimmed string, and the account's
                // trimmed comp_code becomes custgroup. For example, "A123456" becomes TraderNo
                // "123456". Shorter subaccounts go out untrimmed with an empty custgroup, and the
                // lookup above always used the full subaccount.
                if (!String.IsNullOrWhiteSpace(subaccount) && subaccount.Trim().Length > 6)
                {
                    subaccount = subaccount.Substring(1, 6);
                    custgroup = acct.comp_code.Trim();
                }
                if (type == '1' || type == '2')
                {
                    // 平倉 228
                    MB228 mb = new MB228();

                    mb.User_no = this.UserNo;
                    // The branch code is the _branch field prepended to the trimmed broker id,
                    // unlike the position queries, which send the broker id alone.
                    mb.Branch_code = _branch + brokerId.Trim();
                    mb.Account = account.Trim();
                    mb.CustGroup = custgroup;
                    mb.TraderNo = subaccount;
                    // The "MB228" queue index becomes both User_def and the entry key that the
                    // failure path below removes.
                    mb.User_def = this.GetRetrieveQueueIdx("MB228");

                    byte[] message;
                    message = mb.toBytes();
                                       
                    sbyte success = 0; // 先登記多包查詢再送出: 回覆可能早於登記
                    // success was just set to zero, so this block always runs and the entry exists
                    // before Publish is called.
                    if (success == 0)
                    {
                        MultiPacketQueryResult packet = new MultiPacketQueryResult();
                        packet.CurrentNo = 0;
                        // The entry records 229, one above the request number 228, unlike the
                        // position queries, where the two numbers match.
                        packet.DataType = 229;
                        packet.MBdata = null;
                        packet.TotalNo = 0;
                        packet.UpdateTick = this.QueueUpdateTick; 
                        packet.UserDef = mb.User_def;
                        lock (this.MultiPacketContents)
                        {
                            this.MultiPacketContents.Add(packet.UserDef, packet);
                        }
                    }
                    // Publish overwrites success. A non-zero result removes the entry just added,
                    // so no pending entry remains for a request that failed to publish.
                    success = this.Publish(mb.Topic, mb.dataType, message);
                    if (success != 0)
                        lock (this.MultiPacketContents) this.MultiPacketContents.Remove(mb.User_def);
                    // The log line is written whether or not Publish succeeded.
                    this.Log("[T]平倉228彙總查詢(M):" + mb.toLog());
                    return success == 0 ? ORDER_RETURN_CODE.ORDER_SUCCESS : ORDER_RETURN_CODE.UNKNOWN_ERROR;
                }
                else
                {
                    //平倉 313
                    MB313 mb = new MB313();

                    mb.User_no = this.UserNo;
                    mb.Branch_code = _branch + brokerId.Trim();
                    mb.Account = account.Trim();
                    mb.CustGroup = custgroup;
                    mb.TraderNo = subaccount;
                    mb.User_def = this.GetRetrieveQueueIdx("MB313");

                    byte[] message;
                    message = mb.toBytes();

                    sbyte success = 0; // 先登記多包查詢再送出: 回覆可能早於登記
                    if (success == 0)
                    {
                        MultiPacketQueryResult packet = new MultiPacketQueryResult();
                        packet.CurrentNo = 0;
                        // The recorded DataType 314 is again one above the request number 313.
                        packet.DataType = 314;
                        packet.MBdata = null;
                        packet.TotalNo = 0;
                        packet.UpdateTick = this.QueueUpdateTick;
                        packet.UserDef = mb.User_def;

                        lock (this.MultiPacketContents)
                        {
                            this.MultiPacketContents.Add(packet.UserDef, packet);
                        }
                    }
                    // Same rollback as the 228 branch: on a non-zero Publish result, the entry is
                    // removed under the lock.
                    success = this.Publish(mb.Topic, mb.dataType, message);
                    if (success != 0)
                        lock (this.MultiPacketContents) this.MultiPacketContents.Remove(mb.User_def);
                    this.Log("[T]平倉313明細查詢(M):" + mb.toLog());

                    return success == 0 ? ORDER_RETURN_CODE.ORDER_SUCCESS : ORDER_RETURN_CODE.UNKNOWN_ERROR;
                }
            }
            else
            {
                return ORDER_RETURN_CODE.ORDER_ERR_NO_SUBACCT;
            }
        }
        /// <summary>
        /// Historical form of the MB313 cover query. It uses the same subaccount shortening and
        /// _branch prefix, adds a date range, and registers DataType 326 before Publish, removing
        /// it again if Publish fails.
        /// </summary>
        public ORDER_RETURN_CODE RetrieveCoverDetailHistoryEx(string brokerId, string account, string subaccount, int dateStart, int dateEnd)
        {
            // Dates are eight-digit integers, checked only by the length of their decimal text:
            // 12345678 passes and 1234567 fails. The check runs before the account lookup, so bad
            // dates return ORDER_ERR_INTPUT even for an unknown account.
            if (dateStart.ToString().Length != 8 || dateEnd.ToString().Length != 8)
            {
                this.LogAndPrompt(String.Format("[T]客戶歷史平倉明細查詢: 日期格式錯誤({0})({1})", dateStart, dateEnd), MESSAGE_TYPE.SYSTEM);
                return ORDER_RETURN_CODE.ORDER_ERR_INTPUT;
            }

            if (this.accounts.ContainsKey(brokerId.Trim() + account.Trim() + subaccount.Trim()))
            {
                Account acct = this.accounts[brokerId.Trim() + account.Trim() + subaccount.Trim()];

                MB325 mb = new MB325();

                string custgroup = "";
                // Same shortening as RetrieveCoverDetailEx: a trimmed subaccount longer than six
                // characters becomes the six characters from index 1, with comp_code as custgroup.
                if (!String.IsNullOrWhiteSpace(subaccount) && subaccount.Trim().Length > 6)
                {
                    subaccount = subaccount.Substring(1, 6);
                    custgroup = acct.comp_code.Trim();
                }
                mb.UserNo = this.UserNo;
                mb.BranchCode = _branch + brokerId.Trim();
                mb.Account = account.Trim();
                mb.CustGroup = custgroup;
                mb.TraderNo = subaccount;
                // The validated integers are sent as their decimal text, so the same eight
                // characters that passed the check go out unchanged.
                mb.DateStart = dateStart.ToString();
                mb.DateEnd = dateEnd.ToString();
                mb.UserDef = this.GetRetrieveQueueIdx("MB325");

                byte[] message;
                message = mb.toBytes();

                sbyte success = 0; // 先登記多包查詢再送出: 回覆可能早於登記
                if (success == 0)
                {
                    MultiPacketQueryResult packet = new MultiPacketQueryResult();
                    packet.CurrentNo = 0;
                    packet.DataType = 326;
                    packet.MBdata = null;
                    packet.TotalNo = 0;
                    packet.UpdateTick = this.QueueUpdateTick;
                    packet.UserDef = mb.UserDef;

                    lock (this.MultiPacketContents)
                    {
                        this.MultiPacketContents.Add(packet.UserDef, packet);
                    }
                }
                success = this.Publish(mb.Topic, mb.dataType, message);
                if (success != 0)
                    lock (this.MultiPacketContents) this.MultiPacketContents.Remove(mb.UserDef);

                this.Log("[T]客戶歷史平倉明細查詢(M):" + mb.toLog());
                return success == 0 ? ORDER_RETURN_CODE.ORDER_SUCCESS : ORDER_RETURN_CODE.UNKNOWN_ERROR;
            }
            else
            {
                return ORDER_RETURN_CODE.ORDER_ERR_NO_SUBACCT;
            }
        }

        //外期平倉明細查詢
        public ORDER_RETURN_CODE RetrieveFFCoverDetailEx(string brokerId, string account, string subaccount, string exchange, int dateStart, int dateEnd, string department = "")
        {
            // No date-length check applies here, only the is_foreign permission check shared with
            // RetrieveFFPositionSumEx.
            if (this.accounts.ContainsKey(brokerId.Trim() + account.Trim() + subaccount.Trim()))
            {
                Account acct = this.accounts[brokerId.Trim() + account.Trim() + subaccount.Trim()];

                if (acct.is_foreign != 'Y')
                {
                    this.LogAndPrompt("[T](Order)查無權限:[" + brokerId.Trim() + account.Trim() + subaccount.Trim() + "]", MESSAGE_TYPE.SYSTEM);
                    return ORDER_RETURN_CODE.ORDER_ERR_NO_SUBACCT;
                }

                MB516 mb = new MB516();

                mb.UserNo = this.UserNo;
                mb.BranchCode = brokerId.Trim();
                mb.Account = account.Trim();
                // The department rule matches RetrieveFFPositionSumEx: it is set only when
                // subaccount_id is non-blank and defaults to the first four characters of
                // comp_code.
                if (!String.IsNullOrWhiteSpace(acct.subaccount_id))
                {
                    mb.Department = String.IsNullOrWhiteSpace(department) ? acct.comp_code.Substring(0, 4) : department;
                }
                mb.SubAccount = subaccount.Trim();
                mb.Exchange = exchange.Trim();
                // A zero or negative date is sent as a single space instead of digits, so a
                // dateStart of 0 gives " ". Positive values are sent as decimal text with no
                // length check.
                mb.StartDate = dateStart <= 0 ? " " : dateStart.ToString();
                mb.EndDate = dateEnd <= 0 ? " " : dateEnd.ToString();
                mb.UserDef = this.GetRetrieveQueueIdx("MB516");
                                
                byte[] message;
                message = mb.toBytes();

                sbyte success = 0; // 先登記多包查詢再送出: 回覆可能早於登記

                if (success == 0)
                {
                    MultiPacketQueryResult packet = new MultiPacketQueryResult();
                    packet.CurrentNo = 0;
                    // The entry records 517, one above the request number 516, and is registered
                    // before Publish.
                    packet.DataType = 517;
                    packet.MBdata = null;
                    packet.TotalNo = 0;
                    packet.UpdateTick = this.QueueUpdateTick;
                    packet.UserDef = mb.UserDef;

                    lock (this.MultiPacketContents)
                    {
                        this.MultiPacketContents.Add(packet.UserDef, packet);
                    }
                }
                // Unlike RetrieveFFPositionSumEx, which registers only after success, this query
                // registers first and rolls the entry back when Publish returns non-zero.
                success = this.Publish(mb.topic, mb.dataType, message);
                if (success != 0)
                    lock (this.MultiPacketContents) this.MultiPacketContents.Remove(mb.UserDef);

                this.Log("[T]外期平倉明細查詢(M):" + mb.toLog());

                return success == 0 ? ORDER_RETURN_CODE.ORDER_SUCCESS : ORDER_RETURN_CODE.UNKNOWN_ERROR;
            }
            else
            {
                return ORDER_RETURN_CODE.ORDER_ERR_NO_SUBACCT;
            }
        }

        //外期交易紀錄彙總查詢
        public ORDER_RETURN_CODE RetrieveOutFutureOrderHis(string brokerId, string account, string subaccount, string dep, char qtype, string dateStart, string dateEnd, char FunCode, string user_def = "")
        {
            // Only 'T' and 'H' are accepted as query types. This validation happens before any
            // account lookup.
            if (qtype != 'T' && qtype != 'H')
            {
                this.LogAndPrompt(String.Format("[T]外期交易紀錄彙總查詢: 查詢格式錯誤限定 T or F ({0})", qtype.ToString()), MESSAGE_TYPE.SYSTEM);
                return ORDER_RETURN_CODE.ORDER_ERR_INTPUT;
            }

            // Type 'T' replaces both dates with today's local date formatted yyyyMMdd, discarding
            // the caller's values. For 'H' the caller's strings are used and must not be null,
            // since Length is read next.
            if (qtype == 'T')
            {
                DateTime date = DateTime.Now;
                dateStart = date.ToString("yyyyMMdd");
                dateEnd = date.ToString("yyyyMMdd");
            }

            // Both dates must be exactly eight characters long. Their content is not checked, so
            // any eight-character string passes.
            if (dateStart.Length != 8 || dateEnd.Length != 8)
            {

                this.LogAndPrompt(String.Format("[T]外期交易紀錄彙總查詢: 日期格式錯誤({0})({1})", dateStart, dateEnd), MESSAGE_TYPE.SYSTEM);
                return ORDER_RETURN_CODE.ORDER_ERR_INTPUT;
            }   

            // A missing account returns ORDER_ERR_NO_SUBACCT without logging. MB518 is filled only
            // from caller arguments and UserNo, so no Account object is read.
            if (!this.accounts.ContainsKey(brokerId.Trim() + account.Trim() + subaccount.Trim()))
            {
                return ORDER_RETURN_CODE.ORDER_ERR_NO_SUBACCT;
            }

            MB518 mb = new MB518();

            mb.BranchCode = brokerId.Trim();
            mb.Account = account.Trim();
            // A null or blank dep becomes an empty string, and a non-blank one is sent untrimmed.
            mb.Dep = String.IsNullOrWhiteSpace(dep) ? "" : dep;
            mb.SubAccount = subaccount.Trim();
            mb.Type = qtype;
            mb.StartDate = dateStart;
            mb.EndDate = dateEnd;
            mb.FunCode = FunCode;
            // The caller's user_def, not a GetRetrieveQueueIdx value, is the key the failure path
            // below removes. With the default empty string, every such call uses the same key.
            mb.UserDef = user_def;
            mb.UserNo = this.UserNo;
            
            byte[] message;
            message = mb.toBytes();

            // Registration goes through AddMultiPacketQuery with the message's own dataType,
            // rather than building the entry inline as the methods above do.
            this.AddMultiPacketQuery(mb.dataType, mb.UserDef); // 先登記多包查詢再送出: 回覆可能早於登記
            sbyte success = this.Publish(mb.Topic, mb.dataType, message);
            if (success != 0)
            {
                lock (this.MultiPacketContents) this.MultiPacketContents.Remove(mb.UserDef);
            }

            this.Log("[T]外期交易紀錄彙總查詢:" + mb.toLog());

            return success == 0 ? ORDER_RETURN_CODE.ORDER_SUCCESS : ORDER_RETURN_CODE.UNKNOWN_ERROR;
        }


        //外期交易紀錄明細查詢
        public ORDER_RETURN_CODE RetrieveOutFutureDetail(string brokerId, string account, string subaccount, string dep, string tradeDate, string orderNo, string seqNo, string user_def = "")
        {
            // tradeDate is checked by its trimmed length but sent untrimmed, so " 12345678 "
            // passes and goes out with its spaces. A null tradeDate throws here.
            if (tradeDate.Trim().Length != 8)
            {
                this.LogAndPrompt(String.Format("[T]外期交易紀錄明細查詢: 日期格式錯誤({0})", tradeDate), MESSAGE_TYPE.SYSTEM);
                return ORDER_RETURN_CODE.ORDER_ERR_INTPUT;
            }

            // orderNo must contain a non-whitespace character. seqNo is not checked at all.
            if (String.IsNullOrWhiteSpace(orderNo))
            {
                this.LogAndPrompt(String.Format("[T]外期交易紀錄明細查詢: 委託書號格式錯誤({0})", orderNo), MESSAGE_TYPE.SYSTEM);
                return ORDER_RETURN_CODE.ORDER_ERR_INTPUT;
            }

            if (!this.accounts.ContainsKey(brokerId.Trim() + account.Trim() + subaccount.Trim()))
            {
                return ORDER_RETURN_CODE.ORDER_ERR_NO_SUBACCT;
            }

            MB520 mb = new MB520();

            mb.BranchCode = brokerId.Trim();
            mb.Account = account.Trim();
            mb.Dep = String.IsNullOrWhiteSpace(dep) ? "" : dep;
            mb.SubAccount = subaccount.Trim();
            mb.TradeDate = tradeDate;
            mb.OrderNo = orderNo;
            mb.SeqNo = seqNo;
            mb.UserDef = user_def;
            mb.UserNo = this.UserNo;

            byte[] message;
            message = mb.toBytes();

            // Sent as a single request with the caller's user_def and no MultiPacketContents
            // registration.
            sbyte success = this.Publish(mb.Topic, mb.dataType, message);

            this.Log("[T]外期交易紀錄明細查詢:" + mb.toLog());

            return success == 0 ? ORDER_RETURN_CODE.ORDER_SUCCESS : ORDER_RETURN_CODE.UNKNOWN_ERROR;
        }

        #endregion

        #region 商品清單
        /// <summary>
        /// Returns 0 when already logged in, or once a login attempt has been started. Returns -1
        /// when the dialog is not confirmed with OK, and -2 when automatic reconnection finds no
        /// remembered ID or password. Both paths pass branch, password, account and customer group
        /// to LoginTrade.
        /// </summary>
        public int ShowLogin(bool isAuto = false)
        {
            if (LoginOK)
                return 0;

            // The dialog is created even in auto mode, so its text boxes can supply the remembered
            // ID and password without being shown.
            CSAPILoginForm dlg = new CSAPILoginForm();            
            Log("[T]建立登入視窗...");

            if (isAuto)
            {
                if (dlg.pMTBoxLoginID.Text.Trim() != "" && dlg.pMTBoxPassword.Text.Trim() != "")
                {
                    string loginAccount = dlg.pMTBoxLoginID.Text.Trim();
                    string account;
                    string branch;

                    string custGroup = "";
                    // The login ID format is account[_group]@branch. "abc_xy@001" gives account
                    // "abc", custGroup "xy" and branch "001". An ID without '@' is taken entirely
                    // as the branch, with an empty account.
                    if (loginAccount.IndexOf('@') >= 0)
                    {
                        account = loginAccount.Substring(0, loginAccount.IndexOf('@')).Trim();
                        branch = loginAccount.Substring(loginAccount.IndexOf('@') + 1).Trim();
                        // Only an underscore after the first character splits the group off,
                        // because IndexOf must be greater than zero. "_xy@001" therefore keeps
                        // account "_xy" and an empty group.
                        if (account.IndexOf('_') > 0)
                        {
                            custGroup = account.Substring(account.IndexOf('_') + 1).Trim();
                            account = account.Substring(0, account.IndexOf('_')).Trim();
                        }
                    }
                    else
                    {
                        account = "";
                        branch = loginAccount;
                    }

                    // Returns 0 right after calling LoginTrade, whatever that call does.
                    LoginTrade(branch, dlg.pMTBoxPassword.Text.Trim(), account, custGroup);
                    return 0;
                }
                else
                {
                    Log("[T]未勾選記憶登入項目，無法自動重連...");
                    return -2;
                }
            }

            // Manual mode blocks on the modal dialog; any result other than OK returns -1.
            DialogResult drShowLoginDlg = dlg.ShowDialog();
            if (drShowLoginDlg == DialogResult.OK)
            {
                string loginBranch = "";
                string loginAccount = "";
                string loginCustGroup = "";
                // An OK with a blank ID or password skips LoginTrade but still returns 0.
                if (dlg.pMTBoxLoginID.Text.Trim() != "" && dlg.pMTBoxPassword.Text.Trim() != "")
                {

                    string loginId = dlg.pMTBoxLoginID.Text.Trim();
                    if (loginId.IndexOf('@') >= 0)
                    {
                        loginAccount = loginId.Substring(0, loginId.IndexOf('@')).Trim();
                        loginBranch = loginId.Substring(loginId.IndexOf('@') + 1).Trim();

                        if (loginAccount.IndexOf('_') > 0)
                        {
                            loginCustGroup = loginAccount.Substring(loginAccount.IndexOf('_') + 1).Trim();
                            loginAccount = loginAccount.Substring(0, loginAccount.IndexOf('_')).Trim();
                        }
                    }
                    else
                    {
                        // Without '@', the whole ID is the branch and account and group stay
                        // empty, the same as in the auto path.
                        loginBranch = loginId;
                    }
                    LoginTrade(loginBranch, dlg.pMTBoxPassword.Text.Trim(), loginAccount, loginCustGroup);
                }
                return 0;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// 投資商品之商品基本檔資料
        /// </summary>
        /// <returns>商品基本檔</returns>
        public List<string> GetProductBaseList()
        {
            try
            {
                // Returns null rather than an empty list when neither product table has entries,
                // or when anything throws while reading them.
                if (this.fut_products.Count > 0 || this.opt_products.Count > 0)
                {
                    List<String> Result = new List<String>();

                    // The loops run to KindCount while the guard uses Count. They add one
                    // "kind_id,name" entry per product kind, futures kinds first, then options
                    // kinds.
                    for (int i = 0; i < this.fut_products.KindCount; i++)
                    {
                        PRODUCT_KIND_DETAIL k = this.fut_products.ProductKindDetail(i);

                        Result.Add(k.kind_id + "," + k.name);
                    }
                    for (int i = 0; i < this.opt_products.KindCount; i++)
                    {
                        PRODUCT_KIND_DETAIL k = this.opt_products.ProductKindDetail(i);

                        Result.Add(k.kind_id + "," + k.name);
                    }

                    return Result;
                }
                return null;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// 取得近月商品清單
        /// </summary>
        /// <param name="mkt">市場</param>
        /// <returns></returns>
        public List<String> GetHotProducts(MARKET mkt = MARKET.ALL)
        {
            try
            {
                // Uses the same null rule as GetProductBaseList: null when both tables are empty
                // or on any exception.
                if (this.fut_products.Count > 0 || this.opt_products.Count > 0)
                {
                    List<String> Result = new List<String>();

                    // MARKET.ALL reads both tables, FUT only futures and OPT only options. Any
                    // other market value yields an empty list when products are loaded.
                    if (mkt == MARKET.ALL || mkt == MARKET.FUT)
                    {
                        for (int i = 0; i < this.fut_products.Count; i++)
                        {
                            PRODUCT_DETAIL k = this.fut_products.ProductDetail(i);

                            // Only IsHot entries are listed, as "ProdID,Name" with the first six
                            // characters of EndDate's text appended directly to the name; EndDate
                            // 12345678 adds "123456". An EndDate whose text is shorter than six
                            // characters throws, and the catch then turns the whole result into
                            // null.
                            if (k.IsHot)
                                Result.Add(k.ProdID + "," + k.Name + Convert.ToString(k.EndDate).Substring(0, 6));
                        }
                    }
                    if (mkt == MARKET.ALL || mkt == MARKET.OPT)
                    {
                        for (int i = 0; i < this.opt_products.Count; i++)
                        {
                            PRODUCT_DETAIL k = this.opt_products.ProductDetail(i);

                            if (k.IsHot)
                                Result.Add(k.ProdID + "," + k.Name + Convert.ToString(k.EndDate).Substring(0, 6));
                        }
                    }
                    return Result;
                }
                return null;
            }
            catch
            {
                return null;
            }        

        }
        #endregion

        #region 股票查詢
        //即時庫存查詢
        public ORDER_RETURN_CODE RetrievePositionStock(string brokerId, string account, string subaccount, string user_def = "")
        {
            // The stock queries from here on share one shape. The account must exist, fields are
            // copied trimmed except user_def, and the message is published once with no
            // multi-packet registration.
            if (this.accounts.ContainsKey(brokerId.Trim() + account.Trim() + subaccount.Trim()))
            {
                Account acct = this.accounts[brokerId.Trim() + account.Trim() + subaccount.Trim()];

                MB410 mb = new MB410();

                mb.UserNo = this.UserNo;
                mb.BranchCode = brokerId.Trim();
                mb.Account = account.Trim();
                mb.SubAccount = subaccount.Trim();
                // user_def is passed through from the caller untrimmed and defaults to an empty
                // string.
                mb.UserDef = user_def;

                byte[] message;
                message = mb.toBytes();

                sbyte success = this.Publish(mb.topic, mb.dataType, message);

                this.Log("[T]即時庫存查詢:" + mb.toLog());

                return success == 0 ? ORDER_RETURN_CODE.ORDER_SUCCESS : ORDER_RETURN_CODE.UNKNOWN_ERROR;
            }
            else
            {
                return ORDER_RETURN_CODE.ORDER_ERR_NO_SUBACCT;
            }
        }

        //對帳單查詢
        public ORDER_RETURN_CODE RetrieveBalanceStock(string brokerId, string account, string subaccount, string user_def = "")
        {
            // Same flow as RetrievePositionStock, differing only in the MB412 message and its log
            // text.
            if (this.accounts.ContainsKey(brokerId.Trim() + account.Trim() + subaccount.Trim()))
            {
                Account acct = this.accounts[brokerId.Trim() + account.Trim() + subaccount.Trim()];

                MB412 mb = new MB412();

                mb.UserNo = this.UserNo;
                mb.BranchCode = brokerId.Trim();
                mb.Account = account.Trim();
                mb.SubAccount = subaccount.Trim();
                mb.UserDef = user_def;

                byte[] message;
                message = mb.toBytes();

                sbyte success = this.Publish(mb.topic, mb.dataType, message);

                this.Log("[T]對帳單查詢:" + mb.toLog());

                return success == 0 ? ORDER_RETURN_CODE.ORDER_SUCCESS : ORDER_RETURN_CODE.UNKNOWN_ERROR;
            }
            else
            {
                return ORDER_RETURN_CODE.ORDER_ERR_NO_SUBACCT;
            }
        }

        //證券庫存查詢
        public ORDER_RETURN_CODE RetrieveMB416(string brokerId, string account, string subaccount, string user_def = "")
        {
            // Same flow again, with MB416 as the message type.
            if (this.accounts.ContainsKey(brokerId.Trim() + account.Trim() + subaccount.Trim()))
            {
                Account acct = this.accounts[brokerId.Trim() + account.Trim() + subaccount.Trim()];

                MB416 mb = new MB416();

                mb.UserNo = this.UserNo;
                mb.BranchCode = brokerId.Trim();
                mb.Account = account.Trim();
                mb.SubAccount = subaccount.Trim();
                mb.UserDef = user_def;

                byte[] message;
                message = mb.toBytes();

                sbyte success = this.Publish(mb.topic, mb.dataType, message);

                this.Log("[T]證券庫存查詢:" + mb.toLog());

                return success == 0 ? ORDER_RETURN_CODE.ORDER_SUCCESS : ORDER_RETURN_CODE.UNKNOWN_ERROR;
            }
            else
            {
                return ORDER_RETURN_CODE.ORDER_ERR_NO_SUBACCT;
            }
        }

        //證券全額交割股查詢
        public ORDER_RETURN_CODE RetrieveMB418(string brokerId, string account, string subaccount, string user_def = "")
        {
            // The account must exist, but MB418 receives only UserNo and user_def. Broker, account
            // and subaccount serve only for the lookup.
            if (this.accounts.ContainsKey(brokerId.Trim() + account.Trim() + subaccount.Trim()))
            {
                Account acct = this.accounts[brokerId.Trim() + account.Trim() + subaccount.Trim()];

                MB418 mb = new MB418();

                mb.UserNo = this.UserNo;
                mb.UserDef = user_def;

                byte[] message;
                message = mb.toBytes();

                sbyte success = this.Publish(mb.topic, mb.dataType, message);

                this.Log("[T]證券全額交割股查詢:" + mb.toLog());

                return success == 0 ? ORDER_RETURN_CODE.ORDER_SUCCESS : ORDER_RETURN_CODE.UNKNOWN_ERROR;
            }
            else
            {
                return ORDER_RETURN_CODE.ORDER_ERR_NO_SUBACCT;
            }
        }

        //證券歷史淨收付
        public ORDER_RETURN_CODE RetrieveMB420(string brokerId, string account, string subaccount, int dateStart, int dateEnd, string user_def = "")
        {
            // Same eight-character length check as the cover history query, run before the account
            // lookup. For example, 1234567 is rejected with ORDER_ERR_INTPUT.
            if (dateStart.ToString().Length != 8 || dateEnd.ToString().Length != 8)
            {
                this.LogAndPrompt(String.Format("[T]證券歷史淨收付查詢: 日期格式錯誤({0})({1})", dateStart, dateEnd), MESSAGE_TYPE.SYSTEM);
                return ORDER_RETURN_CODE.ORDER_ERR_INTPUT;
            }

            if (this.accounts.ContainsKey(brokerId.Trim() + account.Trim() + subaccount.Trim()))
            {
                Account acct = this.accounts[brokerId.Trim() + account.Trim() + subaccount.Trim()];

                MB420 mb = new MB420();

                mb.UserNo = this.UserNo;
                mb.BranchCode = brokerId.Trim();
                mb.Account = account.Trim();
                mb.SubAccount = subaccount.Trim();
                // The validated integers are sent as their decimal text.
                mb.DateStart = dateStart.ToString();
                mb.DateEnd = dateEnd.ToString();
                mb.UserDef = user_def;


                byte[] message;
                message = mb.toBytes();

                sbyte success = this.Publish(mb.topic, mb.dataType, message);

                this.Log("[T]證券歷史淨收付查詢:" + mb.toLog());

                return success == 0 ? ORDER_RETURN_CODE.ORDER_SUCCESS : ORDER_RETURN_CODE.UNKNOWN_ERROR;
            }
            else
            {
                return ORDER_RETURN_CODE.ORDER_ERR_NO_SUBACCT;
            }
        }

        // 證券對帳單查詢
        public ORDER_RETURN_CODE RetrieveMB422(string brokerId, string account, string subaccount, int dateStart, int dateEnd, string commodity, char bs, string user_def = "")
        {

            // Checks run in this order: dates, commodity, buy/sell flag, then account. The first
            // failing check decides the return code.
            if (dateStart.ToString().Length != 8 || dateEnd.ToString().Length != 8)
            {
                this.LogAndPrompt(String.Format("[T]證券對帳單查詢: 日期格式錯誤({0})({1})", dateStart, dateEnd), MESSAGE_TYPE.SYSTEM);
                return ORDER_RETURN_CODE.ORDER_ERR_INTPUT;
            }

            // commodity may be at most six characters, and an empty string is allowed. Longer
            // codes return ORDER_ERR_PRODUCT, and a null commodity throws on Length.
            if (commodity.Length > 6)
            {
                this.LogAndPrompt(String.Format("[T]證券對帳單查詢: 商品代碼格式錯誤({0})", commodity), MESSAGE_TYPE.SYSTEM);
                return ORDER_RETURN_CODE.ORDER_ERR_PRODUCT;
            }

            // bs must be '0', '1' or '2'; any other character is logged and returns
            // ORDER_ERR_INTPUT.
            switch (bs)
            {
                case '0':
                case '1':
                case '2':
                    break;
                default:
                    this.LogAndPrompt(String.Format("[T]證券對帳單查詢: 買賣別格式錯誤({0})", bs), MESSAGE_TYPE.SYSTEM);
                    return ORDER_RETURN_CODE.ORDER_ERR_INTPUT;
            }

            if (this.accounts.ContainsKey(brokerId.Trim() + account.Trim() + subaccount.Trim()))
            {
                Account acct = this.accounts[brokerId.Trim() + account.Trim() + subaccount.Trim()];

                MB422 mb = new MB422();

                mb.UserNo = this.UserNo;
                mb.BranchCode = brokerId.Trim();
                mb.Account = account.Trim();
                mb.SubAccount = subaccount.Trim();
                mb.DateStart = dateStart.ToString();
                mb.DateEnd = dateEnd.ToString();
                // commodity is sent untrimmed, so padding spaces count toward the six-character
                // limit above.
                mb.Commodity = commodity;
                mb.BS = bs;
                mb.UserDef = user_def;

                byte[] message;
                message = mb.toBytes();

                sbyte success = this.Publish(mb.topic, mb.dataType, message);

                this.Log("[T]證券對帳單查詢:" + mb.toLog());

                return success == 0 ? ORDER_RETURN_CODE.ORDER_SUCCESS : ORDER_RETURN_CODE.UNKNOWN_ERROR;
            }
            else
            {
                return ORDER_RETURN_CODE.ORDER_ERR_NO_SUBACCT;
            }
        }

        // 證券已實現損益查詢
        public ORDER_RETURN_CODE RetrieveMB424(string brokerId, string account, string subaccount, int dateStart, int dateEnd, string commodity, char orderType, string user_def = "")
        {
            // Same date and commodity checks as RetrieveMB422, again run before the account
            // lookup.
            if (dateStart.ToString().Length != 8 || dateEnd.ToString().Length != 8)
            {
                this.LogAndPrompt(String.Format("[T]證券已實現損益查詢: 日期格式錯誤({0})({1})", dateStart, dateEnd), MESSAGE_TYPE.SYSTEM);
                return ORDER_RETURN_CODE.ORDER_ERR_INTPUT;
            }

            if (commodity.Length > 6)
            {
                this.LogAndPrompt(String.Format("[T]證券已實現損益查詢: 商品代碼格式錯誤({0})", commodity), MESSAGE_TYPE.SYSTEM);
                return ORDER_RETURN_CODE.ORDER_ERR_PRODUCT;
            }

            // orderType must be 'A' or a digit from '0' to '4'; anything else returns
            // ORDER_ERR_INTPUT.
            switch (orderType)
            {
                case 'A':
                case '0':
                case '1':
                case '2':
                case '3':
                case '4':
                    break;
                default:
                    this.LogAndPrompt(String.Format("[T]證券已實現損益查詢: 委託別格式錯誤({0})", orderType), MESSAGE_TYPE.SYSTEM);
                    return ORDER_RETURN_CODE.ORDER_ERR_INTPUT;
            }

            if (this.accounts.ContainsKey(brokerId.Trim() + account.Trim() + subaccount.Trim()))
            {
                Account acct = this.accounts[brokerId.Trim() + account.Trim() + subaccount.Trim()];

                MB424 mb = new MB424();

                mb.UserNo = this.UserNo;
                mb.BranchCode = brokerId.Trim();
                mb.Account = account.Trim();
                mb.SubAccount = subaccount.Trim();
                mb.DateStart = dateStart.ToString();
                mb.DateEnd = dateEnd.ToString();
                mb.Commodity = commodity;
                mb.OrderType = orderType;
                mb.UserDef = user_def;

                byte[] message;
                message = mb.toBytes();

                // Published once with the caller's user_def and no MultiPacketContents
                // registration, like the other stock queries.
                sbyte success = this.Publish(mb.topic, mb.dataType, message);

                this.Log("[T]證券已實現損益查詢:" + mb.toLog());

                return success == 0 ? ORDER_RETURN_CODE.ORDER_SUCCESS : ORDER_RETURN_CODE.UNKNOWN_ERROR;
            }
            else
            {
                return ORDER_RETURN_CODE.ORDER_ERR_NO_SUBACCT;
            }
        }

        #endregion
    }
}
