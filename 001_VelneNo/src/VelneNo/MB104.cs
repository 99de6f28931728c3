/*
 * Holds the type-104 request sent on topic Login.Sv, carrying user number, domain, id, password,
 * com_type, channel, two version numbers, a 4-byte address, otp and 6 reserved bytes. One
 * constructor fills it from a VersionRecord and the current user's domain, and the other parses a
 * received body field by field from momBodyStart. toBytes writes the body back in that same order,
 * with no framing bytes before it. toLog writes an asterisk in place of the password and leaves
 * out otp.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace VelneNo
{
    /// <summary>2.1	[104] Version Check</summary>
    public class MB104 : MomBase
    {
        #region PROPERTY
        public string topic { get; set; }

        private readonly ushort LEN = 90;
        private readonly ushort DT = 104;

        public ushort user_no { get; set; }

        public string domain_name { get; set; }

        public string id { get; set; }

        public string pwd { get; set; }

        public char com_type { get; set; }

        public string channel { get; set; }

        public int version { get; set; }

        public byte[] ip { get; set; } = new byte[4];

        public byte[] temp { get; set; } = new byte[6];

        public string otp { get; set; }

        public int app_version { get; set; }
        #endregion

        #region Case Init

        /// <summary>
        /// Sets only domain_name and the two version numbers. id, pwd, channel and otp stay null
        /// and must be assigned before toBytes, which pads each of them. ip and temp start as
        /// zero-filled arrays.
        /// </summary>
        public MB104(VersionRecord rec)
        {
            topic = "Login.Sv";
            dataType = DT;
            length = LEN;

            domain_name = Environment.UserDomainName;
            version = rec.APIVersion;
            app_version = rec.AppVersion;
        }

        public MB104(byte[] src)
        {
            topic = "Login.Sv";
            dataType = DT;
            length = LEN;

            int index = momBodyStart;

            // Layout read here from momBodyStart: user_no 2, domain 15, id 12, pwd 32, com_type 1,
            // channel 3, version 4, ip 4, otp 12, app_version 4 and temp 6, which is 95 bytes in
            // total.
            user_no = BitConverter.ToUInt16(src, index);
            index += 2;

            domain_name = ASCIIEncoder.GetString(src, index, 15).Trim("\0".ToArray());
            index += 15;

            id = ASCIIEncoder.GetString(src, index, 12).Trim("\0".ToArray());
            index += 12;

            pwd = ASCIIEncoder.GetString(src, index, 32).Trim("\0".ToArray());
            index += 32;

            com_type = (char)src[index];
            index += 1;

            channel = ASCIIEncoder.GetString(src, index, 3).Trim("\0".ToArray());
            index += 3;

            version = BitConverter.ToInt32(src, index);
            index += 4;

            // Each address byte is copied separately into the preallocated 4-byte ip array.
            ip[0] = src[index];
            index += 1;

            ip[1] = src[index];
            index += 1;

            ip[2] = src[index];
            index += 1;

            ip[3] = src[index];
            index += 1;

            otp = ASCIIEncoder.GetString(src, index, 12).Trim("\0".ToArray());
            index += 12;

            app_version = BitConverter.ToInt32(src, index);
            index += 4;

            // The final 6 bytes go into temp, so src must extend 95 bytes past momBodyStart, or
            // Array.Copy throws.
            Array.Copy(src, index, temp, 0, 6);
        }
        #endregion

        #region toLog
        public override string toLog()
        {
            StringBuilder str = new StringBuilder();

            str.Append(this.dataType).Append('|')
               .Append(this.user_no).Append('|')
               .Append(this.domain_name).Append('|')
               .Append(this.id).Append('|')
               .Append("*|")
               .Append(this.com_type).Append('|')
               .Append(this.channel).Append('|')
               .Append(this.version).Append('|')
               .Append(this.ip[0]).Append('.').Append(this.ip[1]).Append('.').Append(this.ip[2]).Append('.').Append(this.ip[3])
               .Append('*').Append('|')
               .Append(this.app_version).Append('|')
               .Append("temp(6)");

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
                // The ushort overload of BinaryWriter writes 2 bytes, low byte first.
                bw.Write(this.user_no);

                // Each text field must be no longer than its slot, because PadRight only adds
                // spaces. For example, a 10-character id is padded to 12 bytes, but a 14-character
                // id would be written as 14 bytes.
                bw.Write(ASCIIEncoder.GetBytes(this.domain_name.PadRight(15, ' ')));

                bw.Write(ASCIIEncoder.GetBytes(this.id.PadRight(12, ' ')));

                bw.Write(ASCIIEncoder.GetBytes(this.pwd.PadRight(32, ' ')));

                bw.Write(this.com_type);

                bw.Write(ASCIIEncoder.GetBytes(this.channel.PadRight(3, ' ')));

                bw.Write(BitConverter.GetBytes(version), 0, 4);

                // ip and temp are written whole, 4 and 6 bytes, as long as they keep the sizes
                // they were created with.
                bw.Write(this.ip);

                bw.Write(ASCIIEncoder.GetBytes(this.otp.PadRight(12, ' ')));

                bw.Write(BitConverter.GetBytes(this.app_version), 0, 4);

                bw.Write(this.temp);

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
