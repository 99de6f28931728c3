/*
 * Decodes a fixed-width type 310 reply into header fields and a list of PositionSumEx rows, and
 * renders the result as one pipe-delimited log line. The constructor walks the byte array with a
 * single running index that starts at momBodyStart. It first reads four ushorts and a 12-byte
 * User_def, which is 20 bytes. It then reads Rows records of 216 bytes each: six identity fields,
 * then two legs with nearly the same layout, then a 30-byte Temp. toLog and ToString only read
 * back what the constructor stored.
 */
using VelneNo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PriraLia
{
    
    /// <summary>
    /// Plain property bag whose quantities and average prices come in _L/_S pairs; OffsetQuantity_S
    /// has no _L partner.
    /// </summary>
    public class PositionSum
    {
        public string Broker_id { get; set; }
        public string Account { get; set; }
        public string ComId { get; set; }
        public string ComYM { get; set; }
        public string ComName { get; set; }
        public decimal StrikePrice { get; set; }
        public char CP { get; set; }
        public int BalanceQuantity_L { get; set; }
        public int BalanceQuantity_S { get; set; }
        public int OrderQuantity_L { get; set; }
        public int OrderQuantity_S { get; set; }
        public int FilledQuantity_L { get; set; }
        public int FilledQuantity_S { get; set; }
        public int OffsetQuantity_S { get; set; }
        public int OpenInterest_L { get; set; }
        public int OpenInterest_S { get; set; }
        public decimal MarketPrice { get; set; }
        public char ComType { get; set; }
        public string Currency { get; set; }
        public decimal AvgOrderPrice_L { get; set; }
        public decimal AvgOrderPrice_S { get; set; }
        public decimal AvgFilledPrice_L { get; set; }
        public decimal AvgFilledPrice_S { get; set; }
    }
    /// <summary>
    /// Built only from received bytes, with dataType fixed to 310 and length left at 0.
    /// </summary>
    public class MB310 : MomBase
    {
        public ushort Code { get; set; }
        public ushort Rows { get; set; }
        public ushort Total_cnt { get; set; }
        public ushort Now_cnt { get; set; }
        public string User_def { get; set; }
        readonly ushort DT = 310;
        /// <summary>
        /// Stays null when Rows is 0, because the list is created only inside the Rows &gt; 0
        /// branch, so callers must check it before iterating.
        /// </summary>
        public List<PositionSumEx> position_sums;
        public MB310(byte[] src)
        {
            dataType = DT;
            length = 0;
            // The index must advance by exactly each field's width, and changing any width or the
            // order shifts every later field. BitConverter reads the ushorts in the machine's byte
            // order.
            int index = momBodyStart;
            Code = BitConverter.ToUInt16(src, index); index += 2;
            Rows = BitConverter.ToUInt16(src, index); index += 2;
            Total_cnt = BitConverter.ToUInt16(src, index); index += 2;
            Now_cnt = BitConverter.ToUInt16(src, index); index += 2;
            // Trim() removes whitespace only, so NUL padding inside User_def is kept.
            User_def = ASCIIEncoder.GetString(src, index, 12).Trim(); index += 12;
            if (Rows > 0)
            {
                position_sums = new List<PositionSumEx>();
                for (int i = 0; i < Rows; i++)
                {
                    // Each row takes 216 bytes: 37 for the six identity fields, 71 for leg 1 from
                    // BS1 to Mprice1, 78 for leg 2 from Com_id2 to Mprice2, and 30 for Temp.
                    PositionSumEx sum = new PositionSumEx();
                    // NULs are stripped first, then spaces. Account and TraderNo skip the second
                    // Trim, so their surrounding spaces are kept.
                    sum.Branch = ASCIIEncoder.GetString(src, index, 7).Trim("\0".ToArray()).Trim(); index += 7;
                    sum.Account = ASCIIEncoder.GetString(src, index, 7).Trim("\0".ToArray()); index += 7;
                    sum.CustGroup = ASCIIEncoder.GetString(src, index, 3).Trim("\0".ToArray()).Trim(); index += 3;
                    sum.TraderNo = ASCIIEncoder.GetString(src, index, 6).Trim("\0".ToArray()); index += 6;
                    sum.Com_id = ASCIIEncoder.GetString(src, index, 7).Trim("\0".ToArray()).Trim(); index += 7;
                    sum.Com_id1 = ASCIIEncoder.GetString(src, index, 7).Trim("\0".ToArray()).Trim(); index += 7;
                    // One-byte codes are cast straight to char, so a NUL byte stays as '\0' rather
                    // than being trimmed.
                    sum.BS1 = (char)src[index]; index += 1;
                    sum.Com_type1 = (char)src[index]; index += 1;
                    sum.CP1 = (char)src[index]; index += 1;
                    string StrikePrice1 = ASCIIEncoder.GetString(src, index, 13).Trim("\0".ToArray()); index += 13;
                    // The 13-byte text is passed to VelneNoLib.StrikePriceToStr with argument 6,
                    // and the string it returns is stored.
                    sum.StrikePrice1 = VelneNoLib.StrikePriceToStr(StrikePrice1, 6);
                    sum.ComYM1 = ASCIIEncoder.GetString(src, index, 6).Trim("\0".ToArray()); index += 6;
                    string qty1 = ASCIIEncoder.GetString(src, index, 5).Trim("\0".ToArray()); index += 5;
                    // Convert.ToInt32 accepts surrounding spaces, so " 12" gives 12. A blank leg-1
                    // quantity is not mapped to zero here; it makes Convert.ToInt32 throw
                    // FormatException.
                    sum.Qty1 = Convert.ToInt32(qty1);
                    sum.Currency1 = ASCIIEncoder.GetString(src, index, 3).Trim("\0".ToArray()); index += 3;
                    string price1 = ASCIIEncoder.GetString(src, index, 14).Trim("\0".ToArray()); index += 14;
                    sum.DealPrice1 = VelneNoLib.StrToDecimal(price1, 6);
                    string loss1 = ASCIIEncoder.GetString(src, index, 14).Trim("\0".ToArray()); index += 14;
                    // PRTLOS1 is parsed with 2 as the second StrToDecimal argument, where the
                    // price fields use 6.
                    sum.PRTLOS1 = VelneNoLib.StrToDecimal(loss1, 2);
                    string mprice1 = ASCIIEncoder.GetString(src, index, 13).Trim("\0".ToArray()); index += 13;
                    // A blank market price becomes 0 instead of being passed to StrToDecimal.
                    if (mprice1.Trim().Equals(""))
                        sum.Mprice1 = 0;
                    else
                        sum.Mprice1 = VelneNoLib.StrToDecimal(mprice1, 6);
                    // Leg 2 repeats leg 1's layout with an extra leading 7-byte Com_id2. Each
                    // numeric leg-2 field maps blank text to 0, so a row with an empty second leg
                    // still parses.
                    sum.Com_id2 = ASCIIEncoder.GetString(src, index, 7).Trim("\0".ToArray()).Trim(); index += 7;
                    sum.BS2 = (char)src[index]; index += 1;
                    sum.Com_type2 = (char)src[index]; index += 1;
                    sum.CP2 = (char)src[index]; index += 1;
                    string StrikePrice2 = ASCIIEncoder.GetString(src, index, 13).Trim("\0".ToArray()); index += 13;
                    sum.StrikePrice2 = VelneNoLib.StrikePriceToStr(StrikePrice2, 6);
                    sum.ComYM2 = ASCIIEncoder.GetString(src, index, 6).Trim("\0".ToArray()); index += 6;
                    string qty2 = ASCIIEncoder.GetString(src, index, 5).Trim("\0".ToArray()); index += 5;
                    if (qty2.Trim().Equals(""))
                        sum.Qty2 = 0;
                    else
                        sum.Qty2 = Convert.ToInt32(qty2);
                    sum.Currency2 = ASCIIEncoder.GetString(src, index, 3).Trim("\0".ToArray()); index += 3;
                    string price2 = ASCIIEncoder.GetString(src, index, 14).Trim("\0".ToArray()); index += 14;
                    if (price2.Trim().Equals(""))
                        sum.DealPrice2 = 0;
                    else
                        sum.DealPrice2 = VelneNoLib.StrToDecimal(price2, 6);
                    string loss2 = ASCIIEncoder.GetString(src, index, 14).Trim("\0".ToArray()); index += 14;
                    if (loss2.Trim().Equals(""))
                        sum.PRTLOS2 = 0;
                    else
                        sum.PRTLOS2 = VelneNoLib.StrToDecimal(loss2, 2);
                    string mprice2 = ASCIIEncoder.GetString(src, index, 13).Trim("\0".ToArray()); index += 13;
                    if (mprice2.Trim().Equals(""))
                        sum.Mprice2 = 0;
                    else
                        sum.Mprice2 = VelneNoLib.StrToDecimal(mprice2, 6);
                    // Temp takes the last 30 bytes of the row, and only NULs are trimmed from it.
                    sum.Temp = ASCIIEncoder.GetString(src, index, 30).Trim("\0".ToArray()); index += 30;
                    this.position_sums.Add(sum);
                }
            }
        }

        /// <summary>
        /// Writes dataType, Code, Rows and User_def, then each row's 28 fields in parse order.
        /// Every value is followed by '|', so the line ends with a delimiter. Total_cnt and Now_cnt
        /// are not written.
        /// </summary>
        public override string toLog()
        {
            StringBuilder b = new StringBuilder();
            b.Append(dataType).Append('|')
            .Append(Code).Append('|')
            .Append(Rows).Append('|')
            .Append(User_def).Append('|');
            // The loop runs on Rows rather than the list count, so with Rows 0 the null list is
            // never touched.
            for (ushort i = 0; i < Rows; i++)
            {
                b.Append(position_sums[i].Branch).Append('|')
                .Append(position_sums[i].Account).Append('|')
                .Append(position_sums[i].CustGroup).Append('|')
                .Append(position_sums[i].TraderNo).Append('|')
                .Append(position_sums[i].Com_id).Append('|')
                .Append(position_sums[i].Com_id1).Append('|')
                .Append(position_sums[i].BS1).Append('|')
                .Append(position_sums[i].Com_type1).Append('|')
                .Append(position_sums[i].CP1).Append('|')
                .Append(position_sums[i].StrikePrice1).Append('|')
                .Append(position_sums[i].ComYM1).Append('|')
                .Append(position_sums[i].Qty1).Append('|')
                .Append(position_sums[i].Currency1).Append('|')
                .Append(position_sums[i].DealPrice1).Append('|')
                .Append(position_sums[i].PRTLOS1).Append('|')
                .Append(position_sums[i].Mprice1).Append('|')
                .Append(position_sums[i].Com_id2).Append('|')
                .Append(position_sums[i].BS2).Append('|')
                .Append(position_sums[i].Com_type2).Append('|')
                .Append(position_sums[i].CP2).Append('|')
                .Append(position_sums[i].StrikePrice2).Append('|')
                .Append(position_sums[i].ComYM2).Append('|')
                .Append(position_sums[i].Qty2).Append('|')
                .Append(position_sums[i].Currency2).Append('|')
                .Append(position_sums[i].DealPrice2).Append('|')
                .Append(position_sums[i].PRTLOS2).Append('|')
                .Append(position_sums[i].Mprice2).Append('|')
                .Append(position_sums[i].Temp).Append('|');
            }
            return b.ToString();
        }

        /// <summary>
        /// Delegates to toLog, so string conversion of the message gives the same pipe-delimited
        /// line.
        /// </summary>
        public override string ToString()
        {
            return toLog();
        }

        public override byte[] toBytes()
        {
            throw new NotImplementedException();
        }
    }
}
