/*
 * Builds and parses a fixed-width body of 32 bytes: a two-byte UserNo followed by space-padded
 * ASCII fields of 4, 7, 7 and 12 bytes. The parameterless constructor sets topic and the type tag
 * 416 for an outgoing message. The caller then fills the properties, and toBytes writes them in
 * the same order the byte[] constructor reads them back. toLog and ToString give the same fields
 * as one pipe-delimited line.
 */
using System;
using System.IO;
using System.Text;

namespace PriraLia
{
    public class MB416 : VelneNo.MomBase 
    {
        public string topic { get; set; }
        public ushort UserNo { get; set; }
        public string BranchCode { get; set; }//分公司-3
        public string Account { get; set; }//帳號-7
        public string SubAccount { get; set; }//子帳號-7
        public string UserDef { get; set; }

        private readonly ushort LEN  = 13;
        private readonly ushort DT = 416;

        public MB416()
        {
            topic = "SFinancial.Sv";
            this.dataType = DT;
            this.length = LEN;
        }

        /// <summary>
        /// Reads from momBodyStart onward, so src must hold at least momBodyStart plus 32 bytes.
        /// Trim strips the padding that toBytes adds, and topic is left unset on this path.
        /// </summary>
        public MB416(byte[] src)
        {
            this.dataType = DT;
            this.length = LEN;

            int index = momBodyStart;
            this.UserNo = BitConverter.ToUInt16(src, index); index += 2;
            this.BranchCode = ASCIIEncoder.GetString(src, index, 4).Trim(); index += 4;
            this.Account = ASCIIEncoder.GetString(src, index, 7).Trim(); index += 7;
            this.SubAccount = ASCIIEncoder.GetString(src, index, 7).Trim(); index += 7;
            this.UserDef = ASCIIEncoder.GetString(src, index, 12).Trim(); index += 12;
        }
        public override string toLog()
        {
            StringBuilder slog = new StringBuilder();

            slog.Append(dataType).Append('|').Append(UserNo).Append('|').Append(BranchCode).Append('|').Append(Account).Append('|').Append(SubAccount).Append('|').Append(UserDef);

            return slog.ToString();
        }

        public override string ToString()
        {
            return this.toLog();
        }

        /// <summary>
        /// Every string property must be set first, since PadRight on null throws. PadRight only
        /// lengthens, so a value longer than its width is written in full and shifts every later
        /// field.
        /// </summary>
        public override byte[] toBytes()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            byte[] bytes = null;
            try
            {

                bw.Write(BitConverter.GetBytes(UserNo), 0, 2);

                bw.Write(ASCIIEncoder.GetBytes(BranchCode.PadRight(4, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Account.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(SubAccount.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(UserDef.PadRight(12, ' ')));

                bytes = ms.ToArray();
            }
            finally
            {
                bw.Close();
                ms.Close();
                bw = null;
                ms = null;
            }
            return bytes;
        }


    }
}
