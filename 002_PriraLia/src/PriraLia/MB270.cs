/*
 * Decodes the reply to a currency-conversion application (data type 270) into header properties
 * and a list of conversion records, and formats them for logging. The header layout matches MB268,
 * 49 bytes after momBodyStart. Each record is only 134 bytes: change time, status, CA flag, IP
 * text and a UTF-8 remark. The list is created up front, so it is empty rather than null when
 * there are no records, and toBytes is not supported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PriraLia
{
    /// <summary>
    /// 幣別轉換申請回報
    /// </summary>
    public class MB270: VelneNo.MomBase
    {
        /// <summary>
        /// 歷史資料查詢代碼
        /// </summary>
        public UInt16 Code { get; private set; }
        /// <summary>
        /// 申請日期
        /// </summary>
        public string ApplyDate { get; set; }
        /// <summary>
        /// 申請時間
        /// </summary>
        public string ApplyTime { get; set; }
        /// <summary>
        /// 自訂欄位
        /// </summary>
        public string UserDef { get; private set; }
        /// <summary>
        /// 券商別
        /// </summary>
        public string BrokerId { get; private set; }
        /// <summary>
        /// 帳號
        /// </summary>
        public string Account { get; private set; }
        /// <summary>
        /// 記錄數
        /// </summary>
        public string RecordCount { get; set; }
        /// <summary>
        /// currencyconvertlist
        /// </summary>
        public List<CurrencyConvert> currencyconvertlist { get; private set; } = new List<CurrencyConvert>();
        /// <summary>
        /// Message type number placed in dataType; it also leads each log line.
        /// </summary>
        private readonly UInt16 DT = 270;
        public MB270(byte[] src)
        {
            this.dataType = DT;
            this.length = 0;
            int offset = momBodyStart;
            // Code arrives as 2 raw bytes in the machine's byte order; every header field after it
            // is fixed-width ASCII.
            this.Code = BitConverter.ToUInt16(src, offset);
            offset += 2;
            //申請日期
            this.ApplyDate = ASCIIEncoder.GetString(src, offset, 8).Trim();
            offset += 8;
            //申請時間
            this.ApplyTime = ASCIIEncoder.GetString(src, offset, 6).Trim();
            offset += 6;
            //券商代號
            this.BrokerId = ASCIIEncoder.GetString(src, offset, 7).Trim();
            offset += 7;
            //帳號
            this.Account = ASCIIEncoder.GetString(src, offset, 7).Trim();
            offset += 7;
            //筆數
            this.RecordCount = ASCIIEncoder.GetString(src, offset, 7).Trim();
            offset += 7;
            //自訂欄位
            this.UserDef = ASCIIEncoder.GetString(src, offset, 12).Trim();
            offset += 12;
            int rc;
            // If RecordCount is blank or non-numeric, TryParse sets rc to 0 and the loop adds
            // nothing; a negative count also adds nothing.
            int.TryParse(this.RecordCount, out rc);
            // Record i starts at body offset 49 + 134 × i (6+4+1+25+98 bytes per record), and rc
            // is not checked against the buffer length.
            for (int i = 0; i < rc; i++)
            {
                CurrencyConvert cc = new CurrencyConvert();
                cc.ChangeTime = ASCIIEncoder.GetString(src, offset, 6).Trim(NULL);
                offset += 6;
                cc.RtnStatus = ASCIIEncoder.GetString(src, offset, 4).Trim(NULL).Trim();
                offset += 4;
                cc.CA = (char)src[offset];
                offset += 1;
                cc.IP = ASCIIEncoder.GetString(src, offset, 25).Trim(NULL).Trim();
                offset += 25;
                // Remark is decoded as UTF-8 over a fixed 98 bytes and then stripped of NULL and
                // whitespace padding.
                cc.Remark = Encoding.UTF8.GetString(src, offset, 98).Trim(NULL).Trim();
                offset += 98;

                this.currencyconvertlist.Add(cc);
            }
        }
        /// <summary>
        /// 取得含有型態、欄位資訊的紀錄字串
        /// </summary>
        /// <returns>a|...|n</returns>
        public override string toLog()
        {
            var sb = new StringBuilder();
            // The log header carries type, code, user field, broker and account. Records follow
            // only when the count is positive, capped by the list size.
            sb.Append(dataType).Append('|')
                .Append(Code).Append('|')
                .Append(UserDef).Append('|')
                .Append(BrokerId).Append('|')
                .Append(Account).Append('|');
            int rc;
            if (int.TryParse(this.RecordCount, out rc) && rc > 0)
            {
                for (int i = 0; i < rc && i < currencyconvertlist.Count; i++)
                    sb.Append(currencyconvertlist[i].ChangeTime).Append('|')
                    .Append(currencyconvertlist[i].RtnStatus).Append('|')
                    .Append(currencyconvertlist[i].CA).Append('|')
                    .Append(currencyconvertlist[i].IP).Append('|')
                    .Append(currencyconvertlist[i].Remark).Append('|');
            }
            return sb.ToString();
        }
        /// <summary>
        /// 覆寫 ToString,避免呼叫成另一個物件類別
        /// </summary>
        /// <returns>取得Log字串</returns>
        public override string ToString()
        {
            return this.toLog();
        }
        /// <summary>
        /// 無實作,目前不會組MB270
        /// </summary>
        public override byte[] toBytes()
        {
            // Always throws NotSupportedException; this reply is decode-only.
            throw new NotSupportedException();
        }
    }
    public class CurrencyConvert
    {
        /// <summary>
        /// 異動時間
        /// </summary>
        public string ChangeTime { get; set; }
        /// <summary>
        /// 狀態
        /// </summary>
        public string RtnStatus { get; set; }
        /// <summary>
        /// CA
        /// </summary>
        public char CA { get; set; }
        /// <summary>
        /// IP
        /// </summary>
        public string IP { get; set; }
        /// <summary>
        /// 備註
        /// </summary>
        public string Remark { get; set; }
    }
}
