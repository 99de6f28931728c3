/*
 * Decodes a fixed-width reply of data type 264 into a header and a list of per-row records. Each
 * record carries broker, account, in and out bank details, amounts, withdrawal identifiers, status
 * and apply time. The constructor advances a single index from momBodyStart, reading a 21-byte
 * header and then Rows blocks of 157 bytes each, so widths and order must match the sender
 * exactly. toLog flattens the result with '|' between sections and ',' between fields of a row;
 * toBytes is not supported.
 */
using VelneNo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PriraLia
{
    public class MB264 : MomBase
    {
        public ushort Code { get; private set; }
        public int Rows { get; private set; }
        public string UserDef { get; private set; }

        private readonly ushort DT = 264;

        /// <summary>
        /// Initialized to an empty list, so it is never null even when Rows is zero, unlike the
        /// detail list of the 262 message.
        /// </summary>
        public List<MB264Detail> DetailCollection { get; private set; } = new List<MB264Detail>();

        public MB264(byte[] src)
        {
            this.dataType = DT;
            this.length = 0;

            int index = momBodyStart;
            Code = BitConverter.ToUInt16(src, index);
            index += 2;

            // Blank or NUL-only count text gives Rows = 0 and the loop is skipped; non-numeric
            // count text makes Convert.ToInt32 throw a FormatException.
            string strRows = ASCIIEncoder.GetString(src, index, 7).Trim('\0');
            index += 7;
            if (!string.IsNullOrWhiteSpace(strRows))
                Rows = Convert.ToInt32(strRows);
            else
                Rows = 0;

            // Trim() strips whitespace but not NUL characters, so UserDef here may keep NUL
            // padding that Trim('\0') removes elsewhere.
            UserDef = new string(ASCIIEncoder.GetString(src, index, 12).Trim().ToCharArray());
            index += 12;

            //明細
            if (Rows > 0)
            {
                // Row i begins at momBodyStart + 21 + 157 × i; for example, the third row (i = 2)
                // starts 335 bytes after momBodyStart.
                for(int i = 0; i < Rows; i++)
                {
                    MB264Detail row = new MB264Detail();

                    // Trimmed twice so both NUL and space padding are removed from the broker
                    // code; the other text fields drop NUL only and keep any spaces.
                    row.BrokerId = ASCIIEncoder.GetString(src, index, 7).Trim('\0').Trim();
                    index += 7;

                    row.Account = ASCIIEncoder.GetString(src, index, 7).Trim('\0');
                    index += 7;

                    row.AmountDate = ASCIIEncoder.GetString(src, index, 10).Trim('\0');
                    index += 10;

                    row.BankID_In = ASCIIEncoder.GetString(src, index, 7).Trim('\0');
                    index += 7;

                    row.BankAccount_In = ASCIIEncoder.GetString(src, index, 25).Trim('\0');
                    index += 25;

                    row.BankID_Out = ASCIIEncoder.GetString(src, index, 7).Trim('\0');
                    index += 7;

                    row.BankAccount_Out = ASCIIEncoder.GetString(src, index, 25).Trim('\0');
                    index += 25;

                    // Single-byte flags are widened straight to char, so a NUL byte yields '\0'
                    // rather than an empty value.
                    row.AmountType = (char)src[index];
                    index += 1;

                    row.Currency = ASCIIEncoder.GetString(src, index, 3).Trim('\0');
                    index += 3;

                    string strAmountOrigin = ASCIIEncoder.GetString(src, index, 14).Trim('\0');
                    index += 14;
                    row.Amount_Origin = VelneNoLib.StrToDecimal(strAmountOrigin, 2);

                    string strAmountTWD = ASCIIEncoder.GetString(src, index, 14).Trim('\0');
                    index += 14;
                    row.Amount_TWD = VelneNoLib.StrToDecimal(strAmountTWD, 2);

                    row.WithdrawApplyID = ASCIIEncoder.GetString(src, index, 3).Trim('\0');
                    index += 3;

                    row.WithdrawApplySeq = ASCIIEncoder.GetString(src, index, 6).Trim('\0');
                    index += 6;

                    row.WithdrawCancelID = ASCIIEncoder.GetString(src, index, 3).Trim('\0');
                    index += 3;

                    row.WithdrawCancelSeq = ASCIIEncoder.GetString(src, index, 6).Trim('\0');
                    index += 6;

                    row.Status = (char)src[index];
                    index += 1;

                    row.CancelableFlag = (char)src[index];
                    index += 1;

                    row.ApplyDate = ASCIIEncoder.GetString(src, index, 10).Trim('\0');
                    index += 10;

                    row.ApplyTime = ASCIIEncoder.GetString(src, index, 6).Trim('\0');
                    index += 6;

                    row.Source = (char)src[index];
                    index += 1;

                    DetailCollection.Add(row);
                }
            }
        }

        public override string toLog()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(this.dataType).Append('|').Append(Code).Append('|').Append(Rows).Append('|').Append(UserDef).Append('|');

            // Each row's twenty fields are joined by ',' and closed by '|', so rows stay
            // distinguishable from the header fields.
            foreach(MB264Detail row in DetailCollection)
            {
                sb.Append(row.BrokerId).Append(',').Append(row.Account).Append(',').Append(row.AmountDate).Append(',').Append(row.BankID_In).Append(',').Append(row.BankAccount_In).Append(',').Append(row.BankID_Out).
                    Append(',').Append(row.BankAccount_Out).Append(',').Append(row.AmountType).Append(',').Append(row.Currency).Append(',').Append(row.Amount_Origin).Append(',').Append(row.Amount_TWD).Append(',').
                    Append(row.WithdrawApplyID).Append(',').Append(row.WithdrawApplySeq).Append(',').Append(row.WithdrawCancelID).Append(',').Append(row.WithdrawCancelSeq).Append(',').Append(row.Status).Append(',').
                    Append(row.CancelableFlag).Append(',').Append(row.ApplyDate).Append(',').Append(row.ApplyTime).Append(',').Append(row.Source).Append('|');
            }
            // Removes the last '|'; with no rows this is the one after UserDef, so the line ends
            // with the operator field.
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

    public class MB264Detail
    {
        public string BrokerId { get; set; }
        public string Account { get; set; }
        public string AmountDate { get; set; }
        public string BankID_In { get; set; }
        public string BankAccount_In { get; set; }
        public string BankID_Out { get; set; }
        public string BankAccount_Out { get; set; }
        public char AmountType { get; set; }
        public string Currency { get; set; }
        public decimal Amount_Origin { get; set; }
        public decimal Amount_TWD { get; set; }
        public string WithdrawApplyID { get; set; }
        public string WithdrawApplySeq { get; set; }
        public string WithdrawCancelID { get; set; }
        public string WithdrawCancelSeq { get; set; }
        public char Status { get; set; }
        public char CancelableFlag { get; set; }
        public string ApplyDate { get; set; }
        public string ApplyTime { get; set; }
        public char Source { get; set; }
    }
}
