/*
 * Parses the response with data type 222 from a received byte array. The constructor reads
 * fixed-width fields starting at MomBase's momBodyStart and trims the padding from each one. toLog
 * and ToString print the parsed values pipe-separated.
 */
using VelneNo;
using System;
using System.Linq;
using System.Text;

namespace PriraLia
{
    public class MB222 : MomBase
    {
        #region Field
        private readonly UInt16 DT = 222;
        #endregion Field

        #region Properties
        public String BrokerId { get; set; }
        public String Account { get; set; }
        public Char ErrorCode { get; set; }
        public String ErrorMsg { get; set; }
        public String UserDef { get; set; }
        #endregion Properties

        #region Constructor
        /// <summary>
        /// The array must hold at least momBodyStart + 3+7+1+100+12 = 123 bytes. ErrorCode takes
        /// one raw byte as a char, e.g. 0x30 gives '0'. Only ErrorMsg is decoded as UTF-8, so a
        /// multibyte character cut off at byte 100 decodes as a replacement character.
        /// </summary>
        public MB222(Byte[] src)
        {
            dataType = DT;
            length = 0;

            //寫入1-19結束
            Int32 pos = momBodyStart;
            BrokerId = ASCIIEncoder.GetString(src, pos, 3).Trim();
            pos += 3;
            Account = ASCIIEncoder.GetString(src, pos, 7).Trim();
            pos += 7;
            ErrorCode = (Char)src[pos];
            pos += 1;
            ErrorMsg = Encoding.UTF8.GetString(src, pos, 100).Trim();
            pos += 100;
            UserDef = ASCIIEncoder.GetString(src, pos, 12).Trim();
        }
        #endregion Constructor

        #region Methods

        #region Converter
        /// <summary>
        /// Starts with dataType and puts UserDef ahead of the other fields; a trailing '|' is
        /// included.
        /// </summary>
        public override string toLog()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(dataType).Append('|');
            sb.Append(UserDef).Append('|');
            sb.Append(BrokerId).Append('|');
            sb.Append(Account).Append('|');
            sb.Append(ErrorCode).Append('|');
            sb.Append(ErrorMsg).Append('|');
            return sb.ToString();
        }

        public override string ToString()
        {
            return toLog();
        }
        #endregion Converter
        #endregion Methods
    }
}
