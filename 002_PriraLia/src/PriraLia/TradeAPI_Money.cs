/*
 * Builds the money-transfer and VWAP requests. The six money methods look up the account by broker
 * ID and account alone, prefix _branch to its branch code, and publish one request. MB267 and
 * MB269 also fill the login ID, certificate serial and CA flag, and attach a PKCS#7 signature from
 * CAWDSigning. The two VWAP methods take a caller-built message, register it as a multi-packet
 * query and publish it without any account lookup.
 */
using System;
using VelneNo;

namespace PriraLia
{
    public partial class TradeAPI : MomClient
    {
        #region 匯款通知 850005 (Money.Sv)
        /// <summary>
        /// 收款銀行匯款通知查詢 (MB261 -> MB262)
        /// </summary>
        public ORDER_RETURN_CODE RetrieveMB261(string brokerId, string account, char kind, string user_def = "")
        {
            Account acc = null;
            // The key has no subaccount part, unlike the GTD queries; an unknown account returns
            // TRADE_CLOSED and nothing is sent.
            if (accounts.TryGetValue(brokerId.Trim() + account.Trim(), out acc))
            {
                MB261 mbData = new MB261(this.UserNo, _branch + acc.branch_code.Trim(), acc.account_id, user_def, kind);
                byte[] bRetrieve = mbData.toBytes();
                Publish(mbData.Topic, mbData.dataType, bRetrieve);
                Log("[T]收款銀行查詢:" + mbData.toLog());
                // NO_ERROR is returned once Publish has been called; the value Publish returns is
                // not examined here.
                return ORDER_RETURN_CODE.NO_ERROR;
            }
            else
            {
                return ORDER_RETURN_CODE.TRADE_CLOSED;
            }
        }

        /// <summary>
        /// 出金申請紀錄查詢 (MB263 -> MB264)
        /// </summary>
        public ORDER_RETURN_CODE RetrieveMB263(string brokerId, string account, string user_def = "")
        {
            Account acc = null;
            if (accounts.TryGetValue(brokerId.Trim() + account.Trim(), out acc))
            {
                MB263 mbData = new MB263(this.UserNo, _branch + acc.branch_code.Trim(), acc.account_id, user_def);
                byte[] bRetrieve = mbData.toBytes();
                Publish(mbData.Topic, mbData.dataType, bRetrieve);
                Log("[T]出金申請紀錄查詢:" + mbData.toLog());
                return ORDER_RETURN_CODE.NO_ERROR;
            }
            else
            {
                return ORDER_RETURN_CODE.TRADE_CLOSED;
            }
        }

        /// <summary>
        /// 入出金明細查詢 (MB265 -> MB266)
        /// </summary>
        /// <param name="startDate">開始日期(yyyyMMdd)</param>
        /// <param name="endDate">結束日期(yyyyMMdd)</param>
        public ORDER_RETURN_CODE RetrieveMB265(string brokerId, string account, string startDate, string endDate, string user_def = "")
        {
            Account acc = null;
            if (accounts.TryGetValue(brokerId.Trim() + account.Trim(), out acc))
            {
                // The start and end dates are passed through unchanged, with no format or range
                // check.
                MB265 mbData = new MB265(this.UserNo, _branch + acc.branch_code.Trim(), acc.account_id, user_def, startDate, endDate);
                byte[] bRetrieve = mbData.toBytes();
                Publish(mbData.Topic, mbData.dataType, bRetrieve);
                Log("[T]入出金明細查詢:" + mbData.toLog());
                return ORDER_RETURN_CODE.NO_ERROR;
            }
            else
            {
                return ORDER_RETURN_CODE.TRADE_CLOSED;
            }
        }

