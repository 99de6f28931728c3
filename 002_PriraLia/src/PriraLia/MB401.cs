/*
 * Parses an order report of data type 401 from a received byte array into read-only properties and
 * formats them as a pipe-separated log line. The constructor walks a cursor from momBodyStart
 * through fixed-width fields, trimming each text field and taking single bytes as chars. It then
 * reads a variable-length error message whose byte count comes from the preceding three-character
 * field. Finally it stores the end offset as base length; the message cannot be serialized back.
 */
using System;
using System.Text;
using VelneNo;

namespace PriraLia
{
    /// <summary>
    /// 委託回報
    /// </summary>
    public class MB401 : MomBase
    {
        public string UserDef { get; }
        public char ExecType { get; }
        public string OrderNo { get; }
        public string BranchID { get; }
        public string AccountNo { get; }
        public string SubAccountNo { get; }
        public string SalesNo { get; }
        public string OrderDate { get; }
        public string ReportTime { get; }
        public string Symbol { get; }
        public char OrderMarket { get; }
        public char BS { get; }
        public char Section { get; }
        public char OrderType { get; }
        public string Src { get; }
        public char PriceFlag { get; }
        public string Price { get; }
        public string QtyBefore { get; }
        public string QtyAfter { get; }
        public string SequenceNo { get; }
        public string OrgSequenceNo { get; }
        public string TradeDate { get; }
        public string OrgPrice { get; }
        public char TimeInForce { get; }
        public string ErrorCode { get; }
        public string ErrorLength { get; }
        public string ErrorMsg { get; }

        #region private變數
        //訊息長度
        private readonly ushort LEN = 145;
        private readonly ushort DT = 401;
        #endregion
        /// <summary>
        /// src must hold at least momBodyStart + 145 bytes plus the error message length, or one of
        /// the reads fails with an exception.
        /// </summary>
        public MB401(byte[] src) : base()
        {
            base.dataType = DT;      //通訊協定的代碼
            base.length = LEN;   //本身資料格式長度

            int pos = momBodyStart;
            UserDef = ASCIIEncoder.GetString(src, pos, 12).Trim();
            pos += 12;
            // Single-byte fields are cast straight from the byte with no decoding, so byte 0x41
            // gives 'A'.
            ExecType = (char)src[pos];
            pos += 1;
            OrderNo = ASCIIEncoder.GetString(src, pos, 5).Trim();
            pos += 5;
            BranchID = ASCIIEncoder.GetString(src, pos, 4).Trim();
            pos += 4;
            AccountNo = ASCIIEncoder.GetString(src, pos, 7).Trim();
            pos += 7;
            SubAccountNo = ASCIIEncoder.GetString(src, pos, 7).Trim();
            pos += 7;
            SalesNo = ASCIIEncoder.GetString(src, pos, 5).Trim();
            pos += 5;
            OrderDate = ASCIIEncoder.GetString(src, pos, 8).Trim();
            pos += 8;
            ReportTime = ASCIIEncoder.GetString(src, pos, 9).Trim();
            pos += 9;
            Symbol = ASCIIEncoder.GetString(src, pos, 6).Trim();
            pos += 6;
            OrderMarket = (char)src[pos];
            pos += 1;
            BS = (char)src[pos];
            pos += 1;
            Section = (char)src[pos];
            pos += 1;
            OrderType = (char)src[pos];
            pos += 1;
            Src = ASCIIEncoder.GetString(src, pos, 5).Trim();
            pos += 5;
            PriceFlag = (char)src[pos];
            pos += 1;
            Price = ASCIIEncoder.GetString(src, pos, 10).Trim();
            pos += 10;
            QtyBefore = ASCIIEncoder.GetString(src, pos, 7).Trim();
            pos += 7;
            QtyAfter = ASCIIEncoder.GetString(src, pos, 7).Trim();
            pos += 7;
            SequenceNo = ASCIIEncoder.GetString(src, pos, 10).Trim();
            pos += 10;
            OrgSequenceNo = ASCIIEncoder.GetString(src, pos, 10).Trim();
            pos += 10;
            TradeDate = ASCIIEncoder.GetString(src, pos, 8).Trim();
            pos += 8;
            OrgPrice = ASCIIEncoder.GetString(src, pos, 10).Trim();
            pos += 10;
            TimeInForce = (char)src[pos];
            pos += 1;
            ErrorCode = ASCIIEncoder.GetString(src, pos, 5).Trim();
            pos += 5;
            ErrorLength = ASCIIEncoder.GetString(src, pos, 3).Trim();
            pos += 3;
            // The trimmed text is parsed as a decimal number, so "012" gives 12. A blank or
            // non-numeric field makes Convert.ToInt32 throw FormatException before ErrorMsg is
            // set.
            int len = Convert.ToInt32(ErrorLength);
            // Only the error message is read as UTF-8, so it can hold multi-byte text; len counts
            // bytes, not characters.
            ErrorMsg = UTF8Encoder.GetString(src, pos, len).Trim();
            // After this step pos equals momBodyStart + 145 + len, for example momBodyStart + 157
            // for a 12-byte message. That offset, including the start offset, becomes base length.
            pos += len;

            //將訊息實際長度保存起來
            base.length = (ushort)pos;
        }

        public override string toLog()
        {
            StringBuilder sLog = new StringBuilder();
            // Pipe-separated in parse order with the base dataType first. ErrorLength is logged as
            // its trimmed text, not as the parsed number.
            sLog.Append(dataType).Append('|')
                 .Append(UserDef).Append('|')
                 .Append(ExecType).Append('|')
                 .Append(OrderNo).Append('|')
                 .Append(BranchID).Append('|')
                 .Append(AccountNo).Append('|')
                 .Append(SubAccountNo).Append('|')
                 .Append(SalesNo).Append('|')
                 .Append(OrderDate).Append('|')
                 .Append(ReportTime).Append('|')
                 .Append(Symbol).Append('|')
                 .Append(OrderMarket).Append('|')
                 .Append(BS).Append('|')
                 .Append(Section).Append('|')
                 .Append(OrderType).Append('|')
                 .Append(Src).Append('|')
                 .Append(PriceFlag).Append('|')
                 .Append(Price).Append('|')
                 .Append(QtyBefore).Append('|')
                 .Append(QtyAfter).Append('|')
                 .Append(SequenceNo).Append('|')
                 .Append(OrgSequenceNo).Append('|')
                 .Append(TradeDate).Append('|')
                 .Append(OrgPrice).Append('|')
                 .Append(TimeInForce).Append('|')
                 .Append(ErrorCode).Append('|')
                 .Append(ErrorLength).Append('|')
                 .Append(ErrorMsg);


            return sLog.ToString();
        }
        public override string ToString()
        {
            return toLog();
        }

        public override byte[] toBytes()
        {
            // This report is only built from received bytes; asking for its bytes always throws
            // NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
