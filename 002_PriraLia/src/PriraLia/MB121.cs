/*
 * Parses a binary message of type 121 into typed fields and renders it as one '|'-separated log
 * line. The constructor moves a cursor from momBodyStart through the buffer. It reads numbers with
 * BitConverter in host byte order and reads text as ASCII, stripping NUL padding from both ends.
 * toLog and ToString only format the values the constructor stored, and nothing here writes the
 * message back to bytes.
 */
using System;
using System.Text;
using System.Linq;
using VelneNo;
using PriraLia;

namespace PriraLia
{
    /// <summary>
    /// Main Broker Packet putting into or pulling out in CAS processor
    /// </summary>
    public class MB121 : MomBase
    {
        private readonly ushort LEN = 1;
        private readonly ushort DT = 121;

        public ushort Code { get; set; }
        public ushort UserNo { get; set; }

        /// <summary>
        /// Four raw address bytes, filled in order by the constructor and printed dotted-decimal by
        /// toLog. readonly fixes only the array reference; the bytes themselves stay writable.
        /// </summary>
        private readonly byte[] Ip = new byte[4];
        public char LoginType { get; set; }
        public string ID { get; set; }
        public string SendDateTime { get; set; }

        public string Channel { get; set; }
        public int Version { get; set; }

        public string SubAccount { get; set; }
        public int APVersion { get; set; }
        public string SubDept { get; set; }
        public string FactorData { get; set; }
        public ushort ContentLen { get; set; }
        public string Content { get; set; }

        /// <summary>
        /// Fields are read in wire order, which differs from declaration order: ID and SendDateTime
        /// come before LoginType, and Ip follows Version. The fixed part spans 107 bytes
        /// (2+2+30+14+1+3+4+4+7+4+4+30+2). src must therefore hold momBodyStart + 107 + ContentLen
        /// bytes, or the reads throw.
        /// </summary>
        public MB121(byte[] src)
        {
            dataType = DT;
            length = LEN;

            int p = momBodyStart;
            Code = BitConverter.ToUInt16(src, p); p += 2;
            UserNo = BitConverter.ToUInt16(src, p); p += 2;
            // Trimming with a NUL array removes only '\0' padding, so spaces around or inside the
            // 30-byte field survive.
            ID = ASCIIEncoder.GetString(src, p, 30).Trim("\0".ToArray()); p += 30;
            SendDateTime = ASCIIEncoder.GetString(src, p, 14).Trim("\0".ToArray()); p += 14;
            LoginType = (char)src[p]; p++;
            Channel = ASCIIEncoder.GetString(src, p, 3).Trim("\0".ToArray()); p += 3;
            Version = BitConverter.ToInt32(src, p); p += 4;
            Ip[0] = src[p]; p++;
            Ip[1] = src[p]; p++;
            Ip[2] = src[p]; p++;
            Ip[3] = src[p]; p++;
            SubAccount = ASCIIEncoder.GetString(src, p, 7).Trim("\0".ToArray());
            p += 7;

            APVersion = BitConverter.ToInt32(src, p); p += 4;
            SubDept = ASCIIEncoder.GetString(src, p, 4).Trim("\0".ToArray()); p += 4;
            FactorData = ASCIIEncoder.GetString(src, p, 30).Trim("\0".ToArray()); p += 30;

            // ContentLen is read at body offset 105 and sizes the last, variable-length field. A
            // value of 0 yields an empty Content.
            ContentLen = BitConverter.ToUInt16(src, p); p += 2;
            Content = ASCIIEncoder.GetString(src, p, ContentLen).Trim("\0".ToArray());
        }

        public override string toLog()
        {
            StringBuilder strMessage = new StringBuilder();
            // The line starts with dataType, e.g. "121|" followed by UserNo and ID.
            strMessage.Append(dataType).Append('|').Append(UserNo).Append('|').Append(ID).Append('|');
            strMessage.Append(SendDateTime).Append('|').Append(LoginType).Append('|');
            strMessage.Append(Channel).Append('|').Append(Version).Append('|');
            strMessage.Append(Ip[0]).Append('.').Append(Ip[1]).Append('.').Append(Ip[2]).Append('.').Append(Ip[3]).Append(SubAccount).Append('|');
            strMessage.Append(APVersion).Append('|').Append(SubDept).Append('|').Append(FactorData).Append('|');
            strMessage.Append(Content);

            return strMessage.ToString();
        }
        public override string ToString()
        {
            return toLog();
        }
    }
}