        /// <summary>
        /// 出金申請/匯款取消 (MB267 -> MB268), 以憑證簽章
        /// </summary>
        /// <param name="functionType">功能別 1:出金,2:匯款取消</param>
        /// <param name="applyType">1: 一般申請; 2: 當月結</param>
        public ORDER_RETURN_CODE RetrieveMB267(string brokerId, string account, string currency, decimal amount, string bankMark, string bankAccount, string withdrawDate, char applyType, char functionType, string cancelSeq = "", string user_def = "")
        {
            Account acc = null;
            if (accounts.TryGetValue(brokerId.Trim() + account.Trim(), out acc))
            {
                // MB267 is filled field by field rather than through a constructor; these values
                // feed both the signed plaintext and the serialized bytes below.
                MB267 mbData = new MB267();
                mbData.UserNo = this.UserNo;
                mbData.IP = this.IP;
                mbData.Source = _source_id;
                // The is_first account uses the main login ID and certNo; other accounts use their
                // own login ID and ca_cert_no.
                mbData.ID = acc.is_first ? _login_id : acc.login_id;
                mbData.CertNo = acc.is_first ? certNo : acc.ca_cert_no;
                mbData.UserDef = user_def;
                mbData.BrokerId = _branch + acc.branch_code.Trim();
                mbData.Account = acc.account_id;
                mbData.Currency = currency;
                // Amount is sent in hundredths: Math.Round on a decimal rounds half to even, so
                // 12.345 becomes 1234.5 and then "1234", while 12.355 gives "1236".
                mbData.Amount = Math.Round(amount * 100).ToString();
                mbData.BankMark = bankMark;
                mbData.BankAccount = bankAccount;
                mbData.WithdrawDate = withdrawDate;
                mbData.ApplyType = applyType;
                // do_cert '1' sends 'N'; any other value, including an unset one, sends 'Y'.
                mbData.CAFlag = acc.do_cert == '1' ? 'N' : 'Y';
                mbData.WithdrawCancelSeq = cancelSeq;
                mbData.FunctionType = functionType;
                mbData.Psource = 'W';
                // Signing runs after all request fields are set; without a certificate serial, or
                // with no matching certificate, CAWDSigning returns "", so SignedDataLen becomes
                // 0.
                string signedData = CAWDSigning(mbData.CertNo, mbData.ID, mbData.UserDef, mbData.PlaintextToString());
                string plainBase64 = mbData.PlainTextBase64ToString();
                mbData.SignedData = signedData;
                // The length fields are character counts of Base64 strings, which equal their byte
                // counts because Base64 uses only ASCII.
                mbData.SignedDataLen = signedData.Length;
                mbData.PlantxtBase64 = plainBase64;
                mbData.PlantxtBase64Len = plainBase64.Length;
                byte[] bRetrieve = mbData.toBytes();
                Publish(mbData.Topic, mbData.dataType, bRetrieve);
                Log("[T]出金申請:" + mbData.toLog());
                return ORDER_RETURN_CODE.NO_ERROR;
            }
            else
            {
                return ORDER_RETURN_CODE.TRADE_CLOSED;
            }
        }

