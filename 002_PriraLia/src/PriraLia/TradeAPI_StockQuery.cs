/*
 * These methods build request messages for stock holdings and profit-and-loss estimates, cost
 * settings, margin quotas and ratios, alert stocks, settlement amounts, historical orders and
 * fills, notices, option position applications and order queries, then send each one to the
 * server. Most of them first check argument lengths or codes and then look up the caller's account
 * in the shared accounts table. They fill a message object, serialize it with toBytes, send it
 * with Publish on the message's topic, and log it. Option and close-out applications also pick a
 * login identity and certificate and sign the message before serializing it. The returned code
 * only reports whether Publish succeeded, not the server's answer.
 */
using System;
using System.Management;
using System.Globalization;
using VelneNo;

#region TradeAPI
namespace PriraLia
{
    public partial class TradeAPI : MomClient
    {
        #region API_SEND
        #region 591 即時庫存明細查詢
        /// <summary>
        /// 證券即時庫存明細損益試算查詢
        /// </summary>
        /// <param name="brokerId">分支代號</param>
        /// <param name="account">受託帳號</param>
        /// <param name="subaccount">分戶帳號</param>
        /// <param name="commodity">商品代碼</param>
        /// <param name="orderType">委託別 A:全部 0:現股 1:融資 2:融券 3:借券賣出 4:借券回補</param>
        /// <returns>錯誤訊息。</returns>
        public ORDER_RETURN_CODE RetrieveMB426(string brokerId, string account, string subaccount, string commodity, char orderType, string user_def = "")
        {
            // The checks run in a fixed order: commodity length, then order type, then account.
            // The first check that fails decides the return code, and nothing is published. The
            // commodity is only measured, not trimmed. "2330" passes, "2330  " (six characters)
            // passes and is sent with its spaces, and a seven-character code returns
            // SYSTEM_COMMODITY_ERROR. An empty commodity passes.
            if (commodity.Length > 6)
            {
                LogAndPrompt(String.Format("[T]證券即時庫存明細損益試算查詢: 商品代碼格式錯誤({0})", commodity), MESSAGE_TYPE.ERROR);
                return ORDER_RETURN_CODE.SYSTEM_COMMODITY_ERROR;
            }
            // Only the six listed characters are accepted, and the match is case-sensitive. Any
            // other value, such as 'a' or ' ', falls to default, is logged and prompted, and
            // returns SYSTEM_TRADETYPE_ERROR.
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
                    LogAndPrompt(String.Format("[T]證券即時庫存明細損益試算查詢: 委託別格式錯誤({0})", orderType), MESSAGE_TYPE.ERROR);
                    return ORDER_RETURN_CODE.SYSTEM_TRADETYPE_ERROR;
            }
            // The account key is the three trimmed parts joined with no separator. For example, "
            // 9A00", "0012345 " and "" give "9A000012345". The key must match the form used when
            // accounts was filled. An unknown key returns TRADE_CLOSED without logging or
            // prompting.
            if (accounts.ContainsKey(brokerId.Trim() + account.Trim() + subaccount.Trim()) == true)
            {
                Account stock_account = accounts[brokerId.Trim() + account.Trim() + subaccount.Trim()];

                // Branch, account and subaccount go into the request trimmed, while Commodity,
                // OrderType and UserDef are copied as passed. All fields are set before toBytes
                // takes the byte image of the message.
                MB426 mbData = new MB426();
                mbData.UserNo = this.UserNo;
                mbData.BranchCode = brokerId.Trim();
                mbData.Account = account.Trim();
                mbData.SubAccount = subaccount.Trim();
                mbData.Commodity = commodity;
                mbData.OrderType = orderType;
                mbData.UserDef = user_def;
                byte[] bRetrieve = mbData.toBytes();
                // Publish uses the message's own topic and data type. Only a result of 0 maps to
                // NO_ERROR; every other value maps to UNKNOWN_ERROR. The method returns right
                // after sending and does not wait for the query's reply.
                sbyte res = Publish(mbData.topic, mbData.dataType, bRetrieve);
                // The request is logged after sending, whatever Publish returned.
                Log("[T]證券即時庫存明細損益試算查詢:" + mbData.toLog());
                return res == 0 ? ORDER_RETURN_CODE.NO_ERROR : ORDER_RETURN_CODE.UNKNOWN_ERROR;
            }
            else
            {
                return ORDER_RETURN_CODE.TRADE_CLOSED;
            }

        }
        #endregion
        #region 593 即時庫存彙總損益試算查詢
        /// <summary>
        /// 證券即時庫存彙總損益試算查詢
        /// </summary>
        /// <param name="brokerId">分支代號</param>
        /// <param name="account">受託帳號</param>
        /// <param name="subaccount">分戶號</param>
        /// <param name="commodity">商品代號</param>
        /// <param name="orderType">委託別 A:全部 0:現股 1:融資 2:融券 3:借券賣出 4:借券回補</param>
        /// <returns>錯誤訊息</returns>
        public ORDER_RETURN_CODE RetrieveMB428(string brokerId, string account, string subaccount, string commodity, char orderType, string user_def = "")
        {
            // Validation follows RetrieveMB426 step for step: commodity at most six characters,
            // then one of 'A', '0'–'4' for the order type, then the account lookup. Only the
            // request type and the log text differ.
            if (commodity.Length > 6)
            {
                LogAndPrompt(String.Format("[T]證券即時庫存彙總損益試算查詢: 商品代碼格式錯誤({0})", commodity), MESSAGE_TYPE.ERROR);
                return ORDER_RETURN_CODE.SYSTEM_COMMODITY_ERROR;
            }
            // Case-sensitive match on exactly these six characters. Anything else returns
            // SYSTEM_TRADETYPE_ERROR before the account is looked up.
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
                    LogAndPrompt(String.Format("[T]證券即時庫存彙總損益試算查詢: 委託別格式錯誤({0})", orderType), MESSAGE_TYPE.ERROR);
                    return ORDER_RETURN_CODE.SYSTEM_TRADETYPE_ERROR;
            }
            // Same joined key as RetrieveMB426. A missing account returns TRADE_CLOSED and nothing
            // is logged.
            if (accounts.ContainsKey(brokerId.Trim() + account.Trim() + subaccount.Trim()) == true)
            {
                Account stock_account = accounts[brokerId.Trim() + account.Trim() + subaccount.Trim()];

                // Fields go into the MB428 request the same way as in RetrieveMB426: trimmed
                // identifiers, with commodity, order type and UserDef unchanged.
                MB428 mbData = new MB428();
                mbData.UserNo = this.UserNo;
                mbData.BranchCode = brokerId.Trim();
                mbData.Account = account.Trim();
                mbData.SubAccount = subaccount.Trim();
                mbData.Commodity = commodity;
                mbData.OrderType = orderType;
                mbData.UserDef = user_def;
                byte[] bRetrieve = mbData.toBytes();
                // Publish result 0 becomes NO_ERROR; any non-zero value becomes UNKNOWN_ERROR.
                sbyte res = Publish(mbData.topic, mbData.dataType, bRetrieve);
                Log("[T]證券即時庫存彙總損益試算查詢:" + mbData.toLog());
                return res == 0 ? ORDER_RETURN_CODE.NO_ERROR : ORDER_RETURN_CODE.UNKNOWN_ERROR;
            }
            else
            {
                return ORDER_RETURN_CODE.TRADE_CLOSED;
            }

        }
        #endregion
        #region 595 自訂成本設定申請
        /// <summary>
        /// 證券自訂成本設定
        /// </summary>
        /// <param name="brokerId">分支代號</param>
        /// <param name="account">受託帳號</param>
        /// <param name="subaccount">分戶帳號</param>
        /// <param name="tradeDate">成交日期，MB591/593內傳回之「成交日期」欄位值</param>
        /// <param name="orderNo">委託書號，MB591/593內傳回之「委託書號」欄位值</param>
        /// <param name="symbol">股票或期貨商品，MB591/593內傳回之「商品代碼」欄位值</param>
        /// <param name="costPrice">自訂單價，修改後的單價</param>
        /// <param name="user_def">個人客製化字串</param>
        /// <returns>錯誤訊息</returns>
        public ORDER_RETURN_CODE RetrieveMB430(string brokerId, string account, string subaccount, string tradeDate, string orderNo, string symbol, decimal costPrice, string user_def = "")
        {
            // Only the length is checked, on the untrimmed string. "20240105" passes, and so does
            // "2024/1/5" because it is also eight characters. The value is trimmed only when it is
            // copied into the request.
            if (tradeDate.Length != 8)
            {
                LogAndPrompt(String.Format("[T]證券自訂成本設定: 成交日期格式錯誤({0})", tradeDate), MESSAGE_TYPE.ERROR);
                return ORDER_RETURN_CODE.SYSTEM_TIRMINATE_DATE_ERR;
            }
            // The order number may be empty or up to ten characters. Longer values return
            // SYSTEM_TRADETYPE_ERROR.
            if (orderNo.Length > 10)
            {
                LogAndPrompt(String.Format("[T]證券自訂成本設定: 委託書號格式錯誤({0})", orderNo), MESSAGE_TYPE.ERROR);
                return ORDER_RETURN_CODE.SYSTEM_TRADETYPE_ERROR;
            }
            // The symbol length is measured before trimming, so "2330   " (seven characters) is
            // rejected even though its trimmed form is four.
            if (symbol.Length > 6)
            {
                LogAndPrompt(String.Format("[T]證券自訂成本設定: 商品代碼格式錯誤({0})", symbol), MESSAGE_TYPE.ERROR);
                return ORDER_RETURN_CODE.SYSTEM_COMMODITY_ERROR;
            }
            // The price must be positive and its decimal.ToString() text at most ten characters.
            // 12.5m gives "12.5" and passes. 0 and -1 fail. 1234567.125m gives "1234567.125"
            // (eleven characters) and fails. A decimal keeps its scale, so 12.50m is measured and
            // sent as "12.50". A failure returns CIP_USER_ID_ERROR.
            if (costPrice <= 0 || costPrice.ToString().Length > 10)
            {
                LogAndPrompt(String.Format("[T]證券自訂成本設定: 自訂單價格式錯誤({0})", costPrice), MESSAGE_TYPE.ERROR);
                return ORDER_RETURN_CODE.CIP_USER_ID_ERROR;
            }

            // Here an unknown account returns TRADE_UNSUPPORTED, not the TRADE_CLOSED returned by
            // the two queries above. Callers that compare codes must tell the two apart.
            if (accounts.ContainsKey(brokerId.Trim() + account.Trim() + subaccount.Trim()) == true)
            {
                Account stock_account = accounts[brokerId.Trim() + account.Trim() + subaccount.Trim()];

                MB430 mbData = new MB430();
                mbData.UserNo = this.UserNo;
                mbData.BranchCode = brokerId.Trim();
                mbData.Account = account.Trim();
                mbData.SubAccount = subaccount.Trim();
                // Trade date, order number and symbol are trimmed here, after their lengths were
                // checked on the untrimmed values.
                mbData.TradeDate = tradeDate.Trim();
                mbData.OrderNo = orderNo.Trim();
                mbData.Symbol = symbol.Trim();
                // The price is sent as the same ToString text that passed the length check, so
                // what was measured is what goes on the wire.
                mbData.CostPrice = costPrice.ToString().Trim();
                mbData.UserDef = user_def;
                byte[] bRetrieve = mbData.toBytes();
                // Only a Publish result of 0 counts as NO_ERROR.
                sbyte res = Publish(mbData.topic, mbData.dataType, bRetrieve);
                Log("[T]證券自訂成本設定:" + mbData.toLog());
                return res == 0 ? ORDER_RETURN_CODE.NO_ERROR : ORDER_RETURN_CODE.UNKNOWN_ERROR;
            }
            else
            {
                return ORDER_RETURN_CODE.TRADE_UNSUPPORTED;
            }

        }
        #endregion
        #region 597 資券配額查詢
        /// <summary>
        /// 證券資券配額查詢
        /// </summary>
        /// <param name="brokerId">分支代號</param>
        /// <param name="account">受託帳號</param>
        /// <param name="subaccount">分戶帳號</param>
        /// <param name="symbol">券種代碼，MB593或自行建檔之商品代碼</param>
        /// <returns>錯誤訊息</returns>        
        public ORDER_RETURN_CODE RetrieveMB432(string brokerId, string account, string subaccount, string symbol, string user_def = "")
        {
            // Only the symbol length is validated; there are no code checks in this query. An
            // empty symbol passes.
            if (symbol.Length > 6)
            {
                LogAndPrompt(String.Format("[T]證券商品代碼格式錯誤({0})", symbol), MESSAGE_TYPE.ERROR);
                return ORDER_RETURN_CODE.SYSTEM_COMMODITY_ERROR;
            }
            // The subaccount is part of the lookup key, so the branch, account and subaccount
            // combination must exist in accounts. Otherwise the method returns TRADE_CLOSED.
            if (accounts.ContainsKey(brokerId.Trim() + account.Trim() + subaccount.Trim()) == true)
            {
                Account stock_account = accounts[brokerId.Trim() + account.Trim() + subaccount.Trim()];

                // The request's fields are set from the trimmed branch, account and symbol plus
                // UserDef before serializing.
                MB432 mbData = new MB432();
                mbData.UserNo = this.UserNo;
                mbData.BranchCode = brokerId.Trim();
                mbData.Account = account.Trim();
                mbData.Symbol = symbol.Trim();
                mbData.UserDef = user_def;
                byte[] bRetrieve = mbData.toBytes();
                // A non-zero Publish result maps to UNKNOWN_ERROR.
                sbyte res = Publish(mbData.topic, mbData.dataType, bRetrieve);
                Log("[T]證券資券配額查詢:" + mbData.toLog());
                return res == 0 ? ORDER_RETURN_CODE.NO_ERROR : ORDER_RETURN_CODE.UNKNOWN_ERROR;
            }
            else
            {
                return ORDER_RETURN_CODE.TRADE_CLOSED;
            }

        }
        #endregion
        #region 599MB434 維持率查詢电文
        /// <summary>
        /// 證券維持率查詢
        /// </summary>
        /// <param name="brokerId">分支代號</param>
        /// <param name="account">受託帳號</param>
        /// <param name="subaccount">分戶帳號</param>
        /// <param name="symbol">券種代碼，MB593或自行建檔之商品代碼</param>
        /// <param name="TradeType">委託類別(A)    (C)融資 (D)融券</param>
        /// <param name="DataType">是否為明細資料(D)是 (S)彙總</param>
        /// <returns>錯誤訊息</returns>        
        public ORDER_RETURN_CODE RetrieveMB434(string brokerId, string account, string subaccount, string symbol, string TradeType, string DataType, string user_def = "")
        {
            // The symbol must be at most six characters, measured before trimming.
            if (symbol.Length > 6)
            {
                LogAndPrompt(String.Format("[T]證券商品代碼格式錯誤({0})", symbol), MESSAGE_TYPE.ERROR);
                return ORDER_RETURN_CODE.SYSTEM_COMMODITY_ERROR;
            }
            // TradeType is compared as a whole string, so "a", "A " or "" are rejected. Only
            // exactly "A", "C" or "D" pass.
            if (TradeType != "A" && TradeType != "C" && TradeType != "D")
            {
                LogAndPrompt(String.Format("[T]委託別格式錯誤({0}) 只能選(全部,融資,融券)", symbol), MESSAGE_TYPE.ERROR);
                return ORDER_RETURN_CODE.SYSTEM_TRADETYPE_ERROR;
            }
            // DataType also allows only the exact strings "S" or "D". Both this check and the one
            // above return SYSTEM_TRADETYPE_ERROR, so the code alone does not say which argument
            // failed.
            if (DataType != "S" && DataType != "D")
            {
                LogAndPrompt(String.Format("[T]格式錯誤({0}) 只能選(明細,彙總)", symbol), MESSAGE_TYPE.ERROR);
                return ORDER_RETURN_CODE.SYSTEM_TRADETYPE_ERROR;
            }
            // Same joined-key lookup as the other stock queries. A missing account returns
            // TRADE_CLOSED.
            if (accounts.ContainsKey(brokerId.Trim() + account.Trim() + subaccount.Trim()) == true)
            {
                Account stock_account = accounts[brokerId.Trim() + account.Trim() + subaccount.Trim()];

                MB434 mbData = new MB434();
                mbData.UserNo = this.UserNo;
                mbData.BranchCode = brokerId.Trim();
                mbData.Account = account.Trim();
                mbData.SubAccount = subaccount.Trim();
                // The symbol goes into the Commodity field trimmed, while TradeType and DataType
                // are sent exactly as validated.
                mbData.Commodity = symbol.Trim();
                mbData.TradeType = TradeType;
                mbData.DataType = DataType;
                mbData.UserDef = user_def;
                byte[] bRetrieve = mbData.toBytes();
                // The topic comes from the message object, so the destination is set by MB434 and
                // not by this method.
                sbyte res = Publish(mbData.Topic, mbData.dataType, bRetrieve);
                Log("[T]證券維持率查詢:" + mbData.toLog());
                return res == 0 ? ORDER_RETURN_CODE.NO_ERROR : ORDER_RETURN_CODE.UNKNOWN_ERROR;
            }
            else
            {
                return ORDER_RETURN_CODE.TRADE_CLOSED;
            }

        }
        #endregion
        #region MB436 警示股票查詢電文
        /// <summary>
        ///  警示股票查詢電文
        /// </summary>
        /// <returns>錯誤訊息</returns>
        public ORDER_RETURN_CODE RetrieveMB436(string user_def = "")
        {
            // There is no account lookup or argument check. The request carries only the user
            // number and UserDef, so it is sent whenever it is called.
            MB436 mbData = new MB436();
            mbData.UserNo = this.UserNo;
            mbData.UserDef = user_def;
            byte[] bRetrieve = mbData.toBytes();
            // The Publish result maps to NO_ERROR only when it is 0.
            sbyte res = Publish(mbData.topic, mbData.dataType, bRetrieve);
            Log("[T]證券警示股票查詢:" + mbData.toLog());
            return res == 0 ? ORDER_RETURN_CODE.NO_ERROR : ORDER_RETURN_CODE.UNKNOWN_ERROR;
        }
        #endregion
        #region MB438 每日交割金額提示查詢電文
        /// <summary>
        /// 每日交割金額提示查詢
        /// </summary>
        /// <param name="brokerId">分支代號</param>
        /// <param name="account">受託帳號</param>
        /// <param name="subaccount">分戶號</param>
        /// <returns>錯誤訊息</returns>        
        public ORDER_RETURN_CODE RetrieveMB438(string brokerId, string account, string subaccount, string user_def = "")
        {

            // The account lookup is the only check, using the same trimmed, joined key as the
            // other stock queries. Unknown accounts return TRADE_CLOSED.
            if (accounts.ContainsKey(brokerId.Trim() + account.Trim() + subaccount.Trim()) == true)
            {
                Account stock_account = accounts[brokerId.Trim() + account.Trim() + subaccount.Trim()];
                MB438 mbData = new MB438();
                mbData.UserNo = this.UserNo;
                // This message names its branch field BrokerId. It still receives the trimmed
                // branch code.
                mbData.BrokerId = brokerId.Trim();
                mbData.Account = account.Trim();
                mbData.SubAccount = subaccount.Trim();
                mbData.UserDef = user_def;
                byte[] bRetrieve = mbData.toBytes();
                // A Publish result of 0 gives NO_ERROR; anything else gives UNKNOWN_ERROR.
                sbyte res = Publish(mbData.Topic, mbData.dataType, bRetrieve);
                Log("[T]證券每日交割金額提示查詢:" + mbData.toLog());
                return res == 0 ? ORDER_RETURN_CODE.NO_ERROR : ORDER_RETURN_CODE.UNKNOWN_ERROR;
            }
            else
            {
                return ORDER_RETURN_CODE.TRADE_CLOSED;
            }

        }
        #endregion
        #region MB450 證券歷史委託查詢送出電文
        /// <summary>
        /// 證券歷史委託查詢
        /// </summary>
        /// <param name="subaccount">若為All, 則該帳號全部分戶</param>
        public ORDER_RETURN_CODE RetrieveMB450(string brokerId, string account, string subaccount, int dateStart, int dateEnd, string commodity, char status, char tradeKind, char productFilter, char type, char deleteFlag, string user_def = "")
        {
            // The dates are ints checked only by digit count. 20240105 has eight digits and
            // passes, while 240105 fails. Calendar validity and start-before-end order are not
            // checked, so 20241399 or a start after the end is still sent.
            if (dateStart.ToString().Length != 8 || dateEnd.ToString().Length != 8)
            {
                LogAndPrompt(String.Format("[T]證券歷史委託查詢: 日期格式錯誤({0})({1})", dateStart, dateEnd), MESSAGE_TYPE.ERROR);
                return ORDER_RETURN_CODE.SYSTEM_TIRMINATE_DATE_ERR;
            }
            // The commodity may be empty or up to six characters and is copied without trimming.
            if (commodity.Length > 6)
            {
                LogAndPrompt(String.Format("[T]證券歷史委託查詢: 商品代碼格式錯誤({0})", commodity), MESSAGE_TYPE.ERROR);
                return ORDER_RETURN_CODE.SYSTEM_COMMODITY_ERROR;
            }
            // A subaccount of "All" still has to form a key that exists in accounts, for example
            // branch + account + "All". Otherwise the method returns TRADE_UNSUPPORTED without
            // logging.
            if (accounts.ContainsKey(brokerId.Trim() + account.Trim() + subaccount.Trim()) == true)
            {
                // Status, product filter, trade kind, type and delete flag are passed straight
                // through with no validation. The dates are sent as their ToString text, such as
                // "20240105".
                MB450 mbData = new MB450();
                mbData.BranchID = brokerId.Trim();
                mbData.AccountNo = account.Trim();
                mbData.SubAccountNo = subaccount.Trim();
                mbData.Status = status;
                mbData.ProductFilter = productFilter;
                mbData.Symbol = commodity;
                mbData.TradeKind = tradeKind;
                mbData.Type = type;
                mbData.StartDate = dateStart.ToString();
                mbData.EndDate = dateEnd.ToString();
                mbData.DeleteFlag = deleteFlag;
                mbData.UserDef = user_def;
                mbData.UserNo = this.UserNo;
                byte[] bRetrieve = mbData.toBytes();
                // The method reports only whether Publish returned 0. The history itself comes
                // back separately.
                sbyte res = Publish(mbData.Topic, mbData.dataType, bRetrieve);
                Log("[T]證券歷史委託查詢:" + mbData.toLog());
                return res == 0 ? ORDER_RETURN_CODE.NO_ERROR : ORDER_RETURN_CODE.UNKNOWN_ERROR;
            }
            else
            {
                return ORDER_RETURN_CODE.TRADE_UNSUPPORTED;
            }
        }
        #endregion MB450
        #region MB452 證券歷史成交查詢送出電文
        /// <summary>
        /// 證券歷史成交查詢
        /// </summary>
        /// <param name="subaccount">若為All, 則該帳號全部分戶</param>
        public ORDER_RETURN_CODE RetrieveMB452(string brokerId, string account, string subaccount, int dateStart, int dateEnd, string commodity, char tradeKind, char productFilter, char type, string user_def = "")
        {
            // Same eight-digit date rule as RetrieveMB450. For example, 20240105 passes and
            // 2024015 fails.
            if (dateStart.ToString().Length != 8 || dateEnd.ToString().Length != 8)
            {
                LogAndPrompt(String.Format("[T]證券歷史成交查詢: 日期格式錯誤({0})({1})", dateStart, dateEnd), MESSAGE_TYPE.ERROR);
                return ORDER_RETURN_CODE.SYSTEM_TIRMINATE_DATE_ERR;
            }
            // The commodity length must be at most six, measured on the untrimmed value.
            if (commodity.Length > 6)
            {
                LogAndPrompt(String.Format("[T]證券歷史成交查詢: 商品代碼格式錯誤({0})", commodity), MESSAGE_TYPE.ERROR);
                return ORDER_RETURN_CODE.SYSTEM_COMMODITY_ERROR;
            }
            // An unknown account key returns TRADE_UNSUPPORTED, the same as in RetrieveMB450.
            if (accounts.ContainsKey(brokerId.Trim() + account.Trim() + subaccount.Trim()) == true)
            {
                // This request is like the MB450 one without status and delete flag. The filter
                // characters are copied unchecked.
                MB452 mbData = new MB452();
                mbData.BranchID = brokerId.Trim();
                mbData.AccountNo = account.Trim();
                mbData.SubAccountNo = subaccount.Trim();
                mbData.ProductFilter = productFilter;
                mbData.Symbol = commodity;
                mbData.TradeKind = tradeKind;
                mbData.Type = type;
                mbData.StartDate = dateStart.ToString();
                mbData.EndDate = dateEnd.ToString();
                mbData.UserDef = user_def;
                mbData.UserNo = this.UserNo;
                byte[] bRetrieve = mbData.toBytes();
                // A non-zero Publish result maps to UNKNOWN_ERROR.
                sbyte res = Publish(mbData.Topic, mbData.dataType, bRetrieve);
                Log("[T]證券歷史成交查詢:" + mbData.toLog());
                return res == 0 ? ORDER_RETURN_CODE.NO_ERROR : ORDER_RETURN_CODE.UNKNOWN_ERROR;
            }
            else
            {
                return ORDER_RETURN_CODE.TRADE_UNSUPPORTED;
            }
        }
        #endregion MB452
        #region MB102 公告查詢
        /// <summary>
        /// 公告查詢
        /// </summary>
        /// <param name="startDate">開始日期(yyyyMMdd)</param>
        /// <param name="endDate">結束日期(yyyyMMdd)</param>
        /// <returns>0:成功 -9:參數錯誤 -1:網路不通</returns>
        public int RetrieveNotice(string startDate, string endDate, char type = ' ', char kind = ' ')
        {
            // The notice request always carries com_type 'T'. type and kind default to a space
            // when the caller omits them.
            MB102 notice = new MB102();
            notice.user_no = this.UserNo;
            notice.com_type = 'T';
            notice.notice_type = type;
            notice.kind = kind;
            // Convert.ToInt32 accepts surrounding whitespace, so " 20240105" passes and is sent
            // with the space. Non-numeric or out-of-range text throws and is caught below,
            // returning -9. A null string converts to 0 and fails the threshold check. Dates only
            // have to be at least 20160000 numerically, and start and end are not compared to each
            // other.
            try
            {
                if (Convert.ToInt32(startDate) < 20160000)
                {
                    Log("[T]公告查詢錯誤.." + startDate + "," + endDate + "," + type + "," + kind + ".");
                    return -9;
                }
                if (Convert.ToInt32(endDate) < 20160000)
                {
                    Log("[T]公告查詢錯誤." + startDate + "," + endDate + "," + type + "," + kind + ".");
                    return -9;
                }
                // The dates are stored only after both checks pass, so a rejected call never fills
                // the request.
                notice.start_date = startDate;
                notice.end_date = endDate;
            }
            catch (Exception ex)
            {
                // Any conversion failure is logged with the raw arguments and returns -9. No
                // prompt is shown and nothing is sent.
                Log("[T]公告查詢錯誤..." + startDate + "," + endDate + "," + type + "," + kind + "." + ex.Message);
                return -9;
            }
            // The request is serialized through its MomBase reference. toBytes and dataType come
            // from that object.
            MomBase mbData = notice;
            byte[] bRetrieve = mbData.toBytes();
            // The topic here is the fixed "Notice.Sv", not a property of the message. The raw
            // sbyte from Publish is returned as an int, not mapped to ORDER_RETURN_CODE.
            sbyte res = Publish("Notice.Sv", mbData.dataType, bRetrieve);
            Log("[T]公告查詢送出：" + mbData.toLog());
            return res;
        }
        #endregion
        #region MB220 選擇權組合/拆解申請
        /// <summary>
        /// 選擇權全部部位組合申請
        /// </summary>
        /// <returns>錯誤訊息</returns>
        public ORDER_RETURN_CODE OptConstituteAll(string BrkID, string Actno, string usrDef)
        {
            // Option applications look up accounts by branch + account only, with no subaccount.
            // For example, "9A00" and "0012345" give the key "9A000012345". That account must be
            // present under this two-part key.
            Account acc = null;
            string key = BrkID.Trim() + Actno.Trim();
            if (accounts.TryGetValue(key, out acc))
            {
                MB220 mbData = new MB220();
                mbData.User_no = this.UserNo;
                mbData.IP = this.IP;
                mbData.Source = _source_id;
                // For the is_first account, the session's login id and certificate are used; every
                // other account uses its own login id and certificate. The chosen ID and Cert_no
                // are the ones passed to CAWDSigning below, so they must be set before signing.
                if (acc.is_first)
                {
                    mbData.ID = _login_id;
                    mbData.Cert_no = certNo;
                }
                else
                {
                    mbData.ID = acc.login_id;
                    mbData.Cert_no = acc.ca_cert_no;
                }
                // The branch sent is _branch followed by the account record's trimmed branch code,
                // not the BrkID argument.
                mbData.Branch_id = _branch + acc.branch_code.Trim();
                mbData.Account = acc.account_id;
                // Apply type '0' is sent with every position reference, date and quantity left
                // empty. No individual position is named in this request.
                mbData.ApplyType = '0';
                mbData.TradeDate = "";
                mbData.OrderNo = "";
                mbData.MatchSeq = "";
                mbData.OrderNoSeq = "";
                mbData.OrderNo2 = "";
                mbData.MatchSeq2 = "";
                mbData.OrderNoSeq2 = "";
                mbData.Qty = "";
                mbData.TradeDate2 = "";
                // do_cert '1' sends CAFlag 'N'; any other value sends 'Y'.
                mbData.CAFlag = acc.do_cert == '1' ? 'N' : 'Y';
                mbData.Userdef = usrDef;
                // The signature covers the plaintext built from the fields set so far, so every
                // plaintext field, including Userdef, must be set first. Changing a field after
                // this line would make the signature no longer match the message.
                string signedData = CAWDSigning(mbData.Cert_no, mbData.ID, mbData.Userdef, mbData.PlaintextToString());
                string plainBase64 = mbData.PlaintextBase64ToString();
                // The signed data and Base64 plaintext travel with their string lengths, taken
                // from the same strings just produced.
                mbData.SignedData = signedData;
                mbData.SignedDataLen = signedData.Length;
                mbData.PlantxtBase64 = plainBase64;
                mbData.PlantxtBase64Len = plainBase64.Length;
                byte[] bOrder = mbData.toBytes();
                sbyte res = Publish(mbData.Topic, mbData.dataType, bOrder);
                // The raw Publish result is logged together with the message before it is mapped
                // to a return code.
                Log(String.Format("res:{0} log:{1}", res, mbData.toLog()));
                return res == 0 ? ORDER_RETURN_CODE.NO_ERROR : ORDER_RETURN_CODE.UNKNOWN_ERROR;
            }
            else
            {
                // An unknown account is logged and prompted as an error and returns TRADE_CLOSED.
                LogAndPrompt("[T](OptSeparate)查無帳號:[" + key + "]", MESSAGE_TYPE.ERROR);
                return ORDER_RETURN_CODE.TRADE_CLOSED;
            }
        }

        /// <summary>
        /// 選擇權部位拆解申請
        /// </summary>
        /// <returns>錯誤訊息</returns>
        public ORDER_RETURN_CODE OptSeparate(string BrkID, string Actno, char applytype, string date, string orderno, string matchseq, string ordernoseq, string orderno2, string matchseq2, string ordernoseq2, int qty, string date2, string usrDef)
        {
            Account acc = null;
            string key = BrkID.Trim() + Actno.Trim();
            // The key is branch + account without a subaccount, as in OptConstituteAll.
            if (accounts.TryGetValue(key, out acc))
            {
                MB220 mbData = new MB220();
                mbData.User_no = this.UserNo;
                mbData.IP = this.IP;
                mbData.Source = _source_id;
                // Same identity choice as OptConstituteAll: session login and certificate for the
                // is_first account, otherwise the account's own.
                if (acc.is_first)
                {
                    mbData.ID = _login_id;
                    mbData.Cert_no = certNo;
                }
                else
                {
                    mbData.ID = acc.login_id;
                    mbData.Cert_no = acc.ca_cert_no;
                }
                // The branch is _branch plus the account record's trimmed branch code.
                mbData.Branch_id = _branch + acc.branch_code.Trim();
                mbData.Account = acc.account_id;
                mbData.ApplyType = applytype;
                // An eight-character date, judged after trimming, is parsed as yyyyMMdd and
                // rewritten, so "20240105" becomes "2024/01/05". The "/" in the output pattern is
                // the current culture's date separator. Any other length, such as "" or an already
                // formatted "2024/01/05", is sent unchanged. An eight-character value that is not
                // a valid date, such as "20241305", makes ParseExact throw, and the exception is
                // not caught here.
                if (date.Trim().Length == 8)
                {
                    DateTime tradeDate = DateTime.ParseExact(date, "yyyyMMdd", null, DateTimeStyles.AllowWhiteSpaces);
                    mbData.TradeDate = tradeDate.ToString("yyyy/MM/dd");
                }
                else
                {
                    mbData.TradeDate = date;
                }
                // Order numbers and sequence numbers for both positions are copied unchanged.
                mbData.OrderNo = orderno;
                mbData.MatchSeq = matchseq;
                mbData.OrderNoSeq = ordernoseq;
                mbData.OrderNo2 = orderno2;
                mbData.MatchSeq2 = matchseq2;
                mbData.OrderNoSeq2 = ordernoseq2;
                // The quantity is sent as its decimal text with no range check, so 0 or negative
                // values are sent as "0" or "-3".
                mbData.Qty = qty.ToString();
                // The second date follows the same rule: eight characters after trimming are
                // reformatted, and any other value is passed through.
                if (date2.Trim().Length == 8)
                {
                    DateTime tradeDate2 = DateTime.ParseExact(date2, "yyyyMMdd", null, DateTimeStyles.AllowWhiteSpaces);
                    mbData.TradeDate2 = tradeDate2.ToString("yyyy/MM/dd");
                }
                else
                {
                    mbData.TradeDate2 = date2;
                }
                // CAFlag is 'N' when do_cert is '1', and 'Y' otherwise.
                mbData.CAFlag = acc.do_cert == '1' ? 'N' : 'Y';
                mbData.Userdef = usrDef;
                // Signing must come after every plaintext field, including the converted dates and
                // quantity, is set.
                string signedData = CAWDSigning(mbData.Cert_no, mbData.ID, mbData.Userdef, mbData.PlaintextToString());
                string plainBase64 = mbData.PlaintextBase64ToString();
                mbData.SignedData = signedData;
                mbData.SignedDataLen = signedData.Length;
                mbData.PlantxtBase64 = plainBase64;
                mbData.PlantxtBase64Len = plainBase64.Length;
                byte[] bOrder = mbData.toBytes();
                sbyte res = Publish(mbData.Topic, mbData.dataType, bOrder);
                Log(String.Format("res:{0} log:{1}", res, mbData.toLog()));
                // Only a Publish result of 0 gives NO_ERROR.
                return res == 0 ? ORDER_RETURN_CODE.NO_ERROR : ORDER_RETURN_CODE.UNKNOWN_ERROR;
            }
            else
            {
                LogAndPrompt("[T](OptSeparate)查無帳號:[" + key + "]", MESSAGE_TYPE.ERROR);
                return ORDER_RETURN_CODE.TRADE_CLOSED;
            }
        }
        #endregion
        #region MB221 選擇權組合申請
        /// <summary>
        /// 選擇權部位組合申請
        /// </summary>
        /// <returns>錯誤訊息</returns>
        public ORDER_RETURN_CODE OptConstitute(string BrkID, string Actno, string comid, string comym, char cp, char bs, string strikeprice, string comid2, string comym2, char cp2, char bs2, string strikeprice2, char applyType, int applyqty, string userdef)
        {
            // The key is trimmed branch + trimmed account. The request, though, takes BrkID and
            // Actno as passed, so " 9A00" is sent as _branch + " 9A00".
            string key = BrkID.Trim() + Actno.Trim();
            Account acc;
            if (accounts.TryGetValue(key, out acc))
            {
                MB221 mbData = new MB221();
                mbData.UserNo = this.UserNo;
                mbData.IP = this.IP;
                mbData.Source = _source_id;
                // Identity and certificate come from the session for the is_first account,
                // otherwise from the account record. Both are used for the signature.
                if (acc.is_first)
                {
                    mbData.ID = _login_id;
                    mbData.CertNo = certNo;
                }
                else
                {
                    mbData.ID = acc.login_id;
                    mbData.CertNo = acc.ca_cert_no;
                }
                // Userdef is set before signing because CAWDSigning takes it as an argument.
                mbData.Userdef = userdef;
                mbData.Branch_id = _branch + BrkID;
                mbData.Acno = Actno;
                // Both legs' commodity, month, call/put, strike and buy/sell values are copied
                // without checking.
                mbData.CommID = comid;
                mbData.ComYM1 = comym;
                mbData.CP = cp;
                mbData.StrikePrice1 = strikeprice;
                mbData.BS = bs;
                mbData.CommID2 = comid2;
                mbData.ComYM2 = comym2;
                mbData.CP2 = cp2;
                mbData.StrikePrice2 = strikeprice2;
                mbData.BS2 = bs2;
                mbData.ApplyType = applyType;
                // The apply quantity goes out as int text with no range check.
                mbData.ApplyQty = applyqty.ToString();
                // do_cert '1' gives CAFlag 'N'; any other value gives 'Y'.
                mbData.CAFlag = acc.do_cert == '1' ? 'N' : 'Y';
                // The signature is computed over the filled plaintext. The signed and Base64
                // strings and their lengths are stored before toBytes.
                string signedData = CAWDSigning(mbData.CertNo, mbData.ID, mbData.Userdef, mbData.PlaintextToString());
                string plainBase64 = mbData.PlaintextBase64ToString();
                mbData.SignedData = signedData;
                mbData.SignedDataLen = signedData.Length;
                mbData.PlantxtBase64 = plainBase64;
                mbData.PlantxtBase64Len = plainBase64.Length;
                byte[] bOrder = mbData.toBytes();
                sbyte res = Publish(mbData.Topic, mbData.dataType, bOrder);
                Log(String.Format("res:{0} log:{1}", res, mbData.toLog()));
                // A non-zero Publish result maps to UNKNOWN_ERROR.
                return res == 0 ? ORDER_RETURN_CODE.NO_ERROR : ORDER_RETURN_CODE.UNKNOWN_ERROR;
            }
            else
            {
                LogAndPrompt("[T](OptConstitute)查無帳號:[" + key + "]", MESSAGE_TYPE.ERROR);
                return ORDER_RETURN_CODE.TRADE_CLOSED;
            }
        }
        #endregion
        #region MB223 平倉申請
        /// <summary>
        /// 期權平倉申請
        /// </summary>
        /// <returns>錯誤訊息</returns>
        public ORDER_RETURN_CODE RetrieveCoverApply(string BrkID, string Actno, string tradeDate1, string orderNo1, string matchSeq1, string orderNoSeq1, string tradeDate2, string orderNo2, string matchSeq2, string orderNoSeq2, char comType, string comid, string comym, string strikePrice, char cp, int qty, string userdef)
        {
            Account acc = null;
            string key = BrkID.Trim() + Actno.Trim();
            // Close-out requests use the two-part key of branch + account.
            if (accounts.TryGetValue(key, out acc))
            {
                MB223 mbData = new MB223();
                mbData.UserNo = this.UserNo;
                mbData.IP = this.IP;
                mbData.Source = _source_id;
                // Same identity rule as the option applications: session credentials for the
                // is_first account, otherwise the account's own.
                if (acc.is_first)
                {
                    mbData.ID = _login_id;
                    mbData.CertNo = certNo;
                }
                else
                {
                    mbData.ID = acc.login_id;
                    mbData.CertNo = acc.ca_cert_no;
                }
                mbData.Userdef = userdef;
                // The branch sent is _branch plus the trimmed BrkID argument, while Acno is the
                // untrimmed Actno.
                mbData.Branch_id = _branch + BrkID.Trim();
                mbData.Acno = Actno;
                // The length is checked without trimming. "20240105" becomes "2024/01/05", while "
                // 20240105" (nine characters) is sent unchanged. An invalid eight-character date
                // throws from ParseExact and is not caught.
                if (tradeDate1.Length == 8)
                {
                    DateTime date1 = DateTime.ParseExact(tradeDate1, "yyyyMMdd", null, DateTimeStyles.AllowWhiteSpaces);
                    mbData.TradeDate1 = date1.ToString("yyyy/MM/dd");
                }
                else
                {
                    mbData.TradeDate1 = tradeDate1;
                }
                mbData.OrderNo1 = orderNo1;
                mbData.MatchSeq1 = matchSeq1;
                mbData.OrderNoSeq1 = orderNoSeq1;
                // tradeDate2 may be null, and it is then copied into the request as null. An
                // eight-character value is reformatted like tradeDate1.
                if (tradeDate2 != null && tradeDate2.Length == 8)
                {
                    DateTime date2 = DateTime.ParseExact(tradeDate2, "yyyyMMdd", null, DateTimeStyles.AllowWhiteSpaces);
                    mbData.TradeDate2 = date2.ToString("yyyy/MM/dd");
                }
                else
                {
                    mbData.TradeDate2 = tradeDate2;
                }
                mbData.OrderNo2 = orderNo2;
                mbData.MatchSeq2 = matchSeq2;
                mbData.OrderNoSeq2 = orderNoSeq2;
                mbData.ComType = comType;
                mbData.ComID = comid;
                mbData.ComYM = comym;
                // Dots are removed from the strike price, so "17500.5" becomes "175005" and
                // "17500" stays "17500". The strike is trimmed after the dot is removed.
                mbData.StrikePrice = strikePrice.Replace(".", "").Trim();
                // A call/put value of 'F' is sent as a space; every other character passes
                // through.
                mbData.CPType = cp == 'F' ? ' ' : cp;
                // The quantity is sent as int text with no check.
                mbData.ApplyQty = qty.ToString();
                mbData.CAFlag = acc.do_cert == '1' ? 'N' : 'Y';
                // Signing comes after all fields above are final. The signed data and Base64
                // plaintext are then attached with their lengths.
                string signedData = CAWDSigning(mbData.CertNo, mbData.ID, mbData.Userdef, mbData.PlaintextToString());
                string plainBase64 = mbData.PlaintextBase64ToString();
                mbData.SignedData = signedData;
                mbData.SignedDataLen = signedData.Length;
                mbData.PlantxtBase64 = plainBase64;
                mbData.PlantxtBase64Len = plainBase64.Length;
                byte[] bOrder = mbData.toBytes();
                sbyte res = Publish(mbData.Topic, mbData.dataType, bOrder);
                Log(String.Format("res:{0} log:{1}", res, mbData.toLog()));
                return res == 0 ? ORDER_RETURN_CODE.NO_ERROR : ORDER_RETURN_CODE.UNKNOWN_ERROR;
            }
            else
            {
                // An unknown account is logged and prompted, and the method returns TRADE_CLOSED.
                LogAndPrompt("[T](Order)查無帳號:[" + key + "]", MESSAGE_TYPE.ERROR);
                return ORDER_RETURN_CODE.TRADE_CLOSED;
            }
        }
        #endregion
        #region MB226 選擇權部位沖銷申請
        /// <summary>
        /// 選擇權部位沖銷申請
        /// </summary>
        /// <returns>錯誤訊息</returns>
        public ORDER_RETURN_CODE OptPositionNet(string BrkID, string Actno, string comid1, char bs1, string ym1, string strike1, char cp1, string comid2, char bs2, string ym2, string strike2, char cp2, int qty1, string userdef)
        {
            Account acc = null;
            string key = BrkID.Trim() + Actno.Trim();
            // The key is branch + account without a subaccount.
            if (accounts.TryGetValue(key, out acc))
            {
                MB226 mbData = new MB226();
                mbData.UserNo = this.UserNo;
                mbData.IP = this.IP;
                mbData.Source = _source_id;
                // The login id and certificate are chosen the same way as in the other option
                // applications and feed the signature.
                if (acc.is_first)
                {
                    mbData.ID = _login_id;
                    mbData.CertNo = certNo;
                }
                else
                {
                    mbData.ID = acc.login_id;
                    mbData.CertNo = acc.ca_cert_no;
                }
                // The branch is _branch plus the trimmed BrkID, while Acno is Actno exactly as
                // passed.
                mbData.Branch_id = _branch + BrkID.Trim();
                mbData.Acno = Actno;
                // The two legs are copied unchanged. This request has no apply-type field to set.
                mbData.CommID = comid1;
                mbData.ComYM1 = ym1;
                mbData.CP = cp1;
                mbData.StrikePrice1 = strike1;
                mbData.BS = bs1;
                mbData.CommID2 = comid2;
                mbData.ComYM2 = ym2;
                mbData.CP2 = cp2;
                mbData.StrikePrice2 = strike2;
                mbData.BS2 = bs2;
                mbData.ApplyQty = qty1.ToString();
                mbData.Userdef = userdef;
                // do_cert '1' gives CAFlag 'N'; anything else gives 'Y'.
                mbData.CAFlag = acc.do_cert == '1' ? 'N' : 'Y';
                // The plaintext is signed only after Userdef and every leg field have been
                // assigned.
                string signedData = CAWDSigning(mbData.CertNo, mbData.ID, mbData.Userdef, mbData.PlaintextToString());
                string plainBase64 = mbData.PlaintextBase64ToString();
                mbData.SignedData = signedData;
                mbData.SignedDataLen = signedData.Length;
                mbData.PlantxtBase64 = plainBase64;
                mbData.PlantxtBase64Len = plainBase64.Length;
                byte[] bOrder = mbData.toBytes();
                sbyte res = Publish(mbData.Topic, mbData.dataType, bOrder);
                Log(String.Format("res:{0} log:{1}", res, mbData.toLog()));
                // The return code reflects only whether Publish returned 0.
                return res == 0 ? ORDER_RETURN_CODE.NO_ERROR : ORDER_RETURN_CODE.UNKNOWN_ERROR;
            }
            else
            {
                LogAndPrompt("[T](OptPositionNet)查無帳號:[" + key + "]", MESSAGE_TYPE.ERROR);
                return ORDER_RETURN_CODE.TRADE_CLOSED;
            }
        }
        #endregion
        #region MB329 委託查詢
        /// <summary>
        /// 委託查詢
        /// </summary>
        /// <returns>錯誤訊息</returns>
        public ORDER_RETURN_CODE RetrieveOrders(string BrkID, string Actno, string SubActno, string userdef, char Func, string StartDate = "", string EndDate = "")
        {
            Account acc = null;
            string key = BrkID.Trim() + Actno.Trim() + SubActno.Trim();
            // This lookup uses the three-part key with subaccount, unlike the option methods.
            if (accounts.TryGetValue(key, out acc))
            {
                MB329 mbData = new MB329();
                mbData.user_no = this.UserNo;
                // Account, branch, company and subaccount come from the stored account record, not
                // from the arguments, so the request carries the record's values. StartDate and
                // EndDate default to "" and are sent unchanged.
                mbData.account = acc.account_id;
                mbData.branch_code = acc.branch_code;
                mbData.comp_code = acc.comp_code;
                mbData.enddate = EndDate;
                mbData.function = Func;
                mbData.startdate = StartDate;
                mbData.subaccount = acc.subaccount_id;
                mbData.user_def = userdef;
                byte[] bRetrieve = mbData.toBytes();
                AddMultiPacketQuery(mbData.dataType, mbData.user_def); // 先登記多包查詢再送出: 回覆可能早於登記
                sbyte res = Publish(mbData.topic, mbData.dataType, bRetrieve);
                // If sending fails, the registration is removed under the same lock used to add
                // it, so a failed send leaves no entry under this user_def.
                if (res != 0)
                {
                    lock (MultiPacketContents) MultiPacketContents.Remove(mbData.user_def);
                }
                // The request is logged after the send and after any cleanup.
                Log(mbData.toLog());
                return res == 0 ? ORDER_RETURN_CODE.NO_ERROR : ORDER_RETURN_CODE.UNKNOWN_ERROR;
            }
            else
            {
                LogAndPrompt("[T](RetrieveOrders)查無帳號:[" + key + "]", MESSAGE_TYPE.ERROR);
                return ORDER_RETURN_CODE.TRADE_CLOSED;
            }
        }

        /// <summary>
        /// Registers one pending multi-packet result keyed by UserDef. It starts with CurrentNo and
        /// TotalNo at 0, no MBdata, and UpdateTick taken from QueueUpdateTick. The entry is added
        /// under the MultiPacketContents lock, the same lock RetrieveOrders uses for removal.
        /// </summary>
        private void AddMultiPacketQuery(int DataType, string UserDef)
        {
            try
            {
                MultiPacketQueryResult query = new MultiPacketQueryResult();
                query.CurrentNo = 0;
                query.DataType = DataType;
                query.MBdata = null;
                query.TotalNo = 0;
                query.UpdateTick = QueueUpdateTick;
                query.UserDef = UserDef;
                lock (MultiPacketContents)
                {
                    MultiPacketContents.Add(query.UserDef, query);
                }
            }
            catch (Exception ex)
            {
                // Any exception from building or adding the entry is only logged and prompted.
                // RetrieveOrders still goes on to publish the query.
                LogAndPrompt("[T] 多包查詢異常 :" + ex.Message, MESSAGE_TYPE.ERROR);
            }
        }
        #endregion
        #endregion
    }
}
#endregion
