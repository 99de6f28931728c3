/*
 * Models a data-type-503 request on the "FFReport.Sv" topic that carries a login number, a
 * one-character type and account identifiers. It can be built empty for sending or decoded from a
 * received buffer. The byte constructor reads the same field order and widths that toBytes writes,
 * so the two must change together.
 */
using VelneNo;
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace PriraLia
{
    public class MB503 : MomBase
    {
        public string topic { get; set; }
        /// <summary>
        /// 登入編號
        /// </summary>
        public ushort user_no { get; set; }
        /// <summary>
        /// 約定簡碼
        /// </summary>
        public char recover_type { get; set; }
        /// <summary>
        /// 期貨商代號
        /// </summary>
        public string broker_id { get; set; }
        /// <summary>
        /// 帳號
        /// </summary>
        public string account { get; set; }
        /// <summary>
        /// A public field rather than a property, but it is read, logged and written the same way
        /// as the other account fields.
        /// </summary>
        public string Department;
        /// <summary>
        /// 子帳號
        /// </summary>
        public string SubAcc { get; set; }

        private readonly ushort LEN = 13;
        private readonly ushort DT = 503;

        /// <summary>
        /// Strings start empty rather than null because toBytes calls PadRight on each, which would
        /// throw on null; recover_type '\0' is written as a single zero byte.
        /// </summary>
        public MB503()
        {
            this.topic = "FFReport.Sv";
            this.dataType = DT;
            this.length = LEN;
            this.user_no = 0;
            this.recover_type = '\0';
            this.broker_id = string.Empty;
            this.account = string.Empty;
            this.Department = string.Empty;
            this.SubAcc = string.Empty;
        }


        /// <summary>
        /// The topic is not set on this path, so topic stays null for decoded objects.
        /// </summary>
        public MB503(byte[] src)
        {
            this.dataType = DT;
            this.length = LEN;
            // Reads 2 + 1 + 3 + 7 + 4 + 7 = 24 bytes after momBodyStart, with Trim() removing the
            // space padding that toBytes adds.
            int index = momBodyStart;

            this.user_no = BitConverter.ToUInt16(src, index);
            index += 2;
            this.recover_type = (char)src[index];
            index += 1;
            this.broker_id = ASCIIEncoder.GetString(src, index, 3).Trim();
            index += 3;
            this.account = ASCIIEncoder.GetString(src, index, 7).Trim();
            index += 7;
            this.Department = ASCIIEncoder.GetString(src, index, 4).Trim();
            index += 4;
            this.SubAcc = ASCIIEncoder.GetString(src, index, 7).Trim();
            index += 7;
        }

        public override string toLog()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(this.dataType).Append('|').Append(user_no).Append('|').Append(recover_type).Append('|').Append(broker_id).Append('|').Append(account).Append('|').Append(Department).Append('|').Append(SubAcc);
            return sb.ToString();
        }

        public override string ToString()
        {
            return toLog();
        }

        public override byte[] toBytes()
        {
            MemoryStream MS = new MemoryStream();
            BinaryWriter BW = new BinaryWriter(MS);
            byte[] rByte = null;

            try
            {
                // Emits only the body, in the constructor's order; user_no uses machine byte
                // order, and values longer than their width are written whole, shifting later
                // fields.
                BW.Write(BitConverter.GetBytes(user_no), 0, 2);
                BW.Write(recover_type);
                BW.Write(ASCIIEncoder.GetBytes(broker_id.PadRight(3, ' ')));
                BW.Write(ASCIIEncoder.GetBytes(account.PadRight(7, ' ')));
                BW.Write(ASCIIEncoder.GetBytes(Department.PadRight(4, ' ')));
                BW.Write(ASCIIEncoder.GetBytes(SubAcc.PadRight(7, ' ')));

                rByte = MS.ToArray();
            }
            finally
            {
                BW.Close();
                MS.Close();

                BW = null;
                MS = null;
            }

            return rByte;
        }
    }
}
