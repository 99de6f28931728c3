/*
 * Builds and parses a request body of type 516. It holds a two-byte UserNo followed by
 * space-padded ASCII fields of 3, 7, 4, 7, 8, 8, 8 and 12 bytes, 59 bytes in all. The
 * parameterless constructor sets the topic and starts every string at empty, so toBytes can run on
 * a fresh instance and write all-space fields. The byte[] constructor reads the same layout back
 * from momBodyStart, and toLog joins the fields with '|'.
 */
using System;
using System.IO;
using System.Text;

namespace PriraLia
{
    #region MB516 -	投資人期貨歷史部位資料揭示
    public class MB516 : VelneNo.MomBase
    {
        public string topic { get; set; }
        public ushort UserNo;
        public string BranchCode;
        public string Account;
        public string Department;
        public string SubAccount;
        public string Exchange;
        public string StartDate;//-yyyyMMdd
        public string EndDate;//-yyyyMMdd
        public string UserDef;
        private readonly ushort LEN = 13;
        private readonly ushort DT = 516;

        public MB516()
        {
            topic = "FFinancial.Sv";
            this.dataType = DT;
            this.length = LEN;
            this.BranchCode = string.Empty;
            this.Account = string.Empty;
            this.Department = string.Empty;
            this.SubAccount = string.Empty;
            this.Exchange = string.Empty;
            this.StartDate = string.Empty;
            this.EndDate = string.Empty;
            this.UserDef = string.Empty;
        }

        /// <summary>
        /// Leaves topic unset and trims each field, so a value sent as all spaces comes back as an
        /// empty string.
        /// </summary>
        public MB516(byte[] src)
        {
            this.dataType = DT;
            this.length = LEN;

            int index = momBodyStart;
            this.UserNo = BitConverter.ToUInt16(src, index); index += 2;
            this.BranchCode = ASCIIEncoder.GetString(src, index, 3).Trim(); index += 3;
            this.Account = ASCIIEncoder.GetString(src, index, 7).Trim(); index += 7;
            this.Department = ASCIIEncoder.GetString(src, index, 4).Trim(); index += 4;
            this.SubAccount = ASCIIEncoder.GetString(src, index, 7).Trim(); index += 7;
            this.Exchange = ASCIIEncoder.GetString(src, index, 8).Trim(); index += 8;
            this.StartDate = ASCIIEncoder.GetString(src, index, 8).Trim(); index += 8;
            this.EndDate = ASCIIEncoder.GetString(src, index, 8).Trim(); index += 8;
            this.UserDef = ASCIIEncoder.GetString(src, index, 12).Trim(); index += 12;
        }

        public override string toLog()
        {
            StringBuilder slog = new StringBuilder();
            slog.Append(dataType).Append('|').Append(UserNo).Append('|').Append(BranchCode).Append('|').Append(Account).Append('|').Append(Department).Append('|').Append(SubAccount).Append('|').Append(Exchange).Append('|').Append(StartDate).Append('|').Append(EndDate).Append('|').Append(UserDef);
            return slog.ToString();
        }
        public override string ToString()
        {
            return this.toLog();
        }

        /// <summary>
        /// Writes the fields in exactly the order and widths the byte[] constructor reads; for
        /// example, an Exchange of "ABC" goes out as "ABC" plus five spaces. A value longer than
        /// its width is not cut and shifts every later field.
        /// </summary>
        public override byte[] toBytes()
        {

            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            byte[] buf = null;
            try
            {
                // The parameterless constructor never sets UserNo, so it goes out as zero unless
                // assigned.
                bw.Write(BitConverter.GetBytes(UserNo), 0, 2);
                bw.Write(ASCIIEncoder.GetBytes(BranchCode.PadRight(3, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Account.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Department.PadRight(4, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(SubAccount.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Exchange.PadRight(8, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(StartDate.PadRight(8, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(EndDate.PadRight(8, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(UserDef.PadRight(12, ' ')));

                buf = ms.ToArray();
            }
            finally
            {
                bw.Close();
                ms.Close();
                bw = null;
                ms = null;
            }
            return buf;
        }
    }
    #endregion
}
