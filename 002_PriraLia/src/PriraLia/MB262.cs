/*
 * Decodes a fixed-width reply of data type 262 into a header plus a list of per-row detail
 * records, and renders it as a pipe-delimited log line. The constructor walks one running index
 * from momBodyStart through the buffer, so every field width must match the sender's layout
 * exactly. The row count read in the header decides how many 52-byte detail blocks follow.
 * Encoding back to bytes is not supported.
 */
using VelneNo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PriraLia
{
    public class MB262 : MomBase
    {
        public ushort Code { get; set; }
        public string BrokerId { get; set; }
        public string Account { get; set; }
        public char Kind { get; set; }
        public int Rows { get; set; }
        public string UserDef { get; set; }

        private readonly ushort DT = 262;

        /// <summary>
        /// Stays null when the row count is zero or blank, so callers must check it before use; it
        /// is created only when Rows &gt; 0.
        /// </summary>
        public List<MB262Detail> DetailCollection;

        public MB262(byte[] src)
        {
            this.dataType = DT;
            this.length = 0;

            int index = momBodyStart;
            Code = BitConverter.ToUInt16(src, index);
            index += 2;
            Kind = (char)src[index];
            index += 1;
            // Trim() removes whitespace only, so NUL padding would remain in BrokerId and Account,
            // unlike the Trim('\0') used on the other fields.
            BrokerId = new String(ASCIIEncoder.GetString(src, index, 7).Trim().ToCharArray());
            index += 7;
            Account = new String(ASCIIEncoder.GetString(src, index, 7).Trim().ToCharArray());
            index += 7;

            // Blank or NUL-only count text gives Rows = 0 and no detail parsing; otherwise
            // Convert.ToInt32 accepts surrounding spaces, so "     3" gives 3.
            string strRows = ASCIIEncoder.GetString(src, index, 7).Trim('\0');
            index += 7;
            if (!string.IsNullOrWhiteSpace(strRows))
                Rows = (Convert.ToInt32(strRows));
            else
                Rows = 0;

            UserDef = ASCIIEncoder.GetString(src, index, 12).Trim('\0');
            index += 12;

            //明細
            if(Rows > 0)
            {
                // The header is 2+1+7+7+7+12 = 36 bytes and each row takes 7+3+1+1+7+20+13 = 52
                // bytes, so Rows = 2 reads up to momBodyStart + 140.
                DetailCollection = new List<MB262Detail>();
                for(int i = 0; i < Rows; i++)
                {
                    MB262Detail row = new MB262Detail();

                    row.Account = ASCIIEncoder.GetString(src, index, 7).Trim('\0');
                    index += 7;

                    row.Currency = ASCIIEncoder.GetString(src, index, 3).Trim('\0');
                    index += 3;

                    row.FunctionType = (char)src[index];
                    index += 1;

                    row.LocalType = (char)src[index];
                    index += 1;

                    row.BankMark = ASCIIEncoder.GetString(src, index, 7).Trim('\0');
                    index += 7;

                    row.BankAccount = ASCIIEncoder.GetString(src, index, 20).Trim('\0');
                    index += 20;

                    string strFreeMargin = ASCIIEncoder.GetString(src, index, 13).Trim('\0');
                    row.FreeMargin = VelneNoLib.StrToDecimal(strFreeMargin, 2);
                    index += 13;

                    DetailCollection.Add(row);
                }
            }
        }

        public override string toLog()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(this.dataType).Append('|').Append(Code).Append('|').Append(Rows).Append('|').Append(UserDef).Append('|');

            // Indexes DetailCollection by Rows, relying on the constructor having added exactly
            // Rows entries; BrokerId, Account and Kind are not logged.
            for(ushort i = 0; i < Rows; i++)
            {
                sb.Append(DetailCollection[i].Account).Append('|').Append(DetailCollection[i].Currency).Append('|').Append(DetailCollection[i].FunctionType).Append('|').Append(DetailCollection[i].LocalType).
                    Append('|').Append(DetailCollection[i].BankMark).Append('|').Append(DetailCollection[i].BankAccount).Append('|').Append(DetailCollection[i].FreeMargin).Append('|');
            }
            // Drops the trailing '|' left by the last appended field, whether that is UserDef or
            // the last detail row.
            sb.Remove(sb.Length - 1, 1);

            return sb.ToString();
        }

        public override string ToString()
        {
            return toLog();
        }
        public override byte[] toBytes()
        {
            throw new NotSupportedException();
        }
    }

    public class MB262Detail
    {
        public string Account { get; set; }
        public string Currency { get; set; }
        public char FunctionType { get; set; }
        public char LocalType { get; set; }
        public string BankMark { get; set; }
        public string BankAccount { get; set; }
        public decimal FreeMargin { get; set; }
    }
}
