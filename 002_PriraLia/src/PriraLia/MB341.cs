/*
 * Parses a binary query response into a header of counts and account identifiers followed by a
 * variable number of detail records, and formats it as a pipe-delimited log line. The constructor
 * reads forward from momBodyStart with one running offset. It passes through the header and then
 * through Rows detail entries of 38 bytes each, adding an MB341Detail to DetailList for each one.
 * toLog and ToString return the same text, and both rely on DetailList holding at least Rows
 * entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VelneNo;

namespace PriraLia
{
    /// <summary>
    /// 41 后台XML查詢回應(*)子項一
    /// 依整批交易查詢後端XML畫面為交易單位，除了本次回應查詢筆數宣告所列欄位外，回應查詢筆數宣告之前會先回應交易存放XML路徑代碼。依序再回應幾筆查詢交易XML檔名，因為一次回應的範圍有上下限，檔名可能只會有一至多筆，應用端需程式判斷呼叫讀取檔案。
    /// 每筆交易都是一個固定長度的XML全文格式-利用FTP檔案交換機制傳回，每個交易執行結果為XML Protocol。XML Protocol全文的XML Schema資料共用達成。
    /// </summary>
    public class MB341 : MomBase
    {
        /// <summary>
        /// Message type number assigned to dataType when a message is parsed.
        /// </summary>
        private readonly UInt16 DT = 341;
        public UInt16 Code { get; private set; }
        /// <summary>
        /// 回應查詢筆數
        /// M
        /// N
        /// 3
        /// </summary>
        public UInt16 Rows { get; internal set; }
        /// <summary>
        /// 查詢所得的總筆數
        /// M
        /// U
        /// 10
        /// </summary>
        public UInt16 TotalCnt { get; internal set; }
        /// <summary>
        /// 本次傳送的交易筆數
        /// M
        /// U
        /// 10
        /// </summary>
        public UInt16 NowCnt { get; internal set; }
        /// <summary>
        /// 券商代號
        /// M
        /// A/N
        /// 4
        /// </summary>
        public string BrokerId { get; internal set; }
        /// <summary>
        /// 帳號
        /// O
        /// AN
        /// 7
        /// </summary>
        public string Account { get; internal set; }
        /// <summary>
        /// 分行代碼
        /// O
        /// AN
        /// 4
        /// </summary>
        public string Dep { get; set; }
        /// <summary>
        /// 副帳號
        /// O
        /// AN
        /// 7
        /// </summary>
        public string SubAccount { get; set; }
        /// <summary>
        /// 用戶自訂欄位
        /// </summary>
        public string UserDef { get; private set; }

        /// <summary>
        /// Filled in wire order by the constructor; toLog indexes it by position up to Rows, so
        /// removing entries afterwards makes toLog throw.
        /// </summary>
        public List<MB341Detail> DetailList = new List<MB341Detail>();

        public MB341(byte[] src)
        {
            dataType = DT;
            length = 0;
            // p is the running read offset and each field advances it by its fixed width, so the
            // header spans 42 bytes after momBodyStart: four 2-byte counts, then 4+7+4+7+12 text
            // bytes.
            int p = momBodyStart;

            // The 16-bit counts are read with BitConverter, so they use the platform's byte order.
            Code = BitConverter.ToUInt16(src, p);
            p += 2;
            Rows = BitConverter.ToUInt16(src, p);
            p += 2;
            TotalCnt = BitConverter.ToUInt16(src, p);
            p += 2;
            NowCnt = BitConverter.ToUInt16(src, p);
            p += 2;

            this.BrokerId = ASCIIEncoder.GetString(src, p, 4).Trim();
            p += 4;
            this.Account = ASCIIEncoder.GetString(src, p, 7).Trim();
            p += 7;
            this.Dep = ASCIIEncoder.GetString(src, p, 4).Trim();
            p += 4;
            this.SubAccount = ASCIIEncoder.GetString(src, p, 7).Trim();
            p += 7;
            this.UserDef = ASCIIEncoder.GetString(src, p, 12).Trim();
            p += 12;
            // Rows alone drives the loop; TotalCnt and NowCnt are stored but not used for parsing.
            // With Rows = 2 the details start at body offsets 42 and 80 and end at 118.
            for (int i = 0; i < Rows; i++)
            {
                MB341Detail item = new MB341Detail();
                // NUL padding is stripped first and then whitespace, so a date slot filled with
                // NULs or spaces becomes an empty string.
                item.WorkDay = ASCIIEncoder.GetString(src, p, 8).Trim("\0".ToArray()).Trim();
                p += 8;
                // Only NUL characters are removed here, so trailing space padding stays in
                // Contract.
                item.Contract = ASCIIEncoder.GetString(src, p, 30).Trim("\0".ToArray());
                p += 30;
                this.DetailList.Add(item);
            }
        }

        /// <summary>
        /// Joins the header fields and each detail with '|' and then drops the final separator.
        /// With one detail whose fields are "A" and "B", the line ends "...|UserDef|A,B,"; with
        /// Rows = 0 it ends at UserDef.
        /// </summary>
        public override string toLog()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(this.dataType).Append('|')
                    .Append(this.Code).Append('|')
                     .Append(this.Rows).Append('|')
                      .Append(this.TotalCnt).Append('|')
                       .Append(this.NowCnt).Append('|')
                    .Append(this.BrokerId).Append('|')
                    .Append(this.Account).Append('|')
                    .Append(this.Dep).Append('|')
                    .Append(this.SubAccount).Append('|')
                    .Append(this.UserDef).Append('|');

            for (UInt16 i = 0; i < this.Rows; i++)
            {
                sb.Append(DetailList[i].ToString()).Append('|');
            }
            // Removes the '|' left after the last field or detail.
            sb.Remove(sb.Length - 1, 1);
            return sb.ToString();
        }

        public override string ToString()
        {
            return toLog();
        }

    }

    /// <summary>
    /// One detail record; its ToString ends every field with a comma, so a trailing comma stays
    /// before the next separator in the log.
    /// </summary>
    public class MB341Detail
    {
        /// <summary>
        /// 交割日期
        /// </summary>
        public string WorkDay { get; internal set; }

        /// <summary>
        /// 商品
        /// </summary>
        public string Contract { get; internal set; }
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(this.WorkDay).Append(',');
            sb.Append(this.Contract).Append(',');
            return sb.ToString();
        }
    }
}
