/*
 * Decodes the data type 334 response into position rows. From momBodyStart it reads a 20-byte
 * summary (reply code, Rows, total and current counts, and a 12-byte user field). It then reads
 * Rows fixed-size records of 191 bytes each, building one MB312Item per record in
 * position_details. Numeric texts are converted with VelneNoLib helpers or Convert.ToInt32 as they
 * are read, so a malformed field aborts the constructor. toLog and ToString render the summary and
 * a subset of each row's fields as one pipe-separated line.
 */
using VelneNo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PriraLia
{
    public class MB334 : MomBase
    {
        /// <summary>
        /// Stays null when Rows is 0, so callers must check it before use. When Rows is positive it
        /// holds exactly Rows entries.
        /// </summary>
        public List<MB312Item> position_details;

        public ushort Code { get; set; }
        public ushort Rows { get; set; }
        public ushort Total_cnt { get; set; }
        public ushort Now_cnt { get; set; }
        public string user_def { get; set; }

        //這是response Type
        private readonly ushort DT = (ushort)334;


        public MB334(byte[] src)
        {
            this.dataType = DT;
            this.length = (ushort)0; // 這是Response不需要此欄位
            int index = momBodyStart;

            // Two-byte fields are read in the machine's byte order through BitConverter.
            Code = BitConverter.ToUInt16(src, index);
            index += 2;
            Rows = BitConverter.ToUInt16(src, index);
            index += 2;
            // Total_cnt and Now_cnt are only stored: they neither size the loop nor appear in the
            // log.
            Total_cnt = BitConverter.ToUInt16(src, index);
            index += 2;
            Now_cnt = BitConverter.ToUInt16(src, index);
            index += 2;
            user_def = ASCIIEncoder.GetString(src, index, 12).Trim();            index += 12;
            if (Rows > 0)
            {
                position_details = new List<MB312Item>();
                // Every record is 191 bytes. For example, with Rows = 2 the records start at
                // momBodyStart + 20 and momBodyStart + 211, and the last byte read is at
                // momBodyStart + 401.
                for (int i = 0; i < Rows; i++)
                {
                    MB312Item detail = new MB312Item();
                    // Branch, CustGroup, TraderNo, OrdNo, ComID and Temp lose both NULs and
                    // spaces. The other text fields lose only NUL padding, so their trailing
                    // spaces remain.
                    detail.Branch = ASCIIEncoder.GetString(src, index, 7).Trim(new char[] { '\0' }).Trim(); index += 7;
                    detail.Account = ASCIIEncoder.GetString(src, index, 7).Trim(new char[] { '\0' }); index += 7;
                    detail.CustGroup = ASCIIEncoder.GetString(src, index, 3).Trim(new char[] { '\0' }).Trim(); index += 3;
                    detail.TraderNo = ASCIIEncoder.GetString(src, index, 6).Trim(new char[] { '\0' }).Trim(); index += 6;
                    detail.OrdNo = ASCIIEncoder.GetString(src, index, 6).Trim(new char[] { '\0' }).Trim(); index += 6;
                    detail.TradeDate = ASCIIEncoder.GetString(src, index, 8).Trim(new char[] { '\0' }); index += 8;
                    detail.ComID = ASCIIEncoder.GetString(src, index, 7).Trim(new char[] { '\0' }).Trim(); index += 7;
                    detail.BS = (char)src[index]; index++;
                    detail.ComType = (char)src[index]; index++;
                    detail.CP = (char)src[index]; index++;

                    string temp = ASCIIEncoder.GetString(src, index, 13).Trim(new char[] { '\0' }); index += 13;
                    // Unlike the neighbouring price fields, the strike price goes through
                    // VelneNoLib.StrikePriceToStr rather than StrToDecimal.
                    detail.StrikePrice = VelneNoLib.StrikePriceToStr(temp, 6);

                    detail.ComYM = ASCIIEncoder.GetString(src, index, 6).Trim(new char[] { '\0' }); index += 6;

                    temp = ASCIIEncoder.GetString(src, index, 5).Trim(new char[] { '\0' }); index += 5;
                    // Only NULs are trimmed beforehand, so Convert.ToInt32 throws FormatException
                    // on an empty or all-space quantity.
                    detail.Qty = Convert.ToInt32(temp);

                    detail.Currency = ASCIIEncoder.GetString(src, index, 3).Trim(new char[] { '\0' }); index += 3;

                    temp = ASCIIEncoder.GetString(src, index, 14).Trim(new char[] { '\0' }); index += 14;
                    detail.DealPrice = VelneNoLib.StrToDecimal(temp, 6);

                    temp = ASCIIEncoder.GetString(src, index, 14).Trim(new char[] { '\0' }); index += 14;
                    // PRTLOS, InitialMargin and MTMargin pass 2 as the second argument, while
                    // DealPrice and MarketPrice pass 6.
                    detail.PRTLOS = VelneNoLib.StrToDecimal(temp, 2);

                    temp = ASCIIEncoder.GetString(src, index, 13).Trim(new char[] { '\0' }); index += 13;
                    detail.InitialMargin = VelneNoLib.StrToDecimal(temp, 2);

                    temp = ASCIIEncoder.GetString(src, index, 13).Trim(new char[] { '\0' }); index += 13;
                    detail.MTMargin = VelneNoLib.StrToDecimal(temp, 2);

                    // ClearingMargin, MatchSeq and OrderNoSeq are kept as raw text with no
                    // conversion.
                    detail.ClearingMargin = ASCIIEncoder.GetString(src, index, 13).Trim(new char[] { '\0' }); index += 13;
                    detail.MatchSeq = ASCIIEncoder.GetString(src, index, 10).Trim(new char[] { '\0' }); index += 10;

                    temp = ASCIIEncoder.GetString(src, index, 13).Trim(new char[] { '\0' }); index += 13;
                    detail.MarketPrice = VelneNoLib.StrToDecimal(temp, 6);

                    detail.OrderNoSeq = ASCIIEncoder.GetString(src, index, 3).Trim(new char[] { '\0' }); index += 3;

                    detail.Temp = ASCIIEncoder.GetString(src, index, 24).Trim(new char[] { '\0' }).Trim(); index += 24;

                    position_details.Add(detail);
                }
            }
        }

        public override string toLog()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(this.dataType).Append('|');

            sb.Append(Code).Append('|')
                .Append(Rows).Append('|')
                .Append(user_def).Append('|');


            // Runs zero times when Rows is 0, which keeps the null position_details from being
            // touched.
            for (ushort i = 0; i < Rows; i++)
            {
                // Each row logs Branch, Account, CustGroup, OrdNo, TradeDate, ComID, BS, ComType,
                // CP, StrikePrice, ComYM, Qty, Currency, the price and margin values,
                // ClearingMargin and Temp. TraderNo, MatchSeq, MarketPrice and OrderNoSeq are
                // parsed but not written here.
                sb.Append(position_details[i].Branch).Append('|')
                .Append(position_details[i].Account).Append('|')
                .Append(position_details[i].CustGroup).Append('|')
                .Append(position_details[i].OrdNo).Append('|')
                .Append(position_details[i].TradeDate).Append('|')
                .Append(position_details[i].ComID).Append('|')
                .Append(position_details[i].BS).Append('|')
                .Append(position_details[i].ComType).Append('|')
                .Append(position_details[i].CP).Append('|')
                .Append(position_details[i].StrikePrice).Append('|')
                .Append(position_details[i].ComYM).Append('|')
                .Append(position_details[i].Qty).Append('|')
                .Append(position_details[i].Currency).Append('|')
                .Append(position_details[i].DealPrice).Append('|')
                .Append(position_details[i].PRTLOS).Append('|')
                .Append(position_details[i].InitialMargin).Append('|')
                .Append(position_details[i].MTMargin).Append('|')
                .Append(position_details[i].ClearingMargin).Append('|')
                .Append(position_details[i].Temp).Append('|');
            }
            // Drops the final '|', which is present whether or not any rows were appended.
            sb.Remove(sb.Length - 1, 1);
            return sb.ToString();

        }
        public override string ToString()
        {
            return toLog();
        }
    }
}
