/*
 * Parses a reply message that carries futures position detail rows into typed fields. The
 * constructor reads a fixed header (result code, row counts and a user field) starting at
 * momBodyStart, then reads Rows fixed-width records into position_details, moving one shared index
 * forward field by field. toLog flattens the header and every record into one pipe-separated line,
 * and ToString returns that same line. The parse reads positions in order, so changing any field
 * width shifts every field after it.
 */
using System;
using System.Data;
using System.Text;
using System.Linq;
using System.Collections.Generic;

namespace PriraLia
{
    /// <summary>
    /// 期貨部位詳細資料查詢
    /// </summary>
    public class MB225 : VelneNo.MomBase
    {
        /// <summary>
        /// 0：成功
        /// 1：成功後還有資料
        /// 其他：錯誤代碼
        /// </summary>
        public UInt16 Code { get; set; }
        /// <summary>
        /// 回傳的筆數
        /// </summary>
        public UInt16 Rows { get; set; }
        /// <summary>
        /// 回傳的總筆數
        /// </summary>
        public UInt16 Total_cnt { get; set; }
        /// <summary>
        /// 當次回傳的順序
        /// </summary>
        public UInt16 Now_cnt { get; set; }
        /// <summary>
        /// 使用者自訂欄位
        /// </summary>
        public string user_def { get; set; }

        /// <summary>
        /// 期貨部位詳細資料項目
        /// </summary>
        public List<MB312Item> position_details;

        readonly UInt16 DT = 225;

        public MB225(byte[] src)
        {
            this.dataType = DT;
            this.length = 0;
            // The header is 20 bytes after momBodyStart: four 2-byte counters followed by a
            // 12-byte user field. Records start right after it.
            int index = momBodyStart;
            // BitConverter reads the two bytes in the machine's byte order, so the sender must use
            // that same order.
            Code = BitConverter.ToUInt16(src, index);
            index += 2;
            Rows = BitConverter.ToUInt16(src, index);

            index += 2;
            Total_cnt = BitConverter.ToUInt16(src, index);
            index += 2;
            Now_cnt = BitConverter.ToUInt16(src, index);
            index += 2;
            user_def = ASCIIEncoder.GetString(src, index,12).Trim();
            index += 12;
            // With Rows equal to 0, position_details stays null rather than becoming an empty
            // list.
            if (Rows > 0)
            {
                position_details = new List<MB312Item>();
                // Each record takes 191 bytes. For example, Rows = 2 needs 20 + 2 × 191 = 402
                // bytes after momBodyStart, and a shorter buffer makes a read throw partway
                // through.
                for (int j = 0; j < Rows; j++)
                {
                    MB312Item temp = new MB312Item();
                    // NUL padding is trimmed first and then whitespace. Account, TradeDate,
                    // StrikePrice and the other fields that trim only NUL keep any surrounding
                    // spaces.
                    temp.Branch = ASCIIEncoder.GetString(src, index, 7).Trim("\0".ToArray()).Trim();
                    index += 7;
                    temp.Account = ASCIIEncoder.GetString(src, index, 7).Trim("\0".ToArray());
                    index += 7;
                    temp.CustGroup = ASCIIEncoder.GetString(src, index, 3).Trim("\0".ToArray()).Trim();
                    index += 3;
                    temp.TraderNo = ASCIIEncoder.GetString(src, index, 6).Trim("\0".ToArray()).Trim();
                    index += 6;
                    temp.OrdNo = ASCIIEncoder.GetString(src, index, 6).Trim("\0".ToArray()).Trim();
                    index += 6;
                    temp.TradeDate = ASCIIEncoder.GetString(src, index, 8).Trim("\0".ToArray());
                    index += 8;
                    temp.ComID = ASCIIEncoder.GetString(src, index,7).Trim("\0".ToArray()).Trim();
                    index += 7;

                    // Single-byte flags are cast straight to char without any decoding.
                    temp.BS = (char)src[index];
                    index += 1;
                    temp.ComType = (char)src[index];
                    index += 1;
                    temp.CP = (char)src[index];
                    index += 1;

                    temp.StrikePrice = ASCIIEncoder.GetString(src, index, 13).Trim("\0".ToArray());
                    index += 13;

                    temp.ComYM = ASCIIEncoder.GetString(src, index, 6).Trim("\0".ToArray());
                    index += 6;
                    string Qty = ASCIIEncoder.GetString(src, index, 5).Trim("\0".ToArray());
                    
                    index += 5;
                    // Convert.ToInt32 accepts surrounding spaces but throws FormatException on an
                    // empty string. A Qty field made only of NUL bytes therefore aborts the whole
                    // parse.
                    temp.Qty = Convert.ToInt32(Qty);
                    temp.Currency = ASCIIEncoder.GetString(src, index, 3).Trim("\0".ToArray());
                    index += 3;
                    string DealPrice = ASCIIEncoder.GetString(src, index, 14).Trim("\0".ToArray());
                    index += 14;

                    // Price fields go through StrToDecimal with 6, while PRTLOS and the two
                    // margins below use 2. ClearingMargin, MatchSeq and OrderNoSeq are stored as
                    // text.
                    temp.DealPrice = VelneNo.VelneNoLib.StrToDecimal(DealPrice, 6);
                    string PRTLOS = ASCIIEncoder.GetString(src, index, 14).Trim("\0".ToArray());
                    index += 14;
                    
                    temp.PRTLOS = VelneNo.VelneNoLib.StrToDecimal(PRTLOS, 2);

                    string InitialMargin = ASCIIEncoder.GetString(src, index, 13).Trim("\0".ToArray());
                    index += 13;
                    
                    temp.InitialMargin = VelneNo.VelneNoLib.StrToDecimal(InitialMargin, 2);

                    string MTMargin = ASCIIEncoder.GetString(src, index, 13).Trim("\0".ToArray());
                    index += 13;
                    
                    temp.MTMargin = VelneNo.VelneNoLib.StrToDecimal(MTMargin, 2);

                    temp.ClearingMargin = ASCIIEncoder.GetString(src, index, 13).Trim("\0".ToArray());
                    index += 13;
                    temp.MatchSeq = ASCIIEncoder.GetString(src, index, 10).Trim("\0".ToArray());
                    index += 10;

                    string MarketPrice = ASCIIEncoder.GetString(src, index, 13).Trim("\0".ToArray()); ;
                    index += 13;
                    
                    temp.MarketPrice = VelneNo.VelneNoLib.StrToDecimal(MarketPrice, 6);

                    temp.OrderNoSeq = ASCIIEncoder.GetString(src, index, 3).Trim("\0".ToArray());
                    index += 3;
                    // The 24-byte Temp field ends the record and leaves index at the first byte of
                    // the next record.
                    temp.Temp = ASCIIEncoder.GetString(src, index, 24).Trim("\0".ToArray()).Trim();
                    index += 24;
                    position_details.Add(temp);
                }
            }
        }

