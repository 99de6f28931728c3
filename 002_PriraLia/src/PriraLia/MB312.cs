/*
 * Decodes a type-312 reply carrying position detail records: a 20-byte header of four ushort
 * counters and a 12-byte user field, followed by Rows records of 191 bytes each, all read in
 * sequence from momBodyStart. All parsing happens in the constructor, which fills MB312Item
 * objects into position_details. toLog flattens the header and records into one pipe-separated
 * line, and the message cannot be turned back into bytes, since toBytes throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VelneNo;

namespace PriraLia
{
    /// <summary>
    /// One decoded position record; text fields keep whatever trimming the parser applied, while
    /// Qty, the prices, PRTLOS and two of the margin values are already converted to numbers.
    /// </summary>
    public class MB312Item
    {
        public string Branch { get; set; }
        public string Account { get; set; }
        public string CustGroup { get; set; }
        public string TraderNo { get; set; }
        public string OrdNo { get; set; }
        public string TradeDate { get; set; }

        public string ComID { get; set; }
        public Char BS { get; set; }
        public Char ComType { get; set; }
        public Char CP { get; set; }
        public string StrikePrice { get; set; }
        public string ComYM { get; set; }
        public int Qty { get; set; }
        public string Currency { get; set; }
        public decimal DealPrice { get; set; }
        public decimal PRTLOS { get; set; }
        public decimal InitialMargin { get; set; }
        public decimal MTMargin { get; set; }
        /// <summary>
        /// Kept as raw text, unlike InitialMargin and MTMargin, which are parsed to decimal.
        /// </summary>
        public string ClearingMargin { get; set; }
        public string MatchSeq { get; set; }
        public decimal MarketPrice { get; set; }
        public string OrderNoSeq { get; set; }
        public string Temp { get; set; }

    }

    public class MB312 : MomBase
    {
        public ushort Code { get; set; }
        public ushort Rows { get; set; }
        public ushort Total_cnt { get; set; }
        public ushort Now_cnt { get; set; }
        public string user_def { get; set; }

        /// <summary>
        /// Stays null when Rows is 0; otherwise it holds exactly Rows items in wire order.
        /// </summary>
        public List<MB312Item> position_details;
        private readonly ushort DT = 312;
        public MB312(byte[] src)
        {
            //資料長度
            this.dataType = DT;
            // The body length is not computed for this received message and stays 0.
            this.length = 0;

            //偏移量
            int offset = momBodyStart;

            // The header takes 20 bytes: four ushorts read in host byte order, then 12 bytes of
            // user_def.
            Code = BitConverter.ToUInt16(src, offset); offset += 2;
            Rows = BitConverter.ToUInt16(src, offset); offset += 2;
            Total_cnt = BitConverter.ToUInt16(src, offset); offset += 2;
            Now_cnt = BitConverter.ToUInt16(src, offset); offset += 2;
            user_def = ASCIIEncoder.GetString(src, offset, 12).Trim(); offset += 12;

            if (Rows > 0)
            {
                position_details = new List<MB312Item>();
                // Each pass consumes 191 bytes, so a message with Rows = 2 needs 20 + 382 = 402
                // bytes after momBodyStart.
                for (int i = 0; i < Rows; i++)
                {
                    MB312Item item = new MB312Item();
                    item.Branch = ASCIIEncoder.GetString(src, offset, 7).Trim('\0').Trim(); offset += 7;
                    // Account and TradeDate drop only NUL padding, so their spaces survive, unlike
                    // Branch, CustGroup, TraderNo, OrdNo and ComID, which are trimmed of both.
                    item.Account = ASCIIEncoder.GetString(src, offset, 7).Trim('\0'); offset += 7;
                    item.CustGroup = ASCIIEncoder.GetString(src, offset, 3).Trim('\0').Trim(); offset += 3;
                    item.TraderNo = ASCIIEncoder.GetString(src, offset, 6).Trim('\0').Trim(); offset += 6;
                    item.OrdNo = ASCIIEncoder.GetString(src, offset, 6).Trim('\0').Trim(); offset += 6;
                    item.TradeDate = ASCIIEncoder.GetString(src, offset, 8).Trim('\0'); offset += 8;
                    item.ComID = ASCIIEncoder.GetString(src, offset, 7).Trim('\0').Trim(); offset += 7;
                    // Each single-byte code is cast straight to char without going through the
                    // text decoder.
                    item.BS = (char)src[offset]; offset++;
                    item.ComType = (char)src[offset]; offset++;
                    item.CP = (char)src[offset]; offset++;

                    string strikePrice = ASCIIEncoder.GetString(src, offset, 13).Trim('\0'); offset += 13;
                    // The raw 13-character text is handed to VelneNoLib.StrikePriceToStr with 6 as
                    // its second argument; the stored value is whatever that returns.
                    item.StrikePrice = VelneNoLib.StrikePriceToStr(strikePrice, 6);
                    item.ComYM = ASCIIEncoder.GetString(src, offset, 6).Trim('\0'); offset += 6;

                    string strQty = ASCIIEncoder.GetString(src, offset, 5).Trim('\0'); offset += 5;
                    // Convert.ToInt32 accepts surrounding spaces but throws FormatException on a
                    // blank or non-numeric quantity, which aborts the whole constructor.
                    item.Qty = Convert.ToInt32(strQty);

                    item.Currency = ASCIIEncoder.GetString(src, offset, 3).Trim('\0'); offset += 3;
                    string strDealPrice = ASCIIEncoder.GetString(src, offset, 14).Trim('\0'); offset += 14;
                    // The price fields (DealPrice, MarketPrice) pass 6 as the second argument to
                    // StrToDecimal, while PRTLOS and the two margins pass 2.
                    item.DealPrice = VelneNoLib.StrToDecimal(strDealPrice, 6);

                    string strPRTLOS = ASCIIEncoder.GetString(src, offset, 14).Trim('\0'); offset += 14;
                    item.PRTLOS = VelneNoLib.StrToDecimal(strPRTLOS, 2);


                    string strInitialMargin = ASCIIEncoder.GetString(src, offset, 13).Trim('\0'); offset += 13;
                    item.InitialMargin = VelneNoLib.StrToDecimal(strInitialMargin, 2);

                    string strMTMargin = ASCIIEncoder.GetString(src, offset, 13).Trim('\0') ; offset += 13;
                    item.MTMargin = VelneNoLib.StrToDecimal(strMTMargin, 2);

                    item.ClearingMargin = ASCIIEncoder.GetString(src, offset, 13).Trim('\0'); offset += 13;

                    item.MatchSeq = ASCIIEncoder.GetString(src, offset, 10).Trim('\0'); offset += 10;

                    string strMarketPrice = ASCIIEncoder.GetString(src, offset, 13).Trim('\0');offset += 13;
                    item.MarketPrice = VelneNoLib.StrToDecimal(strMarketPrice, 6);
                    item.OrderNoSeq = ASCIIEncoder.GetString(src, offset, 3).Trim('\0'); offset += 3;

                    // The 24 bytes read here close the record; after this line the offset is
                    // exactly 191 past the record start.
                    item.Temp = ASCIIEncoder.GetString(src, offset, 24).Trim('\0').Trim(); offset += 24;
                    position_details.Add(item);
                }
            }
        }

        public override string toLog()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(this.dataType).Append('|')
              .Append(Code).Append('|')
              .Append(Rows).Append('|')
              .Append(user_def).Append('|');
            // Indexes position_details directly, and that list is non-null only when Rows > 0; for
            // Rows = 0 the loop is skipped.
            for (ushort i = 0; i < Rows; i++)
            {
                // TraderNo, MarketPrice and OrderNoSeq are left out of the log line.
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
                  .Append(position_details[i].MatchSeq).Append('|')
                  .Append(position_details[i].Temp).Append('|');
            }
            // Every segment ends with '|', so the single trailing separator is removed; the header
            // always adds one, so the builder is never empty here.
            sb.Remove(sb.Length - 1, 1);
            return sb.ToString();
        }

        public override string ToString()
        {
            return this.toLog();
        }

        public override byte[] toBytes()
        {
            // Only decoding is supported for this message.
            throw new NotSupportedException();
        }
    }
}
