/*
 * Decodes the reply to a fund-movement history query from a raw packet whose body starts at
 * momBodyStart. The body holds a result code, a row count and the echoed UserDef, followed by that
 * many 120-byte records. The constructor does all the parsing, reading in order with a running
 * index and turning each record into an MB272Detail in DetailCollection. Field order and widths
 * must therefore match the sender exactly. The type is receive-only: toBytes throws, and toLog
 * flattens the header and every record into one log line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PriraLia
{
    /// <summary>
    /// 查詢使用者某段時間的資金、異動歷史的回應
    /// </summary>
    public class MB272 : VelneNo.MomBase
    {
        public UInt16 Code { get; private set; }

        public UInt16 Rows { get; private set; }

        /// <summary>
        /// 原封不動回送查詢要求所附帶的使用者資訊欄位
        /// </summary>
        public string UserDef { get; private set; }

        private readonly UInt16 DT = 272;  // DataType

        /// <summary>
        /// 查詢記錄的集合
        /// </summary>
        public List<MB272Detail> DetailCollection { get; private set; } = new List<MB272Detail>();

        /// <summary>
        /// src must hold the 16-byte header after momBodyStart plus 120 bytes per row; for Rows = 3
        /// that is momBodyStart + 16 + 360 bytes, and a shorter array makes a read fail partway
        /// through.
        /// </summary>
        public MB272(byte[] src)
        {
            dataType = DT;
            length = 0;

            int index = momBodyStart;

            // Code and Rows are binary values read in the host's byte order, as BitConverter does.
            Code = BitConverter.ToUInt16(src, index); index = index + 2;
            Rows = BitConverter.ToUInt16(src, index); index = index + 2;
            // Trim removes surrounding whitespace only, so null padding bytes in UserDef are kept.
            UserDef = ASCIIEncoder.GetString(src, index, 12).Trim(); index = index + 12;

            if (Rows > 0)
            {
                for (int I = 0; I < Rows; I++)
                {
                    var item = new MB272Detail();

                    // Record layout in bytes: BrokerId 4, Account 7, Date 8, Time 6, FunctionType
                    // 1, Source 1, SequenceNum 6, Currency 3, BankMark 7, BankAccount 14,
                    // CancelableFlag 1, Amount 10, Status 2, Reason 50, 120 in all. Only BrokerId
                    // is trimmed of spaces as well as null bytes; the other text fields keep any
                    // space padding.
                    item.BrokerId = ASCIIEncoder.GetString(src, index, 4).Trim('\0').Trim(); index = index + 4;
                    item.Account = ASCIIEncoder.GetString(src, index, 7).Trim('\0'); index = index + 7;
                    item.Date = ASCIIEncoder.GetString(src, index, 8).Trim('\0'); index = index + 8;
                    item.Time = ASCIIEncoder.GetString(src, index, 6).Trim('\0'); index = index + 6;
                    // Single-byte codes are cast straight to char, so a zero byte becomes the null
                    // character rather than being dropped.
                    item.FunctionType = (char)src[index]; index = index + 1;
                    item.Source = (char)src[index]; index = index + 1;
                    item.SequenceNum = ASCIIEncoder.GetString(src, index, 6).Trim('\0'); index = index + 6;
                    item.Currency = ASCIIEncoder.GetString(src, index, 3).Trim('\0'); index = index + 3;
                    item.BankMark = ASCIIEncoder.GetString(src, index, 7).Trim('\0'); index = index + 7;
                    item.BankAccount = ASCIIEncoder.GetString(src, index, 14).Trim('\0'); index = index + 14;
                    item.CancelableFlag = (char)src[index]; index = index + 1;
                    // Amount is parsed from 10 characters using the current culture. Text such as
                    // "1500.50" gives 1500.50, while blank or unparsable text leaves amount at 0
                    // and raises no error.
                    decimal.TryParse(ASCIIEncoder.GetString(src, index, 10).Trim('\0'), out decimal amount); item.Amount = amount; index = index + 10;
                    item.Status = ASCIIEncoder.GetString(src, index, 2).Trim('\0'); index = index + 2;
                    // Reason alone is decoded as UTF-8, so its 50 bytes can hold fewer than 50
                    // characters of non-ASCII text.
                    item.Reason = UTF8Encoder.GetString(src, index, 50).Trim('\0'); index = index + 50;

                    DetailCollection.Add(item);
                }
            }
        }

        /// <summary>
        /// Output is "272|Code|Rows|UserDef|" followed by each record's fields joined by commas,
        /// with consecutive records running on comma to comma.
        /// </summary>
        public override string toLog()
        {
            StringBuilder log = new StringBuilder();

            log.Append(dataType)
                .Append('|').Append(Code)
                .Append('|').Append(Rows)
                .Append('|').Append(UserDef)
                .Append('|')
                ;

            foreach (var d in DetailCollection)
            {
                log.Append(d.BrokerId).Append(',')
                    .Append(d.Account).Append(',')
                    .Append(d.Date).Append(',')
                    .Append(d.Time).Append(',')
                    .Append(d.FunctionType).Append(',')
                    .Append(d.Source).Append(',')
                    .Append(d.SequenceNum).Append(',')
                    .Append(d.Currency).Append(',')
                    .Append(d.BankMark).Append(',')
                    .Append(d.BankAccount).Append(',')
                    .Append(d.CancelableFlag).Append(',')
                    .Append(d.Amount).Append(',')
                    .Append(d.Status).Append(',')
                    .Append(d.Reason).Append(',')
                    ;
            }

            // With no records, the removed character is the '|' after UserDef, giving for example
            // "272|0|0|abc" for a zero code.
            log.Remove(log.Length - 1, 1); // remove trail comma

            return log.ToString();
        }

        public override string ToString()
            => toLog();

        public override byte[] toBytes()
            => throw new NotSupportedException();
    }

    /// <summary>
    /// Holds one decoded history record; MB272 fills every property while parsing, and no property
    /// here checks its value.
    /// </summary>
    public class MB272Detail
    {
        /// <summary>
        /// 期貨商代號
        /// </summary>
        public string BrokerId { set; get; }

        /// <summary>
        /// 帳號
        /// </summary>
        public string Account { set; get; }

        /// <summary>
        /// 異動日期
        /// </summary>
        public string Date { set; get; }

        /// <summary>
        /// 異動時間
        /// </summary>
        public string Time { set; get; }

        /// <summary>
        /// 入出金、保證金能扣、保證金能退、申請沖銷等功能：
        /// 'I'(IN)、'O'(OUT)、'N'(OnHold)、'U'(UnHold)、
        /// 'B'(BondIn)、'R'(BondOut)、'D'(Given)、'W'(Return)、
        /// 'P'(ApplyPay)、'C'(ApplyRefund)、成數調整：'G'(MarginRateModify)
        /// </summary>
        public char FunctionType { set; get; }

        /// <summary>
        /// 系統代號：'T'(Broker)、'B'(BackOffice)、'E'(EOD)、'Z'(Exchange)、'F'(Atp)、
        /// 'R'(Representative)、'S'(FutureTrade)、'U'(FutureCompute)
        /// </summary>
        public char Source { set; get; }

        /// <summary>
        /// 日內流水號
        /// </summary>
        public string SequenceNum { set; get; }

        /// <summary>
        /// 幣別 
        /// </summary>
        public string Currency { set; get; }

        /// <summary>
        /// 銀行編號
        /// </summary>
        public string BankMark { set; get; }

        /// <summary>
        /// 銀行帳號
        /// </summary>
        public string BankAccount { set; get; }

        /// <summary>
        /// 是否可取消：'Y'/'N'
        /// </summary>
        public char CancelableFlag { set; get; }

        /// <summary>
        /// 出入金金額，最大11位(含小數點)
        /// 其它功能小於0表示減項、大於0表示加項，最大10位(不含小數點)
        /// </summary>
        public decimal Amount { set; get; }

        /// <summary>
        /// 申請狀態：’S’(PendingAtBroker)、’N’(PendingAtNotes)、’C’(Cancel)、
        /// ’F’(Fail)、’I’(PendingAtBank)、’P’(PendingAtCheck)、
        /// ’R’(PendingAtBackOffice)、’O’ (Transferred)
        /// </summary>
        public string Status { set; get; }

        /// <summary>
        /// 失敗原因
        /// </summary>
        public string Reason { set; get; }
    }
}
