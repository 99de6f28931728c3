/*
 * Parses a deposit/withdrawal history report (data type 266) from a received byte buffer into
 * header properties and a list of fixed-width detail records, and renders it back as a
 * pipe-delimited log line. The constructor moves one running offset forward from momBodyStart. It
 * reads a 37-byte header (a 2-byte code, two 8-byte dates, a 7-character row count and a 12-byte
 * user field), then Rows records of 150 bytes each, so record i begins at momBodyStart + 37 + 150
 * × i. The class only decodes: toBytes refuses to build this message, and ToString returns the
 * toLog text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PriraLia
{
    /// <summary>
    /// 入出金歷史資料回報
    /// </summary>
    public class MB266: VelneNo.MomBase
    {
        /// <summary>
        /// 歷史資料查詢代碼; ‘7’:入金, ‘8’:出金
        /// </summary>
        public UInt16 Code { get; set; }
        /// <summary>
        /// 查詢起始日期
        /// </summary>
        public string StartDate { get; set; }
        /// <summary>
        /// 查詢迄止日期
        /// </summary>
        public string EndDate { get; set; }
        /// <summary>
        /// 查詢內容時使用,每筆共150 Bytes
        /// </summary>
        public List<MB266Detail> DetailCollection { get; private set; } = new List<MB266Detail>();
        /// <summary>
        /// 查詢記錄數
        /// </summary>
        public int Rows { get; set; }
        /// <summary>
        /// 自訂欄位
        /// </summary>
        public string UserDef { get; set; }
        /// <summary>
        /// Message type number stamped into dataType by the constructor; the same value leads every
        /// log line produced by toLog.
        /// </summary>
        private readonly UInt16 DT = 266;
        /// <summary>
        /// MB266
        /// </summary>
        public MB266(byte[] src)
        {
            this.dataType = DT;
            // The length is left at zero because this message is only decoded here; toBytes throws
            // instead of encoding it.
            this.length = 0;
            int offset = momBodyStart;
            // The code is read as two raw bytes in the machine's byte order through BitConverter,
            // unlike the ASCII text fields that follow it.
            this.Code = BitConverter.ToUInt16(src, offset);
            offset += 2;
            // The header dates are trimmed of whitespace only, while the detail fields below are
            // trimmed of NULL padding instead.
            this.StartDate = ASCIIEncoder.GetString(src, offset, 8).Trim();
            offset += 8;
            this.EndDate = ASCIIEncoder.GetString(src, offset, 8).Trim();
            offset += 8;
            // The row count arrives as 7 ASCII characters. NULL padding is trimmed first, so an
            // all-padding field takes the empty branch and yields 0 rows. A non-numeric value
            // makes Convert.ToInt32 throw FormatException, which aborts the whole parse.
            string Rowsstr = ASCIIEncoder.GetString(src, offset, 7).Trim(NULL);
            offset += 7;
            if (!string.IsNullOrWhiteSpace(Rowsstr))
                this.Rows = Convert.ToInt32(Rowsstr);
            else
                this.Rows = 0;
            // UserDef closes the header at body offset 37 (2+8+8+7+12), and the detail records
            // start immediately after it.
            this.UserDef = ASCIIEncoder.GetString(src, offset, 12).Trim();
            offset += 12;
            //Detail
            if (this.Rows > 0)
            {
                // Rows is used as given. Each pass reads 150 bytes with no check against
                // src.Length, so the buffer must hold at least 37 + 150 × Rows bytes after
                // momBodyStart.
                for(int i=0; i < Rows; i++)
                {
                    MB266Detail detail = new MB266Detail();
                    // Each field is cut at a fixed width, and the offset advances by exactly that
                    // width. The widths 8,7,7,3,6,1,3,14,14,6,7,20,7,20,10,1,1,1,8,6 add up to
                    // 150, so changing any one of them shifts every later field and record.
                    detail.AmountDate = ASCIIEncoder.GetString(src, offset, 8).Trim(NULL);
                    offset += 8;
                    // BrokerId alone gets a second, whitespace trim after the NULL trim, so both
                    // space and NULL padding are removed from it.
                    detail.BrokerId = ASCIIEncoder.GetString(src, offset, 7).Trim(NULL).Trim();
                    offset += 7;
                    detail.Account = ASCIIEncoder.GetString(src, offset, 7).Trim(NULL);
                    offset += 7;
                    detail.Dep = ASCIIEncoder.GetString(src, offset, 3).Trim(NULL);
                    offset += 3;
                    detail.AENO = ASCIIEncoder.GetString(src, offset, 6).Trim(NULL);
                    offset += 6;
                    // Single-byte flags are cast straight to char, so a NULL byte stays as '\0'
                    // instead of being trimmed away.
                    detail.FunctionType = (char)src[offset];
                    offset += 1;
                    detail.Currency = ASCIIEncoder.GetString(src, offset, 3).Trim(NULL);
                    offset += 3;
                    string amount_origin_string = ASCIIEncoder.GetString(src, offset, 14).Trim(NULL);
                    offset += 14;
                    // Both amounts are 14-character text converted by VelneNoLib.StrToDecimal with
                    // 2 as its second argument; the raw string is kept only in a local.
                    detail.Amount_Origin = VelneNo.VelneNoLib.StrToDecimal(amount_origin_string, 2);
                    string amount_twd_string = ASCIIEncoder.GetString(src, offset, 14).Trim(NULL);
                    offset += 14;
                    detail.Amount_TWD = VelneNo.VelneNoLib.StrToDecimal(amount_twd_string, 2);
                    detail.NetSeqNo = ASCIIEncoder.GetString(src, offset, 6).Trim(NULL);
                    offset += 6;
                    detail.BankID_In = ASCIIEncoder.GetString(src, offset, 7).Trim(NULL);
                    offset += 7;
                    detail.BankAccount_In = ASCIIEncoder.GetString(src, offset, 20).Trim(NULL);
                    offset += 20;
                    detail.BankID_Out = ASCIIEncoder.GetString(src, offset, 7).Trim(NULL);
                    offset += 7;
                    detail.BankAccount_Out = ASCIIEncoder.GetString(src, offset, 20).Trim(NULL);
                    offset += 20;
                    detail.AccountName_Out = ASCIIEncoder.GetString(src, offset, 10).Trim(NULL);
                    offset += 10;
                    detail.AmountNO = (char)src[offset];
                    offset += 1;
                    detail.Source = (char)src[offset];
                    offset += 1;
                    detail.Status = (char)src[offset];
                    offset += 1;
                    detail.ApplyDate = ASCIIEncoder.GetString(src, offset, 8).Trim(NULL);
                    offset += 8;
                    detail.ApplyTime = ASCIIEncoder.GetString(src, offset, 6).Trim(NULL);
                    offset += 6;

                    this.DetailCollection.Add(detail);
                }
            }
        }
        /// <summary>
        /// 取得含有型態、欄位資訊的紀錄字串
        /// </summary>
        /// <returns>a|...|n</returns>
        public override string toLog()
        {
            // Builds type|code|rows|userdef| and then one comma-separated group per detail, each
            // group closed by '|'.
            StringBuilder sb = new StringBuilder();
            sb.Append(dataType).Append('|').Append(Code).Append('|').Append(Rows).Append('|').Append(UserDef).Append('|');
            foreach (MB266Detail d in DetailCollection)
                sb.Append(d.AmountDate).Append(',').Append(d.BrokerId).Append(',').Append(d.Account).Append(',').Append(d.Dep).Append(',').Append(d.AENO).Append(',').Append(d.FunctionType).Append(',').Append(d.Currency).Append(',').Append(d.Amount_Origin).Append(',').Append(d.Amount_TWD).Append(',').Append(d.NetSeqNo).Append(',').Append(d.BankID_In).Append(',').Append(d.BankAccount_In).Append(',').Append(d.BankID_Out).Append(',').Append(d.BankAccount_Out).Append(',').Append(d.AccountName_Out).Append(',').Append(d.Source).Append(',').Append(d.Status).Append(',').Append(d.ApplyDate).Append(',').Append(d.ApplyTime).Append('|');
            // Drops the final '|'. That is the last detail's separator, or the one after UserDef
            // when there are no details, so zero rows gives "266|<code>|0|<userdef>".
            sb.Remove(sb.Length - 1, 1);

            return sb.ToString();
        }
        /// <summary>
        /// 覆寫 ToString,避免呼叫成另一個物件類別
        /// </summary>
        /// <returns>取得Log字串</returns>
        public override string ToString()
        {
            // Delegating here makes string formatting and concatenation of this object produce the
            // same text as the log line.
            return this.toLog();
        }
        /// <summary>
        /// 無實作,目前不會組MB266
        /// </summary>
        public override byte[] toBytes()
        {
            // Any caller that tries to encode this report fails immediately with
            // NotSupportedException.
            throw new NotSupportedException();
        }
    }
    /// <summary>
    /// MB266Detail
    /// </summary>
    public class MB266Detail
    {
        /// <summary>
        /// 入出款日
        /// </summary>
        public string AmountDate { get; set; }
        /// <summary>
        /// 券商代號
        /// </summary>
        public string BrokerId { get; set; }
        /// <summary>
        /// 帳號
        /// </summary>
        public string Account { get; set; }
        /// <summary>
        /// AE 序號
        /// </summary>
        public string AENO { get; set; }
        /// <summary>
        /// 部門
        /// </summary>
        public string Dep { get; set; }
        /// <summary>
        /// 1:入金,2:出金
        /// </summary>
        public char FunctionType { get; set; }
        /// <summary>
        /// 幣別 
        /// 「TWD」→台幣
        /// 「USD」→美金
        /// 「AUD」→澳幣
        /// 「HKD」→港幣
        /// 「JPY」→日圓
        /// 「EUR」→歐元
        /// 「GBP」→英鎊
        /// 「CNY」→陸幣
        /// </summary>
        public string Currency { get; set; }
        /// <summary>
        /// 入出款原始金額
        /// </summary>
        public decimal Amount_Origin { get; set; }
        /// <summary>
        /// 台幣匯入匯出金額
        /// </summary>
        public decimal Amount_TWD { get; set; }
        /// <summary>
        /// 匯出淨額網路序號記憶
        /// </summary>
        public string NetSeqNo { get; set; }
        /// <summary>
        /// 扣款銀行代號
        /// </summary>
        public string BankID_In { get; set; }
        /// <summary>
        /// 扣款銀行帳號
        /// </summary>
        public string BankAccount_In { get; set; }
        /// <summary>
        /// 匯出匯款銀行代號
        /// </summary>
        public string BankID_Out { get; set; }
        /// <summary>
        /// 匯出匯款銀行帳號
        /// </summary>
        public string BankAccount_Out { get; set; }
        /// <summary>
        /// 匯出帳號戶名
        /// </summary>
        public string AccountName_Out { get; set; }
        /// <summary>
        /// blank:入款，„1”:匯出金額，„*”:系統匯出款
        /// </summary>
        public char AmountNO { get; set; }
        /// <summary>
        /// 申請來源
        /// </summary>
        public char Source { get; set; }
        /// <summary>
        /// 狀態
        /// </summary>
        public char Status { get; set; }
        /// <summary>
        /// 申請日期
        /// </summary>
        public string ApplyDate { get; set; }
        /// <summary>
        /// 申請時間
        /// </summary>
        public string ApplyTime { get; set; }
    }
}
