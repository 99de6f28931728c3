/*
 * Builds a short request with data type 224 under the topic FutFinaCN.Sv. The constructor sets
 * Topic and MomBase's dataType and length. toBytes writes User_no followed by five space-padded
 * text fields, with no IP, certificate or signature block, and toLog and ToString join the values
 * with '|'.
 */
using VelneNo;
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace PriraLia
{
    public  class MB224 : MomBase
    {
        #region Field
        /// <summary>
        /// With each value within its width and one byte per character, toBytes emits 2+7+7+3+6+12
        /// = 37 bytes, equal to LEN. PadRight never truncates, so a longer value makes the record
        /// longer.
        /// </summary>
        private readonly UInt16 LEN = 37;
        private readonly UInt16 DT = 224;
        #endregion Field

        #region Properties
        /// <summary>
        /// Unlike the fixed topics of MB220, MB221 and MB223, this Topic is settable; the
        /// constructor only supplies the default.
        /// </summary>
        public string Topic { get; set; }
        public UInt16 User_no { get; set; }
        public string Branch_code { get; set; }
        public string Account { get; set; }
        public string CustGroup { get; set; }
        public string TraderNo { get; set; }
        public string User_def { get; set; }
        #endregion Properties

        #region Constructor
        public MB224()
        {
            Topic = "FutFinaCN.Sv";
            dataType = DT;
            length = LEN;
        }
        #endregion Constructor
        #region Methods

        #region Converter
        /// <summary>
        /// Unlike the other messages, this log includes no dataType and no trailing '|'; a null
        /// value prints as empty.
        /// </summary>
        public override string toLog()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(User_no).Append('|');
            sb.Append(Branch_code).Append('|');
            sb.Append(Account).Append('|');
            sb.Append(CustGroup).Append('|');
            sb.Append(TraderNo).Append('|');
            sb.Append(User_def);

            return sb.ToString();
        }

        public override string ToString()
        {
            return toLog();
        }
        public override byte[] toBytes()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            Byte[] buf = null;
            try
            {
                // User_no takes two bytes in machine byte order from BitConverter. Every string
                // field must be non-null, since PadRight is called on each one.
                bw.Write(BitConverter.GetBytes(User_no), 0, 2);
                bw.Write(ASCIIEncoder.GetBytes(Branch_code.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Account.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(CustGroup.PadRight(3, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(TraderNo.PadRight(6, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(User_def.PadRight(12, ' ')));
                buf = ms.ToArray();
            }
            finally
            {
                bw.Close();
                ms.Close();
            }

            return buf;
        }
        #endregion Converter
        #endregion Methods
    }
}
