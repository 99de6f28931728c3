/*
 * Represents a per-user result query that can be built for sending or parsed from bytes; it
 * carries only a user number and a 12-byte user field. The parameterless constructor sets the
 * routing topic. The byte-array constructor reads both fields from momBodyStart, and toBytes
 * writes them back in the same 14-byte order.
 */
using System;
using System.IO;
using System.Text;
using VelneNo;

namespace PriraLia
{
    /// <summary>
    /// 36 高張風險控管SERVER功能
    /// 客戶風險控管依User_no顯示結果查詢
    /// </summary>
    public class MB436 : MomBase
    {
        private readonly UInt16 LEN = 13;
        private readonly UInt16 DT = 436;
        public MB436()
        {
            // Topic used to route outgoing requests; left null when parsing.
            this.topic = "SFinancial.Sv";
            this.dataType = DT;
            this.length = LEN;
        }

        /// <summary>
        /// 標記對方窗戶
        /// </summary>
        public string topic { get; set; }
        /// <summary>
        /// 用戶序號
        /// </summary>
        public UInt16 UserNo { get; set; }
        /// <summary>
        /// 用戶自訂欄位
        /// </summary>
        public string UserDef { get; set; }

        public MB436(byte[] src)
        {
            dataType = DT;
            length = LEN;
            int p = momBodyStart;
            UserNo = BitConverter.ToUInt16(src, p);
            p += 2;
            UserDef = ASCIIEncoder.GetString(src, p, 12).Trim();
            p += 12;
        }

        public override string toLog()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(this.dataType).Append('|').Append(this.UserNo).Append('|')
                .Append(this.UserDef);
            return sb.ToString();
        }

        public override string ToString()
        {
            return toLog();
        }

        /// <summary>
        /// UserDef must be non-null, since PadRight on null throws; the output is 2 bytes of user
        /// number followed by the space-padded user field.
        /// </summary>
        public override byte[] toBytes()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            byte[] bytes = null;
            try
            {
                bw.Write(BitConverter.GetBytes(this.UserNo), 0, 2);
                bw.Write(ASCIIEncoder.GetBytes(this.UserDef.PadRight(12, ' ')));
                bytes = ms.ToArray();
            }
            finally
            {
                bw.Close();
                ms.Close();
                bw = null;
                ms = null;
            }
            return bytes;
        }
    }
}
