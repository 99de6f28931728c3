/*
 * Holds a type 203 record made of a two-byte user number, a one-character type, a 3-character
 * broker id and a 7-character account, 13 bytes in all. The parameterless constructor, used for
 * sending, sets the topic. The byte constructor parses from momBodyStart and leaves topic unset.
 * toBytes emits only this body, with no STX, header or ETX.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace PriraLia
{
    public class MB203 : VelneNo.MomBase
    {
        #region properites
        public string topic { get; set; }

        public UInt16 user_no { get; set; }

        public Char recover_type { get; set; }

        public string broker_id { get; set; }

        public string account { get; set; }
        #endregion
        private readonly UInt16 LEN = 13;
        private readonly UInt16 DT = 203;

        public MB203()
        {
            this.topic = "FReport.Sv";
            this.dataType = DT;
            this.length = LEN;
        }

        public MB203(byte[] src)
        {
            this.dataType = DT;
            this.length = LEN;

            int index = momBodyStart;
            // BitConverter reads the two bytes in the machine's byte order, the same order toBytes
            // uses to write them.
            user_no = BitConverter.ToUInt16(src, index);
            index += 2;
            recover_type = (char)src[index];
            index++;
            broker_id = ASCIIEncoder.GetString(src, index, 3).Trim();
            index += 3;
            account = ASCIIEncoder.GetString(src, index, 7).Trim();
            index += 7;
        }

        public override string toLog()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(this.dataType).Append('|')
            .Append(user_no).Append('|')
            .Append(recover_type).Append('|')
            .Append(broker_id).Append('|')
            .Append(account);
            return sb.ToString();
        }

        public override string ToString()
        {
            return toLog();
        }

        public override byte[] toBytes()
        {
            var ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            byte[] bytes = null;
            try
            {
                bw.Write(BitConverter.GetBytes(user_no), 0, 2);
                bw.Write(recover_type);
                // A null broker_id or account makes PadRight throw. Values longer than their width
                // are written whole, not cut.
                bw.Write(ASCIIEncoder.GetBytes((broker_id).PadRight(3, ' ')));
                bw.Write(ASCIIEncoder.GetBytes((account).PadRight(7, ' ')));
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
