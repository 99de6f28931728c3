/*
 * Decodes reply type 320. It reads a 16-byte header (Code, Rows, 12-character UserDef) starting at
 * momBodyStart, then Rows fixed-width records of 217 bytes each into MB320item objects, keeping
 * every column as trimmed text. toLog flattens header and rows into one pipe-separated line.
 * toBytes is unsupported, since the class is only built from received bytes.
 */
using VelneNo;
using System;
using System.Linq;
using System.Text;

namespace PriraLia
{
    /// <summary>
    /// 查詢帳戶資金 
    /// </summary>
    public class MB320item
    {
        /// <summary>
        /// Every field is the trimmed text of its fixed-width column; none is parsed, so numeric
        /// columns such as BALANCE stay strings and callers must convert them.
        /// </summary>
        public string BrokerId;
        public string Account;
        public string SubAccount;
        public string CURRENCY;
        public string BALANCE;
        public string BMKTVAL;
        public string SMKTVAL;
        public string Premium;
        public string OPREMIUMAMT;
        public string EQUITY;
        public string IAMT;
        public string ORDEXCESS;
        public string FloatProfit;
        public string ActMarketValue;
        public string AddMargin;
        public string RiskIdx;
        public string Offset;
        public string VarIncome;

        public MB320item()
        {

        }
    }
    public class MB320 : MomBase
    {
        //訊息傳回結果
        public UInt16 Code;
        //交易種類數
        public UInt16 Rows;
        //UserDef
        public string UserDef;
        /// <summary>
        /// Sized to Rows by the constructor; with Rows 0 it is an empty array, not null.
        /// </summary>
        public MB320item[] item;

        //---------------------------------
        private readonly ushort LEN = 1;
        private readonly ushort DT = 320;

        public MB320(byte[] src) : base()
        {
            dataType = DT;
            length = LEN;
            // Offsets are counted from momBodyStart, so the header takes the 16 bytes starting
            // there and the first record begins 16 bytes later.
            int offset = momBodyStart;
            // BitConverter reads the UInt16 in machine byte order and throws if src ends before
            // the two bytes.
            Code = BitConverter.ToUInt16(src, offset);
            offset += 2;
            Rows = BitConverter.ToUInt16(src, offset);
            offset += 2;
            UserDef = ASCIIEncoder.GetString(src, offset, 12).Trim();
            offset += 12;
            // Rows alone decides how many records are read, regardless of src.Length.
            item = new MB320item[Rows];
            for (int x =0;x< Rows; x++)
            {
                // Each record is 4+7+7+3 text bytes plus fourteen 14-byte amounts = 217 bytes, so
                // record x starts at momBodyStart + 16 + 217·x; for x = 2 that is 450 bytes past
                // momBodyStart.
                item[x] = new MB320item();
                item[x].BrokerId = ASCIIEncoder.GetString(src, offset,4).Trim();
                offset += 4;
                item[x].Account = ASCIIEncoder.GetString(src, offset, 7).Trim();
                offset += 7;
                item[x].SubAccount = ASCIIEncoder.GetString(src, offset, 7).Trim();
                offset += 7;
                item[x].CURRENCY = ASCIIEncoder.GetString(src, offset, 3).Trim();
                offset += 3;
                item[x].BALANCE = ASCIIEncoder.GetString(src, offset, 14).Trim();
                offset += 14;
                item[x].BMKTVAL = ASCIIEncoder.GetString(src, offset, 14).Trim();
                offset += 14;
                item[x].SMKTVAL = ASCIIEncoder.GetString(src, offset, 14).Trim();
                offset += 14;
                item[x].Premium = ASCIIEncoder.GetString(src, offset, 14).Trim();
                offset += 14;
                item[x].OPREMIUMAMT = ASCIIEncoder.GetString(src, offset, 14).Trim();
                offset += 14;
                item[x].EQUITY = ASCIIEncoder.GetString(src, offset, 14).Trim();
                offset += 14;
                item[x].IAMT = ASCIIEncoder.GetString(src, offset, 14).Trim();
                offset += 14;
                item[x].ORDEXCESS = ASCIIEncoder.GetString(src, offset, 14).Trim();
                offset += 14;
                item[x].FloatProfit = ASCIIEncoder.GetString(src, offset, 14).Trim();
                offset += 14;
                item[x].ActMarketValue = ASCIIEncoder.GetString(src, offset, 14).Trim();
                offset += 14;
                item[x].AddMargin = ASCIIEncoder.GetString(src, offset, 14).Trim();
                offset += 14;
                item[x].RiskIdx = ASCIIEncoder.GetString(src, offset, 14).Trim();
                offset += 14;
                item[x].Offset = ASCIIEncoder.GetString(src, offset, 14).Trim();
                offset += 14;
                item[x].VarIncome = ASCIIEncoder.GetString(src, offset, 14).Trim();
                offset += 14;
            }
        }

        override public string toLog()
        {
            StringBuilder sb = new StringBuilder();
            // Header values first, each followed by '|'. Every record column also gets a '|', and
            // unlike MB322 and MB328 the final one is kept, so Rows 0 yields e.g. "320|0|0|ABC|".
            sb.Append(dataType).Append('|').
                Append(Code).Append('|').
                Append(Rows).Append('|').
                Append(UserDef).Append('|');
            for (int i=0;i< Rows;i++)
            {
                sb.Append(item[i].BrokerId).Append('|').
                 Append(item[i].Account).Append('|').
                 Append(item[i].SubAccount).Append('|').
                 Append(item[i].CURRENCY).Append('|').
                 Append(item[i].BALANCE).Append('|').
                 Append(item[i].BMKTVAL).Append('|').
                 Append(item[i].SMKTVAL).Append('|').
                 Append(item[i].Premium).Append('|').
                 Append(item[i].OPREMIUMAMT).Append('|').
                 Append(item[i].EQUITY).Append('|').
                 Append(item[i].IAMT).Append('|').
                 Append(item[i].ORDEXCESS).Append('|').
                 Append(item[i].FloatProfit).Append('|').
                 Append(item[i].ActMarketValue).Append('|').
                 Append(item[i].AddMargin).Append('|').
                 Append(item[i].RiskIdx).Append('|').
                 Append(item[i].Offset).Append('|').
                 Append(item[i].VarIncome).Append('|');
            }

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
