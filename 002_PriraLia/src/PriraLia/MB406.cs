/*
 * Parses a trade report message from fixed-width fields into read-only properties and renders them
 * as a pipe-delimited log line. The constructor reads from momBodyStart with one advancing offset,
 * taking single-byte codes as characters and the other fields as ASCII text. toLog lists the
 * fields in wire order after dataType, and ToString returns the same string.
 */
using System;
using System.Linq;
using System.Text;
using VelneNo;

namespace PriraLia
{
    /// <summary>
    /// 成交回報
    /// </summary>
    public class MB406 : MomBase
    {
        public string UserDef { get; }

        public char ExecType { get; }

        public string OrderNo { get; }

        public string BranchID { get; }

        public string AccountNo { get; }

        public string SubAccountNo { get; }

        public string SalesNo { get; }

        public string TradeDate { get; }

        public string MatchTime { get; }

        public string Symbol { get; }

        public char OrderMarket { get; }

        public char BS { get; }

        public char Section { get; }

        public char OrderType { get; }

        public string Src { get; }

        public string DealPrice { get; }

        public string DealQty { get; }

        public string MarketNo { get; }

        public string OrderSequenceNo { get; }

        /// <summary>
        /// Assigned to the inherited length field; the constructor does not change it.
        /// </summary>
        private readonly UInt16 LEN = 120;
        private readonly UInt16 DT = 406;
        public MB406(byte[] src)
        {
            dataType = DT;
            length = LEN;
            int p = momBodyStart;

            UserDef = ASCIIEncoder.GetString(src, p, 12).Trim();
            p += 12;
            // Single-byte codes are cast straight from the byte value, so a zero byte becomes
            // '\0'.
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
            TradeDate = ASCIIEncoder.GetString(src, p, 8).Trim();
            p += 8;
            // Match time takes 9 bytes, the same width as the report time field in MB405.
            MatchTime = ASCIIEncoder.GetString(src, p, 9).Trim();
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
            // DealPrice is the one text field kept untrimmed, so its padding stays in the value
            // and in the log.
            DealPrice = ASCIIEncoder.GetString(src, p, 10);
            p += 10;
            DealQty = ASCIIEncoder.GetString(src, p, 7).Trim();
            p += 7;
            MarketNo = ASCIIEncoder.GetString(src, p, 8).Trim();
            p += 8;
            // Final 6-byte field; the fields read end 104 bytes after momBodyStart.
            OrderSequenceNo = ASCIIEncoder.GetString(src, p, 6).Trim();
        }

        /// <summary>
        /// Joins dataType and every field with '|' in the order they were read, with no trailing
        /// separator.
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
                .Append(this.TradeDate).Append('|')
                .Append(this.MatchTime).Append('|')
                .Append(this.Symbol).Append('|')
                .Append(this.OrderMarket).Append('|')
                .Append(this.BS).Append('|')
                .Append(this.Section).Append('|')
                .Append(this.OrderType).Append('|')
                .Append(this.Src).Append('|')
                .Append(this.DealPrice).Append('|')
                .Append(this.DealQty).Append('|')
                .Append(this.MarketNo).Append('|')
                .Append(this.OrderSequenceNo);
            return sb.ToString();
        }
        public override string ToString()
        {
            return toLog();
        }

    }
}
