/*
 * Builds and reads the body tagged 120 on topic Login.Sv. The VersionRecord constructor fills the
 * API and app versions for sending. The byte-array constructor parses a received buffer from
 * momBodyStart through 226 bytes of fixed fields and a 256-byte tail. toBytes writes the same
 * fields in the same order with space-padded ASCII text, so the two sides must change together.
 * toLog renders the fields as one pipe-separated line, and ToString returns it.
 */
using System;
using System.Linq;
using System.IO;
using System.Text;
using PriraLia;
using VelneNo;


namespace PriraLia
{
    /// <summary>
    /// Login Req IN
    /// </summary>
    public class MB120 : MomBase
    {
        #region field
        readonly ushort LEN = 32;
        readonly ushort DT = 120;
        /// <summary>
        /// Public, unlike the other fields, so callers can set the address bytes before toBytes;
        /// the VersionRecord constructor leaves them zero.
        /// </summary>
        public byte[] ip = new byte[4];
        /// <summary>
        /// 256 trailing bytes kept only so toBytes can echo what was received; they are zeros when
        /// the object is built from a VersionRecord.
        /// </summary>
        readonly byte[] temp = new byte[256];
        #endregion

        #region property
        public string Topic { get; set; }
        public ushort UserNo { get; set; }
        public string ID { get; set; }
        public string SendDateTime { get; set; }

        public char LoginType { get; set; }

        public string Channel { get; set; }

        public int Version { get; set; }


        public string SubAccount { get; set; }

        public int APVersion { get; set; }

        public string SubDept { get; set; }

        public string FactorData { get; set; }

        public string LoginDT { get; set; }

        public string ResultCode { get; set; }

        #endregion

        #region construction
        /// <summary>
        /// On the sending side only the two version numbers come from the record. Every string
        /// property must still be set before toBytes, because PadRight on a null string throws.
        /// </summary>
        public MB120(VersionRecord rec)
        {
            Topic = "Login.Sv";
            dataType = DT;
            length = LEN;
            Version = rec.APIVersion;
            APVersion = rec.AppVersion;
        }

        /// <summary>
        /// Reads 482 body bytes in all: 226 bytes of fields plus the 256-byte tail. src must
        /// therefore reach momBodyStart + 482, or a read or the final Array.Copy throws.
        /// </summary>
        public MB120(byte[] src)
        {
            Topic = "Login.Sv";
            dataType = DT;
            length = LEN;

            int index = momBodyStart;

            UserNo = BitConverter.ToUInt16(src, index);
            index += 2;

            // Only NUL characters are trimmed, so space padding written by toBytes is kept in the
            // parsed value.
            ID = ASCIIEncoder.GetString(src, index, 30).Trim("\0".ToArray());
            index += 30;

            SendDateTime = ASCIIEncoder.GetString(src, index, 14).Trim("\0".ToArray());
            index += 14;

            // One raw byte cast to char, so a byte above 127 becomes the matching code point
            // 128–255 and is not decoded.
            LoginType = (char)src[index];
            index += 1;

            Channel = ASCIIEncoder.GetString(src, index, 3).Trim("\0".ToArray());
            index += 3;

            Version = BitConverter.ToInt32(src, index);
            index += 4;

            ip[0] = src[index];
            index++;
            ip[1] = src[index];
            index++;
            ip[2] = src[index];
            index++;
            ip[3] = src[index];
            index++;

            SubAccount = ASCIIEncoder.GetString(src, index, 7).Trim("\0".ToArray());
            index += 7;

            APVersion = BitConverter.ToInt32(src, index);
            index += 4;

            SubDept = ASCIIEncoder.GetString(src, index, 4).Trim("\0".ToArray());
            index += 4;

            // The widest text field, 128 chars long, starting 73 bytes into the body.
            FactorData = ASCIIEncoder.GetString(src, index, 128).Trim("\0".ToArray());
            index += 128;

            LoginDT = ASCIIEncoder.GetString(src, index, 20).Trim("\0".ToArray());
            index += 20;

            ResultCode = ASCIIEncoder.GetString(src, index, 5).Trim("\0".ToArray());
            index += 5;

            // Here index is momBodyStart + 226.
            Array.Copy(src, index, temp, 0, 256);
        }
        #endregion

        #region override methods
        public override string toLog()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(this.dataType).Append('|');
            sb.Append(this.UserNo).Append('|');
            sb.Append(this.ID).Append('|');
            sb.Append(this.SendDateTime).Append('|');
            sb.Append(this.LoginType).Append('|');
            sb.Append(this.Channel).Append('|');
            sb.Append(this.Version).Append('|');
            sb.Append(this.ip[0]).Append('.').Append(this.ip[1]).Append('.').Append(this.ip[2]).Append('.').Append(this.ip[3]);
            sb.Append(this.SubAccount).Append('|');
            sb.Append(this.APVersion).Append('|');
            sb.Append(this.SubDept).Append('|');
            sb.Append(this.FactorData).Append('|');
            sb.Append(this.LoginDT).Append('|');
            sb.Append(this.ResultCode).Append('|');
            sb.Append("temp(256)");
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

            byte[] result = null;
            try
            {
                bw.Write(UserNo);
                bw.Write(ASCIIEncoder.GetBytes(ID.PadRight(30, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(SendDateTime.PadRight(14, ' ')));
                // BinaryWriter writes a char through its encoding, UTF-8 by default. An ASCII
                // LoginType therefore takes the one byte the parser reads, while a non-ASCII one
                // would take more.
                bw.Write(LoginType);
                bw.Write(ASCIIEncoder.GetBytes(Channel.PadRight(3, ' ')));
                // BitConverter.GetBytes uses the machine's byte order, the same as
                // BitConverter.ToInt32 in the parser, so a round trip on one machine stays
                // consistent.
                bw.Write(BitConverter.GetBytes(Version), 0, 4);
                bw.Write(ip);
                
                bw.Write(ASCIIEncoder.GetBytes(SubAccount.PadRight(7, ' ')));
                bw.Write(BitConverter.GetBytes(APVersion), 0, 4);
                bw.Write(ASCIIEncoder.GetBytes(SubDept.PadRight(4, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(FactorData.PadRight(128, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(LoginDT.PadRight(20, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(ResultCode.PadRight(5, ' ')));
                // The writes here follow the parsing constructor field for field; moving one would
                // misplace every later field for a reader using that layout.
                bw.Write(temp);

                result = ms.ToArray();
            }
            finally 
            {
                bw.Close();
                ms.Close();
            }
            return result;
        }
        #endregion
    }
}
