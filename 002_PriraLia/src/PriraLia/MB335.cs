/*
 * Builds a type-335 query, holding a Topic string set in the constructor, and serialises its query
 * fields into a fixed-width byte block. Callers fill the public properties after construction and
 * then call toBytes. toLog gives the same fields, without Topic, as a pipe-separated line.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace PriraLia
{
    public class MB335 : VelneNo.MomBase
    {
        /// <summary>
        /// FutFinaCN.Sv
        /// </summary>
        public String Topic { get; set; }

        /// <summary>
        /// 使用者代號      
        /// </summary>
        public ushort User_no { get; set; }

        /// <summary>
        /// 分公司代號
        /// </summary>
        public String Branch_code { get; set; }

        /// <summary>
        /// 客戶帳號
        /// </summary>
        public String Account { get; set; }

        /// <summary>
        /// 客戶群組
        /// </summary>
        public String CustGroup { get; set; }

        /// <summary>
        /// 營業員代碼
        /// </summary>
        public String TraderNo { get; set; }

        /// <summary>
        /// 庫存查詢類別
        /// 'T'-查詢期貨客戶交易庫存，
        /// 'O'-查詢選擇權客戶交易庫存，space-全部客戶交易庫存
        /// </summary>
        public char QueryType { get; set; }

        /// <summary>
        /// 輸入資料排序方式
        /// 參考(註一)
        /// </summary>
        public char SortingType { get; set; }

        /// <summary>
        /// 庫存種類，1-原始庫存，2-轉倉庫存
        /// </summary>
        public char FootType { get; set; }

        /// <summary>
        /// 自訂欄位
        /// </summary>
        public String User_def { get; set; }
        
        private readonly ushort LEN = 37;
        private readonly ushort DT = 335;

        /// <summary>
        /// Sets only Topic, dataType and length. The string properties stay null until assigned,
        /// and toBytes dereferences each padded one.
        /// </summary>
        public MB335()
        {
            Topic = "FutFinaCN.Sv";
            dataType = DT;
            length = LEN;           
        }

        public override string toLog()
        {
            StringBuilder buf = new StringBuilder();
            buf.Append(User_no).Append('|')
               .Append(Branch_code).Append('|')
               .Append(Account).Append('|')
               .Append(CustGroup).Append('|')
               .Append(TraderNo).Append('|')
               .Append(QueryType).Append('|')
               .Append(SortingType).Append('|')
               .Append(FootType).Append('|')
               .Append(User_def);
            return buf.ToString();
        }

        public override string ToString()
        {
            return this.toLog();
        }

        public override byte[] toBytes()
        {
            MemoryStream datastream = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(datastream);
            byte[] datas = null;
            try
            {
                // Layout: a 2-byte User_no in machine byte order, then Branch_code 7, Account 7,
                // CustGroup 3, TraderNo 6, three single chars and User_def 12, which makes 40
                // bytes when every value fits. PadRight only pads, so a longer value is written
                // whole and shifts every later field.
                bw.Write(BitConverter.GetBytes(User_no), 0, 2);
                bw.Write(ASCIIEncoder.GetBytes(Branch_code.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Account.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(CustGroup.PadRight(3, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(TraderNo.PadRight(6, ' ')));
                // BinaryWriter writes a char through its default UTF-8 encoding, so an ASCII
                // character takes one byte and a non-ASCII one takes more.
                bw.Write(QueryType);
                bw.Write(SortingType);
                bw.Write(FootType);
                bw.Write(ASCIIEncoder.GetBytes(User_def.PadRight(12, ' ')));
                datas = datastream.ToArray();
            }
            finally
            {
                // Closing the writer also closes the stream, and the array was copied out before
                // that.
                bw.Close();
                datastream.Close();
            }
            return datas;
        }
    }
}
