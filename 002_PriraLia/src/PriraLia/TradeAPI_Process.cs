/*
 * Turns raw server messages into parsed objects and events for the trading client: connection
 * pushes, login replies, system notices, bank, remit and GTD query replies, and several replies
 * that arrive split over many packets. Login replies fill the shared accounts dictionary, keyed by
 * branch, account and subaccount, and set the account-type flags and subscription topics on each
 * account; order entry looks accounts up in that same dictionary, so a login must succeed before
 * Order can find anything. The multi-packet handlers share MultiPacketContents: a packet whose
 * UserDef has no entry there is ignored. Otherwise packets are merged into that entry until its
 * current count reaches its total count; the merged object is then raised through
 * OnTradeAPIRcvData and the entry is removed. Failures are reported through Log and LogAndPrompt
 * with bracketed message codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using VelneNo;

namespace PriraLia
{
    public partial class TradeAPI : MomClient
    {
        /// <summary>
        /// Handles status pushes from the base client. The early return on a missing
        /// OnTradeAPIStatus handler comes before the switch, so without a handler the connect-time
        /// subscriptions are not made and _loginOK is not cleared on disconnect.
        /// </summary>
        private void OnPushClientStatus(object sender, MESSAGE_TYPE status, byte[] msg)
        {
            if (OnTradeAPIStatus == null) return;
            switch (status)
            {
                #region Connect successful
                case MESSAGE_TYPE.CONNECT_SUCCESS:
                    // Subscribes to the per-user topic, with UserNo zero-padded to five digits
                    // (UserNo 42 gives "UN00042"), and to the shared notice topic.
                    Subscribe($"UN{UserNo:00000}", false);
                    Subscribe("NoticeT", false);
                    break;
                #endregion
                #region Disconnect
                case MESSAGE_TYPE.CONNECT_FAIL:
                    // Clearing the flag makes ProcessLoginTwoWay treat the next login reply as a
                    // primary login rather than an extra-account login.
                    _loginOK = false;
                    OnTradeAPIStatus((TradeAPI)sender, status, "[T0001]已斷線!");
                    break;
                #endregion
            }

            // A null payload is reported with the connection-success text, whatever status came
            // with it.
            if (msg == null)
            {
                Log("[T0000]連線成功!");
                OnTradeAPIStatus((TradeAPI)sender, status, "[T0000]連線成功!");
            }
            else
            {
                // With a payload, the log text depends on the status: heartbeats report clock
                // offset, and everything else reports the payload text.
                string sMsg = string.Empty;
                // ServerTime() is divided by 1,000,000 and added as milliseconds to unixBaseTime,
                // so it is read as nanoseconds (5,000,000,000 gives 5,000 ms). The logged span is
                // the local clock minus that server time.
                if (status == MESSAGE_TYPE.HEARTBEAT)
                    sMsg = "[T]svr:Heartbeat! " + (DateTime.Now - unixBaseTime.AddMilliseconds(ServerTime() / 1000000UL)).ToString();
                else
                    sMsg = "[T]svr:" + Encoding.Default.GetString(msg, 0, msg.Length) + "(UTF8)" + Encoding.UTF8.GetString(msg, 0, msg.Length);
                // The non-heartbeat text decodes the same bytes twice, once with the system
                // default encoding and once as UTF-8, so the log shows whichever reading is
                // correct.
                Log(sMsg);
                // CONNECT_FAIL was already reported with the disconnect text in the switch, so its
                // payload text is only logged, not raised a second time.
                if (status != MESSAGE_TYPE.CONNECT_FAIL)
                    OnTradeAPIStatus((TradeAPI)sender, status, sMsg);
            }
        }

        /// <summary>
        /// Handles every login reply. While LoginOK is false, a reply is the primary login: it
        /// rebuilds accounts and stores the reply in user_accounts. Once LoginOK is true, each
        /// further reply is an extra-account login that is appended to extra_accounts and merged
        /// into the same accounts dictionary. Both paths run the certificate and birthday check
        /// before reporting success and starting report recovery, subscriptions and product
        /// download.
        /// </summary>
        private void ProcessLoginTwoWay(byte[] body)
        {
            int iCode;

            if (!LoginOK)
            {
                // Utils.get_code reads the result code from the body; 0 means success, and any
                // other value is parsed as an MBError and reported.
                iCode = Utils.get_code(body);

                if (iCode == 0)
                {
                    // A new dictionary replaces any accounts from an earlier session, so a fresh
                    // primary login starts with no stale entries.
                    accounts = new Dictionary<string, Account>();
                    user_accounts = new MB125(body);
                    _server_flag = user_accounts.server_flag;

                    Log("ProcessLoginTwoWay:" + user_accounts.toLog());

                    // Login type 'C' turns on all three account flags and skips the per-account
                    // loop. Accounts therefore stays empty for such a login, and Order reports
                    // CK004 for every account it is given.
                    if (user_accounts.login_type == 'C')
                    {
                        _hasFutureAccount = true;
                        _hasStockAccount = true;
                        _hasForeignFuturesAccount = true;
                    }
                    else
                    {
                        for (int i = 0; i < user_accounts.acc_count; i++)
                        {
                            var item = user_accounts.accounts[i];
                            //add...important!!
                            string key = item.branch_code.Trim() + item.account_id.Trim() + item.subaccount_id.Trim();

                            // When a key repeats, the first account keeps its entry, and the later
                            // one gets no flags, no Sub_topic and no is_first from this loop.
                            if (!accounts.ContainsKey(key))
                            {
                                accounts.Add(key, item);


                                // The flags are only ever ORed on here, never cleared, so one
                                // account of a type is enough. Because && binds tighter than ||,
                                // the foreign-futures flag needs both account_type 'F' and
                                // is_foreign 'Y'.
                                _hasFutureAccount = _hasFutureAccount || item.account_type == 'F';
                                _hasStockAccount = _hasStockAccount || item.account_type == 'S';
                                _hasForeignFuturesAccount = _hasForeignFuturesAccount || item.account_type == 'F' && item.is_foreign == 'Y';


                                #region Initial Sub_topic of Accounts
                                // The Sub_topic rules are: a blank subaccount gives the trimmed
                                // branch plus the untrimmed account_id; foreign kind 'D' gives the
                                // first four characters of comp_code; other foreign accounts give
                                // those four characters plus the subaccount and also set an
                                // inbound topic; all other accounts use the subaccount.
                                if (item.subaccount_id.Trim() == "")
                                {
                                    //Future and option without subaccount
                                    item.Sub_topic = item.branch_code.Trim() + item.account_id;
                                }
                                else if (item.is_foreign == 'Y')
                                {
                                    if (item.actKind == 'D')
                                    {
                                        // Substring(0, 4) throws ArgumentOutOfRangeException if
                                        // comp_code is shorter than four characters, and nothing
                                        // in this method catches it.
                                        item.Sub_topic = item.comp_code.Substring(0, 4);
                                    }
                                    else
                                    {
                                        //Foreign futures is different for inbound, outbound, or both
                                        item.Sub_topic = item.comp_code.Substring(0, 4) + item.subaccount_id;
                                        item.Sub_topic_inbound = item.subaccount_id;
                                    }
                                }
                                else
                                {
                                    //Futures and Stocks
                                    item.Sub_topic = item.subaccount_id;
                                }
                                #endregion
                                // is_first marks accounts from the primary login; accounts merged
                                // from extra-account logins get false.
                                item.is_first = true;
                            }
                        }
                    }

                    // The login counts as done before the certificate check. If
                    // CABirthdayCheckResult returns false, LoginOK is still true, later replies
                    // take the extra-login path, and the success prompt and follow-up steps below
                    // are skipped.
                    _loginOK = true;
                    #region ca mobile
                    // The primary login passes null as the second argument; the extra-login path
                    // passes its own reply object.
                    isCertValid = doCheckCertTwoWay(_login_id, null);
                    //query cert
                    string userBirthday = "";
                    // Birthday and trading subaccount come from the first account only; with zero
                    // accounts both stay empty strings.
                    string subAccount = "";
                    if (user_accounts.acc_count != 0)
                    {
                        userBirthday = user_accounts.accounts[0].Birthday;
                        subAccount = user_accounts.accounts[0].subaccount_id;  //買賣交易帳號
                    }
                    // The last argument is false here and true on the extra-login path; everything
                    // after it runs only when the check returns true.
                    if (CABirthdayCheckResult(isCertValid, _login_id, userBirthday, certNo, subAccount, user_accounts.LoginDT, false))
                    {
                        #region Login Successfully
                        LogAndPrompt("[T1100]登入成功!!", MESSAGE_TYPE.LOGIN_SUCCESS);
                        // Recovery covers futures and foreign futures over the whole account
                        // array, then stock reports one account at a time for each of acc_count
                        // entries.
                        if (AutoRecoverReport)
                        {
                            RecoverReport(RECOVER_TYPE.MORNING, user_accounts.accounts);
                            RecoverReportForFF(RECOVER_TYPE.MORNING, user_accounts.accounts);
                            for (int i = 0; i < user_accounts.acc_count; i++)
                            {
                                var acc = user_accounts.accounts[i];
                                RecoverReportForS(RECOVER_TYPE.MORNING, acc);
                            }
                        }

                        // Only stock accounts get a topic subscription here. The futures and
                        // foreign-futures subscriptions go through autoSubReportF and
                        // autoSubReportFF with the whole array.
                        if (AutoSubReport)
                        {
                            autoSubReportF(user_accounts.accounts);
                            autoSubReportFF(user_accounts.accounts);
                            for (int i = 0; i < user_accounts.acc_count; i++)
                            {
                                var acc = user_accounts.accounts[i];
                                if (acc.account_type == 'S')
                                {
                                    Subscribe(acc.Sub_topic, false);
                                }

                                //是否啟用ca憑證
                                if (isCertValid)
                                {
                                    // The certificate number is written onto accounts only inside
                                    // the AutoSubReport block, so with AutoSubReport off no
                                    // account receives it here.
                                    acc.ca_cert_no = certNo;
                                }
                            }
                        }
                        if (AutoRetrieveProductInfo)
                        {
                            // The product file is downloaded only when a non-blank URL is set;
                            // otherwise a T1006 warning is raised.
                            if (!string.IsNullOrWhiteSpace(productFileDownloadURL)) RetrieveProducts(productFileDownloadURL, false);
                            else LogAndPrompt("[T1006]登入後錯誤:未給定商品檔下載URL，無法自動下載商品檔!!", MESSAGE_TYPE.WARNING);
                        }
                        #endregion
                    }
                    #endregion
                }
                else
                {
                    // Primary login failures are parsed with 101, and extra-login failures with
                    // 123.
                    MBError mbError = new MBError(101, body);
                    _loginOK = false;
                    LogAndPrompt("[T1003]登入錯誤:" + mbError.msg, MESSAGE_TYPE.WARNING);
                }
            }
            else
            {
                // The flag is set before the result code is read and is cleared again when the
                // code is not 0.
                _extraloginOK = true;
                //多帳號登入
                iCode = Utils.get_code(body);
                // isDup records whether this login id was already accepted, which stops it from
                // being merged a second time.
                bool isDup = false;
                if (iCode == 0)
                {
                    MB125 retMB125 = new MB125(body);
                    // The list is created on the first extra login and keeps every accepted reply
                    // after that.
                    if (extra_accounts == null)
                        extra_accounts = new List<MB125>();
                    Log("ProcessExtraLoginTwoWay:" + retMB125.toLog());

                    //檢查一下重複
                    foreach (MB125 mb125 in extra_accounts)
                    {
                        if (mb125.id.Equals(retMB125.id))
                        {
                            LogAndPrompt("[T1106]登入錯誤: 登入帳號重複!!", MESSAGE_TYPE.TWOWAY_RUO_LOGIN_ERROR);
                            isDup = true;
                            break;
                        }
                    }

                    if (!isDup)
                    {
                        extra_accounts.Add(retMB125);
                        #region insert account
                        if (retMB125.login_type == 'C')
                        {
                            _hasFutureAccount = true;
                            _hasStockAccount = true;
                            _hasForeignFuturesAccount = true;
                        }
                        else
                        {
                            for (int i = 0; i < retMB125.acc_count; i++)
                            {
                                var item = retMB125.accounts[i];
                                //add...important!!
                                string key = item.branch_code.Trim() + item.account_id.Trim() + item.subaccount_id.Trim();

                                // Keys already present, including those from the primary login,
                                // keep their existing entry; only new keys are added and
                                // initialised.
                                if (!accounts.ContainsKey(key))
                                {
                                    accounts.Add(key, item);


                                    _hasFutureAccount = _hasFutureAccount || item.account_type == 'F';
                                    _hasStockAccount = _hasStockAccount || item.account_type == 'S';
                                    _hasForeignFuturesAccount = _hasForeignFuturesAccount || item.account_type == 'F' && item.is_foreign == 'Y';


                                    #region Initial Sub_topic of Accounts
                                    if (item.subaccount_id.Trim() == "")
                                    {
                                        //Futures and options without wubaccount
                                        item.Sub_topic = item.branch_code.Trim() + item.account_id;
                                    }
                                    else if (item.is_foreign == 'Y')
                                    {
                                        if (item.actKind == 'D')
                                        {
                                            item.Sub_topic = item.comp_code.Substring(0, 4);
                                        }
                                        else
                                        {
                                            //Foreign futures is different for inbound, outbound, or both
                                            item.Sub_topic = item.comp_code.Substring(0, 4) + item.subaccount_id;
                                            item.Sub_topic_inbound = item.subaccount_id;
                                        }
                                    }
                                    else
                                    {
                                        //Futures and stocks
                                        item.Sub_topic = item.subaccount_id;
                                    }
                                    #endregion

                                    // False marks accounts that arrived through an extra-account
                                    // login.
                                    item.is_first = false;
                                }
                            }
                        }
                        #endregion
                        #region ca mobile
                        // The certificate check uses the birthday and subaccount of the first
                        // account of this reply only, or empty strings when it has no accounts.
                        string userBirthday = "";
                        string subAccount = "";
                        if (retMB125.acc_count != 0)
                        {
                            userBirthday = retMB125.accounts[0].Birthday;
                            subAccount = retMB125.accounts[0].subaccount_id;  //買賣交易帳號
                        }
                        // isCertValid is overwritten by each extra login, so after several logins
                        // it holds the result of the latest one.
                        isCertValid = doCheckCertTwoWay(retMB125.id, retMB125);
                        if (CABirthdayCheckResult(isCertValid, retMB125.id, userBirthday, certNo, subAccount, retMB125.LoginDT, true))
                        {
                            // The check tests the flag set at the top of this path, which is still
                            // true when the result code was 0.
                            if (_extraloginOK)
                            {
                                LogAndPrompt("[T1100]多帳號登入成功!!", MESSAGE_TYPE.TWOWAY_RUO_LOGIN_SUCCESS);
                                if (AutoRecoverReport)
                                {
                                    // Recovery and subscription here cover only the accounts of
                                    // this reply, not those merged earlier.
                                    recoverReport(RECOVER_TYPE.MORNING, retMB125.accounts);
                                    recoverReportForFF(RECOVER_TYPE.MORNING, retMB125.accounts);
                                    for (int i = 0; i < retMB125.acc_count; i++)
                                    {
                                        var acc = retMB125.accounts[i];
                                        RecoverReportForS(RECOVER_TYPE.MORNING, acc);
                                    }
                                }

                                if (AutoSubReport)
                                {
                                    autoSubReportF(retMB125.accounts);
                                    autoSubReportFF(retMB125.accounts);
                                    for (int i = 0; i < retMB125.acc_count; i++)
                                    {
                                        var acc = retMB125.accounts[i];
                                        // Stock accounts with no Sub_topic are skipped instead of
                                        // being passed to Subscribe.
                                        if (acc.account_type == 'S' && acc.Sub_topic != null)
                                        {
                                            Subscribe(acc.Sub_topic, false);
                                        }

                                        //是否啟用ca憑證
                                        if (isCertValid && retMB125.accounts[0] != null)
                                        {
                                            acc.ca_cert_no = retMB125.accounts[0].ca_cert_no;
                                        }
                                    }
                                }
                                #endregion
                            }
                        }
                    }
                }
                else
                {
                    MBError mbError = new MBError(123, body);
                    _extraloginOK = false;
                    LogAndPrompt("[T1103]多帳號登入錯誤:" + mbError.msg, MESSAGE_TYPE.TWOWAY_RUO_LOGIN_ERROR);
                }
            }
        }

        /// <summary>
        /// Dispatches system events by message type. Types other than 103, 113, 114 and 9000 are
        /// ignored. There is no try/catch here, so a parse failure or a handler exception goes up
        /// to the caller.
        /// </summary>
        private void ProcessSystemEvent(ushort dataType, byte[] body)
        {
            switch (dataType)
            {
                #region 公告
                case 103:
                    MB103 mb103 = new MB103(body);
                    OnTradeAPIRcvData?.Invoke(this, mb103);
                    Log("[T]收到公告查詢回覆:" + mb103.toLog());
                    break;
                #endregion
                #region 強制登出
                // On a forced logout, subscribers receive the parsed notice first; then
                // FroceToDisconnect is set and the connection is closed.
                case 113:
                    MB113 mb113 = new MB113(body);
                    OnTradeAPIRcvData?.Invoke(this, mb113);
                    FroceToDisconnect = true;
                    Log("[T]收到強制斷線:" + mb113.toLog());
                    Disconnect();
                    break;
                #endregion
                #region 主機公告
                case 114:
                    MB114 notice114 = new MB114(body);
                    OnTradeAPIRcvData?.Invoke(this, notice114);
                    Log("[T]收到主機公告:" + notice114.toLog());
                    break;
                #endregion
                #region 市場狀態回報
                case 9000:
                    MB9000 mb9000 = new MB9000(body);
                    OnTradeAPIRcvData?.Invoke(this, mb9000);
                    Log("[T]收到市場狀態:" + mb9000.toLog());
                    break;
                    #endregion
            }
        }

        /// <summary>
        /// Each bank-service reply type is parsed, raised to subscribers and then logged. Unknown
        /// types are ignored. An exception from a parser or a handler is caught and prompted as an
        /// ERROR naming the message type, so it does not leave this method.
        /// </summary>
        private void ProcessBankService(ushort dataType, byte[] body)
        {
            try
            {
                switch (dataType)
                {
                    #region MB262
                    case 262:
                        MB262 mb262 = new MB262(body);
                        OnTradeAPIRcvData?.Invoke(this, mb262);
                        Log("[T]收到查詢回覆MB262 : " + mb262.toLog());
                        break;
                    #endregion
                    #region MB264
                    case 264:
                        MB264 mb264 = new MB264(body);
                        OnTradeAPIRcvData?.Invoke(this, mb264);
                        Log("[T]收到查詢回覆MB264 : " + mb264.toLog());
                        break;
                    #endregion
                    #region MB266
                    case 266:
                        MB266 mb266 = new MB266(body);
                        OnTradeAPIRcvData?.Invoke(this, mb266);
                        Log("[T]收到查詢回覆MB266 : " + mb266.toLog());
                        break;
                    #endregion
                    #region MB268
                    case 268:
                        MB268 mb268 = new MB268(body);
                        OnTradeAPIRcvData?.Invoke(this, mb268);
                        Log("[T]收到查詢回覆MB268 : " + mb268.toLog());
                        break;
                    #endregion
                    #region MB270
                    case 270:
                        MB270 mb270 = new MB270(body);
                        OnTradeAPIRcvData?.Invoke(this, mb270);
                        Log("[T]收到查詢回覆MB270 : " + mb270.toLog());
                        break;
                    #endregion
                    #region MB272
                    case 272:
                        MB272 mb272 = new MB272(body);
                        OnTradeAPIRcvData?.Invoke(this, mb272);
                        Log("[T]收到查詢回覆MB272 : " + mb272.toLog());
                        break;
                    #endregion
                }
            }
            catch (Exception e)
            {
                // Point out Exception in ProcessBankService 
                LogAndPrompt(
                    $"[T]ProcessBankService [MB {dataType}] Exception: {e.Message}", MESSAGE_TYPE.ERROR);
            }
        }

        /// <summary>
        /// Handles remit-service replies in the same way as ProcessBankService: only 701 and 703
        /// are handled, and exceptions are caught and prompted with the message type.
        /// </summary>
        private void ProcessStpRemitService(ushort dataType, byte[] body)
        {
            try
            {
                switch (dataType)
                {
                    #region MB701
                    case 701:
                        MB701 mb701 = new MB701(body);
                        OnTradeAPIRcvData?.Invoke(this, mb701);
                        Log("[T]收到查詢回覆MB701 : " + mb701.toLog());
                        break;
                    #endregion
                    #region MB703
                    case 703:
                        MB703 mb703 = new MB703(body);
                        OnTradeAPIRcvData?.Invoke(this, mb703);
                        Log("[T]收到查詢回覆MB703 : " + mb703.toLog());
                        break;
                    #endregion
                }
            }
            catch (Exception e)
            {
                LogAndPrompt(
                    $"[T]ProcessStpRemitService [MB {dataType}] Exception: {e.Message}", MESSAGE_TYPE.ERROR);
            }
        }

        /// <summary>
        /// Handles GTD replies. 602 and 606 arrive whole and are raised at once, while 604 is
        /// merged over many packets in MultiPacketContents. Exceptions outside 604 reach the outer
        /// catch.
        /// </summary>
        private void ProcessGtdService(ushort dataType, byte[] body)
        {
            try
            {
                switch (dataType)
                {
                    #region GTD
                    #region 602 委託查詢(MB value)
                    case 602:
                        MB602 rtmb602Data = new MB602(body);
                        OnTradeAPIRcvData?.Invoke(this, rtmb602Data);
                        Log("[T]收到查詢回覆 MB602 : " + rtmb602Data.toLog());
                        break;
                    #endregion
                    #region 604 長效單查詢
                    case 604:

                        // 604 has its own try/catch, so its read errors are prompted with the T604
                        // tag and never reach the outer handler.
                        try
                        {
                            int batchCode = Utils.get_code(body);
                            // A non-zero batch code is parsed as an MBError using this dataType
                            // and prompted; nothing is merged or removed in that case.
                            if (batchCode == 0)
                            {
                                Log("[T] API Recv MB604");

                                MB604 tmp604 = new MB604(body);
                                // dataType is stamped onto the parsed packet before it is stored
                                // or raised.
                                tmp604.dataType = dataType;

                                // Packets with no pending entry for their UserDef are only echoed
                                // to the console; they are neither merged nor raised.
                                if (MultiPacketContents.ContainsKey(tmp604.UserDef))
                                {

                                    // A total count of zero ends the query at once: the entry is
                                    // removed and this empty packet itself is raised.
                                    if (tmp604.TotalCnt == 0)
                                    {
                                        lock (MultiPacketContents)
                                        {
                                            MultiPacketContents.Remove(tmp604.UserDef);
                                        }
                                        Log("[T]長效單查詢查詢成功(期)(M): 資料數量 為 0!!");
                                        OnTradeAPIRcvData?.Invoke(this, tmp604);
                                    }
                                    else
                                    {
                                        MultiPacketQueryResult rec = MultiPacketContents[tmp604.UserDef];
                                        // Packet number 1 starts the merge with a fresh parse of
                                        // the body, so the stored object is separate from tmp604.
                                        // Its TotalCnt becomes the target count.
                                        if (tmp604.NowCnt == 1)
                                        {
                                            rec.MBdata = new MB604(body);
                                            rec.CurrentNo = 1;
                                            rec.TotalNo = ((MB604)rec.MBdata).TotalCnt;
                                            rec.UpdateTick = QueueUpdateTick;
                                        }
                                        else
                                        {
                                            ((MB604)rec.MBdata).NowCnt = tmp604.NowCnt;
                                            rec.CurrentNo = ((MB604)rec.MBdata).NowCnt;
                                            ((MB604)rec.MBdata).Rows += tmp604.Rows;
                                            ((MB604)rec.MBdata).DetailCollection.AddRange(tmp604.DetailCollection);
                                            rec.UpdateTick = QueueUpdateTick;
                                        }

                                        // Completion is judged by packet numbers, not row counts.
                                        // When the numbers match, the merged object is raised and
                                        // then the entry is removed under the dictionary lock.
                                        if (rec.CurrentNo == rec.TotalNo)
                                        {
                                            Log("[T]長效單查詢成功(期)(M):" + rec.CurrentNo.ToString() + "/" +
                                                rec.TotalNo.ToString());
                                            Log(tmp604.toLog());
                                            OnTradeAPIRcvData?.Invoke(this, (MB604)rec.MBdata);
                                            lock (MultiPacketContents)
                                            {
                                                MultiPacketContents.Remove(tmp604.UserDef);
                                            }
                                        }
                                    }
                                }

                                // Prints the UserDef and the number of pending entries after every
                                // successful 604 packet, including packets that had no entry.
                                Console.WriteLine("=========" + tmp604.UserDef + "," + MultiPacketContents.Count);
                            }
                            else
                            {
                                // The error object is parsed with the actual dataType (604), so
                                // the reported message comes from this reply's body.
                                MBError mbError = new MBError(dataType, body);
                                LogAndPrompt("[T604]長效單查詢錯誤(期)(M):" + mbError.msg, MESSAGE_TYPE.ERROR);
                            }
                        }
                        catch (Exception e)
                        {
                            LogAndPrompt("[T604]長效單查詢資料讀取錯誤(期)(M):" + e.Message, MESSAGE_TYPE.ERROR);
                        }
                        break;
                    #endregion
                    #region 606 單一長效單查詢
                    // 606 replies arrive in a single packet and are raised as soon as they are
                    // parsed.
                    case 606:
                        MB606 rtmb606Data = new MB606(body);
                        OnTradeAPIRcvData?.Invoke(this, rtmb606Data);
                        Log("[T]收到查詢回覆 MB606 : " + rtmb606Data.toLog());
                        break;
                        #endregion
                        #endregion
                }
            }
            catch (Exception e)
            {
                LogAndPrompt(
                    $"[T]ProcessGtdService [MB {dataType}] Exception: {e.Message}", MESSAGE_TYPE.ERROR);
            }
        }

        /// <summary>
        /// Merges MB330 packets for a pending UserDef with the same steps as the 604 case. Here a
        /// packet with zero Rows, at any position, ends the query and is raised on its own. Unlike
        /// the 604 case, no result code is checked and exceptions are not caught in this method.
        /// </summary>
        private void ProcessMB330(byte[] body)
        {
            MB330 rtmb330Data = new MB330(body);
            if (MultiPacketContents.ContainsKey(rtmb330Data.UserDef))
            {
                // Since this tests the packet's Rows rather than the total count, a zero-row
                // packet arriving after earlier packets discards the partly merged data.
                if (rtmb330Data.Rows == 0)
                {
                    lock (MultiPacketContents)
                    {
                        MultiPacketContents.Remove(rtmb330Data.UserDef);
                    }
                    Log("[T]客戶部位彙總查詢成功(期)(M): 資料數量 為 0!!");
                    if (OnTradeAPIRcvData != null) OnTradeAPIRcvData(this, rtmb330Data);
                }
                else
                {
                    MultiPacketQueryResult rec = MultiPacketContents[rtmb330Data.UserDef];
                    if (rtmb330Data.NowCnt == 1)
                    {
                        // Packet 1 sets up a new accumulator. The merged object is logged after
                        // every packet, and once more when it is complete.
                        rec.MBdata = new MB330(body);
                        rec.CurrentNo = 1;
                        rec.TotalNo = ((MB330)rec.MBdata).TotalCnt;
                        rec.UpdateTick = QueueUpdateTick;

                        Log("MB330LOG:" + ((MB330)rec.MBdata).toLog());
                    }
                    else
                    {
                        ((MB330)rec.MBdata).NowCnt = rtmb330Data.NowCnt;
                        rec.CurrentNo = ((MB330)rec.MBdata).NowCnt;
                        ((MB330)rec.MBdata).Rows += rtmb330Data.Rows;
                        ((MB330)rec.MBdata).DetailList.AddRange(rtmb330Data.DetailList);
                        rec.UpdateTick = QueueUpdateTick;

                        Log("MB330LOG:" + ((MB330)rec.MBdata).toLog());
                    }

                    // When the last packet number arrives, the merged object is raised before the
                    // entry is removed, so handlers still see the entry in MultiPacketContents.
                    if (rec.CurrentNo == rec.TotalNo)
                    {
                        Log("[T]330客戶交易紀錄彙總查詢(期)(M):" + rec.CurrentNo.ToString() + "/" +
                            rec.TotalNo.ToString());
                        Log("MB330LOG:" + ((MB330)rec.MBdata).toLog());

                        if (OnTradeAPIRcvData != null) OnTradeAPIRcvData(this, (MB330)rec.MBdata);
                        lock (MultiPacketContents)
                        {
                            MultiPacketContents.Remove(rtmb330Data.UserDef);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Merges MB341 packets for a pending UserDef: zero Rows ends the query with this packet,
        /// packet 1 starts a fresh accumulator, and later packets add their rows and details until
        /// CurrentNo equals TotalNo.
        /// </summary>
        private void ProcessMB341(byte[] body)
        {
            MB341 tmp341 = new MB341(body);
            if (MultiPacketContents.ContainsKey(tmp341.UserDef))
            {
                if (tmp341.Rows == 0)
                {
                    lock (MultiPacketContents)
                    {
                        MultiPacketContents.Remove(tmp341.UserDef);
                    }

                    Log("[T]基準工作日查詢回覆(M): 資料數量 為 0!!");
                    if (OnTradeAPIRcvData != null) OnTradeAPIRcvData(this, tmp341);
                }
                else
                {
                    MultiPacketQueryResult rec = MultiPacketContents[tmp341.UserDef];
                    // The target comes from the first packet's TotalCnt. If that packet is
                    // missing, later packets are merged into whatever MBdata the entry already
                    // holds.
                    if (tmp341.NowCnt == 1)
                    {
                        rec.MBdata = new MB341(body);
                        rec.CurrentNo = 1;
                        rec.TotalNo = ((MB341)rec.MBdata).TotalCnt;
                        rec.UpdateTick = QueueUpdateTick;
                    }
                    else
                    {
                        ((MB341)rec.MBdata).NowCnt = tmp341.NowCnt;
                        rec.CurrentNo = ((MB341)rec.MBdata).NowCnt;
                        ((MB341)rec.MBdata).Rows += tmp341.Rows;
                        ((MB341)rec.MBdata).DetailList.AddRange(tmp341.DetailList);
                        rec.UpdateTick = QueueUpdateTick;
                    }

                    // The merged result is raised and the entry is removed only when the packet
                    // number equals the total.
                    if (rec.CurrentNo == rec.TotalNo)
                    {
                        Log("[T]341基準工作日查詢回覆(M):" + rec.CurrentNo.ToString() + "/" + rec.TotalNo.ToString());
                        if (OnTradeAPIRcvData != null) OnTradeAPIRcvData(this, (MB341)rec.MBdata);
                        lock (MultiPacketContents)
                        {
                            MultiPacketContents.Remove(tmp341.UserDef);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Merges MB343 packets in the same way as ProcessMB341: zero Rows ends the query at once,
        /// and otherwise rows and details are added until the packet number reaches the total.
        /// </summary>
        private void ProcessMB343(byte[] body)
        {
            MB343 tmp343 = new MB343(body);
            if (MultiPacketContents.ContainsKey(tmp343.UserDef))
            {
                if (tmp343.Rows == 0)
                {
                    lock (MultiPacketContents)
                    {
                        MultiPacketContents.Remove(tmp343.UserDef);
                    }
                    Log("[T]區段商品口數查詢回覆(M): 資料數量 為 0!!");
                    if (OnTradeAPIRcvData != null) OnTradeAPIRcvData(this, tmp343);
                }
                else
                {
                    MultiPacketQueryResult rec = MultiPacketContents[tmp343.UserDef];
                    // Packet 1 resets CurrentNo to 1 and reads TotalNo from a fresh parse of the
                    // body.
                    if (tmp343.NowCnt == 1)
                    {
                        rec.MBdata = new MB343(body);
                        rec.CurrentNo = 1;
                        rec.TotalNo = ((MB343)rec.MBdata).TotalCnt;
                        rec.UpdateTick = QueueUpdateTick;
                    }
                    else
                    {
                        ((MB343)rec.MBdata).NowCnt = tmp343.NowCnt;
                        rec.CurrentNo = ((MB343)rec.MBdata).NowCnt;
                        ((MB343)rec.MBdata).Rows += tmp343.Rows;
                        ((MB343)rec.MBdata).DetailList.AddRange(tmp343.DetailList);
                        rec.UpdateTick = QueueUpdateTick;
                    }

                    // On completion the merged MB343 is raised, and then its entry is removed
                    // under the lock.
                    if (rec.CurrentNo == rec.TotalNo)
                    {
                        Log("[T]343區段商品口數查詢回覆(M):" + rec.CurrentNo.ToString() + "/" + rec.TotalNo.ToString());
                        if (OnTradeAPIRcvData != null) OnTradeAPIRcvData(this, (MB343)rec.MBdata);
                        lock (MultiPacketContents)
                        {
                            MultiPacketContents.Remove(tmp343.UserDef);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Merges MB519 packets, which count with NowCount and TotalCount instead of NowCnt and
        /// TotalCnt. Every packet is logged before the pending-entry lookup, including packets that
        /// are later ignored.
        /// </summary>
        private void ProcessMB519(byte[] body)
        {
            MB519 rtnmb519Data = new MB519(body);
            Log("[T]收到查詢回覆 MB519 : " + rtnmb519Data.toLog());
            if (MultiPacketContents.ContainsKey(rtnmb519Data.UserDef))
            {
                // Zero Rows removes the entry and raises this packet as the complete, empty
                // result.
                if (rtnmb519Data.Rows == 0)
                {
                    lock (MultiPacketContents)
                    {
                        MultiPacketContents.Remove(rtnmb519Data.UserDef);
                    }

                    Log("[T]外期交易紀錄彙總查詢成功(期)(M): 資料數量 為 0!!");
                    if (OnTradeAPIRcvData != null) OnTradeAPIRcvData(this, rtnmb519Data);
                }
                else
                {
                    MultiPacketQueryResult rec = MultiPacketContents[rtnmb519Data.UserDef];
                    // Packet 1 starts the accumulator, and later packets add their rows and detail
                    // list to it.
                    if (rtnmb519Data.NowCount == 1)
                    {
                        rec.MBdata = new MB519(body);
                        rec.CurrentNo = 1;
                        rec.TotalNo = ((MB519)rec.MBdata).TotalCount;
                        rec.UpdateTick = QueueUpdateTick;
                    }
                    else
                    {
                        ((MB519)rec.MBdata).NowCount = rtnmb519Data.NowCount;
                        rec.CurrentNo = ((MB519)rec.MBdata).NowCount;
                        ((MB519)rec.MBdata).Rows += rtnmb519Data.Rows;
                        ((MB519)rec.MBdata).DetailList.AddRange(rtnmb519Data.DetailList);
                        rec.UpdateTick = QueueUpdateTick;
                    }

                    // Completion needs the stored NowCount to equal the TotalCount taken from
                    // packet 1.
                    if (rec.CurrentNo == rec.TotalNo)
                    {
                        Log("[T]519客戶交易紀錄彙總查詢(期)(M):" + rec.CurrentNo.ToString() + "/" + rec.TotalNo.ToString());
                        if (OnTradeAPIRcvData != null) OnTradeAPIRcvData(this, (MB519)rec.MBdata);
                        lock (MultiPacketContents)
                        {
                            MultiPacketContents.Remove(rtnmb519Data.UserDef);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Merges MB532 packets with the same scheme: a zero-row packet ends the query, and
        /// otherwise rows and details build up until the packet number reaches the total. Then the
        /// result is raised and the entry removed.
        /// </summary>
        private void ProcessMB532(byte[] body)
        {
            MB532 rtmb532Data = new MB532(body);
            if (MultiPacketContents.ContainsKey(rtmb532Data.UserDef))
            {
                if (rtmb532Data.Rows == 0)
                {
                    lock (MultiPacketContents)
                    {
                        MultiPacketContents.Remove(rtmb532Data.UserDef);
                    }

                    Log("[T]客戶交易紀錄彙總查詢成功(期)(M): 資料數量 為 0!!");
                    if (OnTradeAPIRcvData != null) OnTradeAPIRcvData(this, rtmb532Data);
                }
                else
                {
                    MultiPacketQueryResult rec = MultiPacketContents[rtmb532Data.UserDef];
                    // Packet 1 replaces any earlier MBdata in the entry with a fresh parse.
                    if (rtmb532Data.NowCnt == 1)
                    {
                        rec.MBdata = new MB532(body);
                        rec.CurrentNo = 1;
                        rec.TotalNo = ((MB532)rec.MBdata).TotalCnt;
                        rec.UpdateTick = QueueUpdateTick;
                    }
                    else
                    {
                        ((MB532)rec.MBdata).NowCnt = rtmb532Data.NowCnt;
                        rec.CurrentNo = ((MB532)rec.MBdata).NowCnt;
                        ((MB532)rec.MBdata).Rows += rtmb532Data.Rows;
                        ((MB532)rec.MBdata).DetailList.AddRange(rtmb532Data.DetailList);
                        rec.UpdateTick = QueueUpdateTick;
                    }

                    // The merged result is raised and then its entry is removed under the lock.
                    if (rec.CurrentNo == rec.TotalNo)
                    {
                        Log("[T]532外期雲端觸價查詢回覆(期)(M):" + rec.CurrentNo.ToString() + "/" + rec.TotalNo.ToString());
                        if (OnTradeAPIRcvData != null) OnTradeAPIRcvData(this, (MB532)rec.MBdata);
                        lock (MultiPacketContents)
                        {
                            MultiPacketContents.Remove(rtmb532Data.UserDef);
                        }
                    }
                }
            }
        }

        #region Order from separate fields
        /// <summary>
        /// Checks separate order fields and turns them into an OrderObject for the
        /// Order(OrderObject) overload, whose return code is passed back unchanged. The checks run
        /// in a fixed order and the first failure returns: unknown or department account CK004,
        /// symbol length CK002, zero limit price CK003, new-order rules CK009 and CK010, amend or
        /// cancel rules CK007 and CK012.
        /// </summary>
        public ORDER_RETURN_CODE Order(
            FUNCTION orderType,
            MARKET marketFlag,
            string userDefineId,
            string brokerId,
            string account,
            string subAccount,
            string symbol,
            string origSeqNo,
            SIDE side,
            PRICEFLAG priceFlag,
            decimal price,
            TIME_IN_FORCE tif,
            ushort qty,
            POSITION_EFFECT pf,
            string orderNo,
            SysID sysid,
            MarketType marketyype,
            string orgwebid,
            string orgreqid)
        {
            // Builds the same trimmed branch, account and subaccount key used by the login
            // handlers, so only accounts merged at login can be found.
            string fullAccount = brokerId.Trim() + account.Trim() + subAccount.Trim();
            if (accounts.ContainsKey(fullAccount))
            {
                Account acc = accounts[fullAccount];

                // Department accounts (actKind 'D') are refused with CK004, the same code used for
                // an unknown account.
                if (acc.actKind == 'D')
                {
                    LogAndPrompt("[T]部門帳號不可下單", MESSAGE_TYPE.ERROR);
                    return ORDER_RETURN_CODE.CK004;
                }

                // A null symbol, or one shorter than 5 or longer than 20 characters, returns CK002
                // without a prompt.
                if (symbol == null || symbol.Length < 5 || symbol.Length > 20) return ORDER_RETURN_CODE.CK002;

                // A zero price is refused only for LIMIT orders on 5- or 10-character symbols:
                // "ABCDE" at price 0 with LIMIT gives CK003, while the same order on a 6-character
                // symbol passes this check.
                if (price == 0m && (symbol.Length == 5 || symbol.Length == 10))
                    if (priceFlag == PRICEFLAG.LIMIT) return ORDER_RETURN_CODE.CK003;

                if (orderType.Equals(FUNCTION.New))
                {
                    // A new order must not carry an order number.
                    if (!string.IsNullOrEmpty(orderNo))
                    {
                        LogAndPrompt($"[T]新單，請勿輸入委託書號{orderNo}", MESSAGE_TYPE.ERROR);
                        return ORDER_RETURN_CODE.CK009;
                    }

                    // qty is a ushort, so this check rejects only a quantity of 0.
                    if (qty <= 0)
                    {
                        LogAndPrompt($"[T]新單，委託口數錯誤{qty}", MESSAGE_TYPE.ERROR);
                        return ORDER_RETURN_CODE.CK010;
                    }
                }
                else
                {
                    // Amend and cancel orders need a non-blank order number (CK007). Numbers held
                    // in _unableModifyOrdNo are refused with CK012.
                    if (string.IsNullOrWhiteSpace(orderNo)) return ORDER_RETURN_CODE.CK007;

                    if (!string.IsNullOrWhiteSpace(orderNo) && _unableModifyOrdNo.Contains(orderNo))
                    {
                        LogAndPrompt("[T]待沖銷委託不得刪改", MESSAGE_TYPE.ERROR);
                        return ORDER_RETURN_CODE.CK012;
                    }
                }


                // orderMode is set to an empty string, and speedyAccount comes from the account's
                // is_speed_act flag.
                OrderObject oObject = new OrderObject();
                oObject.account = accounts[fullAccount];
                oObject.orderMode = "";
                oObject.funCode = orderType;
                oObject.orderNo = orderNo;
                oObject.market = marketFlag;
                oObject.symbol = symbol;
                oObject.seqNo = origSeqNo;
                oObject.side = side;
                oObject.qty = qty;
                oObject.price = price;
                oObject.offSet = pf;
                oObject.priceFlag = priceFlag;
                oObject.timeInForce = tif;
                oObject.userDef = userDefineId;
                oObject.speedyAccount = acc.is_speed_act;
                oObject.sysID = sysid;
                oObject.markeyType = marketyype;
                // The original web and request ids are attached only to amend and cancel orders;
                // new orders leave them unset.
                if (!orderType.Equals(FUNCTION.New))
                {
                    oObject.OrgWebID = orgwebid;
                    oObject.OrgReqID = orgreqid;
                }
                // The overload taking an OrderObject carries out the order, and its code is
                // returned as is.
                return Order(oObject);
            }

            // Reached only when no account matches the key; the full key is logged to show which
            // lookup failed.
            LogAndPrompt("[T](Order)查無帳號:[" + fullAccount + "]", MESSAGE_TYPE.ERROR);
            return ORDER_RETURN_CODE.CK004;
        }
        #endregion
    }
}