        /// <summary>
        /// 記錄Log所用的字串
        /// </summary>
        /// <returns>記錄用的字串</returns>
        public override string toLog()
        {

            StringBuilder sb = new StringBuilder();
            sb.Append(this.dataType).Append('|');
            sb.Append(this.Code).Append('|');
            sb.Append(this.Rows).Append('|');
            sb.Append(this.user_def).Append('|');
            // The loop is bounded by Rows and indexes position_details directly. This works only
            // because the constructor added exactly Rows entries, and with Rows = 0 the list is
            // never touched.
            for (UInt16 i = 0; i < this.Rows; i++)
            {
                sb.Append(position_details[i].Branch).Append('|');
                sb.Append(position_details[i].Account).Append('|');
                sb.Append(position_details[i].CustGroup).Append('|');
                sb.Append(position_details[i].OrdNo).Append('|');
                sb.Append(position_details[i].TradeDate).Append('|');
                sb.Append(position_details[i].ComID).Append('|');
                sb.Append(position_details[i].BS).Append('|');
                sb.Append(position_details[i].ComType).Append('|');
                sb.Append(position_details[i].CP).Append('|');
                sb.Append(position_details[i].StrikePrice).Append('|');
                sb.Append(position_details[i].ComYM).Append('|');
                sb.Append(position_details[i].Qty).Append('|');
                sb.Append(position_details[i].Currency).Append('|');
                sb.Append(position_details[i].DealPrice).Append('|');
                sb.Append(position_details[i].PRTLOS).Append('|');
                sb.Append(position_details[i].InitialMargin).Append('|');
                sb.Append(position_details[i].MTMargin).Append('|');
                sb.Append(position_details[i].ClearingMargin).Append('|');
                sb.Append(position_details[i].MatchSeq).Append('|');
                sb.Append(position_details[i].Temp).Append('|');
            }
            // This drops the final '|' that the last Append added. There are always at least four
            // separators, so the builder is never empty here.
            sb.Remove(sb.Length - 1, 1);
            return sb.ToString();
        }
        public override string ToString()
        {
            return toLog();
        }

    }
}
