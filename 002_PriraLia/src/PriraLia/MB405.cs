/*
 * Parses an order report message into read-only properties and formats them as a pipe-delimited
 * log line; the message ends in a variable-length error text. The constructor reads 145 bytes of
 * fixed-width fields from momBodyStart, taking single-byte codes as raw characters and the rest as
 * trimmed ASCII. It then uses a 3-digit length field to read a UTF-8 error text of that many
 * bytes. After parsing, length is overwritten with the final read offset, so it marks the actual
 * end of the message rather than LEN. toLog lists every parsed field in wire order.
 */
using System;
using System.Linq;
using System.Text;
using VelneNo;

namespace PriraLia
{
    /// <summary>
    /// 委託回報
    /// </summary>
    public class MB405 : MomBase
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
        /// <summary>
        /// 交易所錯誤代碼
        /// </summary>
        public string ErrorCode { get; }
        /// <summary>
        /// 交易所錯誤訊息長度
        /// </summary>
        public string ErrorLength { get; }
        /// <summary>
        /// 交易所錯誤訊息
        /// </summary>
        public string ErrorMsg { get; }


        /// <summary>
        /// Initial length, equal to the 145 bytes of fixed fields; the constructor replaces it once
        /// the error text has been read.
        /// </summary>
        private readonly UInt16 LEN = 145;
        private readonly UInt16 DT = 405;
        public MB405(byte[] src)
        {
            dataType = DT;
            length = LEN;
            int p = momBodyStart;

            UserDef = ASCIIEncoder.GetString(src, p, 12).Trim();
            p += 12;
            // One-byte code fields are cast directly from the byte, so a zero byte becomes '\0'
            // rather than an empty value.
            ExecType = (char)src[p];
            p++;
            OrderNo = ASCIIEncoder.GetString(src, p, 5).Trim();
            p += 5;
            BranchID = ASCIIEncoder.GetString(src, p, 4).Trim();
            p += 4;
            AccountNo = ASCIIEncoder.GetString(src, p, 7).Trim();
            p += 7;
            SubAccountNo = ASCIIEncoder.GetString(src, p, 7).Trim();
            p += 7;
            SalesNo = ASCIIEncoder.GetString(src, p, 5).Trim();
            p += 5;
            OrderDate = ASCIIEncoder.GetString(src, p, 8).Trim();
            p += 8;
            ReportTime = ASCIIEncoder.GetString(src, p, 9).Trim();
            p += 9;
            Symbol = ASCIIEncoder.GetString(src, p, 6).Trim();
            p += 6;
            OrderMarket = (char)src[p];
            p++;
            BS = (char)src[p];
            p++;
            Section = (char)src[p];
            p++;
            OrderType = (char)src[p];
            p++;
            Src = ASCIIEncoder.GetString(src, p, 5).Trim();
            p += 5;
            PriceFlag = (char)src[p];
            p++;
            Price = ASCIIEncoder.GetString(src, p, 10).Trim();
            p += 10;
            QtyBefore = ASCIIEncoder.GetString(src, p, 7).Trim();
            p += 7;
            QtyAfter = ASCIIEncoder.GetString(src, p, 7).Trim();
            p += 7;
            SequenceNo = ASCIIEncoder.GetString(src, p, 10).Trim();
            p += 10;
            OrgSequenceNo = ASCIIEncoder.GetString(src, p, 10).Trim();
            p += 10;
            TradeDate = ASCIIEncoder.GetString(src, p, 8).Trim();
            p += 8;
            OrgPrice = ASCIIEncoder.GetString(src, p, 10).Trim();
            p += 10;
            // Last single-byte field before the error block; the fields up to here total 145 bytes
            // after momBodyStart.
            TimeInForce = (char)src[p];
            p++;
            ErrorCode = ASCIIEncoder.GetString(src, p, 5).Trim();
            p += 5;
            // Three ASCII digits giving the error message length in bytes, for example "012" for a
            // 12-byte message.
            ErrorLength = ASCIIEncoder.GetString(src, p, 3).Trim();
            p += 3;
            // Convert.ToInt32 throws FormatException when the trimmed field is empty or not
            // numeric, so a blank length field stops the parse at this point.
            int n = Convert.ToInt32(ErrorLength);
            // The count is in bytes and the text is decoded as UTF-8, so multi-byte characters are
            // allowed; n = 0 reads no bytes.
            this.ErrorMsg = UTF8Encoder.GetString(src, p, n).Trim();
            p += n;
            // length becomes the absolute offset just past the error text, with momBodyStart
            // included; for a 12-byte message it is momBodyStart + 157.
            this.length = (UInt16)p;
        }

        /// <summary>
        /// Emits dataType and then every field in wire order, separated by '|', ending with the
        /// error message and no trailing separator.
        /// </summary>
        public override string toLog()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(this.dataType).Append('|')
            .Append(this.UserDef).Append('|')
            .Append(this.ExecType).Append('|')
            .Append(this.OrderNo).Append('|')
            .Append(this.BranchID).Append('|')
            .Append(this.AccountNo).Append('|')
            .Append(this.SubAccountNo).Append('|')
            .Append(this.SalesNo).Append('|')
            .Append(this.OrderDate).Append('|')
            .Append(this.ReportTime).Append('|')
            .Append(this.Symbol).Append('|')
            .Append(this.OrderMarket).Append('|')
            .Append(this.BS).Append('|')
            .Append(this.Section).Append('|')
            .Append(this.OrderType).Append('|')
            .Append(this.Src).Append('|')
            .Append(this.PriceFlag).Append('|')
            .Append(this.Price).Append('|')
            .Append(this.QtyBefore).Append('|')
            .Append(this.QtyAfter).Append('|')
            .Append(this.SequenceNo).Append('|')
            .Append(this.OrgSequenceNo).Append('|')
            .Append(this.TradeDate).Append('|')
            .Append(this.OrgPrice).Append('|')
            .Append(this.TimeInForce).Append('|')
            .Append(this.ErrorCode).Append('|')
            .Append(this.ErrorLength).Append('|')
            .Append(this.ErrorMsg);

            return sb.ToString();
        }
        public override string ToString()
        {
            return toLog();
        }

    }
}
