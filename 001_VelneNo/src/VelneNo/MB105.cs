/*
 * Represents the type-105 response on topic Login.Sv. It holds a result code, an id and a name,
 * two flag characters, a 2-byte OrderNo and 5 reserved bytes. The constructor parses the body from
 * momBodyStart and records in length how many bytes it consumed. toBytes then builds a whole frame
 * of STX, type, topic, length, body and ETX, and writes that length into it. No code here fills
 * accounts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.IO;

using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Net.NetworkInformation;

namespace VelneNo
{
    /// <summary>2.2	[105] Login Server Response</summary>
    public class MB105 : MomBase
    {
        #region PROPERTY
        private readonly ushort DT = 105;

        /// <summary>回傳結果 </summary>
        /// <remarks>0: 成功 other: MS failed</remarks>
        public ushort code { get; set; }

        public string id { get; set; }

        /// <summary>User名稱</summary>
        public string name { get; set; }

        /// <summary> 0:專屬 1:前台</summary>
        public char server_flag { get; set; }

        /// <summary>'A'登入帳號 'E'Email</summary>
        public char kind { get; set; }

        /// <summary>員工編號 </summary>
        public string OrderNo { get; set; }

        //預留
        public byte[] temp = new byte[5];

        public SortedDictionary<string, MB105Account> accounts = null;
        #endregion

        #region Case Init
        public MB105(byte[] src)
        {
            dataType = DT;
            // length is zero until parsing finishes. The final value is the body size, 44 bytes:
            // 2+12+21+1+1+2+5.
            length = 0;

            int index = momBodyStart;

            code = BitConverter.ToUInt16(src, index);
            index += 2;

            // NULs are trimmed first and whitespace second, so an id of AB followed by two spaces
            // and two NULs ends up as AB.
            id = ASCIIEncoder.GetString(src, index, 12).Trim("\0".ToArray()).Trim();
            index += 12;

            name = UTF8Encoder.GetString(src, index, 21).Trim("\0".ToArray()).Trim();
            index += 21;

            server_flag = (char)src[index];
            index += 1;

            kind = (char)src[index];
            index += 1;


            OrderNo = UTF8Encoder.GetString(src, index, 2).Trim("\0".ToArray()).Trim();
            index += 2;

            Array.Copy(src, index, temp, 0, 5);
            index += 5;

            // toBytes writes this value as the frame's length field.
            length = (ushort)(index - momBodyStart);
        }
        #endregion
        #region toLog
        public override string toLog()
        {
            StringBuilder str = new StringBuilder();

            str.Append(this.code)
               .Append('|').Append(this.id)
               .Append('|').Append(this.name)
               .Append('|').Append(this.server_flag)
               .Append('|').Append(this.kind)
               .Append('|').Append(this.OrderNo)
               .Append('|').Append("temp[5]")
               .Append('|');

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
                // Frame header: STX, a 2-byte type, then the topic text followed by zero bytes up
                // to TOPIC_LEN. This assumes TOPIC_LEN is at least 8, the topic's length.
                bw.Write(STX);

                bw.Write(BitConverter.GetBytes(this.DT), 0, 2);

                bw.Write(ASCIIEncoder.GetBytes("Login.Sv"));

                for (int i = 8; i < TOPIC_LEN; i++)
                    bw.Write((byte)0);

                // One further zero byte sits between the padded topic and the length field.
                bw.Write((byte)0);

                bw.Write(BitConverter.GetBytes(length), 0, 2);
                bw.Write(this.code);
                bw.Write(ASCIIEncoder.GetBytes(this.id.PadRight(12, ' ')));
                // The write is capped at 21 bytes, so the name fills exactly the 21-byte slot the
                // constructor reads.
                bw.Write(UTF8Encoder.GetBytes(this.name.PadRight(21, ' ')), 0, 21);
                bw.Write(this.server_flag);
                bw.Write(this.kind);

                bw.Write(UTF8Encoder.GetBytes(this.OrderNo.PadRight(2, ' ')), 0, 2);
                bw.Write(this.temp);
                // ETX closes the frame after the 5 reserved bytes.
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
