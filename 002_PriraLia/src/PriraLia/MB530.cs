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

            int readCount = momBodyStart;

            Code = BitConverter.ToUInt16(src, readCount);
            readCount += 2;

            UserDef = ASCIIEncoder.GetString(src, readCount, 12).Trim();
            readCount += 12;

            BranchID = ASCIIEncoder.GetString(src, readCount, 3).Trim();
            readCount += 3;

            Account = ASCIIEncoder.GetString(src, readCount, 7).Trim();
            readCount += 7;

            ErrCode = ASCIIEncoder.GetString(src, readCount, 5).Trim();
            readCount += 5;

            ErrMsgLen = ASCIIEncoder.GetString(src, readCount, 3).Trim();
            readCount += 3;

            ErrMsg = UTF8Encoder.GetString(src, readCount, Convert.ToInt32(ErrMsgLen));
        }

        public override string toLog()
        {
            var sb = new StringBuilder();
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
