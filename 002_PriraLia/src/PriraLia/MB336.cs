/*
 * Decodes a type-336 position reply into a list of detail objects. The reply is a short header of
 * counts followed by a run of fixed 463-byte rows, and each row describes a position with two
 * legs. The constructor reads the header from momBodyStart and caps the declared row count to the
 * rows that fit in the buffer. It then parses each row field by field and passes it to
 * ConvertToSymbol, which rewrites the row's ComID into a combined symbol built from both legs'
 * months and strikes and the combination type. toLog walks the same Rows count over
 * PositionDetails, so Rows and the list length must stay equal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PriraLia
{
    /// <summary>
    /// 複式單明細
    /// </summary>
    public class MB336Detail
    {
        /// <summary>
        /// Fields without a suffix describe the first leg and fields ending in 2 describe the
        /// second. The MB336 constructor fills them in byte order, which differs from declaration
        /// order: Dep is read before SubActNo.
        /// </summary>
        public string Branch { get; set; }
        public string Account { get; set; }
        public string SubActNo { get; set; }
        public string Dep { get; set; }
        public string OrderNo { get; set; }
        public string MatchSeq { get; set; }
        public string OrderNoSeq { get; set; }
        public string TradeDate { get; set; }
        public Char BS { get; set; }
        public Char ComType { get; set; }
        public string ComID { get; set; }
        public string ComName { get; set; }
        public string ComYM { get; set; }
        public string StrikePrice { get; set; }
        public Char CP { get; set; }       
        public int OTQty { get; set; }
        public string SettlementPrice { get; set; }
        public string MarketPrice { get; set; }
        public string Revenue { get; set; }
        public string InitialMargin { get; set; }
        public string MaintenanceMargin { get; set; }
        public string CurrencyType { get; set; }
        public string FilledPrice { get; set; }

        public string OrderNo2 { get; set; }
        public string MatchSeq2 { get; set; }
        public string OrderNoSeq2 { get; set; }
        public string TradeDate2 { get; set; }
        public Char BS2 { get; set; }
        public Char ComType2 { get; set; }
        public string ComID2 { get; set; }
        public string ComName2 { get; set; }
        public string ComYM2 { get; set; }
        public string StrikePrice2 { get; set; }
        public Char CP2 { get; set; }
        public int OTQty2 { get; set; }
        public string SettlementPrice2 { get; set; }
        public string MarketPrice2 { get; set; }
        public string Revenue2 { get; set; }
        public string InitialMargin2 { get; set; }
        public string MaintenanceMargin2 { get; set; }
        public string CurrencyType2 { get; set; }
        public string FilledPrice2 { get; set; }

        /// <summary>
        /// CombineType selects the separator and layout of the symbol that ConvertToSymbol writes
        /// into ComID. These tail fields are shared by both legs except the paired time, value and
        /// premium fields.
        /// </summary>
        public Char DayTradeType { get; set; }
        public Char CombineType { get; set; }
        public string FilledTime { get; set; }
        public string FilledTime2 { get; set; }
        public string MarketValue { get; set; }
        public string MarketValue2 { get; set; }

        public string OptionPremium { get; set; }
        public string OptionPremium2 { get; set; }
    }

    /// <summary>
    /// The header and rows are filled only by the byte-array constructor. PositionDetails stays
    /// null when no row is parsed.
    /// </summary>
    public class MB336 : VelneNo.MomBase
    {
        /// <summary>
        /// 交易代號
        /// 0－analysis 部位請求
        /// </summary>
        public ushort Code { get; set; }

        /// <summary>
        /// 庫存查詢類別
        /// 'T'-查詢期貨客戶交易庫存，
        /// 'O'-查詢選擇權客戶交易庫存，space-全部客戶交易庫存
        /// </summary>
        public char QueryType { get; set; }

        /// <summary>
        /// 輸入資料排序方式
        /// 參考(註一)
        /// </summary>
        public char SortingType { get; set; }

        /// <summary>
        /// 庫存種類，1-原始庫存，2-轉倉庫存
        /// </summary>
        public char FootType { get; set; }

        /// <summary>
        /// 顯示筆數
        /// </summary>
        public int Rows { get; set; }

        /// <summary>
        /// 歸戶總筆數
        /// </summary>
        public int TotalCount { get; set; }

        /// <summary>
        /// 同一session
        /// </summary>
        public int NowCount { get; set; }

        /// <summary>
        /// 自訂欄位
        /// </summary>
        public String UserDef { get; set; }

        /// <summary>
        /// 複式單明細
        /// </summary>
        public List<MB336Detail> PositionDetails;

        private readonly ushort DT = 336;

        public MB336(byte[] src)
        {
            dataType = DT;
            length = 0;             /* 已用不到此欄位機制，歸0 */

            // The header after momBodyStart is 31 bytes: a 2-byte Code in machine byte order,
            // three single-byte type chars, the row, total and current counts as 6, 4 and 4 ASCII
            // digits, and a 12-byte UserDef.
            int cursor = momBodyStart;
            Code = BitConverter.ToUInt16(src, cursor);
            cursor += 2;
            QueryType = (char)src[cursor];
            cursor++;
            SortingType = (char)src[cursor];
            cursor++;
            FootType = (char)src[cursor];
            cursor++;
            string rows = ASCIIEncoder.GetString(src, cursor, 6).Trim('\0');   /* 國內錯誤的big5字有 0x00 不能直接轉int 會會轉換錯誤 */
            cursor += 6;
            // A count that is empty or only spaces becomes 0. Otherwise Convert.ToInt32 parses it,
            // accepting surrounding spaces but throwing FormatException on any other non-digit.
            // The two counts below follow the same rule.
            if (string.IsNullOrWhiteSpace(rows))
                this.Rows = 0;
            else
                this.Rows = Convert.ToInt32(rows);
            string totalCount = ASCIIEncoder.GetString(src, cursor, 4).Trim('\0');
            cursor += 4;
            if (string.IsNullOrWhiteSpace(totalCount))
                this.TotalCount = 0;
            else
                this.TotalCount = Convert.ToInt32(totalCount);
            string nowCount = ASCIIEncoder.GetString(src, cursor, 4).Trim('\0');
            cursor += 4;
            if (string.IsNullOrWhiteSpace(nowCount))
                this.NowCount = 0;
            else
                this.NowCount = Convert.ToInt32(nowCount);
            UserDef = ASCIIEncoder.GetString(src, cursor, 12).Trim();
            cursor += 12;

            // Every row is exactly 463 bytes: 23 bytes of branch, account, department and
            // sub-account, 184 bytes for each of the two legs, and a 72-byte tail.
            const int rowLength = 463;
            // This is the number of whole rows left after the header, rounded down. With 1000
            // bytes remaining, 1000 / 463 gives 2, so a declared Rows of 5 is cut to 2 and a
            // partial trailing row is never read. A negative remainder is raised to 0 first.
            int availableRows = Math.Max(0, src.Length - cursor) / rowLength;
            if (this.Rows > availableRows)
                this.Rows = availableRows;

            // With no rows PositionDetails is left null, so consumers must check Rows or null
            // before indexing it.
            if (Rows > 0)
            {
                PositionDetails = new List<MB336Detail>();
                for (int i = 0; i < Rows; i++)
                {
                    MB336Detail detail = new MB336Detail();

                    // Most text fields strip NUL padding and then whitespace. Account, TradeDate,
                    // ComYM and the price, amount, currency, time and premium fields strip only
                    // NULs, so any space padding they carry is kept.
                    detail.Branch = ASCIIEncoder.GetString(src, cursor, 7).Trim('\0').Trim();
                    cursor += 7;
                    detail.Account = ASCIIEncoder.GetString(src, cursor, 7).Trim('\0');
                    cursor += 7;
                    detail.Dep = ASCIIEncoder.GetString(src, cursor, 3).Trim('\0').Trim();
                    cursor += 3;
                    detail.SubActNo = ASCIIEncoder.GetString(src, cursor, 6).Trim('\0').Trim();
                    cursor += 6;
                    detail.OrderNo = ASCIIEncoder.GetString(src, cursor, 6).Trim('\0').Trim();
                    cursor += 6;
                    detail.MatchSeq = ASCIIEncoder.GetString(src, cursor, 10).Trim('\0').Trim();
                    cursor += 10;
                    detail.OrderNoSeq = ASCIIEncoder.GetString(src, cursor, 3).Trim('\0').Trim();
                    cursor += 3;
                    detail.TradeDate = ASCIIEncoder.GetString(src, cursor, 8).Trim('\0');
                    cursor += 8;
                    detail.BS = (char)src[cursor];
                    cursor += 1;
                    detail.ComType = (char)src[cursor];
                    cursor += 1;
                    detail.ComID = ASCIIEncoder.GetString(src, cursor, 7).Trim('\0').Trim();
                    cursor += 7;
                    // ComName is decoded as UTF-8 rather than ASCII, over a fixed 40-byte span
                    // that counts bytes, not characters.
                    detail.ComName = System.Text.Encoding.UTF8.GetString(src, cursor, 40).Trim('\0').Trim();
                    cursor += 40;
                    detail.ComYM = ASCIIEncoder.GetString(src, cursor, 6).Trim('\0');
                    cursor += 6;
                    detail.StrikePrice = ASCIIEncoder.GetString(src, cursor, 13).Trim('\0');
                    cursor += 13;
                    detail.CP = (char)src[cursor];
                    cursor++;
                    string otQty = ASCIIEncoder.GetString(src, cursor, 5).Trim('\0');
                    cursor += 5;
                    // This quantity goes to Convert.ToInt32 directly, so it must hold digits, with
                    // surrounding spaces allowed. An empty or non-numeric value throws
                    // FormatException out of the constructor; the same holds for OTQty2.
                    detail.OTQty = Convert.ToInt32(otQty);
                    detail.SettlementPrice = ASCIIEncoder.GetString(src, cursor, 13).Trim('\0');
                    cursor += 13;
                    detail.MarketPrice = ASCIIEncoder.GetString(src, cursor, 13).Trim('\0');
                    cursor += 13;
                    detail.Revenue = ASCIIEncoder.GetString(src, cursor, 14).Trim('\0');
                    cursor += 14;
                    detail.InitialMargin = ASCIIEncoder.GetString(src, cursor, 13).Trim('\0');
                    cursor += 13;
                    detail.MaintenanceMargin = ASCIIEncoder.GetString(src, cursor, 13).Trim('\0');
                    cursor += 13;
                    detail.CurrencyType = ASCIIEncoder.GetString(src, cursor, 3).Trim('\0');
                    cursor += 3;
                    detail.FilledPrice = ASCIIEncoder.GetString(src, cursor, 14).Trim('\0');
                    cursor += 14;
                    // The second leg repeats the first leg's 184-byte layout field for field,
                    // without the branch, account, department and sub-account block.
                    detail.OrderNo2 = ASCIIEncoder.GetString(src, cursor, 6).Trim('\0').Trim();
                    cursor += 6;
                    detail.MatchSeq2 = ASCIIEncoder.GetString(src, cursor, 10).Trim('\0').Trim();
                    cursor += 10;
                    detail.OrderNoSeq2 = ASCIIEncoder.GetString(src, cursor, 3).Trim('\0').Trim();
                    cursor += 3;
                    detail.TradeDate2 = ASCIIEncoder.GetString(src, cursor, 8).Trim('\0');
                    cursor += 8;
                    detail.BS2 = (char)src[cursor];
                    cursor += 1;
                    detail.ComType2 = (char)src[cursor];
                    cursor += 1;
                    detail.ComID2 = ASCIIEncoder.GetString(src, cursor, 7).Trim('\0').Trim();
                    cursor += 7;
                    detail.ComName2 = System.Text.Encoding.UTF8.GetString(src, cursor, 40).Trim('\0').Trim();
                    cursor += 40;
                    detail.ComYM2 = ASCIIEncoder.GetString(src, cursor, 6).Trim('\0');
                    cursor += 6;
                    detail.StrikePrice2 = ASCIIEncoder.GetString(src, cursor, 13).Trim('\0');
                    cursor += 13;
                    detail.CP2 = (char)src[cursor];
                    cursor++;
                    string otQty2 = ASCIIEncoder.GetString(src, cursor, 5).Trim('\0');
                    cursor += 5;
                    detail.OTQty2 = Convert.ToInt32(otQty2);
                    detail.SettlementPrice2 = ASCIIEncoder.GetString(src, cursor, 13).Trim('\0');
                    cursor += 13;
                    detail.MarketPrice2 = ASCIIEncoder.GetString(src, cursor, 13).Trim('\0');
                    cursor += 13;
                    detail.Revenue2 = ASCIIEncoder.GetString(src, cursor, 14).Trim('\0');
                    cursor += 14;
                    detail.InitialMargin2 = ASCIIEncoder.GetString(src, cursor, 13).Trim('\0');
                    cursor += 13;
                    detail.MaintenanceMargin2 = ASCIIEncoder.GetString(src, cursor, 13).Trim('\0');
                    cursor += 13;
                    detail.CurrencyType2 = ASCIIEncoder.GetString(src, cursor, 3).Trim('\0');
                    cursor += 3;
                    detail.FilledPrice2 = ASCIIEncoder.GetString(src, cursor, 14).Trim('\0');
                    cursor += 14;
                    // The 72-byte tail holds two type chars, two 8-byte fill times, two 13-byte
                    // market values and two 14-byte premiums.
                    detail.DayTradeType = (char)src[cursor];
                    cursor += 1;
                    detail.CombineType = (char)src[cursor];
                    cursor += 1;
                    detail.FilledTime = ASCIIEncoder.GetString(src, cursor, 8).Trim('\0');
                    cursor += 8;
                    detail.FilledTime2 = ASCIIEncoder.GetString(src, cursor, 8).Trim('\0');
                    cursor += 8;
                    detail.MarketValue = ASCIIEncoder.GetString(src, cursor, 13).Trim('\0');
                    cursor += 13;
                    detail.MarketValue2 = ASCIIEncoder.GetString(src, cursor, 13).Trim('\0');
                    cursor += 13;
                    detail.OptionPremium = ASCIIEncoder.GetString(src, cursor, 14).Trim('\0');
                    cursor += 14;
                    detail.OptionPremium2 = ASCIIEncoder.GetString(src, cursor, 14).Trim('\0');
                    cursor += 14;

                    // ConvertToSymbol runs before the row is stored and replaces its ComID, so the
                    // stored and logged ComID is the combined symbol, not the raw 7-byte code.
                    ConvertToSymbol(detail);
                    PositionDetails.Add(detail);
                }
            }
        }

        /// <summary>
        /// Emits dataType, Code, Rows and UserDef, then all 50 fields of each row, with every value
        /// followed by '|'. The final Remove drops the last separator, which is UserDef's pipe when
        /// Rows is 0. QueryType, SortingType, FootType, TotalCount and NowCount are not logged.
        /// </summary>
        public override string toLog()
        {
            StringBuilder buf = new StringBuilder();
            buf.Append(dataType).Append('|')
               .Append(Code).Append('|')
               .Append(Rows).Append('|')
               .Append(UserDef).Append('|');
            // Relies on Rows equalling PositionDetails.Count, which the constructor ensures by
            // capping Rows before parsing. Setting Rows afterwards breaks that.
            for (ushort i = 0; i < Rows; i++)
            {
                buf.Append(PositionDetails[i].Branch).Append('|')
                    .Append(PositionDetails[i].Account).Append('|')
                    .Append(PositionDetails[i].Dep).Append('|')
                    .Append(PositionDetails[i].SubActNo).Append('|')
                    .Append(PositionDetails[i].OrderNo).Append('|')
                    .Append(PositionDetails[i].MatchSeq).Append('|')
                    .Append(PositionDetails[i].OrderNoSeq).Append('|')
                    .Append(PositionDetails[i].TradeDate).Append('|')
                    .Append(PositionDetails[i].BS).Append('|')
                    .Append(PositionDetails[i].ComType).Append('|')
                    .Append(PositionDetails[i].ComID).Append('|')
                    .Append(PositionDetails[i].ComName).Append('|')
                    .Append(PositionDetails[i].ComYM).Append('|')
                    .Append(PositionDetails[i].StrikePrice).Append('|')
                    .Append(PositionDetails[i].CP).Append('|')
                    .Append(PositionDetails[i].OTQty).Append('|')
                    .Append(PositionDetails[i].SettlementPrice).Append('|')
                    .Append(PositionDetails[i].MarketPrice).Append('|')
                    .Append(PositionDetails[i].Revenue).Append('|')
                    .Append(PositionDetails[i].InitialMargin).Append('|')
                    .Append(PositionDetails[i].MaintenanceMargin).Append('|')
                    .Append(PositionDetails[i].CurrencyType).Append('|')
                    .Append(PositionDetails[i].FilledPrice).Append('|')
                    .Append(PositionDetails[i].OrderNo2).Append('|')
                    .Append(PositionDetails[i].MatchSeq2).Append('|')
                    .Append(PositionDetails[i].OrderNoSeq2).Append('|')
                    .Append(PositionDetails[i].TradeDate2).Append('|')
                    .Append(PositionDetails[i].BS2).Append('|')
                    .Append(PositionDetails[i].ComType2).Append('|')
                    .Append(PositionDetails[i].ComID2).Append('|')
                    .Append(PositionDetails[i].ComName2).Append('|')
                    .Append(PositionDetails[i].ComYM2).Append('|')
                    .Append(PositionDetails[i].StrikePrice2).Append('|')
                    .Append(PositionDetails[i].CP2).Append('|')
                    .Append(PositionDetails[i].OTQty2).Append('|')
                    .Append(PositionDetails[i].SettlementPrice2).Append('|')
                    .Append(PositionDetails[i].MarketPrice2).Append('|')
                    .Append(PositionDetails[i].Revenue2).Append('|')
                    .Append(PositionDetails[i].InitialMargin2).Append('|')
                    .Append(PositionDetails[i].MaintenanceMargin2).Append('|')
                    .Append(PositionDetails[i].CurrencyType2).Append('|')
                    .Append(PositionDetails[i].FilledPrice2).Append('|')
                    .Append(PositionDetails[i].DayTradeType).Append('|')
                    .Append(PositionDetails[i].CombineType).Append('|')
                    .Append(PositionDetails[i].FilledTime).Append('|')
                    .Append(PositionDetails[i].FilledTime2).Append('|')
                    .Append(PositionDetails[i].MarketValue).Append('|')
                    .Append(PositionDetails[i].MarketValue2).Append('|')
                    .Append(PositionDetails[i].OptionPremium).Append('|')
                    .Append(PositionDetails[i].OptionPremium2).Append('|');
            }
            buf.Remove(buf.Length - 1, 1);
            return buf.ToString();
        }

        public override string ToString()
        {
            return this.toLog();
        }

        public override byte[] toBytes()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Builds a combined symbol from the raw ComID. It appends the first strike as a whole
        /// number with "#0" plus month-year codes for one or both legs, and CombineType picks the
        /// layout and separator: '/' for 1, ':' for 2, '-' for 3. Any other CombineType leaves
        /// ComID as it was.
        /// </summary>
        private void ConvertToSymbol(MB336Detail detail)
        {
            // For month m, a leg whose CP is 'C' maps to calls[m-1] (A for 1 through L for 12),
            // and any other CP maps to puts[m-1] (M through X).
            char[] calls = { 'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J', 'K', 'L' };
            char[] puts = { 'M', 'N', 'O', 'P', 'Q', 'R', 'S', 'T', 'U', 'V', 'W', 'X' };
            string symbol = detail.ComID;
            // ComYM is read as six characters, with the month in positions 4-5 and one year digit
            // at position 3. This runs for every row whatever the CombineType. A shorter ComYM
            // throws ArgumentOutOfRangeException, and a month outside 01-12 throws
            // IndexOutOfRangeException. Example: characters '5','0','7' at positions 3-5 with CP
            // 'P' give puts[6] = 'S' and year '5', which is the code S5.
            string realMonthIndex = detail.ComYM.Substring(4, 2);
            string realMonth = detail.CP == 'C' ? calls[(Convert.ToInt32(realMonthIndex) - 1)].ToString() : puts[(Convert.ToInt32(realMonthIndex) - 1)].ToString();

            string Year = (detail.ComYM.Substring(3, 1));

            #region -- 複式單前綴 -----
            switch (detail.CombineType)
            {
                case '1':
                    // Strikes are compared as raw strings, with NULs trimmed and spaces kept, so
                    // equal values padded differently count as different. With equal strikes the
                    // result is one strike, then both legs' month-year codes split by '/'. With
                    // different strikes it is both strikes split by '/', then only the first leg's
                    // code.
                    if (detail.StrikePrice == detail.StrikePrice2)
                    {
                        string realMonthIndex2 = detail.ComYM2.Substring(4, 2);
                        string realMonth2 = detail.CP2 == 'C' ? calls[(Convert.ToInt32(realMonthIndex2) - 1)].ToString() : puts[(Convert.ToInt32(realMonthIndex2) - 1)].ToString();
                        string Year2 = detail.ComYM2.Substring(3, 1);
                        // If the strike formats as 100 and the legs are calls in months 3 and 4,
                        // both with year digit '5', ComID 'XYZ' becomes 'XYZ100C5/D5'.
                        symbol = symbol + (VelneNo.VelneNoLib.StrToDecimal(detail.StrikePrice, 6)).ToString("#0") + realMonth + Year + "/" + realMonth2 + Year2;
                    }
                    else
                    {
                        symbol = symbol + (VelneNo.VelneNoLib.StrToDecimal(detail.StrikePrice, 6)).ToString("#0") + "/" + (VelneNo.VelneNoLib.StrToDecimal(detail.StrikePrice2, 6)).ToString("#0") + realMonth + Year;
                    }
                    break;
                case '2':
                    // The second leg's month and year are computed before the strike test because
                    // both branches of this case use them.
                    string realMonthIndex2a = detail.ComYM2.Substring(4, 2);
                    string realMonth2a = detail.CP2 == 'C' ? calls[(Convert.ToInt32(realMonthIndex2a) - 1)].ToString() : puts[(Convert.ToInt32(realMonthIndex2a) - 1)].ToString();
                    string Year2a = detail.ComYM2.Substring(3, 1);

                    if (detail.StrikePrice == detail.StrikePrice2)
                    {
                        symbol = symbol + (VelneNo.VelneNoLib.StrToDecimal(detail.StrikePrice, 6)).ToString("#0") + realMonth + Year + ":" + realMonth2a + Year2a;
                    }
                    else
                    {
                        // With different strikes, each strike comes before its own leg's
                        // month-year code. For example, strikes 100 and 110 give 'XYZ100C5:110D5'.
                        symbol = symbol + (VelneNo.VelneNoLib.StrToDecimal(detail.StrikePrice, 6)).ToString("#0") + realMonth + Year + ":" + (VelneNo.VelneNoLib.StrToDecimal(detail.StrikePrice2, 6)).ToString("#0") + realMonth2a + Year2a;
                    }
                    break;
                case '3':
                    string realMonthIndex2b = detail.ComYM2.Substring(4, 2);
                    string realMonth2b = detail.CP2 == 'C' ? calls[(Convert.ToInt32(realMonthIndex2b) - 1)].ToString() : puts[(Convert.ToInt32(realMonthIndex2b) - 1)].ToString();
                    string Year2b = detail.ComYM2.Substring(3, 1);

                    // This case ignores StrikePrice2 and always uses the first strike, with both
                    // legs' codes joined by '-'.
                    symbol = symbol + (VelneNo.VelneNoLib.StrToDecimal(detail.StrikePrice, 6)).ToString("#0") + realMonth + Year + "-" + realMonth2b + Year2b;
                    break;
            }
            #endregion
            // The original ComID is overwritten in place, and the raw code is not kept anywhere
            // else on the row.
            detail.ComID = symbol;
        }

    }
}
