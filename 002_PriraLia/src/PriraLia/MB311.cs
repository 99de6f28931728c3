/*
 * Builds a 37-byte request body for data type 311 on topic FutFinaCN.Sv from a user number and
 * account identifiers, and formats the same fields as a pipe-separated log line. Callers set the
 * public properties before calling toBytes, which reads and pads each string, so a string left
 * null throws there.
 */
using VelneNo;
using System.IO;
using System.Text;

namespace PriraLia
{
    public class MB311 : MomBase
    {
        public string Topic { get; set; }
        public ushort User_no { get; set; }
        public string Branch_code { get; set; }
        public string Account { get; set; }
        public string CustGroup { get; set; }
        public string TraderNo { get; set; }
        public string User_def { get; set; }

        /// <summary>
        /// LEN equals the byte count toBytes emits: 2 for User_no plus 7+7+3+6+12 for the padded
        /// text fields.
        /// </summary>
        private readonly ushort LEN = 37;
        private readonly ushort DT = 311;
        public MB311()
        {
            //topic
            Topic = "FutFinaCN.Sv";
            //資料長度
            this.dataType = DT;
            this.length = LEN;
        }

        public override string toLog()
        {
            StringBuilder sb = new StringBuilder();

            // The log puts CustGroup before Account, the reverse of the byte layout.
            sb.Append(this.User_no)
              .Append('|').Append(this.Branch_code).Append('|')
              .Append(this.CustGroup).Append('|').Append(this.Account).Append('|')
              .Append(this.TraderNo).Append('|').Append(this.User_def);

            return sb.ToString();
        }

        public override string ToString()
        {
            return this.toLog();
        }

        public override byte[] toBytes()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            byte[] buff = null;

            try
            {
                bw.Write(System.BitConverter.GetBytes(this.User_no), 0, 2);
                // PadRight only pads and never cuts, so each value must fit its width or the body
                // grows past LEN.
                bw.Write(ASCIIEncoder.GetBytes(this.Branch_code.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(this.Account.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(this.CustGroup.PadRight(3, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(this.TraderNo.PadRight(6, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(this.User_def.PadRight(12, ' ')));

                buff = ms.ToArray();
            }
            finally
            {
                bw.Close();
                ms.Close();
            }

            return buff;
        }
    }
}