        /// <summary>
        /// 換匯申請 (MB269 -> MB270), 以憑證簽章
        /// </summary>
        /// <param name="code">0=單向出(台幣轉外幣) ,1=單向入(外幣轉台幣)</param>
        public ORDER_RETURN_CODE RetrieveMB269(string brokerId, string account, decimal amount, char code, string user_def = "")
        {
            Account acc = null;
            if (accounts.TryGetValue(brokerId.Trim() + account.Trim(), out acc))
            {
                // Like MB267 but with no currency, bank or date fields; Code picks the direction
                // named in its doc comment.
                MB269 mbData = new MB269();
                mbData.UserNo = this.UserNo;
                mbData.IP = this.IP;
                mbData.Source = _source_id;
                mbData.ID = acc.is_first ? _login_id : acc.login_id;
                mbData.CertNo = acc.is_first ? certNo : acc.ca_cert_no;
                mbData.UserDef = user_def;
                mbData.BrokerId = _branch + acc.branch_code.Trim();
                mbData.Account = acc.account_id;
                // Uses the same hundredths conversion as MB267, e.g. 100.5 becomes "10050".
                mbData.Amount = Math.Round(amount * 100).ToString();
                mbData.Code = code;
                mbData.CAFlag = acc.do_cert == '1' ? 'N' : 'Y';
                mbData.Psource = 'W';
                string signedData = CAWDSigning(mbData.CertNo, mbData.ID, mbData.UserDef, mbData.PlaintextToString());
                string plainBase64 = mbData.PlainTextBase64ToString();
                mbData.SignedData = signedData;
                mbData.SignedDataLen = signedData.Length;
                mbData.PlantxtBase64 = plainBase64;
                mbData.PlantxtBase64Len = plainBase64.Length;
                byte[] bRetrieve = mbData.toBytes();
                Publish(mbData.Topic, mbData.dataType, bRetrieve);
                Log("[T]換匯申請:" + mbData.toLog());
                return ORDER_RETURN_CODE.NO_ERROR;
            }
            else
            {
                return ORDER_RETURN_CODE.TRADE_CLOSED;
            }
        }

        /// <summary>
        /// 出金/換匯申請狀態查詢 (MB271 -> MB272)
        /// </summary>
        public ORDER_RETURN_CODE RetrieveMB271(string brokerId, string account, string user_def = "")
        {
            Account acc = null;
            if (accounts.TryGetValue(brokerId.Trim() + account.Trim(), out acc))
            {
                // Status query covering both withdrawal and exchange requests, with the same
                // lookup and fields as MB263.
                MB271 mbData = new MB271(this.UserNo, _branch + acc.branch_code.Trim(), acc.account_id, user_def);
                byte[] bRetrieve = mbData.toBytes();
                Publish(mbData.Topic, mbData.dataType, bRetrieve);
                Log("[T]申請狀態查詢:" + mbData.toLog());
                return ORDER_RETURN_CODE.NO_ERROR;
            }
            else
            {
                return ORDER_RETURN_CODE.TRADE_CLOSED;
            }
        }
        #endregion

        #region VWAP (VWap.Sv)
        /// <summary>
        /// VWAP工作基準日查詢 (MB340 -> MB341): 登記多包查詢並送出, 回覆收齊後才通知
        /// </summary>
        public ORDER_RETURN_CODE RetrieveMB340(MB340 mbData)
        {
            // Only User_no is overwritten with the logged-in UserNo; every other field comes from
            // the caller.
            mbData.User_no = this.UserNo;
            // The registration below uses the request's own dataType and user_def, whereas the GTD
            // queries register their reply type.
            byte[] bRetrieve = mbData.toBytes();
            // 先登記再送出: 回覆可能在 Publish 返回前到達
            AddMultiPacketQuery(mbData.dataType, mbData.user_def);
            Publish(mbData.Topic, mbData.dataType, bRetrieve);
            Log("[T]VWAP工作基準日查詢:" + mbData.toLog());
            return ORDER_RETURN_CODE.NO_ERROR;
        }

        /// <summary>
        /// VWAP區段商品口數查詢 (MB342 -> MB343): 登記多包查詢並送出, 回覆收齊後才通知
        /// </summary>
        public ORDER_RETURN_CODE RetrieveMB342(MB342 mbData)
        {
            mbData.User_no = this.UserNo;
            byte[] bRetrieve = mbData.toBytes();
            // 先登記再送出: 回覆可能在 Publish 返回前到達
            AddMultiPacketQuery(mbData.dataType, mbData.User_def);
            // Registered with User_def, a property named differently from MB340's user_def; the
            // send result is not examined.
            Publish(mbData.Topic, mbData.dataType, bRetrieve);
            Log("[T]VWAP區段商品口數查詢:" + mbData.toLog());
            return ORDER_RETURN_CODE.NO_ERROR;
        }
        #endregion
    }
}
