/*
 * Carries a type-253 request on topic "CAS.Sv". Its layout is a fixed 678-byte block, a 2-byte
 * CAType field, and then two length-prefixed strings, Plantxt and SignedData. The byte constructor
 * reads the fixed fields from momBodyStart, skips the CAType bytes, and then reads each 2-byte
 * length followed by that many bytes. toBytes writes the same layout, taking each length from the
 * encoded bytes before writing it, and toLog renders every field, including the constant CAType,
 * as pipe-separated text.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

using VelneNo;

namespace PriraLia
{
    public class MB253 : VelneNo.MomBase
    {
        private const string _topic = "CAS.Sv";
        public string Topic { get { return _topic; } }
        public ushort User_no { get; set; }
        public byte[] IP { get; set; } = new byte[4];
        public string Source { get; set; }
        public string ID { get; set; }
        public string Branch_id { get; set; }//卷商代码
        public string Account { get; set; }//Content 之账户别
        public char ApplySource { get; set; }
        public string Cert_no { get; set; }
        public ushort SendDT { get; set; }
        public string SendTopic { get; set; }
        public string Keep { get; set; }//keep 256
        private const string _catype = "P1";//C-P 与C-A数据格式相同，C表示正式环境，P表示预发布环境，A表示授权环境，(仅针对DCI使用，C-P与C-A的数据格式是一样的)
        public string CAType { get { return _catype; } }
        /// <summary>
        /// The value is held as an Int32 but travels as an unsigned 16-bit prefix, so the encoded
        /// text may take at most 65535 bytes; SignedDataLen follows the same rule.
        /// </summary>
        public Int32 PlantxtLen { get; set; }
        public string Plantxt { get; set; }//length follow length
        public Int32 SignedDataLen { get; set; }
        public string SignedData { get; set; }//length follow length
        /// <summary>
        /// This is only a starting value; the byte constructor replaces it with the end offset of
        /// the parsed data.
        /// </summary>
        private readonly ushort LEN = 140;
        private readonly ushort DT = 253;
        #region Constructors
        /// <summary>
        /// Builds an outgoing request. Source, ID, Branch_id, Account, SendTopic, Plantxt and
        /// SignedData must be set before toBytes, which encodes or pads them without a null check.
        /// </summary>
        internal MB253()
        {
            base.dataType = DT;
            base.length = LEN;

        }

        /// <summary>
        /// The fixed block is 2+4+3+12+7+7+1+256+2+128+256 = 678 bytes. src must hold that much
        /// from momBodyStart, then 2 bytes for CAType, then both length prefixes and the data they
        /// announce.
        /// </summary>
        public MB253(Byte[] src)
        {
            base.dataType = DT;
            base.length = LEN;

            Int32 index = momBodyStart;
            //2
            this.User_no = BitConverter.ToUInt16(src, index);index += 2;
            //4
            IP[0] = src[index]; index += 1;
            IP[1] = src[index]; index += 1;
            IP[2] = src[index]; index += 1;
            IP[3] = src[index]; index += 1;
            //3
            this.Source = ASCIIEncoder.GetString(src, index, 3).Trim();index += 3;
            //12
            this.ID = ASCIIEncoder.GetString(src, index, 12).Trim();index += 12;
            //7
            this.Branch_id = ASCIIEncoder.GetString(src, index, 7).Trim();index += 7;
            //7
            this.Account = ASCIIEncoder.GetString(src, index, 7).Trim();index += 7;
            //1
            this.ApplySource = (Char)src[index]; index += 1;
            //256
            this.Cert_no = ASCIIEncoder.GetString(src, index, 256).Trim();index += 256;
            //2
            this.SendDT = BitConverter.ToUInt16(src, index); index += 2;
            //128
            this.SendTopic = ASCIIEncoder.GetString(src, index, 128).Trim();index += 128;
            //256
            this.Keep = ASCIIEncoder.GetString(src, index, 256).Trim();index += 256;
            //2 CAType
            index += 2;
            //2
            this.PlantxtLen = BitConverter.ToUInt16(src, index);
            index += 2;
            // Reads exactly PlantxtLen bytes, so the next prefix is found in the right place only
            // if this length matches the data. A prefix of 40, for example, puts SignedDataLen 40
            // bytes further on.
            this.Plantxt = ASCIIEncoder.GetString(src, index, PlantxtLen).Trim();
            index += PlantxtLen;
            this.SignedDataLen = BitConverter.ToUInt16(src, index);
            index += 2;
            this.SignedData = ASCIIEncoder.GetString(src, index, SignedDataLen).Trim();
            index += SignedDataLen;
            // Stores the end offset from the start of src, including momBodyStart. With 40 and 128
            // bytes of data it is momBodyStart + 678 + 2 + 2 + 40 + 2 + 128.
            this.length = (ushort)index;
        }
        #endregion

        #region toString
        /// <summary>
        /// CAType shows "P1" even for a parsed message, because the constructor skips those two
        /// bytes instead of reading them. The line ends with a separator after SignedData.
        /// </summary>
        public override string toLog()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(dataType).Append('|');
            sb.Append(User_no).Append('|').Append(IP[0]).Append('.').Append(IP[1]).Append('.').Append(IP[2]).Append('.').Append(IP[3]).Append('|');
            sb.Append(Source).Append('|').Append(ID).Append('|');
            sb.Append(Branch_id).Append('|');
            sb.Append(Account).Append('|');
            sb.Append(ApplySource).Append('|');
            sb.Append(Cert_no).Append('|').Append(SendDT).Append('|');
            sb.Append(SendTopic).Append('|');
            sb.Append(Keep).Append('|');
            sb.Append(CAType).Append('|');
            sb.Append(PlantxtLen).Append('|');
            sb.Append(Plantxt).Append('|');
            sb.Append(SignedDataLen).Append('|');
            sb.Append(SignedData).Append('|');

            return sb.ToString();
        }

        public override string ToString()
        {
            return this.toLog();
        }
        #endregion

        #region toBytes
        public override byte[] toBytes()
        {
            //===Variables===
            System.IO.MemoryStream _ms = new System.IO.MemoryStream();
            System.IO.BinaryWriter _bw = new System.IO.BinaryWriter(_ms);

            Byte[] _result_array = null;
            try
            {
                //===Plaintext===
                #region Payload
                Byte[] plantxt_byte = ASCIIEncoder.GetBytes(Plantxt);
                // The lengths are taken from the encoded bytes rather than the strings and stored
                // back on the instance, so toLog after toBytes reports the sizes actually sent.
                PlantxtLen = (UInt16)plantxt_byte.Length;
                Byte[] signeddata_byte = ASCIIEncoder.GetBytes(SignedData);
                SignedDataLen = (UInt16)signeddata_byte.Length;
                _bw.Write(BitConverter.GetBytes(User_no), 0, 2);
                _bw.Write(IP);
                _bw.Write(ASCIIEncoder.GetBytes(Source.PadRight(3, ' ')));
                _bw.Write(ASCIIEncoder.GetBytes(ID.PadRight(12, ' ')));
                _bw.Write(ASCIIEncoder.GetBytes(Branch_id.PadRight(7, ' ')));
                _bw.Write(ASCIIEncoder.GetBytes(Account.PadRight(7, ' ')));
                _bw.Write(ApplySource);
                // A null Cert_no is written as 256 spaces, and Keep below gets the same treatment
                // when it is null or whitespace.
                if (Cert_no == null)
                {
                    _bw.Write(ASCIIEncoder.GetBytes("".PadRight(256, ' ')));
                }
                else
                {
                    _bw.Write(ASCIIEncoder.GetBytes(Cert_no.PadRight(256, ' ')));
                }
                _bw.Write(BitConverter.GetBytes(SendDT), 0, 2);
                _bw.Write(ASCIIEncoder.GetBytes(SendTopic.PadRight(128, ' ')));
                if (string.IsNullOrWhiteSpace(Keep))
                    _bw.Write(ASCIIEncoder.GetBytes("".PadRight(256, ' ')));
                else
                    _bw.Write(ASCIIEncoder.GetBytes(Keep.PadRight(256, ' ')));
                // CAType is the constant "P1", which exactly fills its 2-byte field.
                if (string.IsNullOrWhiteSpace(CAType))
                    _bw.Write(ASCIIEncoder.GetBytes("".PadRight(2, ' ')));
                else
                    _bw.Write(ASCIIEncoder.GetBytes(CAType.PadRight(2, ' ')));

                // Each length prefix is written as two bytes in native byte order directly before
                // its data, matching the reads in the byte constructor.
                _bw.Write(BitConverter.GetBytes((UInt16)PlantxtLen), 0, 2);
                _bw.Write(plantxt_byte);
                _bw.Write(BitConverter.GetBytes((UInt16)SignedDataLen), 0, 2);
                _bw.Write(signeddata_byte);
                #endregion

                _result_array = _ms.ToArray();
            }
            finally
            {
                _bw.Close();
                _ms.Close();
            }

            return _result_array;
        }
        #endregion
    }
}
