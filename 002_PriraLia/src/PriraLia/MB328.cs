/*
 * Decodes reply type 328, a list of per-account margin records. The constructor reads a 16-byte
 * header (Code, Rows, 12-character UserDef) at momBodyStart, then Rows fixed 406-byte records.
 * Each record becomes an FMargin: amount columns go through VelneNoLib.StrToDecimal, while
 * OSPRTLOS, CloseAmt and the identifying columns stay as text. toLog walks FMargins by index up to
 * Rows to build one pipe-separated line, so it relies on the constructor having filled the list;
 * toBytes is unsupported.
 */
using VelneNo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PriraLia
{
    /// <summary>
    /// F_MarginRateEx_Reply 查詢客戶保證金比率
    /// [LOGGER] 335|20:57:10|328
    ///Topic: Financial.Cb
    ///UINT16 Code;
    ///UINT16 Rows;
    ///BYTE   User_def[12];
    ///BYTE   Margines[]
    ///
    ///BYTE Branch[7]; Offset 0 Length 7
    ///BYTE Account[7]; Offset 7 Length 7
    ///BYTE CustGroup[3];Offset 14 Length 3
    ///BYTE TraderNo[6];Offset 17 Length 6
    ///BYTE Currency[3];Offset 23 Length 3
    ///BYTE Balance[14];Offset 26 Length 14
    ///BYTE LCTDAB[14];Offset 40 Length 14
    ///BYTE Fee[13];Offset 54 Length 13 
    ///BYTE DwAmt[14]; Offset 67 Length 14
    ///BYTE OSPRTLOS[14]; Offset 81 Length 14
    ///BYTE BMktVal[14];Offset 95 Length 14
    ///BYTE SMktVal[14];Offset 109 Length 14
    ///BYTE Premium[14]; Offset 123 Length 14
    ///BYTE OPremiumAmt[14];Offset 137 Length 14
    ///BYTE TPremium[14]; Offset 151 Length 14
    ///BYTE Equity[14]; Offset 165 Length 14
    ///BYTE IAmt[13];Offset 179 Length 13
    ///BYTE MAmt[13];Offset 192 Length 13
    ///BYTE CloseAmt[14];Offset 205 Length 14
    ///BYTE DayTradeAmt[13];Offset 219 Length 13
    ///BYTE Ordexcess[14]; Offset 232 Length 14
    ///BYTE FloatProfit[14];Offset 246 Length 14
    ///BYTE ActMarketValue[14]; Offset 260 Length 14
    ///BYTE MarginCall[14];Offset 274 Length 14
    ///BYTE AddMargin[13];Offset 288 Length 13
    ///BYTE RiskIdx[7];Offset 301 Length 7
    ///BYTE Offset[13]; Offset 308 Length 13
    ///BYTE PRTLOS[14];Offset 321 Length 14
    ///BYTE BeQuity[14];Offset 335 Length 14
    ///BYTE EPRTLOS[14]; Offset 349 Length 14 
    ///BYTE Tax[13]; Offset 363 Length 13
    ///BYTE Temp[30]; Offset 376 Length 30
    /// </summary>
    public class FMargin
    {
        /// <summary>
        /// Text columns arrive padded with spaces or NULs; the constructor strips both before
        /// storing them here.
        /// </summary>
        public string Branch { get; set; }
        public string Account { get; set; }
        public string CustGroup { get; set; }
        public string TraderNo { get; set; }
        public string Currency { get; set; }
        /// <summary>
        /// Balance and the other decimal properties hold whatever VelneNoLib.StrToDecimal returns
        /// for the NUL-trimmed column text, called with 2 as its second argument.
        /// </summary>
        public decimal Balance { get; set; }
        public decimal LCTDAB { get; set; }
        public decimal Fee { get; set; }

        public decimal DwAmt { get; set; }
        /// <summary>
        /// Kept as text rather than converted, with only NULs stripped, so any padding spaces
        /// remain in the value.
        /// </summary>
        public string OSPRTLOS { get; set; }
        public decimal BMktVal { get; set; }
        public decimal SMktVal { get; set; }
        public decimal Premium { get; set; }
        public decimal OPremiumAmt { get; set; }
        public decimal TPremium { get; set; }
        public decimal Equity { get; set; }
        public decimal IAmt { get; set; }
        public decimal MAmt { get; set; }
        /// <summary>
        /// Like OSPRTLOS, this is raw column text without conversion, spaces kept.
        /// </summary>
        public string CloseAmt { get; set; }
        public decimal DayTradeAmt { get; set; }
        public decimal Ordexcess { get; set; }
        public decimal FloatProfit { get; set; }
        public decimal ActMarketValue { get; set; }
        public decimal MarginCall { get; set; }
        public decimal AddMargin { get; set; }
        /// <summary>
        /// Read from a 7-byte column, shorter than the other amounts.
        /// </summary>
        public decimal RiskIdx { get; set; }
        public decimal Offset { get; set; }
        public decimal PRTLOS { get; set; }
        public decimal BeQuity { get; set; }
        public decimal EPRTLOS { get; set; }
        public decimal Tax { get; set; }
        /// <summary>
        /// The last 30 bytes of each record, stored as trimmed text.
        /// </summary>
        public string Temp { get; set; }

        public FMargin()
        {
        }
    }
    public class MB328 : MomBase
    {
        //訊息傳回結果
        public UInt16 Code { get; private set; }
        //期商交易所種類數 (目前為2)
        public UInt16 Rows { get; private set; }
        //UserDef
        public string UserDef { get; private set; }

        /// <summary>
        /// Private setters mean the values come only from the byte[] constructor. The list is null
        /// when Rows is 0; otherwise it holds exactly Rows entries in wire order.
        /// </summary>
        public List<FMargin> FMargins { get; private set; }

        private readonly ushort DT = 328;

        public MB328(byte[] src) : base()
        {
            // Fixed to 328 for every parsed instance; it is the first value toLog prints.
            dataType = DT;
            length = 0;
            int offset = momBodyStart;
            // Code and Rows are read in machine byte order; Rows is a UInt16, so at most 65535
            // records.
            Code = BitConverter.ToUInt16(src, offset);
            offset += 2;
            Rows = BitConverter.ToUInt16(src, offset);
            offset += 2;
            // Only whitespace is trimmed from UserDef, not NULs.
            UserDef = ASCIIEncoder.GetString(src, offset, 12).Trim();
            offset += 12;
            // With Rows 0, FMargins stays null and offset is left just past the header; callers
            // reading FMargins must check for null.
            if (Rows > 0)
            {
                FMargins = new List<FMargin>();
                // Record i starts at momBodyStart + 16 + 406·i; with Rows 2 the second record
                // starts 422 bytes after momBodyStart and the data ends 828 bytes after it.
                for (int i = 0; i < Rows; i++)
                {
                    FMargin fm = new FMargin();
                    // Trim('\0') runs first because .NET's Trim() does not treat NUL as
                    // whitespace: "A1 \0\0" becomes "A1 " and then "A1".
                    fm.Branch = ASCIIEncoder.GetString(src, offset, 7).Trim('\0').Trim();
                    offset += 7;
                    fm.Account = ASCIIEncoder.GetString(src, offset, 7).Trim('\0').Trim();
                    offset += 7;
                    fm.CustGroup = ASCIIEncoder.GetString(src, offset, 3).Trim('\0').Trim();
                    offset += 3;
                    fm.TraderNo = ASCIIEncoder.GetString(src, offset, 6).Trim('\0').Trim(); 
                    offset += 6;
                    fm.Currency = ASCIIEncoder.GetString(src, offset, 3).Trim('\0').Trim();
                    offset += 3;
                    // 帳戶權益額
                    string tmpStr = ASCIIEncoder.GetString(src, offset, 14).Trim('\0');
                    offset += 14;
                    // Amount columns get only Trim('\0'); any leading or trailing spaces are
                    // passed to StrToDecimal as they are.
                    fm.Balance = VelneNoLib.StrToDecimal(tmpStr, 2);
                    // 當沖可用餘額
                    tmpStr = ASCIIEncoder.GetString(src, offset, 14).Trim('\0');
                    offset += 14;
                    fm.LCTDAB = VelneNoLib.StrToDecimal(tmpStr, 2);
                    //交易手續費
                    tmpStr = ASCIIEncoder.GetString(src, offset, 13).Trim('\0').Trim();
                    offset += 13;
                    // Fee is the one amount whose text is also space-trimmed before conversion.
                    fm.Fee = VelneNoLib.StrToDecimal(tmpStr, 2);
                    //餘額(入出金)
                    tmpStr = ASCIIEncoder.GetString(src, offset, 14).Trim('\0');
                    offset += 14;
                    fm.DwAmt = VelneNoLib.StrToDecimal(tmpStr, 2); 
                    //未平倉浮動損益 
                    fm.OSPRTLOS = ASCIIEncoder.GetString(src, offset, 14).Trim('\0');
                    offset += 14;
                    //多單市值 
                    tmpStr = ASCIIEncoder.GetString(src, offset, 14).Trim('\0');
                    offset += 14;
                    fm.BMktVal = VelneNoLib.StrToDecimal(tmpStr, 2);
                    // 空單市值
                    tmpStr = ASCIIEncoder.GetString(src, offset, 14).Trim('\0');
                    offset += 14;
                    fm.SMktVal = VelneNoLib.StrToDecimal(tmpStr, 2);
                    //期貨權益數
                    tmpStr = ASCIIEncoder.GetString(src, offset, 14).Trim('\0');
                    offset += 14;
                    fm.Premium = VelneNoLib.StrToDecimal(tmpStr, 2);
                    // 選權買方市值
                    tmpStr = ASCIIEncoder.GetString(src, offset, 14).Trim('\0');
                    offset += 14;
                    fm.OPremiumAmt = VelneNoLib.StrToDecimal(tmpStr, 2);
                    // 選權權利金淨值
                    tmpStr = ASCIIEncoder.GetString(src, offset, 14).Trim('\0');
                    offset += 14;
                    fm.TPremium = VelneNoLib.StrToDecimal(tmpStr, 2);
                    // 交易可用餘額
                    tmpStr = ASCIIEncoder.GetString(src, offset, 14).Trim('\0');
                    offset += 14;
                    fm.Equity = VelneNoLib.StrToDecimal(tmpStr, 2);
                    //原始保證金
                    tmpStr = ASCIIEncoder.GetString(src, offset, 13).Trim('\0');
                    // Each advance must equal the width just read; IAmt and MAmt are 13 bytes, and
                    // stepping 14 here would misalign every later column and record.
                    offset += 13;
                    fm.IAmt = VelneNoLib.StrToDecimal(tmpStr, 2);
                    //維持保證金
                    tmpStr = ASCIIEncoder.GetString(src, offset, 13).Trim('\0');
                    offset += 13;
                    fm.MAmt = VelneNoLib.StrToDecimal(tmpStr, 2);
                    //應補繳金額
                    fm.CloseAmt = ASCIIEncoder.GetString(src, offset, 14).Trim('\0');
                    offset += 14;
                    //開倉可用餘額(當沖保證金)
                    tmpStr = ASCIIEncoder.GetString(src, offset, 13).Trim('\0');
                    offset += 13;
                    // After DayTradeAmt the offset has moved 232 bytes into the record, matching
                    // the position Ordexcess is documented at.
                    fm.DayTradeAmt = VelneNoLib.StrToDecimal(tmpStr, 2);
                    //超額 
                    tmpStr = ASCIIEncoder.GetString(src, offset, 14).Trim('\0');
                    offset += 14;
                    fm.Ordexcess = VelneNoLib.StrToDecimal(tmpStr, 2);
                    //當日浮動損益
                    tmpStr = ASCIIEncoder.GetString(src, offset, 14).Trim('\0');
                    offset += 14;
                    fm.FloatProfit = VelneNoLib.StrToDecimal(tmpStr, 2);
                    //帳戶淨值 
                    tmpStr = ASCIIEncoder.GetString(src, offset, 14).Trim('\0');
                    offset += 14;
                    fm.ActMarketValue = VelneNoLib.StrToDecimal(tmpStr, 2);
                    //原催繳金額
                    tmpStr = ASCIIEncoder.GetString(src, offset, 14).Trim('\0');
                    offset += 14;
                    fm.MarginCall = VelneNoLib.StrToDecimal(tmpStr, 2);
                    //風險保證金
                    tmpStr = ASCIIEncoder.GetString(src, offset, 13).Trim('\0');
                    offset += 13;
                    fm.AddMargin = VelneNoLib.StrToDecimal(tmpStr, 2);
                    //風險指標值
                    tmpStr = ASCIIEncoder.GetString(src, offset, 7).Trim('\0');
                    offset += 7; 
                    // RiskIdx is the shortest amount at 7 bytes; after it the record offset is
                    // 308.
                    fm.RiskIdx = VelneNoLib.StrToDecimal(tmpStr, 2);

                    // 沖鎖保證金
                    tmpStr = ASCIIEncoder.GetString(src, offset, 13).Trim('\0');
                    offset += 13;
                    fm.Offset = VelneNoLib.StrToDecimal(tmpStr, 2);
                    //平倉損益
                    tmpStr = ASCIIEncoder.GetString(src, offset, 14).Trim('\0');
                    offset += 14;
                    fm.PRTLOS = VelneNoLib.StrToDecimal(tmpStr, 2);
                    //權益比 (權益比 BeQuity)
                    tmpStr = ASCIIEncoder.GetString(src, offset, 14).Trim('\0');
                    offset += 14;
                    fm.BeQuity =  VelneNoLib.StrToDecimal(tmpStr, 2);
                    //結算損益
                    tmpStr = ASCIIEncoder.GetString(src, offset, 14).Trim('\0');
                    offset += 14;
                    fm.EPRTLOS = VelneNoLib.StrToDecimal(tmpStr, 2);
                    //期交稅
                    tmpStr = ASCIIEncoder.GetString(src, offset, 13).Trim('\0');
                    offset += 13;
                    fm.Tax = VelneNoLib.StrToDecimal(tmpStr, 2);
                    fm.Temp = ASCIIEncoder.GetString(src, offset, 30).Trim('\0').Trim();
                    // Temp closes the record: offset has now moved exactly 406 bytes and sits on
                    // the next record's first byte.
                    offset += 30;
                    // Appended in wire order, so FMargins[i] matches record i.
                    FMargins.Add(fm);
                }
            }

        }

        override public string toLog()
        {
            StringBuilder sb = new StringBuilder();
            // Starts with dataType, Code, Rows and UserDef; every value, including the last column
            // of each record, is followed by '|'.
            sb.Append(dataType).Append('|').
                Append(Code).Append('|').
                Append(Rows).Append('|').
                Append(UserDef).Append('|');
            // Indexes FMargins for i below Rows; with Rows 0 the loop is skipped, so the null list
            // is never touched.
            for(ushort i=0;i< this.Rows;i++)
            {
                // Decimal values go through StringBuilder.Append, so they are formatted with the
                // current culture.
                sb.Append(FMargins[i].Branch).Append('|').
                 Append(FMargins[i].Account).Append('|').
                 Append(FMargins[i].CustGroup).Append('|').
                 Append(FMargins[i].TraderNo).Append('|').
                 Append(FMargins[i].Currency).Append('|').
                 Append(FMargins[i].Balance).Append('|').
                 Append(FMargins[i].LCTDAB).Append('|').
                 Append(FMargins[i].Fee).Append('|').
                 Append(FMargins[i].DwAmt).Append('|').
                 Append(FMargins[i].OSPRTLOS).Append('|').
                 Append(FMargins[i].BMktVal).Append('|').
                 Append(FMargins[i].SMktVal).Append('|').
                 Append(FMargins[i].Premium).Append('|').
                 Append(FMargins[i].OPremiumAmt).Append('|').
                 Append(FMargins[i].TPremium).Append('|').
                 Append(FMargins[i].Equity).Append('|').
                 Append(FMargins[i].IAmt).Append('|').
                 Append(FMargins[i].MAmt).Append('|').
                 Append(FMargins[i].CloseAmt).Append('|').
                 Append(FMargins[i].DayTradeAmt).Append('|').
                 Append(FMargins[i].Ordexcess).Append('|').
                 Append(FMargins[i].FloatProfit).Append('|').
                 Append(FMargins[i].ActMarketValue).Append('|').
                 Append(FMargins[i].MarginCall).Append('|').
                 Append(FMargins[i].AddMargin).Append('|').
                 Append(FMargins[i].RiskIdx).Append('|').
                 Append(FMargins[i].Offset).Append('|').
                 Append(FMargins[i].PRTLOS).Append('|').
                 Append(FMargins[i].BeQuity).Append('|').
                 Append(FMargins[i].EPRTLOS).Append('|').
                 Append(FMargins[i].Tax).Append('|').
                 Append(FMargins[i].Temp).Append('|');
            }
            // Removes the single trailing '|'; with no rows the result is e.g. "328|0|0|ABC".
            sb.Remove(sb.Length - 1, 1);
            return sb.ToString();
        }

        override public string ToString()
        {
            return toLog();
        }

        override public byte[] toBytes()
        {
            throw new NotSupportedException();
        }
    }
}
