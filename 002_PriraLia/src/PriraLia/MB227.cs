/*
 * Parses the 123-byte reply body for a manual price change. At momBodyStart it reads a 3-byte
 * broker id, a 7-byte account, a one-byte status, a 100-byte UTF-8 message and a 12-byte user
 * field, in that order. toLog and ToString render these with the user field first.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;

namespace PriraLia
{
    /// <summary>
    /// 手動改價回覆
    /// </summary>
    public class MB227 : VelneNo.MomBase        
    {
        /// <summary>
        /// 期貨商代號
        /// </summary>
         
        public string BrokerId { get; set; }
        /// <summary>
        /// 帳號
        /// </summary>
        public string Account { get; set; }
        /// <summary>
        /// 處理結果狀態值
        /// </summary>
        public UInt16 ErrorCode { get; set; }
        /// <summary>
        /// 錯誤代碼:Success或ErrorMessage
        /// </summary>
        public string ErrorMsg { get; set; }
        /// <summary>
        /// 追蹤碼
        /// </summary>
        public string UserDef { get; set; }

        readonly UInt16 DT =227;

        public MB227(byte[] src)
        {
            this.dataType = DT;
            this.length = 0;
            int index = momBodyStart;
            BrokerId = ASCIIEncoder.GetString(src, index, 3).Trim();
            index += 3;
            Account = ASCIIEncoder.GetString(src, index,7).Trim();
            index += 7;
            // Only a single byte is read, so ErrorCode can range only from 0 to 255 even though it
            // is a UInt16.
            ErrorCode = src[index];
            index += 1;
            // The message is decoded as UTF-8 over exactly 100 bytes, so a multi-byte character
            // cut at the end decodes as a replacement character. Trim removes whitespace but not
            // NUL padding.
            ErrorMsg = Encoding.UTF8.GetString(src, index, 100).Trim();
            index += 100;
            UserDef = ASCIIEncoder.GetString(src, index, 12).Trim();

        }

        /// <summary>
        /// 記錄Log所用的字串
        /// </summary>
        /// <returns>記錄用的字串</returns>
        public override string toLog()
        {

            StringBuilder sb = new StringBuilder();
            sb.Append(this.dataType).Append('|');
            sb.Append(this.UserDef).Append('|');
            sb.Append(this.BrokerId).Append('|');
            sb.Append(this.Account).Append('|');
            sb.Append(this.ErrorCode).Append('|');
            sb.Append(this.ErrorMsg).Append('|');
            return sb.ToString();
        }

        public override string ToString()
        {
            return toLog();
        }
    }
}
