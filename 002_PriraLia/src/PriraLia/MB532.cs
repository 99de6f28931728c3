/*
 * Decodes a type-532 reply holding a list of order rows. A header carries Code, Rows, TotalCnt,
 * NowCnt and a caller tag, followed by Rows variable-length rows that each become an MB532Detail.
 * Rows sit back to back and each one's size depends on its own message length, so every offset
 * depends on all earlier rows. A row follows MB529's plaintext layout up to TriggerTicks, then
 * adds WorkAble, ErrCode, a 3-digit length and the message. toLog joins the header with each row's
 * ToString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using VelneNo;

namespace PriraLia
{
    public class MB532 : MomBase
    {
        private readonly ushort DT = 532;

        public List<MB532Detail> DetailList = new List<MB532Detail>();

        public ushort Code { get; private set; }

        public ushort Rows { get; internal set; }

        public ushort TotalCnt { get; internal set; }

        public ushort NowCnt { get; internal set; }

        public string UserDef { get; private set; }

        public MB532(byte[] src)
        {
            this.dataType = DT;
            this.length = 0;

            // The header takes 20 bytes: four 2-byte counters and a 12-byte tag.
            int index = momBodyStart;

            Code = BitConverter.ToUInt16(src, index);
            index += 2;

            Rows = BitConverter.ToUInt16(src, index);
            index += 2;

            TotalCnt = BitConverter.ToUInt16(src, index);
            index += 2;

            NowCnt = BitConverter.ToUInt16(src, index);
            index += 2;

            UserDef = ASCIIEncoder.GetString(src, index, 12).Trim();
            index += 12;

            // Runs exactly Rows times, so Rows 0 leaves DetailList empty. A count larger than the
            // buffer holds throws once reading passes the end.
            for (int i = 0; i < Rows; i++)
            {
                var detail = new MB532Detail();

                // Single-byte fields are cast straight to char without decoding, so a zero byte
                // stays '\0'.
                detail.FCode = (char)src[index];
                index++;

                // Some fields are trimmed of both nulls and spaces. Account, Department,
                // Commodity, prices, quantities, dates and times are trimmed of nulls only, so any
                // space padding stays.
                detail.BrokerID = ASCIIEncoder.GetString(src, index, 3).Trim("\0".ToArray()).Trim();
                index += 3;

                detail.Account = ASCIIEncoder.GetString(src, index, 7).Trim("\0".ToArray());
                index += 7;

                detail.Department = ASCIIEncoder.GetString(src, index, 4).Trim("\0".ToArray());
                index += 4;

                detail.SubAccount = ASCIIEncoder.GetString(src, index, 7).Trim("\0".ToArray()).Trim();
                index += 7;

                detail.Exchange = ASCIIEncoder.GetString(src, index, 8).Trim("\0".ToArray()).Trim();
                index += 8;

                detail.BS = (char)src[index];
                index++;

                detail.BS2 = (char)src[index];
                index++;

                detail.Commodity = ASCIIEncoder.GetString(src, index, 7).Trim("\0".ToArray());
                index += 7;

                detail.CommodityYM = ASCIIEncoder.GetString(src, index, 6).Trim("\0".ToArray()).Trim();
                index += 6;

                detail.CommodityYM2 = ASCIIEncoder.GetString(src, index, 6).Trim("\0".ToArray()).Trim();
                index += 6;

                // Prices stay 13-character text such as "0000123450000", as GetPrice in MB529
                // produces, and are not converted to numbers.
                detail.StrikePrice = ASCIIEncoder.GetString(src, index, 13).Trim("\0".ToArray());
                index += 13;

                detail.CP = (char)src[index];
                index++;

                detail.Qty = ASCIIEncoder.GetString(src, index, 4).Trim("\0".ToArray());
                index += 4;

                detail.StrategyPrice = ASCIIEncoder.GetString(src, index, 13).Trim("\0".ToArray());
                index += 13;

                detail.Qty2 = ASCIIEncoder.GetString(src, index, 4).Trim("\0".ToArray());
                index += 4;

                detail.StrategyPrice2 = ASCIIEncoder.GetString(src, index, 13).Trim("\0".ToArray());
                index += 13;

                detail.PriceType = (char)src[index];
                index++;

                detail.PriceType2 = (char)src[index];
                index++;

                detail.TimeInForce = (char)src[index];
                index++;

                detail.OpenClose = (char)src[index];
                index++;

                detail.DayTrade = (char)src[index];
                index++;

                detail.OrderDate = ASCIIEncoder.GetString(src, index, 8).Trim("\0".ToArray());
                index += 8;

                detail.OrderTime = ASCIIEncoder.GetString(src, index, 9).Trim("\0".ToArray());
                index += 9;

                detail.SeriesNo = ASCIIEncoder.GetString(src, index, 10).Trim("\0".ToArray()).Trim();
                index += 10;

                detail.TriggerType = (char)src[index];
                index++;

                detail.TriggerType2 = (char)src[index];
                index++;

                detail.TriggerKind = (char)src[index];
                index++;

                detail.TriggerTicks = ASCIIEncoder.GetString(src, index, 4).Trim("\0".ToArray()).Trim();
                index += 4;

                detail.WorkAble = (char)src[index];
                index++;

                detail.ErrCode = ASCIIEncoder.GetString(src, index, 5).Trim("\0".ToArray()).Trim();
                index += 5;

                string msg_len = ASCIIEncoder.GetString(src, index, 3).Trim("\0".ToArray());
                index += 3;

                // int.Parse throws FormatException on blank or non-digit text, but accepts
                // whitespace around the digits.
                detail.MsgLen = int.Parse(msg_len);

                // Unlike MB530, the message is decoded with the ASCII encoder. The fixed part of a
                // row is 147 bytes, so a row whose length field is "012" takes 159 bytes, and the
                // next row starts right after it.
                detail.Msg = ASCIIEncoder.GetString(src, index, detail.MsgLen).Trim("\0".ToArray());
                index += detail.MsgLen;

                this.DetailList.Add(detail);
            }
        }

        public override string toLog()
        {
            var sb = new StringBuilder();
            sb.Append(this.dataType).Append('|').Append(Code).Append('|').Append(Rows).Append('|').Append(UserDef).Append('|');

            // Indexes DetailList by Rows. The constructor adds exactly Rows entries, but Rows has
            // an internal setter, and raising it alone makes this loop throw.
            for (ushort i = 0; i < Rows; i++)
            {
                sb.Append(DetailList[i].ToString()).Append('|');
            }

            // Drops the last '|'. With Rows 0 this is the header's final separator; otherwise it
            // follows the last row, whose text already ends in ','.
            sb.Remove(sb.Length - 1, 1);

            return sb.ToString();
        }

        public override string ToString()
        {
            return toLog();
        }
    }

    /// <summary>
    /// One decoded row of an MB532 reply, holding the order fields plus status and message.
    /// </summary>
    public class MB532Detail
    {
        public char FCode { get; internal set; }

        public string BrokerID { get; internal set; }

        public string Account { get; internal set; }

        public string Department { get; internal set; }

        public string SubAccount { get; internal set; }

        public string Exchange { get; set; }

        public char BS { get; set; }

        public char BS2 { get; set; }

        public string Commodity { get; set; }

        public string CommodityYM { get; set; }

        public string CommodityYM2 { get; set; } = "";

        public string StrikePrice { get; set; }

        public char CP { get; set; }

        public string Qty { get; set; }

        public string StrategyPrice { get; set; }

        public string Qty2 { get; set; }

        public string StrategyPrice2 { get; set; }

        public char PriceType { get; set; }

        public char PriceType2 { get; set; }

        public char TimeInForce { get; set; }

        public char OpenClose { get; set; }

        public char DayTrade { get; set; }

        public string OrderDate { get; set; }

        public string OrderTime { get; set; }

        public string SeriesNo { get; set; }

        public char TriggerType { get; set; }

        public char TriggerType2 { get; set; }

        public char TriggerKind { get; set; }

        public string TriggerTicks { get; set; }

        private readonly string _temp = string.Empty;

        public char WorkAble { get; set; }

        public string ErrCode { get; set; }

        public string UserDefine { get; set; }

        /// <summary>
        /// The byte length read from the row; Msg can be shorter after its nulls are trimmed.
        /// </summary>
        internal int MsgLen { get; set; }

        public string Msg { get; internal set; }

        /// <summary>
        /// Joins the fields in wire order with a trailing ','. It includes MsgLen but not
        /// UserDefine.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append(this.FCode).Append(',');
            sb.Append(this.BrokerID).Append(',');
            sb.Append(this.Account).Append(',');
            sb.Append(this.Department).Append(',');
            sb.Append(this.SubAccount).Append(',');
            sb.Append(this.Exchange).Append(',');
            sb.Append(this.BS).Append(',');
            sb.Append(this.BS2).Append(',');
            sb.Append(this.Commodity).Append(',');
            sb.Append(this.CommodityYM).Append(',');
            sb.Append(this.CommodityYM2).Append(',');
            sb.Append(this.StrikePrice).Append(',');
            sb.Append(this.CP).Append(',');
            sb.Append(this.Qty).Append(',');
            sb.Append(this.StrategyPrice).Append(',');
            sb.Append(this.Qty2).Append(',');
            sb.Append(this.StrategyPrice2).Append(',');
            sb.Append(this.PriceType).Append(',');
            sb.Append(this.PriceType2).Append(',');
            sb.Append(this.TimeInForce).Append(',');
            sb.Append(this.OpenClose).Append(',');
            sb.Append(this.DayTrade).Append(',');
            sb.Append(this.OrderDate).Append(',');
            sb.Append(this.OrderTime).Append(',');
            sb.Append(this.SeriesNo).Append(',');
            sb.Append(this.TriggerType).Append(',');
            sb.Append(this.TriggerType2).Append(',');
            sb.Append(this.TriggerKind).Append(',');
            sb.Append(this.TriggerTicks).Append(',');
            sb.Append(this.WorkAble).Append(',');
            sb.Append(this.ErrCode).Append(',');
            sb.Append(this.MsgLen).Append(',');
            sb.Append(this.Msg).Append(',');
            return sb.ToString();
        }
    }
}
