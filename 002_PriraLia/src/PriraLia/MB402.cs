/*
 * Parses a trade report of data type 402 from a received byte array into read-only properties and
 * formats them as a pipe-separated log line. The constructor reads fixed-width fields in order
 * from momBodyStart, trimming text fields and casting single bytes to chars. Unlike the 401 report
 * there is no variable-length tail, so base length stays at its fixed value. Serialization back to
 * bytes always throws.
 */
using System;
using System.Text;
using VelneNo;

namespace PriraLia
{
    /// <summary>
    /// 成交回報
    /// </summary>
    public class MB402 : MomBase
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

        #region private變數
        //訊息長度
        private readonly ushort LEN = 120;
        private readonly ushort DT = 402;
        #endregion
        /// <summary>
        /// src must hold momBodyStart plus 104 bytes of fields
        /// (12+1+5+4+7+7+5+8+9+6+1+1+1+1+5+10+7+8+6), or a read fails with an exception.
        /// </summary>
        public MB402(byte[] src) : base()
        {
            base.dataType = DT;      //通訊協定的代碼
            base.length = LEN;   //本身資料格式長度

            int pos = momBodyStart;
            UserDef = ASCIIEncoder.GetString(src, pos, 12).Trim();
            pos += 12;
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
            TradeDate = ASCIIEncoder.GetString(src, pos, 8).Trim();
            pos += 8;
            MatchTime = ASCIIEncoder.GetString(src, pos, 9).Trim();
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
            // DealPrice is the one text field that is not trimmed, so it keeps its padding: a
            // value "123.5" followed by five spaces stays 10 characters. Any numeric parsing of it
            // has to allow for the spaces.
            DealPrice = ASCIIEncoder.GetString(src, pos, 10);
            pos += 10;
            DealQty = ASCIIEncoder.GetString(src, pos, 7).Trim();
            pos += 7;
            MarketNo = ASCIIEncoder.GetString(src, pos, 8).Trim();
            pos += 8;
            // The last field does not advance pos, since nothing is read after it.
            OrderSequenceNo = ASCIIEncoder.GetString(src, pos, 6).Trim();
        }

        public override string toLog()
        {
            StringBuilder sLog = new StringBuilder();
            // Fields are logged in parse order after the base dataType, with DealPrice still
            // carrying its padding.
            sLog.Append(dataType).Append('|')
                 .Append(UserDef).Append('|')
                 .Append(ExecType).Append('|')
                 .Append(OrderNo).Append('|')
                 .Append(BranchID).Append('|')
                 .Append(AccountNo).Append('|')
                 .Append(SubAccountNo).Append('|')
                 .Append(SalesNo).Append('|')
                 .Append(TradeDate).Append('|')
                 .Append(MatchTime).Append('|')
                 .Append(Symbol).Append('|')
                 .Append(OrderMarket).Append('|')
                 .Append(BS).Append('|')
                 .Append(Section).Append('|')
                 .Append(OrderType).Append('|')
                 .Append(Src).Append('|')
                 .Append(DealPrice).Append('|')
                 .Append(DealQty).Append('|')
                 .Append(MarketNo).Append('|')
                 .Append(OrderSequenceNo);


            return sLog.ToString();
        }
        public override string ToString()
        {
            return toLog();
        }

        public override byte[] toBytes()
        {
            // Only parsed from received bytes; always throws NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
