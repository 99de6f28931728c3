/*
 * Parses a binary query response into a header of result counts and account identifiers, followed
 * by Rows detail records that each hold a quantity and a match time. It then renders the result as
 * a pipe-delimited log line. The constructor walks one offset forward from momBodyStart through
 * the 42-byte header and then 24 bytes per detail, adding an MB343Detail to DetailList each time.
 * toLog and ToString return the same text and expect DetailList to hold at least Rows entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VelneNo;

namespace PriraLia
{
     /// <summary>
    /// 43 後台查詢回應
    /// 資料查詢子項一
    /// 依條件組合查詢後端DB交易訊息，每次查詢的交易訊息為NOW_CNT筆列於此次回應，未回應交易以TOTAL_CNT告知，查詢條件完整方式應用端程式需提醒。
    /// 訊息交易資訊全文部份為訊息交易運作狀態-利用XML檔案格式回應，XML範例詳見相關電文執行結果之XML檔案範例說明文件 XML_Protocol_問題檔案範例。
    /// </summary>
    public class MB343 : MomBase
    {
        /// <summary>
        /// Message type number stored in dataType on parse.
        /// </summary>
        private readonly UInt16 DT = 343;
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
        /// Populated only by the constructor, in wire order; toLog reads it by index up to Rows.
        /// </summary>
        public List<MB343Detail> DetailList = new List<MB343Detail>();

        public MB343(byte[] src)
        {
            dataType = DT;
            length = 0;
            // Offsets are relative to momBodyStart. The four 2-byte counts take bytes 0 to 7, then
            // the broker, account, branch, sub-account and user fields take 4, 7, 4, 7 and 12
            // bytes.
            int p = momBodyStart;

            // The 16-bit values use the platform's byte order via BitConverter.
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
            // Only Rows controls the loop; with Rows = 3 the details occupy body bytes 42 to 113,
            // three slots of 16 + 8 bytes.
            for (int i = 0; i < Rows; i++)
            {
                MB343Detail item = new MB343Detail();
                // The quantity has NUL padding removed and then whitespace, so an all-padding slot
                // yields an empty string.
                item.Qty = ASCIIEncoder.GetString(src, p, 16).Trim("\0".ToArray()).Trim();
                p += 16;
                // Only NULs are stripped from the match time, so any trailing spaces remain.
                item.MatchTime = ASCIIEncoder.GetString(src, p, 8).Trim("\0".ToArray());
                p += 8;
                this.DetailList.Add(item);
            }
        }

        /// <summary>
        /// Appends the header fields and each detail's comma-terminated text with '|' separators,
        /// then deletes the last '|'; with Rows = 0 the result ends at UserDef.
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
            sb.Remove(sb.Length - 1, 1);
            return sb.ToString();
        }

        public override string ToString()
        {
            return toLog();
        }

    }

    /// <summary>
    /// One detail row; ToString puts a comma after MatchTime, and that comma remains in the log
    /// output.
    /// </summary>
    public class MB343Detail
    {
        /// <summary>
        /// 成交量
        /// </summary>
        public string Qty { get; internal set; }

        /// <summary>
        /// 成交時間
        /// </summary>
        public string MatchTime { get; internal set; }
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(this.Qty).Append(',');
            sb.Append(this.MatchTime).Append(',');
            return sb.ToString();
        }
    }

}
