/*
 * Parses a reply of futures position totals in which each row can hold two legs. The constructor
 * reads the same 20-byte header as the detail reply, then reads Rows records of 216 bytes each
 * into position_sums. Before each record is stored, ConvertToSymbol replaces its Com_id with a
 * combined symbol built from both legs. Any failure during parsing is rethrown as IOException.
 * toLog outputs the header and each record, showing the rewritten Com_id.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Linq;
using System.Collections.Generic;

namespace PriraLia
{

    /// <summary>
    /// 期貨總量資料查詢
    /// </summary>
    public class MB229 : VelneNo.MomBase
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
        public string User_def { get; set; }

        /// <summary>
        /// Stays null when Rows is 0.
        /// </summary>
        public List<PositionSumEx> position_sums;

        readonly UInt16 DT = 229;

        public MB229(byte[] src)
        {
            // Every parse error, whether from indexing past the buffer, number conversion or
            // ConvertToSymbol, is caught below.
            try
            {
                this.dataType = DT;
                this.length = 0;
                int index = momBodyStart;
                Code = BitConverter.ToUInt16(src, index);
                index += 2;
                Rows = BitConverter.ToUInt16(src, index);

                index += 2;
                Total_cnt = BitConverter.ToUInt16(src, index);
                index += 2;
                Now_cnt = BitConverter.ToUInt16(src, index);
                index += 2;
                User_def = ASCIIEncoder.GetString(src, index, 12).Trim();
                index += 12;
                if (Rows > 0)
                {
                    position_sums = new List<PositionSumEx>();
                    // Each record is 216 bytes. For example, Rows = 3 reads 20 + 648 bytes after
                    // momBodyStart.
                    for (int j = 0; j < Rows; j++)
                    {
                        PositionSumEx temp = new PositionSumEx();
                        temp.Branch = ASCIIEncoder.GetString(src, index, 7).Trim("\0".ToArray()).Trim();
                        index += 7;
                        temp.Account = ASCIIEncoder.GetString(src, index, 7).Trim("\0".ToArray());
                        index += 7;
                        temp.CustGroup = ASCIIEncoder.GetString(src, index, 3).Trim("\0".ToArray()).Trim();
                        index += 3;
                        temp.TraderNo = ASCIIEncoder.GetString(src, index, 6).Trim("\0".ToArray());
                        index += 6;
                        temp.Com_id = ASCIIEncoder.GetString(src, index, 7).Trim("\0".ToArray()).Trim();
                        index += 7;
                        temp.Com_id1 = ASCIIEncoder.GetString(src, index, 7).Trim("\0".ToArray()).Trim();
                        index += 7;

                        temp.BS1 = (char)src[index];
                        index += 1;
                        temp.Com_type1 = (char)src[index];
                        index += 1;
                        temp.CP1 = (char)src[index];
                        index += 1;

                        string StrikePrice = ASCIIEncoder.GetString(src, index, 13).Trim("\0".ToArray());
                        index += 13;
                        // Strike prices are stored as strings produced by StrikePriceToStr with 6.
                        // ConvertToSymbol later compares and concatenates these strings.
                        temp.StrikePrice1 = VelneNo.VelneNoLib.StrikePriceToStr(StrikePrice, 6);

                        temp.ComYM1 = ASCIIEncoder.GetString(src, index, 6).Trim("\0".ToArray());
                        index += 6;

                        string Qty1 = ASCIIEncoder.GetString(src, index, 5).Trim("\0".ToArray());
                        index += 5;
                        // Qty1, DealPrice1 and PRTLOS1 are converted without a blank check, so a
                        // blank Qty1 throws FormatException.
                        temp.Qty1 = Convert.ToInt32(Qty1);

                        temp.Currency1 = ASCIIEncoder.GetString(src, index, 3).Trim("\0".ToArray());
                        index += 3;


                        string DealPrice1 = ASCIIEncoder.GetString(src, index, 14).Trim("\0".ToArray());
                        index += 14;
                        temp.DealPrice1 = VelneNo.VelneNoLib.StrToDecimal(DealPrice1, 6);

                        string PRTLOS1 = ASCIIEncoder.GetString(src, index, 14).Trim("\0".ToArray());
                        index += 14;
                        temp.PRTLOS1 = VelneNo.VelneNoLib.StrToDecimal(PRTLOS1, 2);

                        string Mprice1 = ASCIIEncoder.GetString(src, index, 13).Trim("\0".ToArray());
                        index += 13;
                        // A blank Mprice1 is set to 0 rather than being converted. All the numeric
                        // fields of the second leg get the same treatment, since a one-leg row may
                        // leave them empty.
                        if (Mprice1.Trim().Equals(""))
                            temp.Mprice1 = 0;
                        else
                            temp.Mprice1 = VelneNo.VelneNoLib.StrToDecimal(Mprice1, 6);
                        

                        temp.Com_id2 = ASCIIEncoder.GetString(src, index, 7).Trim("\0".ToArray()).Trim();
                        index += 7;

                        temp.BS2 = (char)src[index];
                        index += 1;
                        temp.Com_type2 = (char)src[index];
                        index += 1;
                        temp.CP2 = (char)src[index];
                        index += 1;

                        string StrikePrice2 = ASCIIEncoder.GetString(src, index, 13).Trim("\0".ToArray());
                        index += 13;
                        temp.StrikePrice2 = VelneNo.VelneNoLib.StrikePriceToStr(StrikePrice2, 6);

                        temp.ComYM2 = ASCIIEncoder.GetString(src, index, 6).Trim("\0".ToArray());
                        index += 6;

                        string Qty2 = ASCIIEncoder.GetString(src, index, 5).Trim("\0".ToArray());
                        // The blank check here runs before index moves forward, but index still
                        // advances exactly 5 bytes.
                        if (Qty2.Trim().Equals(""))
                            temp.Qty2 = 0;
                        else
                            temp.Qty2 = Convert.ToInt32(Qty2);
                        index += 5;
                        temp.Currency2 = ASCIIEncoder.GetString(src, index, 3).Trim("\0".ToArray());

                        index += 3;
                        string DealPrice2 = ASCIIEncoder.GetString(src, index, 14).Trim("\0".ToArray());
                        index += 14;
                        if (DealPrice2.Trim().Equals(""))
                            temp.DealPrice2 = 0;
                        else
                            temp.DealPrice2 = VelneNo.VelneNoLib.StrToDecimal(DealPrice2, 6);

                        string PRTLOS2 = ASCIIEncoder.GetString(src, index, 14).Trim("\0".ToArray());
                        index += 14;
                        if (PRTLOS2.Trim().Equals(""))
                            temp.PRTLOS2 = 0;
                        else
                            temp.PRTLOS2 = VelneNo.VelneNoLib.StrToDecimal(PRTLOS2, 2);

                        string Mprice2 = ASCIIEncoder.GetString(src, index, 13).Trim("\0".ToArray());
                        index += 13;
                        if (Mprice2.Trim().Equals(""))
                            temp.Mprice2 = 0;
                        else
                            temp.Mprice2 = VelneNo.VelneNoLib.StrToDecimal(Mprice2, 6);

                        // CombineType decides which symbol format ConvertToSymbol builds.
                        temp.CombineType = (char)src[index];
                        index += 1;

                        temp.Temp = ASCIIEncoder.GetString(src, index, 29).Trim("\0".ToArray());
                        index += 29;
                        // Com_id is overwritten before the record is added, so the original
                        // commodity id is not kept on the item.
                        ConvertToSymbol(temp);
                        position_sums.Add(temp);
                    }
                }
            }
            catch (Exception e)
            {
                // The original exception type is lost. Callers see an IOException whose message is
                // the original message followed by its stack trace, with no inner exception
                // attached.
                throw new IOException(e.Message + e.StackTrace);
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
            sb.Append(this.User_def).Append('|');
            // This relies on position_sums holding exactly Rows entries, which the constructor
            // guarantees. With Rows = 0 no entry is read, and the trailing '|' is kept.
            for (UInt16 i = 0; i < this.Rows; i++)
            {
                sb.Append(position_sums[i].Branch).Append('|');
                sb.Append(position_sums[i].Account).Append('|');
                sb.Append(position_sums[i].CustGroup).Append('|');
                sb.Append(position_sums[i].TraderNo).Append('|');
                sb.Append(position_sums[i].Com_id).Append('|');
                sb.Append(position_sums[i].Com_id1).Append('|');
                sb.Append(position_sums[i].BS1).Append('|');
                sb.Append(position_sums[i].Com_type1).Append('|');
                sb.Append(position_sums[i].CP1).Append('|');
                sb.Append(position_sums[i].StrikePrice1).Append('|');
                sb.Append(position_sums[i].ComYM1).Append('|');
                sb.Append(position_sums[i].Qty1).Append('|');
                sb.Append(position_sums[i].Currency1).Append('|');
                sb.Append(position_sums[i].DealPrice1).Append('|');
                sb.Append(position_sums[i].PRTLOS1).Append('|');
                sb.Append(position_sums[i].Mprice1).Append('|');
                sb.Append(position_sums[i].Com_id2).Append('|');
                sb.Append(position_sums[i].BS2).Append('|');
                sb.Append(position_sums[i].Com_type2).Append('|');
                sb.Append(position_sums[i].CP2).Append('|');
                sb.Append(position_sums[i].StrikePrice2).Append('|');
                sb.Append(position_sums[i].ComYM2).Append('|');
                sb.Append(position_sums[i].Qty2).Append('|');
                sb.Append(position_sums[i].Currency2).Append('|');
                sb.Append(position_sums[i].DealPrice2).Append('|');
                sb.Append(position_sums[i].PRTLOS2).Append('|');
                sb.Append(position_sums[i].Mprice2).Append('|');
                sb.Append(position_sums[i].Temp).Append('|');
            }
            return sb.ToString();
        }
        public override string ToString()
        {
            return toLog();
        }

        /// <summary>
        /// 依商品代號、契約類型及到期月份來產生組合商品代號
        /// </summary>
        private void ConvertToSymbol(PositionSumEx ps)
        {
            #region 定義月份表
            // Months 1 to 12 map to 'A' to 'L' for calls and 'M' to 'X' for puts. For example,
            // month 03 gives 'C' for a call and 'O' for a put.
            char[] CallMonth = new char[12] { 'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J', 'K', 'L' };
            char[] PutMonth = new char[12] { 'M', 'N', 'O', 'P', 'Q', 'R', 'S', 'T', 'U', 'V', 'W', 'X' };
            #endregion

            #region 代碼互換
            string CommId =ps.Com_id;
            // ComYM1 must have at least six characters. Characters 4 and 5 are the month number,
            // which must be 1 to 12 to index the tables, and character 3 is a single year digit.
            // These run for every row, so a malformed ComYM1 throws even when no case below
            // matches.
            string Month = ps.ComYM1.Substring(4, 2);
            // Any CP1 other than 'C', including a space, selects the put letter.
            string Str = (ps.CP1 == 'C') ? CallMonth[Convert.ToInt32(Month) - 1].ToString() : PutMonth[Convert.ToInt32(Month) - 1].ToString();
            string Year = ps.ComYM1.Substring(3, 1);
            #endregion

            switch (ps.CombineType)
            {
                case '1':
                    // Both cases join the legs with '/'. Equal strikes give strike, month letter
                    // and year for each leg. Different strikes give both strikes and then one
                    // month code. The year digit always comes from ComYM1.
                    if (ps.StrikePrice1 == ps.StrikePrice2)
                    {
                        string Month2 = ps.ComYM2.Substring(4, 2);
                        string Str2 = (ps.CP2 == 'C') ? CallMonth[Convert.ToInt32(Month2) - 1].ToString() : PutMonth[Convert.ToInt32(Month2) - 1].ToString();
                        CommId = CommId + ps.StrikePrice1 + Str + Year + "/" + Str2 + Year;
                    }
                    else
                    {
                        CommId = CommId + ps.StrikePrice1 + "/" + ps.StrikePrice2 + Str + Year;
                    }
                    break;
                // Both cases join the legs with ':'. When the strikes differ, the second strike
                // appears before the second leg's month letter.
                case '2':
                    string Month3 = ps.ComYM2.Substring(4, 2);
                    string Str3 = (ps.CP2 == 'C') ? CallMonth[Convert.ToInt32(Month3) - 1].ToString() : PutMonth[Convert.ToInt32(Month3) - 1].ToString();
                    if (ps.StrikePrice1 == ps.StrikePrice2)
                    {
                        CommId = CommId + ps.StrikePrice1 + Str + Year + ":" + Str3 + Year;
                    }
                    else
                    {
                        CommId = CommId + ps.StrikePrice1 + Str + Year + ":" + ps.StrikePrice2 + Str3 + Year;
                    }
                    break;
                // This case always uses only StrikePrice1. For example, Com_id "ABC", StrikePrice1
                // "100", CP1 'C', ComYM1 characters 3 to 5 "503", CP2 'P' and ComYM2 month "04"
                // give "ABC100C5-P5".
                case '3':
                    string Month4 = ps.ComYM2.Substring(4, 2);
                    string Str4 = (ps.CP2 == 'C') ? CallMonth[Convert.ToInt32(Month4) - 1].ToString() : PutMonth[Convert.ToInt32(Month4) - 1].ToString();
                    CommId = CommId + ps.StrikePrice1 + Str + Year + "-" + Str4 + Year;
                    break;
            }
            // For any other CombineType no case matches and Com_id is written back unchanged.
            ps.Com_id = CommId;
        }

    }
}
