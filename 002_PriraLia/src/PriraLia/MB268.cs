/*
 * Decodes the reply to a withdrawal application (data type 268) from a received buffer and renders
 * it as a log line. The constructor reads a 49-byte header after momBodyStart: a 2-byte code,
 * date, time, broker, account, a 7-character record count and a user field. It then reads
 * RecordCount detail records of 164 bytes each into withdrawlist. toLog repeats the header
 * followed by each parsed record, and toBytes is not supported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PriraLia
{
    /// <summary>
    /// 入出金申請回報
    /// </summary>
    public class MB268: VelneNo.MomBase
    {
        /// <summary>
        /// 歷史資料查詢代碼
        /// </summary>
        public UInt16 Code { get; set; }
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
        public string UserDef { get; set; }
        /// <summary>
        /// 券商別
        /// </summary>
        public string BrokerId { get; set; }
        /// <summary>
        /// 帳號
        /// </summary>
        public string Account { get; set; }
        /// <summary>
        /// 記錄數
        /// </summary>
        public string RecordCount { get; set; }

        /// <summary>
        /// Stays null unless RecordCount parses to a positive number, so callers must check for
        /// null before reading it.
        /// </summary>
        public List<WithdrawDetail> withdrawlist;

        private readonly UInt16 DT = 268;
        public MB268(byte[] src)
        {
            this.dataType = DT;
            this.length = 0;
            int offset= momBodyStart;
            // The code is read as two raw bytes in the machine's byte order; the header fields
            // after it are fixed-width ASCII.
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
            // A blank or non-numeric RecordCount leaves rc at 0, so no list is created and the
            // loop below does not run; "3" gives three records.
            if (int.TryParse(this.RecordCount, out rc) && rc > 0)
                this.withdrawlist = new List<WithdrawDetail>();
            // rc is used as given. Each pass consumes 164 bytes (3+6+4+14+1+25+98+6+6+1), so
            // record i starts at body offset 49 + 164 × i, and the buffer must hold all of the
            // records.
            for (int i = 0; i < rc; i++)
            {
                WithdrawDetail wd = new WithdrawDetail();
                wd.WithdrawSeq = ASCIIEncoder.GetString(src, offset, 3).Trim(NULL).Trim();
                offset += 3;
                wd.ChangeTime = ASCIIEncoder.GetString(src, offset, 6).Trim(NULL);
                offset += 6;
                wd.RtnStatus = ASCIIEncoder.GetString(src, offset, 4).Trim(NULL).Trim();
                offset += 4;
                decimal wa;
                // A non-numeric amount does not raise an error: TryParse fails and WithdrawAmt
                // becomes 0.
                decimal.TryParse(ASCIIEncoder.GetString(src, offset, 14).Trim(NULL), out wa);
                wd.WithdrawAmt=wa;
                offset += 14;
                wd.CA = (char)src[offset];
                offset += 1;
                wd.IP = ASCIIEncoder.GetString(src, offset, 25).Trim(NULL).Trim();
                offset += 25;
                // Remark is the only UTF-8 field. Its 98-byte width is counted in bytes, not
                // characters, so non-ASCII text holds fewer than 98 characters.
                wd.Remark = Encoding.UTF8.GetString(src, offset, 98).Trim(NULL).Trim();
                offset += 98;
                wd.WithdrawApplySeq = ASCIIEncoder.GetString(src, offset, 6).Trim(NULL).Trim();
                offset += 6;
                wd.WithdrawCancelSeq = ASCIIEncoder.GetString(src, offset, 6).Trim(NULL).Trim();
                offset += 6;
                wd.ApplyType = (char)src[offset];
                offset += 1;

                this.withdrawlist.Add(wd);
            }
        }
        /// <summary>
        /// 取得含有型態、欄位資訊的紀錄字串
        /// </summary>
        /// <returns>a|...|n</returns>
        public override string toLog()
        {
            var sb = new StringBuilder();
            sb.Append(dataType).Append('|')
                .Append(Code).Append('|')
                .Append(ApplyDate).Append('|')
                .Append(ApplyTime).Append('|')
                .Append(BrokerId).Append('|')
                .Append(Account).Append('|')
                .Append(RecordCount).Append('|')
                .Append(UserDef).Append('|');
            int rc;
            // The count is parsed again and the loop is also capped by withdrawlist.Count, so
            // logging indexes only records the constructor added.
            if (int.TryParse(this.RecordCount, out rc) && rc > 0)
            {
                for (int i= 0; i < rc && i < withdrawlist.Count; i++)
                    sb.Append(withdrawlist[i].WithdrawSeq).Append('|')
                    .Append(withdrawlist[i].ChangeTime).Append('|')
                    .Append(withdrawlist[i].RtnStatus).Append('|')
                    .Append(withdrawlist[i].WithdrawAmt).Append('|')
                    .Append(withdrawlist[i].CA).Append('|')
                    .Append(withdrawlist[i].IP).Append('|')
                    .Append(withdrawlist[i].Remark).Append('|')
                    .Append(withdrawlist[i].WithdrawApplySeq).Append('|')
                    .Append(withdrawlist[i].WithdrawCancelSeq).Append('|')
                    .Append(withdrawlist[i].ApplyType).Append('|');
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
        /// 無實作,目前不會組MB268
        /// </summary>
        public override byte[] toBytes()
        {
            // Always throws NotSupportedException; this reply is decode-only.
            throw new NotSupportedException();
        }
    }

    public class WithdrawDetail
    {
        /// <summary>
        /// 出入金序號
        /// </summary>
        public string WithdrawSeq { get; set; }
        /// <summary>
        /// 異動時間
        /// </summary>
        public string ChangeTime { get; set; }
        /// <summary>
        /// 狀態
        /// </summary>
        public string RtnStatus { get; set; }
        /// <summary>
        /// 金額
        /// </summary>
        public decimal WithdrawAmt { get; set; }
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
        /// <summary>
        /// 申請序號
        /// </summary>
        public string WithdrawApplySeq { get; set; }
        /// <summary>
        /// 取消序號
        /// </summary>
        public string WithdrawCancelSeq { get; set; }
        /// <summary>
        /// 出入金來源
        /// ‘1’:出金
        /// ‘2’:當月結
        /// </summary>
        public char ApplyType { get; set; }
    }
}
