/*
 * Represents a risk-control master query that can be built for sending or parsed from bytes. The
 * parameterless constructor sets the routing topic for an outgoing request. The byte-array
 * constructor reads the fields from momBodyStart, and toBytes writes them back in the same
 * fixed-width order, so the two layouts must stay in step. toLog gives a pipe-delimited view.
 */
using System;
using System.IO;
using System.Text;
using VelneNo;

namespace PriraLia
{
    /// <summary>
    /// 32 高張風險控管SERVER功能
    /// 客戶風險控管主檔查詢 ( 取最大天期 ) 
    /// </summary>
    public class MB432 : MomBase
    {
        private readonly UInt16 LEN = 13;
        private readonly UInt16 DT = 432;
        public MB432()
        {
            // Routing topic for outgoing requests; the parsing constructor leaves it null.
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
        /// 分公司
        /// </summary>
        public string BranchCode { get; set; }
        /// <summary>
        /// 帳號
        /// </summary>
        public string Account { get; set; }
        /// <summary>
        /// 商品代碼
        /// </summary>
        public string Symbol { get; set; }
        /// <summary>
        /// 用戶自訂欄位
        /// </summary>
        public string UserDef { get; set; }

        /// <summary>
        /// Reads the user number, branch, account, symbol and user field at widths 2, 4, 7, 6 and
        /// 12, 31 bytes in all.
        /// </summary>
        public MB432(byte[] src)
        {
            dataType = DT;
            length = LEN;
            int p = momBodyStart;
            UserNo = BitConverter.ToUInt16(src, p);
            p += 2;
            BranchCode = ASCIIEncoder.GetString(src, p, 4).Trim();
            p += 4;
            Account = ASCIIEncoder.GetString(src, p, 7).Trim();
            p += 7;
            Symbol = ASCIIEncoder.GetString(src, p, 6).Trim();
            p += 6;
            UserDef = ASCIIEncoder.GetString(src, p, 12).Trim();
            p += 12;
        }

        public override string toLog()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(this.dataType).Append('|').Append(this.UserNo).Append('|')
                .Append(this.BranchCode).Append('|').Append(this.Account).Append('|')
                .Append(this.Symbol).Append('|').Append(this.UserDef);
            return sb.ToString();
        }

        public override string ToString()
        {
            return toLog();
        }

        /// <summary>
        /// Writes the body only, with text right-padded by spaces. Every string property must be
        /// set first, because PadRight on null throws, and a value longer than its width shifts the
        /// fields after it.
        /// </summary>
        public override byte[] toBytes()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            byte[] bytes = null;
            try
            {
                // Uses the platform byte order from BitConverter, matching the ToUInt16 used when
                // parsing.
                bw.Write(BitConverter.GetBytes(this.UserNo), 0, 2);
                bw.Write(ASCIIEncoder.GetBytes(this.BranchCode.PadRight(4, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(this.Account.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(this.Symbol.PadRight(6, ' ')));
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
