/*
 * Carries a type-113 error message: a 5-character code, a 2-byte length and a message of that many
 * bytes. The constructor reads these from momBodyStart and sets length to the number of bytes
 * consumed. toBytes wraps the body in a full frame under the topic UN01234 and writes that length
 * into it.
 */
using System;
using System.Linq;
using System.Text;

using System.IO;

using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Net.NetworkInformation;

namespace VelneNo
{
    /// <summary>Error Message</summary>
    public class MB113 : MomBase
    {
        #region PROPERTY
        private readonly ushort DT = 113;

        public string err_code { get; set; }

        public ushort err_length { get; set; }

        public string err_msg { get; set; }
        #endregion

        #region Case Init
        public MB113(byte[] src)
        {
            dataType = DT;
            length = 0;

            int index = momBodyStart;

            err_code = ASCIIEncoder.GetString(src, index, 5).Trim("\0".ToArray());
            index += 5;

            err_length = BitConverter.ToUInt16(src, index);
            index += 2;

            // The message width comes from the packet itself, so err_length must not exceed the
            // bytes left in src. When err_length is 0, the message is empty.
            err_msg = UTF8Encoder.GetString(src, index, err_length).Trim("\0".ToArray());
            index += err_length;

            // For example, err_length 20 gives a body length of 5 + 2 + 20 = 27.
            length = (ushort)(index - momBodyStart);
        }
        #endregion

        #region toLog
        public override string toLog()
        {
            StringBuilder str = new StringBuilder();

            str.Append(this.err_code)
               .Append('|').Append(this.err_length)
               .Append('|').Append(this.err_msg);

            return str.ToString();
        }
        #endregion

        #region ToString
        public override string ToString()
        {
            return this.toLog();
        }
        #endregion

        #region toBytes
        public override byte[] toBytes()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);

            byte[] rtn = null;

            try
            {
                bw.Write(STX);

                bw.Write(BitConverter.GetBytes(this.DT), 0, 2);

                bw.Write(ASCIIEncoder.GetBytes("UN01234"));

                // Pads the 7-character topic with zero bytes up to TOPIC_LEN.
                for (int i = 7; i < TOPIC_LEN; i++)
                    bw.Write((byte)0);

                bw.Write((byte)0);

                bw.Write(BitConverter.GetBytes(length), 0, 2);

                bw.Write(ASCIIEncoder.GetBytes(this.err_code.PadRight(5, ' ')));

                bw.Write(BitConverter.GetBytes(this.err_length), 0, 2);

                // The message is padded to err_length characters and the write is capped at
                // err_length bytes. This keeps it matched to the length written just before.
                bw.Write(UTF8Encoder.GetBytes(this.err_msg.PadRight(err_length, ' ')), 0, err_length);

                bw.Write(ETX);

                rtn = ms.ToArray();
            }
            finally
            {
                bw.Close();
                ms.Close();

                bw = null;
                ms = null;
            }

            return rtn;
        }
        #endregion
    }
}
