/*
 * Builds and reads a fixed 32-byte body tagged 106 on topic Login.Sv. The VersionRecord
 * constructor fills only the version, for sending. The byte-array constructor parses a received
 * buffer starting at momBodyStart. toBytes writes the same field order that constructor reads:
 * user number, 12-char id, 3-char channel, 4-byte version, 4 address bytes, 2-char query type and
 * 5 reserved bytes. toLog renders the fields as one pipe-separated line, and ToString returns it.
 */
using System;
using System.Linq;
using System.IO;
using System.Text;
using VelneNo;

namespace PriraLia
{
    public class MB106 : MomBase
    {

        #region field
        /// <summary>
        /// The widths 2+12+3+4+4+2+5 add up to these 32 bytes, which is what toBytes writes when
        /// every text fits its width.
        /// </summary>
        readonly ushort LEN = 32;
        readonly ushort DT = 106;
        /// <summary>
        /// Four address bytes, copied one by one from the buffer and written back unchanged; the
        /// VersionRecord constructor leaves them all zero.
        /// </summary>
        readonly byte[] ip = new byte[4];
        /// <summary>
        /// Five trailing bytes kept only so toBytes can echo what was received; they are zeros when
        /// the object is built from a VersionRecord.
        /// </summary>
        readonly byte[] temp = new byte[5];

        #endregion

        #region property
        public string topic { get; set; }
        public ushort user_no { get; set; }
        public string id { get; set; }
        public string queryType { get; set; }
        public string channel { get; set; }
        public int version { get; set; }
        #endregion


        #region construction
        public MB106(VersionRecord rec)
        {
            topic = "Login.Sv";
            dataType = DT;
            length = LEN;
            version = rec.APIVersion;
        }

        public MB106(byte[] src)
        {
            topic = "Login.Sv";
            dataType = DT;
            length = LEN;

            int index = momBodyStart;

            user_no = BitConverter.ToUInt16(src, index);
            index += 2;

            // Only NUL characters are stripped here, so space padding of the kind toBytes writes
            // stays in the parsed value.
            id = ASCIIEncoder.GetString(src, index, 12).Trim("\0".ToArray());
            index += 12;

            channel = ASCIIEncoder.GetString(src, index, 3).Trim("\0".ToArray());
            index += 3;

            version = BitConverter.ToInt32(src, index);
            index += 4;

            ip[0] = src[index];
            index++;
            ip[1] = src[index];
            index++;
            ip[2] = src[index];
            index++;
            ip[3] = src[index];
            index++;

            queryType = ASCIIEncoder.GetString(src, index, 2).Trim("\0".ToArray());
            index += 2;

            // At this point index is momBodyStart + 27, so src must reach momBodyStart + 32 or
            // Array.Copy throws.
            Array.Copy(src, index, temp, 0, 5);

        }
        #endregion

        #region override methods
        public override string toLog()
        {
            StringBuilder log = new StringBuilder();
            log.Append(this.dataType).Append('|');
            log.Append(this.user_no).Append('|');
            log.Append(this.id).Append('|');
            // The slot between id and query type is always logged as a fixed asterisk and is not
            // read from any member.
            log.Append("*|");
            log.Append(this.queryType).Append('|');
            log.Append(this.channel).Append('|');
            log.Append(this.version).Append('|');
            log.Append(this.ip[0]).Append('.').Append(this.ip[1]).Append('.').Append(this.ip[2]).Append('.').Append(this.ip[3]);
            log.Append("temp(5)");
            return log.ToString();
        }

        public override string ToString()
        {
            return this.toLog();
        }

        public override byte[] toBytes()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            byte[] result = null;
            try
            {                
                bw.Write(user_no);
                // PadRight never truncates, so an id longer than 12 characters writes extra bytes
                // and shifts every later field. A null id, channel or queryType throws here, so
                // all three must be set before calling.
                bw.Write(ASCIIEncoder.GetBytes(id.PadRight(12, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(channel.PadRight(3, ' ')));
                bw.Write(BitConverter.GetBytes(version), 0, 4);

                bw.Write(this.ip);

                bw.Write(ASCIIEncoder.GetBytes(queryType.PadRight(2, ' ')));
                bw.Write(temp);
                result = ms.ToArray();
            }
            finally 
            {
                bw.Close();
                ms.Close();
                bw = null;
                ms = null;
            }
            return result;
        }
        #endregion
    }
}
