/*
 * Builds a query request for the "Remit.Sv" topic with data type 702. Callers set the properties,
 * toBytes packs them into a 27-byte body, and toLog renders the same fields pipe-separated. Every
 * string property must be assigned before toBytes, since a null value throws at PadRight.
 */
using VelneNo;
using System;
using System.Text;

namespace PriraLia
{
    /// <summary>
    /// 轉撥對象查詢通知
    /// </summary>
    public class MB702 : MomBase
    {
        public string Topic { get; }

        /// <summary>
        /// 請求交易的 Id
        /// </summary>
        public UInt16 UserNo { get; set; }

        /// <summary>
        /// 分公司代號(營業員代號勿填 4 碼 0)
        /// </summary>
        public string Branch { get; set; }

        /// <summary>
        /// 客戶帳號
        /// </summary>
        public string Account { get; set; }

        /// <summary>
        /// 證券代號
        /// </summary>
        public string Symbol { get; set; }

        /// <summary>
        /// 查詢類型
        /// 'N' = 查庫存轉撥
        /// 'M' = 查庫存+轉出
        /// 'O' = 查轉出
        /// </summary>
        public char StpCode { get; set; }

        /// <summary>
        /// 原值傳回這個欄位
        /// </summary>
        public string UserDef { get; set; }

        public MB702()
        {
            Topic = "Remit.Sv";
            dataType = 702;
            length = 27;
        }

        public override byte[] toBytes()
        {
            using (var memStream = new System.IO.MemoryStream())
            {
                // Body layout in bytes: UserNo 0-1 (binary, host byte order), Branch 2-5, Account
                // 6-12, Symbol 13-18, StpCode 19 and UserDef 20-26, which gives the 27 set as
                // length. Text fields are space-padded and then cut to width, so a 9-character
                // Account keeps only its first 7.
                memStream.Write(BitConverter.GetBytes(UserNo), 0, 2);
                memStream.Write(ASCIIEncoder.GetBytes(Branch.PadRight(4)), 0, 4);
                memStream.Write(ASCIIEncoder.GetBytes(Account.PadRight(7)), 0, 7);
                memStream.Write(ASCIIEncoder.GetBytes(Symbol.PadRight(6)), 0, 6);
                memStream.WriteByte((byte)StpCode);
                memStream.Write(ASCIIEncoder.GetBytes(UserDef.PadRight(7)), 0, 7);

                return memStream.ToArray();
            }
        }

        public override string toLog()
            => new StringBuilder().Append(dataType)
                .Append('|').Append(UserNo)
                .Append('|').Append(Branch)
                .Append('|').Append(Account)
                .Append('|').Append(Symbol)
                .Append('|').Append(StpCode)
                .Append('|').Append(UserDef)
                .ToString();
    }
}
