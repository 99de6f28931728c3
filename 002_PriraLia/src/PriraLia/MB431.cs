/*
 * Decodes the short data type 431 response, which carries only a two-byte reply code and a 12-byte
 * user field read from momBodyStart. toLog and ToString print the data type, code and user field
 * separated by pipes.
 */
using VelneNo;
using System;
using System.Collections.Generic;
using System.Text;

namespace PriraLia
{
    public class MB431 : MomBase
    {
        /// <summary>
        /// 回覆代碼
        /// </summary>
        public ushort Code;

        /// <summary>
        /// 使用者自訂欄位
        /// </summary>
        public string UserDef;
        private readonly ushort LEN = (ushort)120; //資料長度(不含 80 Byte 的 Header)
        private readonly ushort DT = (ushort)431; //業務類別

        public MB431(byte[] src)
        {
            this.dataType = DT;
            this.length = LEN;
            int index = momBodyStart;
            // The code is read in the machine's byte order through BitConverter. Reading stops
            // after these 14 bytes, and anything after them in src is ignored.
            Code = BitConverter.ToUInt16(src, index); index += 2;
            UserDef = ASCIIEncoder.GetString(src, index, 12).Trim(); index += 12;
        }

        public override string toLog()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(this.dataType).Append('|')
                .Append(Code).Append('|')
                .Append(UserDef).Append('|');
            // Removes the bar appended after UserDef so that the line ends on the user field.
            sb.Remove(sb.Length - 1, 1);
            return sb.ToString();
        }

        public override string ToString()
        {
            return toLog();
        }
    }
}
