/*
 * Decodes a type-530 reply from a received buffer, reading fixed-width fields from momBodyStart: a
 * 2-byte code, caller tag, branch, account, error code, a 3-digit length, and an error message of
 * that many bytes.
 */
using System;
using System.Text;

using VelneNo;

namespace PriraLia
{
    public class MB530 : MomBase
    {
        private readonly ushort LEN = 1;

        private readonly ushort DT = 530;

        public ushort Code { get; set; }

        /// <summary> 用戶自訂
        /// </summary>
        public string UserDef { get; set; }

        public string BranchID { get; set; }

        public string Account { get; set; }

        public string ErrCode { get; set; }

        /// <summary>
        /// 錯誤訊息字串的Length
        /// </summary>
        public string ErrMsgLen { get; set; }

        public string ErrMsg { get; set; }

        public MB530(byte[] src)
        {
            this.dataType = DT;
            this.length = LEN;

            int index = momBodyStart;

            Code = BitConverter.ToUInt16(src, index);
            index += 2;

            UserDef = ASCIIEncoder.GetString(src, index, 12).Trim();
            index += 12;

            BranchID = ASCIIEncoder.GetString(src, index, 3).Trim();
            index += 3;

            Account = ASCIIEncoder.GetString(src, index, 7).Trim();
            index += 7;

            ErrCode = ASCIIEncoder.GetString(src, index, 5).Trim();
            index += 5;

            // The length arrives as ASCII digits, so "042" means 42 message bytes. Convert.ToInt32
            // throws FormatException on a blank or non-digit field.
            ErrMsgLen = ASCIIEncoder.GetString(src, index, 3).Trim();
            index += 3;

            // The message is decoded as UTF-8 and not trimmed; a length reaching past the buffer
            // end throws.
            ErrMsg = UTF8Encoder.GetString(src, index, Convert.ToInt32(ErrMsgLen));
        }

        public override string toLog()
        {
            var sb = new StringBuilder();
            // ErrMsgLen is left out, and the line ends with a trailing '|'.
            sb.Append(this.dataType).Append('|')
               .Append(Code).Append('|').Append(UserDef).Append('|').Append(BranchID).Append('|').Append(Account)
               .Append('|').Append(ErrCode).Append('|').Append(ErrMsg).Append('|');

            return sb.ToString();
        }

        public override string ToString()
        {
            return toLog();
        }
    }
}
