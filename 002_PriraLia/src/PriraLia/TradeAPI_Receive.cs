/*
 * Takes each message passed in with its numeric dataType, parses the body into the matching MB
 * message class, and hands the result to subscribers through OnTradeAPIRcvData. Recovery start and
 * end notices are raised through OnTradeAPIRecoverStatus. Most query replies first read a status
 * with Utils.get_code: 0 means the body is parsed as data, and any other value means it is parsed
 * as an MBError whose msg is logged. Paged replies are gathered in the shared MultiPacketContents
 * dictionary, keyed by the user-defined field each packet echoes, and raised as one merged object
 * when the last page arrives. Recovery packets bump counters that the end notices report, and
 * login, system, bank, GTD and STP messages and several replies go to separate Process helpers.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using VelneNo;
using System.Linq;

namespace PriraLia
{
    public partial class TradeAPI : MomClient
    {
        #region ===== Event handle =====

        /// <summary>
        /// Receives one message at a time. sender is not read, dataType selects the case, and body
        /// is the raw payload that each MB constructor or Process helper parses. Most cases wrap
        /// parsing, logging and raising in their own try/catch, so a bad body for one type is
        /// logged and the next call is handled normally. A dataType with no case falls out of the
        /// switch with nothing parsed, logged or raised.
        /// </summary>
        private void OnPushClientRcvData(object sender, ushort dataType, byte[] body)
        {
            // With no subscriber attached, the message is dropped before the switch, and every
            // side effect below is skipped with it. Recovery counters, _unableModifyOrdNo updates,
            // MultiPacketContents bookkeeping and the Process helpers all run only while
            // OnTradeAPIRcvData has at least one handler.
            if (OnTradeAPIRcvData == null)
                return;

            // Shared by all cases. Each case that checks a reply status overwrites it with
            // Utils.get_code(body) before testing it, so no case ever tests this initial 0.
            int code = 0;

            // 驗證密碼     
            switch (dataType)
            {
                case 101: // 固定密碼確認 & 動態密碼連線: _api.Connection(用此方法提交連線申請,就不會回覆101了) --> 用125

                    // 101 is accepted and left alone: nothing is parsed, logged or raised for it.
                    break;
                case 125: // 固定密碼確認 & 動態密碼連線: _api.Connection --> 用此方法提交連線申請
                    // The whole body goes to ProcessLoginTwoWay. No status code is read and no
                    // exception is caught at this level, so any exception it throws leaves this
                    // method.
                    ProcessLoginTwoWay(body);
                    break;
                case 103: // 動態密碼登錄: _api.DynPassword 
                case 113: // 強制登出訊息
                case 114: // 立即風險通知
                case 9000: // 系統維護公告
                    // These four types share one helper, and dataType is passed along so it can
                    // tell them apart. As with 125, nothing here reads a status or catches an
                    // exception.
                    ProcessSystemEvent(dataType, body);
                    break;
                case 107: // 選擇權商品白名單
                    #region ===== 107 選擇權商品白名單 =====

                    try
                    {
                        // The status is read before the body is parsed as MB107, so an error reply
                        // never reaches the MB107 constructor. Most query cases below follow the
                        // same order: get_code, then either the data class or MBError.
                        code = Utils.get_code(body);
                        if (code == 0)
                        {
                            MB107 mb107 = new MB107(body);
                            // Only the row count goes into the log, not the rows themselves.
                            this.Log("[T]選擇權商品白名單查詢成功:" + mb107.Rows.ToString() + "筆");
                            // The handler runs inside the try. An exception thrown by a subscriber
                            // therefore lands in the catch below and is logged as a read error for
                            // this message.
                            if (OnTradeAPIRcvData != null)
                                OnTradeAPIRcvData(this, mb107);
                        }
                        else
                        {
                            // On a non-zero code the same body is parsed as MBError with its
                            // dataType, and only err.msg reaches the log and prompt. No event is
                            // raised, so subscribers are not told that this query failed.
                            MBError err = new MBError(dataType, body);
                            LogAndPrompt("[T4004]選擇權商品白名單查詢錯誤:" + err.msg, MESSAGE_TYPE.ERROR);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures in the MB107 or MBError constructors and exceptions from
                        // subscribers all end here. The message is then dropped.
                        LogAndPrompt("[T4012]選擇權商品白名單查詢資料讀取錯誤:" + ex.Message, MESSAGE_TYPE.ERROR);
                    }
                    #endregion ===== 107 選擇權商品白名單 =====
                    break;
                case 121: // 登入雙因子記錄
                    #region ===== 121 登入雙因子記錄 =====
                    try
                    {
                        // Same status-first order as 107, but the 121 branches report only through
                        // Log and never call LogAndPrompt.
                        code = Utils.get_code(body);
                        if (code == 0)
                        {
                            MB121 mb121 = new MB121(body);
                            // toLog() puts the parsed fields into the log line, unlike 107, which
                            // logs only a count.
                            Log("[T]登入雙因子記錄結果回應成功:" + mb121.toLog());
                            if (OnTradeAPIRcvData != null)
                                OnTradeAPIRcvData(this, mb121);
                        }
                        else
                        {
                            MBError err = new MBError(dataType, body);
                            // A non-zero code is written to the log only. Nothing is prompted and
                            // no event is raised.
                            Log("[T4004]登入雙因子記錄結果回應錯誤: " + err.msg);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log("[T4012]登入雙因子記錄結果回應錯誤:" + ex.Message);
                    }
                    #endregion ===== 121 登入雙因子記錄 =====
                    break;
                // 委託回報
                case 201:
                    #region ===== 201 委託回報(期) =====

                    try
                    {
                        // Order reports carry no status code to check, so the body is parsed as
                        // MB201 straight away and every report is logged before it is raised.
                        MB201 mb201 = new MB201(body);
                        Log(mb201.toLog());
                        if (OnTradeAPIRcvData != null)
                            OnTradeAPIRcvData(this, mb201);

                        // This runs after subscribers have seen the report. An order whose offset
                        // is '3' is recorded in _unableModifyOrdNo, and the Contains test keeps
                        // each order_no at most once: two '3' reports for one order add it a
                        // single time. If a subscriber throws, the catch is reached first and this
                        // step is skipped for that report.
                        if (mb201.offset == '3' && !_unableModifyOrdNo.Contains(mb201.order_no))
                            _unableModifyOrdNo.Add(mb201.order_no);
                    }
                    catch (Exception ex)
                    {
                        Log("[T]委託回報資料讀取錯誤(期):" + ex.Message);
                    }
                    #endregion ===== 201 委託回報(期) =====
                    break;
                case 241: // 委託回報(內)
                    #region ===== 241 委託回報(內) =====

                    try
                    {
                        // Same parse, log and raise order as 201, but 241 does not touch
                        // _unableModifyOrdNo, whatever its fields hold.
                        MB241 mb241 = new MB241(body);
                        Log(mb241.toLog());
                        if (OnTradeAPIRcvData != null)
                            OnTradeAPIRcvData(this, mb241);
                    }
                    catch (Exception ex)
                    {
                        // Only the exception message is logged, and the report is dropped.
                        Log("[T]委託回報資料讀取錯誤(內期):" + ex.Message);
                    }
                    #endregion ===== 241 委託回報(內) =====
                    break;
                // 成交回報
                case 202:
                    #region ===== 202 成交回報(期) =====

                    try
                    {
                        // Trade reports follow the order-report shape: no status check, parse, log
                        // through toLog(), then raise.
                        MB202 mb202 = new MB202(body);
                        Log(mb202.toLog());
                        if (OnTradeAPIRcvData != null)
                            OnTradeAPIRcvData(this, mb202);
                    }
                    catch (Exception ex)
                    {
                        Log("[T]成交回報資料讀取錯誤(期):" + ex.Message);
                    }
                    #endregion ===== 202 成交回報(期) =====
                    break;
                case 242: // 中菲成交回報(內)
                    #region ===== 242 中菲成交回報(內) =====

                    try
                    {
                        // 242 has its own class, MB242, but is otherwise handled exactly like 202.
                        MB242 mb242 = new MB242(body);
                        Log(mb242.toLog());
                        if (OnTradeAPIRcvData != null)
                            OnTradeAPIRcvData(this, mb242);
                    }
                    catch (Exception ex)
                    {
                        Log("[T]中菲成交回報資料讀取錯誤(期):" + ex.Message);
                    }
                    #endregion ===== 242 中菲成交回報(內) =====
                    break;
                case 208: // Speedy複式成交回報
                    #region ===== 208 Speedy複式成交回報(期) =====

                    try
                    {
                        // 208 is parsed as MB208 and handled like 202, with a log line from
                        // toLog() before the raise.
                        MB208 mb208 = new MB208(body);
                        Log(mb208.toLog());
                        if (OnTradeAPIRcvData != null)
                            OnTradeAPIRcvData(this, mb208);
                    }
                    catch (Exception ex)
                    {
                        Log("[T]Speedy複式成交回報資料讀取錯誤(期):" + ex.Message);
                    }
                    #endregion ===== 208 Speedy複式成交回報(期) =====
                    break;
                // 證券
                case 401:
                    #region ===== 401 委託回報(證) =====

                    try
                    {
                        // 401 is parsed and raised the same way as 201. It has no offset check, so
                        // it never adds to _unableModifyOrdNo.
                        MB401 mb401 = new MB401(body);
                        Log(mb401.toLog());
                        if (OnTradeAPIRcvData != null)
                            OnTradeAPIRcvData(this, mb401);
                    }
                    catch (Exception ex)
                    {
                        Log("[T]委託回報資料讀取錯誤(證):" + ex.Message);
                    }
                    #endregion ===== 401 委託回報(證) =====
                    break;
                case 402:
                    #region ===== 402 成交回報(證) =====

                    try
                    {
                        // 402 mirrors 202 with its own class, MB402.
                        MB402 mb402 = new MB402(body);
                        Log(mb402.toLog());
                        if (OnTradeAPIRcvData != null)
                            OnTradeAPIRcvData(this, mb402);
                    }
                    catch (Exception ex)
                    {
                        Log("[T]成交回報資料讀取錯誤(證):" + ex.Message);
                    }
                    #endregion ===== 402 成交回報(證) =====
                    break;
                case 501: // Outright委託回報
                case 505: // Outright複式委託回報
                    #region ===== 501 Outright委託回報 / 505 Outright複式委託回報 =====

                    try
                    {
                        // 501 and 505 share MB501 and one code path.
                        MB501 mb501 = new MB501(body);
                        // The dataType stamp is the only field that tells a subscriber whether a
                        // 501 or a 505 arrived. It is set before logging, so toLog() can include
                        // it.
                        mb501.dataType = dataType;
                        Log(mb501.toLog());
                        if (OnTradeAPIRcvData != null)
                            OnTradeAPIRcvData(this, mb501);
                    }
                    catch (Exception ex)
                    {
                        Log("[T]委託回報資料讀取錯誤(外期):" + ex.Message);
                    }
                    #endregion ===== 501 Outright委託回報 / 505 Outright複式委託回報 =====
                    break;
                case 502: // Outright成交回報
                case 506: // Outright複式成交回報
                    #region ===== 502 Outright成交回報 / 506 Outright複式成交回報 =====

                    try
                    {
                        // 502 and 506 share MB502, and the stamp on the next line is what
                        // separates them once raised.
                        MB502 mb502 = new MB502(body);
                        mb502.dataType = dataType;
                        Log(mb502.toLog());
                        if (OnTradeAPIRcvData != null)
                            OnTradeAPIRcvData(this, mb502);
                    }
                    catch (Exception ex)
                    {
                        Log("[T]成交回報資料讀取錯誤(外期):" + ex.Message);
                    }
                    #endregion ===== 502 Outright成交回報 / 506 Outright複式成交回報 =====
                    break;
                // 回補
                case 204: // (期)開始結束通知
                    #region ===== 204 開始結束通知(期) =====

                    try
                    {
                        // 204 marks the start and end of a recovery run for a broker_id and
                        // account pair. It is not itself passed to OnTradeAPIRcvData.
                        MB204 mb204 = new MB204(body);
                        // on_off '0' raises START and '1' raises COMPLETE. Any other value logs
                        // nothing and raises nothing.
                        if (mb204.on_off == '0')
                        {
                            Log("開始回補!");
                            if (OnTradeAPIRecoverStatus != null)
                                OnTradeAPIRecoverStatus(this, mb204.broker_id, mb204.account, RECOVER_STATUS.START);
                        }
                        else if (mb204.on_off == '1')
                        {
                            // The totals are whatever recoverOrdDataCount and recoverRptDataCount
                            // hold now. This method increments them in 205/405 and 206/406 and
                            // nothing in it resets them. For example, three 205 packets and two
                            // 206 packets after both counters were 0 give 3 and 2 here.
                            Log(string.Format("回補結束!總計委回 {0} 筆, 成回 {1} 筆", recoverOrdDataCount, recoverRptDataCount));
                            if (OnTradeAPIRecoverStatus != null)
                                OnTradeAPIRecoverStatus(this, mb204.broker_id, mb204.account, RECOVER_STATUS.COMPLETE);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log("[T]開始結束資料讀取錯誤(期):" + ex.Message);
                    }
                    #endregion ===== 204 開始結束通知(期) =====
                    break;
                case 284: // (中菲內期)開始結束通知
                    #region ===== 284 中菲內期開始結束通知 =====

                    try
                    {
                        // 284 carries the same start and end signal as 204 through MB284, whose
                        // fields are capitalised On_off, Broker_id and Account.
                        MB284 mb284 = new MB284(body);
                        if (mb284.On_off == '0')
                        {
                            Log("中菲內期開始回補!");
                            if (OnTradeAPIRecoverStatus != null)
                                OnTradeAPIRecoverStatus(this, mb284.Broker_id, mb284.Account, RECOVER_STATUS.START);
                        }
                        else if (mb284.On_off == '1')
                        {
                            // These are the same shared counters as in 204. The 285 and 212
                            // recovery cases below do not increment them, so they add nothing to
                            // these totals.
                            Log(string.Format("中菲內期回補結束!總計委回 {0} 筆, 成回 {1} 筆", recoverOrdDataCount, recoverRptDataCount));
                            if (OnTradeAPIRecoverStatus != null)
                                OnTradeAPIRecoverStatus(this, mb284.Broker_id, mb284.Account, RECOVER_STATUS.COMPLETE);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log("[T]中菲內期開始結束資料讀取錯誤(期):" + ex.Message);
                    }
                    #endregion ===== 284 中菲內期開始結束通知 =====
                    break;
                case 404: // (證)開始結束通知
                    #region ===== 404 開始結束通知(證) =====

                    try
                    {
                        // 404 repeats the 204 logic field for field, using MB404.
                        MB404 mb404 = new MB404(body);
                        if (mb404.on_off == '0')
                        {
                            Log("開始回補!");
                            if (OnTradeAPIRecoverStatus != null)
                                OnTradeAPIRecoverStatus(this, mb404.broker_id, mb404.account, RECOVER_STATUS.START);
                        }
                        else if (mb404.on_off == '1')
                        {
                            Log(string.Format("回補結束!總計委回 {0} 筆, 成回 {1} 筆", recoverOrdDataCount, recoverRptDataCount));
                            if (OnTradeAPIRecoverStatus != null)
                                OnTradeAPIRecoverStatus(this, mb404.broker_id, mb404.account, RECOVER_STATUS.COMPLETE);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log("[T]開始結束資料讀取錯誤(證):" + ex.Message);
                    }
                    #endregion ===== 404 開始結束通知(證) =====
                    break;
                case 504: // (外)開始結束通知
                    #region ===== 504 開始結束通知(外) =====

                    try
                    {
                        // 504 raises START or COMPLETE exactly like 204, with the same lowercase
                        // field names.
                        MB504 mb504 = new MB504(body);
                        if (mb504.on_off == '0')
                        {
                            Log("開始回補!");
                            if (OnTradeAPIRecoverStatus != null)
                                OnTradeAPIRecoverStatus(this, mb504.broker_id, mb504.account, RECOVER_STATUS.START);
                        }
                        else if (mb504.on_off == '1')
                        {
                            Log(string.Format("回補結束!總計委回 {0} 筆, 成回 {1} 筆", recoverOrdDataCount, recoverRptDataCount));
                            if (OnTradeAPIRecoverStatus != null)
                                OnTradeAPIRecoverStatus(this, mb504.broker_id, mb504.account, RECOVER_STATUS.COMPLETE);
                        }

                        // Among the four recovery notices, only 504 is also passed to
                        // OnTradeAPIRcvData. It is raised whatever on_off holds, after any status
                        // event.
                        if (OnTradeAPIRcvData != null)
                            OnTradeAPIRcvData(this, mb504);
                    }
                    catch (Exception ex)
                    {
                        // Unlike 204, 284 and 404, a read failure here is prompted as well as
                        // logged.
                        LogAndPrompt("[T]外期回補回報狀態通知讀取錯誤:" + ex.Message, MESSAGE_TYPE.ERROR);
                    }
                    #endregion ===== 504 開始結束通知(外) =====
                    break;
                case 205: // (期)委託回補：別的session的請求
                    #region ===== 205 委託回補(期) =====

                    try
                    {
                        // 205 is not logged per packet. It only counts and raises.
                        MB205 mb205 = new MB205(body);
                        // The counter goes up before subscribers run, so it still counts a packet
                        // whose subscriber then throws.
                        recoverOrdDataCount++;
                        if (OnTradeAPIRcvData != null)
                            OnTradeAPIRcvData(this, mb205);

                        // This is the same offset '3' rule as 201, so orders seen during recovery
                        // land in the same _unableModifyOrdNo set as live reports.
                        if (mb205.offset == '3' && !_unableModifyOrdNo.Contains(mb205.order_no))
                            _unableModifyOrdNo.Add(mb205.order_no);
                    }
                    catch (Exception ex)
                    {
                        Log("[T]委託回補資料讀取錯誤(期):" + ex.Message);
                    }
                    #endregion ===== 205 委託回補(期) =====
                    break;
                case 285: // (中菲內期)委託回補：別的session的請求
                    #region ===== 285 中菲內期委託回補 =====

                    try
                    {
                        // 285 is logged through toLog() and raised, but it does not change
                        // recoverOrdDataCount.
                        MB285 mb285 = new MB285(body);
                        Log(mb285.toLog());
                        if (OnTradeAPIRcvData != null)
                            OnTradeAPIRcvData(this, mb285);
                    }
                    catch (Exception ex)
                    {
                        Log("[T]中菲委託回補回報資料讀取錯誤(內期):" + ex.Message);
                    }
                    #endregion ===== 285 中菲內期委託回補 =====
                    break;
                case 206: // (期)成交回補
                    #region ===== 206 成交回補(期) =====

                    try
                    {
                        MB206 mb206 = new MB206(body);
                        // Each 206 adds one to recoverRptDataCount before it is raised. That is
                        // the figure the next end notice reports as trades.
                        recoverRptDataCount++;
                        if (OnTradeAPIRcvData != null)
                            OnTradeAPIRcvData(this, mb206);
                    }
                    catch (Exception ex)
                    {
                        Log("[T]成交回補資料讀取錯誤(期):" + ex.Message);
                    }
                    #endregion ===== 206 成交回補(期) =====
                    break;
                case 212: // (中菲內期)成交回補
                    #region ===== 212 中菲內期成交回補 =====

                    try
                    {
                        MB212 mb212 = new MB212(body);
                        // MB212 gets its dataType stamped before logging and raising. 212 does not
                        // bump recoverRptDataCount.
                        mb212.dataType = dataType;
                        Log(mb212.toLog());
                        if (OnTradeAPIRcvData != null)
                            OnTradeAPIRcvData(this, mb212);
                    }
                    catch (Exception ex)
                    {
                        Log("[T]中菲回補成交回報資料讀取錯誤(期):" + ex.Message);
                    }
                    #endregion ===== 212 中菲內期成交回補 =====
                    break;
                case 405: // (證)委託回補
                    #region ===== 405 委託回補(證) =====

                    try
                    {
                        MB405 mb405 = new MB405(body);
                        // MB405 is stamped with its dataType, then counted as one recovered order.
                        mb405.dataType = dataType;
                        recoverOrdDataCount++;
                        if (OnTradeAPIRcvData != null)
                            OnTradeAPIRcvData(this, mb405);
                    }
                    catch (Exception ex)
                    {
                        Log("[T]委託回補資料讀取錯誤(證):" + ex.Message);
                    }
                    #endregion ===== 405 委託回補(證) =====
                    break;
                case 406: // (證)成交回補
                    #region ===== 406 成交回補(證) =====

                    try
                    {
                        MB406 mb406 = new MB406(body);
                        mb406.dataType = dataType;
                        // Each 406 is counted as one recovered trade, the same as 206.
                        recoverRptDataCount++;
                        if (OnTradeAPIRcvData != null)
                            OnTradeAPIRcvData(this, mb406);
                    }
                    catch (Exception ex)
                    {
                        Log("[T]成交回補資料讀取錯誤(證):" + ex.Message);
                    }
                    #endregion ===== 406 成交回補(證) =====
                    break;
                case 222: // 拆解組合(MTP)
                    #region ===== 222 拆解組合(MTP)-- 222系統決定要拆解組合了，已拆出委託書號、商品 =====

                    try
                    {
                        // 222 has no status check. The body is parsed as MB222 and raised before
                        // it is logged.
                        MB222 mb222 = new MB222(body);
                        if (OnTradeAPIRcvData != null)
                            OnTradeAPIRcvData(this, mb222);

                        // This log runs only after every subscriber has returned. If one throws,
                        // the catch below writes the error line instead of this one.
                        Log("[T] 拆解組合(委託書號、商品) 222 : " + mb222.toLog());
                    }
                    catch (Exception ex)
                    {
                        Log("[T] 拆解組合(委託書號、商品) 錯誤: " + ex.Message);
                    }

                    #endregion ===== 222 拆解組合(MTP)-- 系統決定要拆解組合了，已拆出委託書號、商品 =====
                    break;
                case 336: // 拆解組合查詢
                    #region ===== 336 拆解組合查詢回應 =====

                    try
                    {
                        // A non-zero status skips the paged assembly below entirely and goes to
                        // the MBError branch.
                        code = Utils.get_code(body);

                        if (code == 0)
                        {
                            MB336 mb336 = new MB336(body);

                            // Only replies whose UserDef is already a key in MultiPacketContents
                            // are assembled. A reply with an unknown key fails this test and is
                            // dropped without a log line or an event.
                            if (MultiPacketContents.ContainsKey(mb336.UserDef))
                            {
                                // A TotalCount of 0 means the request has no data. The entry is
                                // removed and this single packet is raised as the whole result.
                                if (mb336.TotalCount == 0)
                                {
                                    // Removals take a lock on the dictionary object itself. The
                                    // ContainsKey test and the indexer read in this case run
                                    // outside that lock.
                                    lock (MultiPacketContents)
                                    {
                                        MultiPacketContents.Remove(mb336.UserDef);
                                    }
                                    Log("[T]客戶部位明細查詢成功(M): 資料數量 為 0!!");

                                    if (OnTradeAPIRcvData != null)
                                        OnTradeAPIRcvData(this, mb336);
                                }
                                else
                                {
                                    // mp is the per-request record stored under this key. Its
                                    // MBdata, CurrentNo, TotalNo and UpdateTick are all written
                                    // below.
                                    var mp = MultiPacketContents[mb336.UserDef];

                                    // Page 1 starts the accumulation and every later page appends
                                    // to what page 1 left in mp.MBdata. A second page numbered 1
                                    // for the same key replaces whatever had been gathered so far.
                                    if (mb336.NowCount == 1)
                                    {
                                        // The body is parsed a second time, so the stored
                                        // accumulator is a separate object from mb336, which only
                                        // supplies this packet's fields.
                                        mp.MBdata = new MB336(body);
                                        mp.CurrentNo = 1;
                                        // TotalNo is taken from page 1 only and is not re-read
                                        // from later pages.
                                        mp.TotalNo = ((MB336)mp.MBdata).TotalCount;
                                        mp.UpdateTick = QueueUpdateTick;
                                    }
                                    else
                                    {
                                        // The cast assumes page 1 already stored an MB336 under
                                        // this key.
                                        var mbObj = (MB336)mp.MBdata;
                                        mbObj.NowCount = mb336.NowCount;
                                        // CurrentNo is copied from the page's own NowCount rather
                                        // than incremented. Completion therefore depends on which
                                        // page number arrives, not on how many pages have arrived.
                                        mp.CurrentNo = mbObj.NowCount;
                                        // Rows is a running total. With TotalCount 3 and pages of
                                        // 10, 10 and 5 rows, Rows goes 10, 20, 25, and
                                        // PositionDetails ends with the entries of all three pages
                                        // in arrival order.
                                        mbObj.Rows += mb336.Rows;

                                        mbObj.PositionDetails.AddRange(mb336.PositionDetails);

                                        // UpdateTick is set to QueueUpdateTick on every page, the
                                        // first or any later one.
                                        mp.UpdateTick = QueueUpdateTick;
                                    }
                                    // In the example above, pages 1 and 2 leave CurrentNo below
                                    // TotalNo 3, and page 3 matches, so the merged MB336 is raised
                                    // once. When TotalCount is 1, page 1 completes the request at
                                    // once.
                                    if (mp.CurrentNo == mp.TotalNo)
                                    {
                                        Log("[T]拆解組合(委託書號、商品) 336 (期)(M):" + string.Format("{0}/{1}", mp.CurrentNo, mp.TotalNo));

                                        if (OnTradeAPIRcvData != null)
                                            OnTradeAPIRcvData(this, (MB336)mp.MBdata);

                                        lock (MultiPacketContents)
                                        {
                                            // With the key removed, any later page carrying the
                                            // same UserDef fails the ContainsKey test and is
                                            // dropped.
                                            MultiPacketContents.Remove(mb336.UserDef);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            MBError err = new MBError(dataType, body);
                            // Error replies are never matched to a pending key, so the
                            // MultiPacketContents entry for that request is left in place.
                            LogAndPrompt("[T336]客戶拆解組合查詢錯誤(期)(M):" + err.msg, MESSAGE_TYPE.ERROR);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogAndPrompt("[T336]客戶拆解組合查詢錯誤(期)(M):" + ex.Message, MESSAGE_TYPE.ERROR);
                    }

                    #endregion ===== 336 拆解組合查詢回應 =====
                    break;
                case 227: // 修改指定平倉/互抵 申請回覆
                    #region ===== 227 指定平倉/互抵(MTP)-- Service → Client =====

                    try
                    {
                        MB227 mb227 = new MB227(body);
                        if (OnTradeAPIRcvData != null)
                            OnTradeAPIRcvData(this, mb227);

                        Log("[T] 指定平倉/互抵 申請回覆Service → Client  227 : " + mb227.toLog());
                    }
                    catch (Exception ex)
                    {
                        Log("[T] 指定平倉/互抵 申請回覆Service → Client  錯誤: " + ex.Message);
                    }

                    #endregion ===== 227 指定平倉/互抵(MTP)-- Service → Client =====
                    break;
                // 庫存查詢
                case 328: // 客戶權益數查詢結果回應
                    #region ===== 328 客戶權益數查詢結果回應(期) =====

                    try
                    {
                        code = Utils.get_code(body);
                        if (code == 0)
                        {
                            // 328 is a single-packet reply: a successful body is parsed and raised
                            // as is, with only its row count logged.
                            MB328 mb328 = new MB328(body);

                            Log("[T]權益數MB328查詢成功(期):" + mb328.Rows.ToString() + "筆");

                            if (OnTradeAPIRcvData != null)
                                OnTradeAPIRcvData(this, mb328);
                        }
                        else
                        {
                            MBError err = new MBError(dataType, body);
                            LogAndPrompt("[T_MB328]權益數查詢錯誤(期):" + err.msg, MESSAGE_TYPE.ERROR);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogAndPrompt("[T_MB328]權益數查詢資料讀取錯誤(期):" + ex.Message, MESSAGE_TYPE.ERROR);
                    }

                    #endregion ===== 328 客戶權益數查詢結果回應(期) =====
                    break;
                case 303: // 客戶部位明細查詢結果回應
                    #region ===== 303 客戶部位明細查詢結果回應(期) =====

                    try
                    {
                        code = Utils.get_code(body);
                        if (code == 0)
                        {
                            // 303 is not assembled from pages. The whole reply is one MB303, and
                            // its lowercase rows field gives the logged count.
                            MB303 mb303 = new MB303(body);

                            Log("[T]客戶部位明細查詢成功(期):" + mb303.rows.ToString() + "筆");

                            if (OnTradeAPIRcvData != null)
                                OnTradeAPIRcvData(this, mb303);
                        }
                        else
                        {
                            MBError err = new MBError(dataType, body);
                            LogAndPrompt("[T4002]客戶部位明細查詢錯誤(期):" + err.msg, MESSAGE_TYPE.ERROR);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogAndPrompt("[T4010]客戶部位明細查詢資料讀取錯誤(期):" + ex.Message, MESSAGE_TYPE.ERROR);
                    }

                    #endregion ===== 303 客戶部位明細查詢結果回應(期) =====
                    break;
                case 305: // 客戶平倉明細查詢結果回應
                    #region ===== 305 客戶平倉明細查詢結果回應(期) =====

                    try
                    {
                        code = Utils.get_code(body);
                        if (code == 0)
                        {
                            // MB305 is parsed, counted in the log, and raised in one step.
                            MB305 mb305 = new MB305(body);

                            Log("[T]客戶平倉明細查詢成功(期):" + mb305.Rows.ToString() + "筆");

                            if (OnTradeAPIRcvData != null)
                                OnTradeAPIRcvData(this, mb305);
                        }
                        else
                        {
                            MBError err = new MBError(dataType, body);
                            LogAndPrompt("[T4003]客戶平倉明細查詢錯誤(期):" + err.msg, MESSAGE_TYPE.ERROR);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogAndPrompt("[T4011]客戶平倉明細查詢資料讀取錯誤(期):" + ex.Message, MESSAGE_TYPE.ERROR);
                    }

                    #endregion ===== 305 客戶平倉明細查詢結果回應(期) =====
                    break;
                case 308: // 客戶平倉彙總查詢結果回應
                    #region ===== 308 客戶平倉彙總查詢結果回應(期) =====

                    try
                    {
                        code = Utils.get_code(body);
                        if (code == 0)
                        {
                            // 308 is single-packet like 303, and it also uses a lowercase rows
                            // count.
                            MB308 mb308 = new MB308(body);
                            Log("[T]客戶平倉彙總查詢成功(期):" + mb308.rows.ToString() + "筆");

                            if (OnTradeAPIRcvData != null)
                                OnTradeAPIRcvData(this, mb308);
                        }
                        else
                        {
                            MBError err = new MBError(dataType, body);
                            LogAndPrompt("[T4004]客戶平倉彙總查詢錯誤(期):" + err.msg, MESSAGE_TYPE.ERROR);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogAndPrompt("[T4012]客戶平倉彙總查詢資料讀取錯誤(期):" + ex.Message, MESSAGE_TYPE.ERROR);
                    }

                    #endregion ===== 308 客戶平倉彙總查詢結果回應(期) =====
                    break;

                #region ===== 部位彙總、部位明細查詢 =====

                case 310: // 客戶部位彙總查詢結果回應(單式)
                    // 不需做單式拆組轉換 (TFT)
                    #region ===== 310 客戶部位彙總查詢結果回應(單式) =====

                    try
                    {
                        code = Utils.get_code(body);
                        if (code == 0)
                        {
                            MB310 mb310 = new MB310(body);
                            Log("[T]客戶部位彙總查詢(單式)成功(期):" + mb310.Rows.ToString() + "筆");
                            // 310 is logged twice: once with the row count and once with the full
                            // toLog() text.
                            Log("[T]客戶部位彙總查詢(單式)成功(期):" + mb310.toLog());
                            if (OnTradeAPIRcvData != null)
                                OnTradeAPIRcvData(this, mb310);
                        }
                        else
                        {
                            MBError err = new MBError(dataType, body);
                            LogAndPrompt("[T310]客戶部位彙總查詢(單式)錯誤(期):" + err.msg, MESSAGE_TYPE.ERROR);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogAndPrompt("[T]客戶部位彙總查詢(單式)資料讀取錯誤(期):" + ex.Message, MESSAGE_TYPE.ERROR);
                    }

                    #endregion ===== 310 客戶部位彙總查詢結果回應(單式) =====
                    break;
                case 312: // 客戶部位明細查詢結果回應 (單式)
                    #region ===== 312 客戶部位明細查詢結果回應 (單式) =====

                    try
                    {
                        code = Utils.get_code(body);
                        if (code == 0)
                        {
                            MB312 mb312 = new MB312(body);

                            // 312 is assembled like 336, with user_def, Total_cnt and Now_cnt in
                            // place of UserDef, TotalCount and NowCount. The trace given there
                            // applies unchanged.
                            if (MultiPacketContents.ContainsKey(mb312.user_def))
                            {
                                if (mb312.Total_cnt == 0)
                                {
                                    lock (MultiPacketContents)
                                    {
                                        MultiPacketContents.Remove(mb312.user_def);
                                    }
                                    Log("[T]客戶部位明細查詢成功(M): 資料數量 為 0!!");

                                    if (OnTradeAPIRcvData != null)
                                        OnTradeAPIRcvData(this, mb312);
                                }
                                else
                                {
                                    var mp = MultiPacketContents[mb312.user_def];

                                    if (mb312.Now_cnt == 1)
                                    {
                                        // Page 1 is parsed again into a fresh MB312 accumulator.
                                        // TotalNo is fixed from its Total_cnt.
                                        mp.MBdata = new MB312(body);
                                        mp.CurrentNo = 1;
                                        mp.TotalNo = ((MB312)mp.MBdata).Total_cnt;
                                        mp.UpdateTick = QueueUpdateTick;
                                    }
                                    else
                                    {
                                        var mbObj = (MB312)mp.MBdata;
                                        mbObj.Now_cnt = mb312.Now_cnt;
                                        mp.CurrentNo = mbObj.Now_cnt;
                                        mbObj.Rows += mb312.Rows;

                                        // Later pages append their position_details, so the raised
                                        // object holds every page's details in arrival order.
                                        mbObj.position_details.AddRange(mb312.position_details);

                                        mp.UpdateTick = QueueUpdateTick;
                                    }
                                    if (mp.CurrentNo == mp.TotalNo)
                                    {
                                        // This completion log runs before the raise and the
                                        // removal, and it records CurrentNo/TotalNo, for example
                                        // 3/3.
                                        Log("[T]客戶部位明細查詢成功(期)(M):" + string.Format("{0}/{1}", mp.CurrentNo, mp.TotalNo));

                                        if (OnTradeAPIRcvData != null)
                                            OnTradeAPIRcvData(this, (MB312)mp.MBdata);

                                        lock (MultiPacketContents)
                                        {
                                            MultiPacketContents.Remove(mb312.user_def);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            MBError err = new MBError(dataType, body);
                            LogAndPrompt("[T4002]客戶部位明細查詢錯誤(期)(M):" + err.msg, MESSAGE_TYPE.ERROR);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogAndPrompt("[T4010]客戶部位明細查詢資料讀取錯誤(期)(M):" + ex.Message, MESSAGE_TYPE.ERROR);
                    }

                    #endregion ===== 312 客戶部位明細查詢結果回應 (單式) =====

                    break;
                case 334: // 客戶部位明細查詢結果回應 (單式分包-Fixing)
                    #region ===== 334 客戶部位明細查詢結果回應 (單式分包-Fixing) =====

                    try
                    {
                        code = Utils.get_code(body);
                        if (code == 0)
                        {
                            MB334 mb334 = new MB334(body);

                            // 334 repeats the 312 assembly with MB334, keyed by user_def. A reply
                            // for an unregistered key is dropped.
                            if (MultiPacketContents.ContainsKey(mb334.user_def))
                            {
                                if (mb334.Total_cnt == 0)
                                {
                                    lock (MultiPacketContents)
                                    {
                                        MultiPacketContents.Remove(mb334.user_def);
                                    }
                                    Log("[T]客戶部位明細(單式分包)查詢成功(M): 資料數量 為 0!!");

                                    if (OnTradeAPIRcvData != null)
                                        OnTradeAPIRcvData(this, mb334);
                                }
                                else
                                {
                                    var mp = MultiPacketContents[mb334.user_def];

                                    if (mb334.Now_cnt == 1)
                                    {
                                        // As in 312, page 1 is re-parsed so the accumulator is
                                        // independent of mb334.
                                        mp.MBdata = new MB334(body);
                                        mp.CurrentNo = 1;
                                        mp.TotalNo = ((MB334)mp.MBdata).Total_cnt;
                                        mp.UpdateTick = QueueUpdateTick;
                                    }
                                    else
                                    {
                                        var mbObj = (MB334)mp.MBdata;
                                        mbObj.Now_cnt = mb334.Now_cnt;
                                        mp.CurrentNo = mbObj.Now_cnt;
                                        mbObj.Rows += mb334.Rows;

                                        // position_details from each later page are added to the
                                        // accumulator's list, and Rows grows by that page's Rows.
                                        mbObj.position_details.AddRange(mb334.position_details);

                                        mp.UpdateTick = QueueUpdateTick;
                                    }
                                    if (mp.CurrentNo == mp.TotalNo)
                                    {
                                        Log("[T]客戶部位明細(單式分包)查詢成功(期)(M):" + string.Format("{0}/{1}", mp.CurrentNo, mp.TotalNo));

                                        if (OnTradeAPIRcvData != null)
                                            OnTradeAPIRcvData(this, (MB334)mp.MBdata);

                                        lock (MultiPacketContents)
                                        {
                                            MultiPacketContents.Remove(mb334.user_def);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            MBError err = new MBError(dataType, body);
                            LogAndPrompt("[T4002]客戶部位明細(單式分包)查詢錯誤(期)(M):" + err.msg, MESSAGE_TYPE.ERROR);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogAndPrompt("[T4010]客戶部位明細(單式分包)查詢資料讀取錯誤(期)(M):" + ex.Message, MESSAGE_TYPE.ERROR);
                    }

                    #endregion ===== 334 客戶部位明細查詢結果回應 (單式分包-Fixing) =====
                    break;
                case 314: // 客戶平倉明細查詢結果回應(單式)
                case 326: // 客戶平倉明細查詢結果回應 (單式不分包-Fixing)

                    #region ===== 314 客戶平倉明細查詢結果回應 (單式不分包-Fixing) / 326 客戶平倉明細查詢結果回應 (單式分包-Flow) =====

                    try
                    {
                        code = Utils.get_code(body);

                        if (code == 0)
                        {
                            MB314 mb314 = new MB314(body);
                            // 314 and 326 share MB314, so dataType is stamped before anything is
                            // stored. When pages are merged, the raised object carries the stamp
                            // from page 1.
                            mb314.dataType = dataType;
                            // Keyed by User_def. The assembly is the same as 336 apart from the
                            // page-1 step below.
                            if (MultiPacketContents.ContainsKey(mb314.User_def))
                            {
                                if (mb314.Total_cnt == 0)
                                {
                                    lock (MultiPacketContents)
                                    {
                                        MultiPacketContents.Remove(mb314.User_def);
                                    }
                                    Log("[T]客戶平倉明細查詢成功(期)(M): 資料數量 為 0!!");

                                    if (OnTradeAPIRcvData != null)
                                        OnTradeAPIRcvData(this, mb314);
                                }
                                else
                                {
                                    var mp = MultiPacketContents[mb314.User_def];
                                    if (mb314.Now_cnt == 1)
                                    {
                                        // Unlike the other paged cases, page 1 stores mb314 itself
                                        // instead of a fresh parse. The object already stamped
                                        // with dataType becomes the accumulator.
                                        mp.MBdata = mb314;
                                        mp.CurrentNo = 1;
                                        mp.TotalNo = ((MB314)mp.MBdata).Total_cnt;
                                        mp.UpdateTick = QueueUpdateTick;
                                    }
                                    else
                                    {
                                        var mbObj = (MB314)mp.MBdata;
                                        mbObj.Now_cnt = mb314.Now_cnt;
                                        mp.CurrentNo = mbObj.Now_cnt;
                                        mbObj.Rows += mb314.Rows;

                                        // cover_details from each later page are appended in
                                        // arrival order.
                                        mbObj.cover_details.AddRange(mb314.cover_details);

                                        mp.UpdateTick = QueueUpdateTick;
                                    }
                                    if (mp.CurrentNo == mp.TotalNo)
                                    {
                                        Log("[T]客戶平倉明細查詢成功(期)(M):" + string.Format("{0}/{1}", mp.CurrentNo, mp.TotalNo));

                                        if (OnTradeAPIRcvData != null)
                                            OnTradeAPIRcvData(this, (MB314)mp.MBdata);

                                        lock (MultiPacketContents)
                                        {
                                            MultiPacketContents.Remove(mb314.User_def);
                                        }
                                    }
                                }
                            }
                            // This runs for every successful 314 or 326 packet, tracked or not. It
                            // writes the key and the number of requests still pending in
                            // MultiPacketContents to the console.
                            System.Console.WriteLine("=========" + mb314.User_def + "," + MultiPacketContents.Count.ToString());
                        }
                        else
                        {
                            MBError err = new MBError(dataType, body);
                            LogAndPrompt("[T4003]客戶平倉明細查詢錯誤(期)(M):" + err.msg, MESSAGE_TYPE.ERROR);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogAndPrompt("[T4003]客戶平倉明細查詢資料讀取錯誤(期)(M):" + ex.Message, MESSAGE_TYPE.ERROR);
                    }

                    #endregion ===== 314 客戶平倉明細查詢結果回應(單式分包-Fixing) / 326 客戶平倉明細查詢結果回應 (單式不分包-Flow) =====
                    break;

                // 229 複式客戶部位彙總查詢結果回應
                case 229:
                    #region ===== 229 複式客戶部位彙總查詢結果回應(複式) =====

                    // 229 reads its status and assembles pages like the other paged cases, keyed
                    // by User_def.
                    code = Utils.get_code(body);
                    if (code == 0)
                    {
                        MB229 mb229 = new MB229(body);
                        if (MultiPacketContents.ContainsKey(mb229.User_def))
                        {
                            // Here the empty test is this packet's Rows rather than Total_cnt. Any
                            // tracked 229 packet carrying no rows removes the entry and is raised
                            // on its own.
                            if (mb229.Rows == 0)
                            {
                                lock (MultiPacketContents)
                                {
                                    MultiPacketContents.Remove(mb229.User_def);
                                }
                                Log("[T]部位彙總查詢(複式)查詢成功(期)(M): 資料數量 為 0!!");

                                if (OnTradeAPIRcvData != null)
                                    OnTradeAPIRcvData(this, mb229);
                            }
                            else
                            {
                                var mp = MultiPacketContents[mb229.User_def];

                                if (mb229.Now_cnt == 1)
                                {
                                    // Page 1 is re-parsed into the accumulator, and TotalNo comes
                                    // from its Total_cnt.
                                    mp.MBdata = new MB229(body);
                                    mp.CurrentNo = 1;
                                    mp.TotalNo = ((MB229)mp.MBdata).Total_cnt;
                                    mp.UpdateTick = QueueUpdateTick;
                                }
                                else
                                {
                                    var mbObj = (MB229)mp.MBdata;
                                    mbObj.Now_cnt = mb229.Now_cnt;
                                    mp.CurrentNo = mbObj.Now_cnt;
                                    mbObj.Rows += mb229.Rows;

                                    // Later pages append to position_sums. With two pages of 8 and
                                    // 4 rows and Total_cnt 2, Rows ends at 12 and the second page
                                    // triggers the raise.
                                    mbObj.position_sums.AddRange(mb229.position_sums);

                                    mp.UpdateTick = QueueUpdateTick;
                                }
                                if (mp.CurrentNo == mp.TotalNo)
                                {
                                    Log("[T]部位彙總查詢(複式)(期)(M):" + string.Format("{0}/{1}", mp.CurrentNo, mp.TotalNo));

                                    if (OnTradeAPIRcvData != null)
                                        OnTradeAPIRcvData(this, (MB229)mp.MBdata);

                                    lock (MultiPacketContents)
                                    {
                                        MultiPacketContents.Remove(mb229.User_def);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        MBError err = new MBError(dataType, body);
                        LogAndPrompt("[T229]部位彙總查詢(複式)查詢錯誤(M):" + err.msg, MESSAGE_TYPE.ERROR);
                    }
                    #endregion ===== 229 複式客戶部位彙總查詢結果回應(複式) =====
                    break;
                // 316 客戶部位彙總查詢(複式)
                case 316:
                    #region ===== 316 客戶部位彙總查詢結果回應(複式) =====

                    try
                    {
                        code = Utils.get_code(body);

                        if (code == 0)
                        {
                            // 316 follows the 229 assembly, including the Rows == 0 test, using
                            // MB316 and position_sums.
                            MB316 mb316 = new MB316(body);
                            if (MultiPacketContents.ContainsKey(mb316.User_def))
                            {
                                if (mb316.Rows == 0)
                                {
                                    lock (MultiPacketContents)
                                    {
                                        MultiPacketContents.Remove(mb316.User_def);
                                    }
                                    Log("[T]客戶部位彙總查詢成功(期)(M): 資料數量 為 0!!");

                                    if (OnTradeAPIRcvData != null)
                                        OnTradeAPIRcvData(this, mb316);
                                }
                                else
                                {
                                    var mp = MultiPacketContents[mb316.User_def];

                                    if (mb316.Now_cnt == 1)
                                    {
                                        // The fresh parse keeps the accumulator separate from
                                        // mb316. Total_cnt from this page becomes TotalNo.
                                        mp.MBdata = new MB316(body);
                                        mp.CurrentNo = 1;
                                        mp.TotalNo = ((MB316)mp.MBdata).Total_cnt;
                                        mp.UpdateTick = QueueUpdateTick;
                                    }
                                    else
                                    {
                                        var mbObj = (MB316)mp.MBdata;
                                        mbObj.Now_cnt = mb316.Now_cnt;
                                        mp.CurrentNo = mbObj.Now_cnt;
                                        mbObj.Rows += mb316.Rows;

                                        mbObj.position_sums.AddRange(mb316.position_sums);

                                        mp.UpdateTick = QueueUpdateTick;
                                    }
                                    if (mp.CurrentNo == mp.TotalNo)
                                    {
                                        // This logs the finished page count before the merged
                                        // MB316 is raised and its key removed.
                                        Log("[T]客戶部位彙總查詢成功(期)(M):" + string.Format("{0}/{1}", mp.CurrentNo, mp.TotalNo));

                                        if (OnTradeAPIRcvData != null)
                                            OnTradeAPIRcvData(this, (MB316)mp.MBdata);

                                        lock (MultiPacketContents)
                                        {
                                            MultiPacketContents.Remove(mb316.User_def);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            MBError err = new MBError(dataType, body);
                            LogAndPrompt("[T4004]客戶部位彙總查詢錯誤(M):" + err.msg, MESSAGE_TYPE.ERROR);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogAndPrompt("[T4012]客戶部位彙總查詢資料讀取錯誤(M):" + ex.Message, MESSAGE_TYPE.ERROR);
                    }

                    #endregion ===== 316 客戶部位彙總查詢結果回應(複式) =====
                    break;

                #endregion ===== 部位彙總、部位明細查詢 =====

                #region ===== VIP 權益數、部位彙總 =====
                // 320 VIP 權益數查詢
                // 323 VIP 權益數查詢2
                case 320:
                case 323:
                    #region ===== 320  VIP權益數查詢結果回應(期) / 323  VIP權益數查詢結果回應2(期) =====

                    try
                    {
                        code = Utils.get_code(body);
                        if (code == 0)
                        {
                            MB320 mb320 = new MB320(body);
                            // 320 and 323 share MB320, so the stamp is what distinguishes them for
                            // subscribers. Both are single-packet replies.
                            mb320.dataType = dataType;
                            Log("[T]VIP權益數查詢成功(期):" + mb320.Rows.ToString() + "筆");

                            if (OnTradeAPIRcvData != null)
                                OnTradeAPIRcvData(this, mb320);
                        }
                        else
                        {
                            MBError err = new MBError(dataType, body);
                            LogAndPrompt("[T]VIP權益數查詢錯誤(期):" + err.msg, MESSAGE_TYPE.ERROR);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogAndPrompt("[T]VIP權益數查詢資料讀取錯誤(期):" + ex.Message, MESSAGE_TYPE.ERROR);
                    }

                    #endregion ===== 320  VIP權益數查詢結果回應(期) / 323  VIP權益數查詢結果回應2(期) =====
                    break;
                // 322 VIP 部位彙總查詢
                // 324 VIP 部位彙總查詢2
                case 322:
                case 324:
                    #region ===== 322 VIP部位彙總查詢結果回應(期) /324 VIP部位彙總查詢結果回應2(期) =====

                    try
                    {
                        code = Utils.get_code(body);

                        if (code == 0)
                        {
                            MB322 mb322 = new MB322(body);
                            // 322 and 324 share MB322 and are told apart by the stamped dataType.
                            // Neither goes through MultiPacketContents.
                            mb322.dataType = dataType;
                            Log("[T]VIP部位彙總查詢成功(期):" + mb322.Rows.ToString() + "筆");

                            if (OnTradeAPIRcvData != null)
                                OnTradeAPIRcvData(this, mb322);
                        }
                        else
                        {
                            MBError err = new MBError(dataType, body);
                            LogAndPrompt("[T]VIP部位彙總查詢錯誤(期):" + err.msg, MESSAGE_TYPE.ERROR);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogAndPrompt("[T]VIP部位彙總查詢資料讀取錯誤(期):" + ex.Message, MESSAGE_TYPE.ERROR);
                    }

                    #endregion ===== 322 VIP部位彙總查詢結果回應(期) /324 VIP部位彙總查詢結果回應2(期) =====
                    break;
                #endregion ===== VIP 權益數、部位彙總 =====

                #region ===== MB33x =====

                case 330: // 客戶部位彙總查詢結果回應
                    #region ===== 330 客戶部位彙總查詢結果回應 =====

                    try
                    {
                        code = Utils.get_code(body);
                        // The status is checked here, and only a successful body is passed on.
                        if (code == 0) // 成功
                        {
                            // Parsing and raising 330 happen inside ProcessMB330. Any exception it
                            // throws is caught by the catch of this case.
                            ProcessMB330(body);
                        }
                        else // 錯誤
                        {
                            MBError err = new MBError(dataType, body);
                            LogAndPrompt("[T329-330]客戶部位彙總查詢錯誤(M):" + err.msg, MESSAGE_TYPE.ERROR);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogAndPrompt("[T329-330]客戶交易紀錄彙總查詢錯誤:" + ex.Message, MESSAGE_TYPE.ERROR);
                    }

                    #endregion ===== 330 客戶部位彙總查詢結果回應 =====
                    break;

                #endregion ===== MB33x =====

                #region ===== MB34x =====

                case 341: // VWAP工作基準日查詢
                    #region ===== 341 VWAP工作基準日查詢回應 =====

                    try
                    {
                        code = Utils.get_code(body);
                        if (code == 0) // 成功
                        {
                            // ProcessMB341 gets only successful bodies. Error bodies are turned
                            // into an MBError here instead.
                            ProcessMB341(body);
                        }
                        else // 錯誤
                        {
                            MBError err = new MBError(dataType, body);
                            LogAndPrompt("[T]VWAP工作基準日查詢錯誤:" + err.msg, MESSAGE_TYPE.ERROR);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogAndPrompt("[T341]VWAP工作基準日查詢錯誤:" + ex.Message, MESSAGE_TYPE.ERROR);
                    }
                    #endregion ===== 341 VWAP工作基準日查詢回應 =====
                    break;
                case 343: // VWAP區段商品口數查詢
                    #region ===== 343 VWAP區段商品口數查詢回覆 =====

                    try
                    {
                        code = Utils.get_code(body);
                        if (code == 0) // 成功
                        {
                            // Same split as 341: the success body goes to ProcessMB343, and its
                            // exceptions end in this case's catch.
                            ProcessMB343(body);
                        }
                        else // 錯誤
                        {
                            MBError err = new MBError(dataType, body);
                            LogAndPrompt("[T]VWAP區段商品口數查詢回覆錯誤:" + err.msg, MESSAGE_TYPE.ERROR);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogAndPrompt("[T341]VWAP區段商品口數查詢回覆錯誤:" + ex.Message, MESSAGE_TYPE.ERROR);
                    }
                    #endregion ===== 343 VWAP區段商品口數查詢回覆 =====
                    break;
                #endregion ===== MB34x =====

                #region ===== 證券 =====
                case 433: // 證券資券配額回覆
                    #region ===== 433 證券資券配額回覆 =====

                    try
                    {
                        code = Utils.get_code(body);
                        if (code == 0)
                        {
                            // MB433 is logged through ToString() rather than a row count or
                            // toLog().
                            MB433 mb433 = new MB433(body);
                            Log("[T]證券資券配額回覆:" + mb433.ToString());

                            if (OnTradeAPIRcvData != null)
                                OnTradeAPIRcvData(this, mb433);
                        }
                        else
                        {
                            MBError err = new MBError(dataType, body);
                            LogAndPrompt("[T4006]證券資券配額回覆錯誤" + err.msg, MESSAGE_TYPE.ERROR);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogAndPrompt("[T4014]證券資券配額回覆錯誤:" + ex.Message, MESSAGE_TYPE.ERROR);
                    }
                    #endregion ===== 433 證券資券配額回覆 =====
                    break;
                case 411: // 證券即時庫存查詢回應
                    #region ===== 411 證券即時庫存查詢回應 =====

                    try
                    {
                        code = Utils.get_code(body);
                        if (code == 0)
                        {
                            // 411 is a single-packet securities reply. Its row count is logged and
                            // the parsed object raised.
                            MB411 mb411 = new MB411(body);
                            Log("[T]即時庫存查詢成功(證):" + mb411.Rows.ToString() + "筆");

                            if (OnTradeAPIRcvData != null)
                                OnTradeAPIRcvData(this, mb411);
                        }
                        else
                        {
                            MBError err = new MBError(dataType, body);
                            LogAndPrompt("[T4006]即時庫存查詢錯誤:" + err.msg, MESSAGE_TYPE.ERROR);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogAndPrompt("[T4014]即時庫存查詢資料讀取錯誤(證):" + ex.Message, MESSAGE_TYPE.ERROR);
                    }
                    #endregion ===== 411 證券即時庫存查詢回應 =====
                    break;
                case 413: // 證券對帳單查詢回應(含 Detail)
                    #region ===== 413 證券對帳單查詢回應(證)(含 Detail) =====

                    try
                    {
                        code = Utils.get_code(body);
                        if (code == 0)
                        {
                            // MB413 is raised whole, with its Rows value as the only logged
                            // detail.
                            MB413 mb413 = new MB413(body);
                            Log("[T]對帳單查詢成功(證):" + mb413.Rows.ToString() + "筆");

                            if (OnTradeAPIRcvData != null)
                                OnTradeAPIRcvData(this, mb413);
                        }
                        else
                        {
                            MBError err = new MBError(dataType, body);
                            LogAndPrompt("[T4007]對帳單查詢錯誤:" + err.msg, MESSAGE_TYPE.ERROR);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogAndPrompt("[T4015]對帳單查詢資料讀取錯誤(證):" + ex.Message, MESSAGE_TYPE.ERROR);
                    }
                    #endregion ===== 413 證券對帳單查詢回應(證)(含 Detail) =====
                    break;
                case 435: // 交易所 - 整戶維持率回覆Service → Client
                    #region ===== 435 整戶維持率回覆 Service → Client =====

                    try
                    {
                        code = Utils.get_code(body);
                        if (code == 0)
                        {
                            // The 435 reply is parsed, counted in the log, and raised the same way
                            // as 411.
                            MB435 mb435 = new MB435(body);
                            Log("[T]證券維持率回覆查詢成功:" + mb435.Rows.ToString() + "筆");

                            if (OnTradeAPIRcvData != null)
                                OnTradeAPIRcvData(this, mb435);
                        }
                        else
                        {
                            MBError err = new MBError(dataType, body);
                            LogAndPrompt("[T4008]整戶維持率查詢錯誤(證):" + err.msg, MESSAGE_TYPE.ERROR);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogAndPrompt("[T4016]整戶維持率查詢資料讀取錯誤(證):" + ex.Message, MESSAGE_TYPE.ERROR);
                    }
                    #endregion ===== 435 整戶維持率回覆 =====
                    break;
                case 437: // 交易所 - 證券警示股票回覆
                    #region ===== 437 證券警示股票回覆 =====

                    try
                    {
                        code = Utils.get_code(body);
                        if (code == 0)
                        {
                            // MB437 follows the same single-packet pattern: status check, parse,
                            // count log, raise.
                            MB437 mb437 = new MB437(body);

                            Log("[T]證券警示股票回覆查詢成功:" + mb437.Rows.ToString() + "筆");

                            if (OnTradeAPIRcvData != null)
                                OnTradeAPIRcvData(this, mb437);
                        }
                        else
                        {
                            MBError err = new MBError(dataType, body);
                            LogAndPrompt("[T4008]證券警示股票回覆查詢錯誤(證):" + err.msg, MESSAGE_TYPE.ERROR);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogAndPrompt("[T4016]證券警示股票回覆資料讀取錯誤(證):" + ex.Message, MESSAGE_TYPE.ERROR);
                    }
                    #endregion ===== 437 證券警示股票回覆 =====
                    break;
                case 439: // 每日交割金額提示回覆
                    #region ===== 439 每日交割金額提示回覆 =====

                    try
                    {
                        code = Utils.get_code(body);
                        if (code == 0)
                        {
                            // Like 433, 439 is logged through ToString() before it is raised.
                            MB439 mb439 = new MB439(body);
                            Log("[T]證券每日交割金額提示回覆:" + mb439.ToString());

                            if (OnTradeAPIRcvData != null)
                                OnTradeAPIRcvData(this, mb439);
                        }
                        else
                        {
                            MBError err = new MBError(dataType, body);
                            LogAndPrompt("[T4006]證券每日交割金額提示回覆錯誤" + err.msg, MESSAGE_TYPE.ERROR);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogAndPrompt("[T4014]證券每日交割金額提示回覆錯誤:" + ex.Message, MESSAGE_TYPE.ERROR);
                    }
                    #endregion ===== 439 每日交割金額提示回覆 =====
                    break;
                case 417: // 證券庫存回報
                    #region ===== 417 證券庫存回報(證) =====

                    try
                    {
                        code = Utils.get_code(body);
                        if (code == 0)
                        {
                            // 417 is handled as a single reply with no paging, logged by row
                            // count.
                            MB417 mb417 = new MB417(body);
                            Log("[T]證券庫存回報成功(證):" + mb417.Rows.ToString() + "筆");

                            if (OnTradeAPIRcvData != null)
                                OnTradeAPIRcvData(this, mb417);
                        }
                        else
                        {
                            MBError err = new MBError(dataType, body);
                            LogAndPrompt("[T4008]證券庫存回報錯誤(證):" + err.msg, MESSAGE_TYPE.ERROR);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogAndPrompt("[T4016]證券庫存回報資料讀取錯誤(證):" + ex.Message, MESSAGE_TYPE.ERROR);
                    }
                    #endregion ===== 417 證券庫存回報(證) =====
                    break;
                case 419: // 券商 - 證券全額交割股回覆
                    #region ===== 419 證券全額交割股回覆 =====

                    try
                    {
                        code = Utils.get_code(body);
                        if (code == 0)
                        {
                            // MB419 is parsed and raised after its row count is logged.
                            MB419 mb419 = new MB419(body);
                            Log("[T]證券全額交割股回覆成功:" + mb419.Rows.ToString() + "筆");

                            if (OnTradeAPIRcvData != null)
                                OnTradeAPIRcvData(this, mb419);
                        }
                        else
                        {
                            MBError err = new MBError(dataType, body);
                            LogAndPrompt("[T4008]證券全額交割股回覆錯誤:" + err.msg, MESSAGE_TYPE.ERROR);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogAndPrompt("[T4016]證券全額交割股回覆資料讀取錯誤:" + ex.Message, MESSAGE_TYPE.ERROR);
                    }
                    #endregion ===== 419 證券全額交割股回覆 =====
                    break;
                case 421: // 證券歷史淨收付回報
                    #region ===== 421 證券歷史淨收付回報(證) =====

                    try
                    {
                        code = Utils.get_code(body);
                        if (code == 0)
                        {
                            // 421 uses the same single-packet flow, with only Rows logged.
                            MB421 mb421 = new MB421(body);
                            Log("[T]證券歷史淨收付回報成功:" + mb421.Rows.ToString() + "筆");

                            if (OnTradeAPIRcvData != null)
                                OnTradeAPIRcvData(this, mb421);
                        }
                        else
                        {
                            MBError err = new MBError(dataType, body);
                            LogAndPrompt("[T4008]證券歷史淨收付回報錯誤:" + err.msg, MESSAGE_TYPE.ERROR);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogAndPrompt("[T4016]證券歷史淨收付回報資料讀取錯誤:" + ex.Message, MESSAGE_TYPE.ERROR);
                    }
                    #endregion ===== 421 證券歷史淨收付回報(證) =====
                    break;
                case 423: // 證券對帳單回報(證)
                    #region ===== 423 證券對帳單回報(證) =====

                    try
                    {
                        code = Utils.get_code(body);
                        if (code == 0)
                        {
                            // MB423 is raised whole once its count is logged.
                            MB423 mb423 = new MB423(body);
                            Log("[T]證券對帳單回報成功:" + mb423.Rows.ToString() + "筆");

                            if (OnTradeAPIRcvData != null)
                                OnTradeAPIRcvData(this, mb423);
                        }
                        else
                        {
                            MBError err = new MBError(dataType, body);
                            LogAndPrompt("[T4008]證券對帳單回報錯誤:" + err.msg, MESSAGE_TYPE.ERROR);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogAndPrompt("[T4016]證券對帳單回報資料讀取錯誤:" + ex.Message, MESSAGE_TYPE.ERROR);
                    }
                    #endregion ===== 423 證券對帳單回報(證) =====
                    break;
                case 425: // 證券已實現損益回報(證)
                    #region ===== 425 證券已實現損益回報(證) =====

                    try
                    {
                        code = Utils.get_code(body);
                        if (code == 0)
                        {
                            // 425 is logged by row count and raised without further processing.
                            MB425 mb425 = new MB425(body);
                            Log("[T]證券已實現損益查詢成功:" + mb425.Rows.ToString() + "筆");

                            if (OnTradeAPIRcvData != null)
                                OnTradeAPIRcvData(this, mb425);
                        }
                        else
                        {
                            MBError err = new MBError(dataType, body);
                            LogAndPrompt("[T4008]證券已實現損益查詢錯誤:" + err.msg, MESSAGE_TYPE.ERROR);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogAndPrompt("[T4016]證券已實現損益查詢資料讀取錯誤:" + ex.Message, MESSAGE_TYPE.ERROR);
                    }
                    #endregion ===== 425 證券已實現損益回報(證) =====
                    break;
                case 427: // 證券即時庫存明細損益試算回報(證)
                    #region ===== 427 證券即時庫存明細損益試算回報(證) =====

                    try
                    {
                        code = Utils.get_code(body);
                        if (code == 0)
                        {
                            // MB427 is parsed once, logged by Rows, and raised.
                            MB427 mb427 = new MB427(body);
                            Log("[T]證券即時庫存明細損益試算回報成功:" + mb427.Rows.ToString() + "筆");

                            if (OnTradeAPIRcvData != null)
                                OnTradeAPIRcvData(this, mb427);
                        }
                        else
                        {
                            MBError err = new MBError(dataType, body);
                            LogAndPrompt("[T4008]證券即時庫存明細損益試算回報錯誤:" + err.msg, MESSAGE_TYPE.ERROR);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogAndPrompt("[T4016]證券即時庫存明細損益試算回報資料讀取錯誤:" + ex.Message, MESSAGE_TYPE.ERROR);
                    }
                    #endregion ===== 427 證券即時庫存明細損益試算回報(證) =====
                    break;
                case 429: // 證券即時庫存彙總損益試算回報(證)
                    #region ===== 429 證券即時庫存彙總損益試算回報(證) =====

                    try
                    {
                        code = Utils.get_code(body);
                        if (code == 0)
                        {
                            // The success log for 429 carries no count.
                            MB429 mb429 = new MB429(body);
                            Log("[T]證券即時庫存彙總損益試算回報成功");
                            if (OnTradeAPIRcvData != null)
                                OnTradeAPIRcvData(this, mb429);
                        }
                        else
                        {
                            MBError err = new MBError(dataType, body);
                            LogAndPrompt("[T4008]證券即時庫存彙總損益試算回報錯誤:" + err.msg, MESSAGE_TYPE.ERROR);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogAndPrompt("[T4016]證券即時庫存彙總損益試算回報資料讀取錯誤:" + ex.Message, MESSAGE_TYPE.ERROR);
                    }
                    #endregion ===== 429 證券即時庫存彙總損益試算回報(證) =====
                    break;
                case 431: // 證券自訂成本回覆(證)
                    #region ===== 431 證券自訂成本回覆(證) =====

                    try
                    {
                        code = Utils.get_code(body);
                        if (code == 0)
                        {
                            // As with 429, the 431 success line is fixed text without a count.
                            MB431 mb431 = new MB431(body);
                            Log("[T]證券自訂成本回覆成功");

                            if (OnTradeAPIRcvData != null)
                                OnTradeAPIRcvData(this, mb431);
                        }
                        else
                        {
                            MBError err = new MBError(dataType, body);
                            LogAndPrompt("[T4008]證券自訂成本回覆錯誤:" + err.msg, MESSAGE_TYPE.ERROR);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogAndPrompt("[T4016]證券自訂成本回覆資料讀取錯誤:" + ex.Message, MESSAGE_TYPE.ERROR);
                    }
                    #endregion ===== 431 證券自訂成本回覆(證) =====
                    break;
                case 451: // 證券歷史委託回覆(證)
                    #region ===== 451 證券歷史委託回覆(證) =====

                    try
                    {
                        code = Utils.get_code(body);
                        if (code == 0)
                        {
                            // MB451 is logged by row count and raised.
                            MB451 mb451 = new MB451(body);
                            Log("[T]證券歷史委託回覆成功:" + mb451.Rows.ToString() + "筆");

                            if (OnTradeAPIRcvData != null)
                                OnTradeAPIRcvData(this, mb451);
                        }
                        else
                        {
                            MBError err = new MBError(dataType, body);
                            LogAndPrompt("[T4008]證券歷史委託回覆錯誤:" + err.msg, MESSAGE_TYPE.ERROR);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogAndPrompt("[T4016]證券歷史委託回覆資料讀取錯誤:" + ex.Message, MESSAGE_TYPE.ERROR);
                    }
                    #endregion ===== 451 證券歷史委託回覆(證) =====
                    break;
                case 453: // 證券歷史成交回覆(證)
                    #region ===== 453 證券歷史成交回覆(證) =====

                    try
                    {
                        code = Utils.get_code(body);
                        if (code == 0)
                        {
                            // 453 closes the securities group with the same flow; the catch line
                            // carries the bare [T] tag.
                            MB453 mb453 = new MB453(body);
                            Log("[T]證券歷史成交回覆成功:" + mb453.Rows.ToString() + "筆");

                            if (OnTradeAPIRcvData != null)
                                OnTradeAPIRcvData(this, mb453);
                        }
                        else
                        {
                            MBError err = new MBError(dataType, body);
                            LogAndPrompt("[T4008]證券歷史成交回覆錯誤:" + err.msg, MESSAGE_TYPE.ERROR);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogAndPrompt("[T]證券歷史成交回覆資料讀取錯誤:" + ex.Message, MESSAGE_TYPE.ERROR);
                    }
                    #endregion ===== 453 證券歷史成交回覆(證) =====
                    break;
                #endregion ===== 證券 =====

                #region ===== 外期F =====

                case 511: // 外期權益數查詢回應
                    #region ===== 511 外期權益數查詢回應 =====

                    try
                    {
                        code = Utils.get_code(body);
                        if (code == 0)
                        {
                            // 511 is a single-packet reply: a successful body is parsed, counted
                            // in the log, and raised.
                            MB511 mb511 = new MB511(body);

                            Log("[T]外期權益數查詢成功:" + mb511.Rows.ToString() + "筆");

                            if (OnTradeAPIRcvData != null)
                                OnTradeAPIRcvData(this, mb511);
                        }
                        else
                        {
                            MBError err = new MBError(dataType, body);
                            LogAndPrompt("[T]外期權益數查詢錯誤:" + err.msg, MESSAGE_TYPE.ERROR);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogAndPrompt("[T]外期權益數查詢讀取錯誤:" + ex.Message, MESSAGE_TYPE.ERROR);
                    }
                    #endregion ===== 511 外期權益數查詢回應 =====
                    break;
                case 513: // 外期部位彙總查詢回應
                    #region ===== 513 外期部位彙總查詢回應 =====

                    try
                    {
                        code = Utils.get_code(body);
                        if (code == 0)
                        {
                            // MB513 is handled the same way as 511.
                            MB513 mb513 = new MB513(body);
                            Log("[T]外期部位彙總查詢成功:" + mb513.Rows.ToString() + "筆");

                            if (OnTradeAPIRcvData != null)
                                OnTradeAPIRcvData(this, mb513);
                        }
                        else
                        {
                            MBError err = new MBError(dataType, body);
                            LogAndPrompt("[T]外期部位彙總查詢錯誤:" + err.msg, MESSAGE_TYPE.ERROR);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogAndPrompt("[T]外期部位彙總查詢讀取錯誤:" + ex.Message, MESSAGE_TYPE.ERROR);
                    }
                    #endregion ===== 513 外期部位彙總查詢回應 =====
                    break;
                // 515 外期部位明細查詢回應 (不分包)
                case 515:
                    #region ===== 515 外期部位明細查詢回應 (不分包) =====

                    try
                    {
                        code = Utils.get_code(body);
                        if (code == 0)
                        {
                            MB515 mb515 = new MB515(body);

                            // 515 is assembled from pages like 336, keyed by UserDef with
                            // lowercase nowCount and TotalCount.
                            if (MultiPacketContents.ContainsKey(mb515.UserDef))
                            {
                                // As in 229, the empty test is this packet's Rows, so a tracked
                                // packet with no rows ends the request and is raised as is.
                                if (mb515.Rows == 0)
                                {
                                    lock (MultiPacketContents)
                                    {
                                        MultiPacketContents.Remove(mb515.UserDef);
                                    }
                                    Log("[T]外期部位明細查詢成功: 0 筆");
                                    if (OnTradeAPIRcvData != null)
                                        OnTradeAPIRcvData(this, mb515);
                                }
                                else
                                {
                                    var mp = MultiPacketContents[mb515.UserDef];
                                    if (mb515.nowCount == 1)
                                    {
                                        // Page 1 is re-parsed into the accumulator, and TotalNo is
                                        // fixed from its TotalCount.
                                        mp.MBdata = new MB515(body);
                                        mp.CurrentNo = 1;
                                        mp.TotalNo = ((MB515)mp.MBdata).TotalCount;
                                        mp.UpdateTick = QueueUpdateTick;
                                    }
                                    else
                                    {
                                        var mbObj = (MB515)mp.MBdata;
                                        mbObj.nowCount = mb515.nowCount;
                                        mp.CurrentNo = mbObj.nowCount;
                                        mbObj.Rows += mb515.Rows;

                                        // item is an array, so the stored and new items are copied
                                        // into a list, joined, and turned back into a new array.
                                        // Four stored items plus three new ones leave the
                                        // accumulator holding a 7-element array.
                                        var dtlObj = ((MB515)mp.MBdata).item.ToList<MB515item>();
                                        dtlObj.AddRange(mb515.item.ToList<MB515item>());
                                        mbObj.item = dtlObj.ToArray();
                                        mp.UpdateTick = QueueUpdateTick;
                                    }
                                    // Completion compares the page's own nowCount with TotalNo.
                                    // The merged MB515 is raised once, then its key is removed.
                                    if (mp.CurrentNo == mp.TotalNo)
                                    {
                                        Log("[T]外期部位明細查詢成功(期)(M):" + string.Format("{0}/{1}", mp.CurrentNo, mp.TotalNo));

                                        if (OnTradeAPIRcvData != null)
                                            OnTradeAPIRcvData(this, (MB515)mp.MBdata);

                                        lock (MultiPacketContents)
                                        {
                                            MultiPacketContents.Remove(mb515.UserDef);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            MBError err = new MBError(dataType, body);
                            LogAndPrompt("[T]外期部位明細查詢錯誤:" + err.msg, MESSAGE_TYPE.ERROR);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogAndPrompt("[T]外期部位明細查詢讀取錯誤:" + ex.Message, MESSAGE_TYPE.ERROR);
                    }
                
                    #endregion ===== 515 外期部位明細查詢回應 (不分包) =====
                    break;
                    
                // 517 外期平倉明細查詢回應 (不分包)
                case 517:
                    #region ===== 517 外期平倉明細查詢回應 (不分包) =====

                    try
                    {
                        code = Utils.get_code(body);
                        if (code == 0)
                        {
                            MB517 mb517 = new MB517(body);
                            // 517 repeats the 515 assembly with MB517 and MB517item arrays, keyed
                            // by UserDef.
                            if (MultiPacketContents.ContainsKey(mb517.UserDef))
                            {
                                if (mb517.Rows == 0)
                                {
                                    lock (MultiPacketContents)
                                    {
                                        MultiPacketContents.Remove(mb517.UserDef);
                                    }
                                    Log("[T]外期部位明細查詢成功: 0 筆");

                                    if (OnTradeAPIRcvData != null)
                                        OnTradeAPIRcvData(this, mb517);
                                }
                                else
                                {
                                    var mp = MultiPacketContents[mb517.UserDef];
                                    if (mb517.nowCount == 1)
                                    {
                                        mp.MBdata = new MB517(body);
                                        mp.CurrentNo = 1;
                                        mp.TotalNo = ((MB517)mp.MBdata).TotalCount;
                                        mp.UpdateTick = QueueUpdateTick;
                                    }
                                    else
                                    {
                                        var mbObj = (MB517)mp.MBdata;
                                        mbObj.nowCount = mb517.nowCount;
                                        mp.CurrentNo = mbObj.nowCount;
                                        mbObj.Rows += mb517.Rows;

                                        // As in 515, the arrays are joined through a list and
                                        // reassigned, so mbObj.item holds a new array after each
                                        // page.
                                        var dtlObj = ((MB517)mp.MBdata).item.ToList<MB517item>();
                                        dtlObj.AddRange(mb517.item.ToList<MB517item>());
                                        mbObj.item = dtlObj.ToArray();
                                        mp.UpdateTick = QueueUpdateTick;
                                    }
                                    if (mp.CurrentNo == mp.TotalNo)
                                    {
                                        Log("[T]外期平倉明細查詢成功:" + string.Format("{0}/{1}", mp.CurrentNo, mp.TotalNo));

                                        if (OnTradeAPIRcvData != null)
                                            OnTradeAPIRcvData(this, (MB517)mp.MBdata);

                                        lock (MultiPacketContents)
                                        {
                                            MultiPacketContents.Remove(mb517.UserDef);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            MBError err = new MBError(dataType, body);
                            LogAndPrompt("[T]外期平倉明細查詢錯誤:" + err.msg, MESSAGE_TYPE.ERROR);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogAndPrompt("[T]外期平倉明細查詢讀取錯誤:" + ex.Message, MESSAGE_TYPE.ERROR);
                    }
                    #endregion ===== 517 外期平倉明細查詢回應 (不分包) =====
                    break;
                case 519: // 外期交易紀錄彙總查詢回覆
                    #region ===== 519 外期交易紀錄彙總查詢回覆 =====

                    try
                    {
                        code = Utils.get_code(body);
                        if (code == 0)
                        {
                            // Only successful 519 bodies reach ProcessMB519. A non-zero code is
                            // reported here as an MBError.
                            ProcessMB519(body);
                        }
                        else
                        {
                            MBError err = new MBError(dataType, body);
                            LogAndPrompt("[T4008]外期交易紀錄彙總查詢回覆錯誤:" + err.msg, MESSAGE_TYPE.ERROR);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogAndPrompt("[T]外期交易紀錄彙總查詢回覆資料讀取錯誤:" + ex.Message, MESSAGE_TYPE.ERROR);
                    }
                    #endregion ===== 519 外期交易紀錄彙總查詢回覆 =====
                    break;
                case 521: // 外期交易紀錄明細查詢回覆
                    #region ===== 521 外期交易紀錄明細查詢回覆 =====

                    try
                    {
                        code = Utils.get_code(body);
                        if (code == 0)
                        {
                            // 521 is single-packet: parsed as MB521, logged by row count, and
                            // raised.
                            MB521 mb521 = new MB521(body);
                            Log("[T]外期交易紀錄明細查詢回覆成功:" + mb521.Rows.ToString() + "筆");

                            if (OnTradeAPIRcvData != null)
                                OnTradeAPIRcvData(this, mb521);
                        }
                        else
                        {
                            MBError err = new MBError(dataType, body);
                            LogAndPrompt("[T4008]外期交易紀錄明細查詢回覆錯誤:" + err.msg, MESSAGE_TYPE.ERROR);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogAndPrompt("[T]外期交易紀錄明細查詢回覆資料讀取錯誤:" + ex.Message, MESSAGE_TYPE.ERROR);
                    }
                    #endregion ===== 521 外期交易紀錄明細查詢回覆 =====
                    break;
                //<!-- 530 外期雲端觸價下單回覆(Service -> Client) -->
                case 530:
                    #region ===== 530 外期雲端觸價下單回覆(Service -> Client) =====
                    try {
                        // 530 carries no status code, so the body is parsed as MB530 directly and
                        // raised before logging.
                        MB530 mb530 = new MB530(body);

                        if (OnTradeAPIRcvData != null)
                            OnTradeAPIRcvData(this, mb530);

                        // The log runs only after every subscriber returns. If one throws, the
                        // catch logs the error instead.
                        Log("[T]530外期雲端觸價下單回覆 : " + mb530.toLog());
                    } catch (Exception ex) {
                        // This catch adds the stack trace to the log line and, unlike most cases,
                        // does not prompt.
                        Log("[T]530外期雲端觸價下單回覆 錯誤: " + ex.Message + ex.StackTrace );
                    };
                    #endregion ===== 530 外期雲端觸價下單回覆(Service -> Client) =====
                    break;
                //<!-- 532 外期雲端觸價查詢回覆 (Service -> Client) - 不分包 -->
                case 532:
                    #region ===== 532 外期雲端觸價查詢回覆 (Service -> Client) - 不分包 =====

                    try
                    {
                        code = Utils.get_code(body);
                        if (code == 0)
                        {
                            // Successful 532 bodies go to ProcessMB532. Its exceptions and a
                            // non-zero code are both reported through LogAndPrompt here.
                            ProcessMB532(body);
                        }
                        else
                        {
                            MBError err = new MBError(dataType, body);
                            LogAndPrompt("[T4008]外期雲端觸價查詢回覆回覆錯誤:" + err.msg, MESSAGE_TYPE.ERROR);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogAndPrompt("[T]外期雲端觸價查詢回覆回覆資料讀取錯誤:" + ex.Message, MESSAGE_TYPE.ERROR);
                    }
                    #endregion ===== 532 外期雲端觸價查詢回覆 (Service -> Client) - 不分包 =====
                    break;
                #endregion ===== 外期F =====

                #region ===== 匯款通知 850005 =====
                // 匯款通知 850005
                // 1. 收款銀行匯款通知查詢回應
                case 262:
                // 2. 多筆對多筆分郵電通知銀行回應(多檔)
                case 264:
                // 3. 多筆對多筆分郵電通知銀行回應(已確認結果)
                case 266:
                // 4. 多筆對多筆.自動郵電轉帳.先入款回應 (未確認結果)
                case 268:
                // 5. 個人對多筆,自動郵電轉帳.一檔一千多筆 回應
                case 270:
                // 6. 個人自行上傳銀行未過afd回應(過afd的確認檔)
                case 272:
                    // All six bank notice types share one helper, and dataType tells them apart.
                    // No status is read and no exception is caught here, so all handling lives in
                    // ProcessBankService.
                    ProcessBankService(dataType, body);
                    break;
                #endregion ===== 匯款通知 850005 =====

                #region ===== GTD 鎖資金、GTD-OPT 鎖資金 =====
                // 鎖資金
                case 602: // GTD
                // GTD 鎖資金狀態回傳/查詢狀態 回應
                case 604: // GTD
                // 解鎖資金通知
                case 606: // GTD-OPT
                    // 602, 604 and 606 go to ProcessGtdService with their dataType. As with the
                    // bank notices, status checks and error handling are left to that helper.
                    ProcessGtdService(dataType, body);
                    break;
                #endregion ===== GTD 鎖資金、GTD-OPT 鎖資金 =====
                #region ===== STP匯款通知 850024 =====
                // STP匯款通知 850024
                // 1. STP匯款通知查詢回應
                case 701:
                // 2. STP匯款通知確認回應
                case 703:
                    // 701 and 703 go to ProcessStpRemitService with their dataType. Nothing here
                    // parses, logs or raises for them.
                    ProcessStpRemitService(dataType, body);
                    break;
                #endregion ===== STP匯款通知 850024 =====
            }
        }
        #endregion
    }
}
