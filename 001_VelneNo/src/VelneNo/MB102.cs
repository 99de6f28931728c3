/*
 * Holds one type-102 message body and converts it both ways: the byte-array constructor reads
 * fixed-width fields starting at momBodyStart, and toBytes writes the same fields in the same
 * order. The body is 21 bytes, which matches LEN: user_no 2, then com_type, notice_type and kind 1
 * each, then two 8-byte dates (2+1+1+1+8+8). toBytes emits only these body bytes, with no STX,
 * topic or length in front of them. toLog and ToString return the same pipe-separated text.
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
    public class MB102 : MomBase
    {
        #region PROPERTY
        private readonly ushort DT = 102;

        private readonly ushort LEN = 21;

        public ushort user_no { get; set; }

        /// <summary>1:dealer 2:dealer2 T:test</summary>
        public char com_type { get; set; }

        /// <summary>1:20090101起未完成 2:20090101起已執行 3:非依Topic current_Date抓取,而是指定期間內,包含執行中,已完成</summary>
        public char notice_type { get; set; }

        /// <summary>公告方式, 1:一般公告，2:資訊公告， 3:重大公告</summary>
        public char kind { get; set; }

        /// <summary>公告發叫日期起日 </summary>
        public string start_date { get; set; }

        /// <summary>公告發叫日期迄日</summary>
        public string end_date { get; set; }
        #endregion

        #region Case Init
        /// <summary>
        /// Leaves start_date and end_date null, so both must be set before toBytes, which calls
        /// PadRight on them.
        /// </summary>
        public MB102()
        {
            dataType = DT;
            length = LEN;
        }
        public MB102(byte[] src)
        {
            dataType = DT;
            length = LEN;

            int index = momBodyStart;

            user_no = BitConverter.ToUInt16(src, index);
            index += 2;

            com_type = (char)src[index];
            index += 1;

            notice_type = (char)src[index];
            index += 1;

            kind = (char)src[index];
            index += 1;

            // Only NUL characters are stripped, so a date that arrives padded with spaces keeps
            // those spaces.
            start_date = ASCIIEncoder.GetString(src, index, 8).Trim("\0".ToArray());
            index += 8;

            end_date = ASCIIEncoder.GetString(src, index, 8).Trim("\0".ToArray());
        }
        #endregion

        #region toLog
        public override string toLog()
        {
            StringBuilder str = new StringBuilder();

            str.Append(this.dataType).Append('|')
               .Append(this.user_no).Append('|')
               .Append(this.com_type).Append('|')
               .Append(this.notice_type).Append('|')
               .Append(this.com_type).Append('|')
               .Append(this.kind).Append('|')
               .Append(this.start_date).Append('|')
               .Append(this.end_date);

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
                // The constructor and this line both use BitConverter, so user_no round-trips in
                // the machine's byte order; only the ushort's 2 bytes are written.
                bw.Write(BitConverter.GetBytes(this.user_no), 0, 2);

                // BinaryWriter writes a char through its encoding, so each flag takes one byte
                // only while its value is below 0x80; a default '\0' writes a zero byte.
                bw.Write(this.com_type);

                bw.Write(this.notice_type);

                bw.Write(this.kind);

                // PadRight only adds spaces, so the date keeps its 8-byte slot only when it is at
                // most 8 characters long; a shorter value such as 6 characters gets 2 trailing
                // spaces.
                bw.Write(ASCIIEncoder.GetBytes(this.start_date.PadRight(8, ' ')));

                bw.Write(ASCIIEncoder.GetBytes(this.end_date.PadRight(8, ' ')));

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
