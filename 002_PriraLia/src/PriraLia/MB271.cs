/*
 * Builds the request for a user's fund and fund-movement history over a period. The constructor
 * fixes the topic "Money.Sv", data type 271 and body length 28, and stores the caller's fields.
 * toBytes packs those fields into a fixed-width binary body, while toLog and ToString render them
 * pipe-separated for logging. BrokerId, Account and UserDef can only be set through the
 * constructor; UserNo stays settable afterwards.
 */
using VelneNo;
using System;
using System.IO;
using System.Text;

namespace PriraLia
{
    /// <summary>
    /// 查詢使用者某段時間的資金、異動歷史；需先登入成功後，才會回送交易所系統的查詢結果
    /// </summary>
    internal class MB271 : MomBase
    {
        /// <summary>
        /// 請求資金異動的 Topic
        /// </summary>
        public string Topic { get; private set; }

        /// <summary>
        /// 與 GO 主機 CF43_COMM 進行連線時作為交易通道依據的 Id
        /// </summary>
        internal UInt16 UserNo { get; set; }

        /// <summary>
        /// 期貨商代號
        /// </summary>
        public string BrokerId { get; private set; }

        /// <summary>
        /// 帳號
        /// </summary>
        public string Account { get; private set; }

        /// <summary>
        /// 使用者自訂欄位
        /// </summary>
        public string UserDef { get; private set; }

        /// <summary>
        /// Body size in bytes: 2 for UserNo plus 7, 7 and 12 for the padded text fields, matching
        /// the widths toBytes writes.
        /// </summary>
        private readonly UInt16 LEN = 28;

        private readonly UInt16 DT = 271;  // DataType

        internal MB271(UInt16 userNo, string brokerId, string account, string userDef)
        {
            Topic = "Money.Sv";
            dataType = DT;
            length = LEN;

            UserNo = userNo;
            BrokerId = brokerId;
            Account = account;
            UserDef = userDef;
        }

        public override string toLog()
        {
            StringBuilder log = new StringBuilder();

            log.Append(dataType)
                .Append('|').Append(UserDef)
                .Append('|').Append(UserNo)
                .Append('|').Append(BrokerId)
                .Append('|').Append(Account)
                ;

            return log.ToString();
        }

        public override string ToString()
            => toLog();

        public override byte[] toBytes()
        {
            MemoryStream memStream = new MemoryStream();
            BinaryWriter bWriter = new BinaryWriter(memStream);
            byte[] messages = null;

            try
            {
                // UserNo goes out as two raw bytes in the host's byte order, which is
                // little-endian on common platforms.
                bWriter.Write(BitConverter.GetBytes(UserNo), 0, 2);
                // PadRight only widens short values with spaces and never cuts longer ones, so the
                // 28-byte layout holds only when BrokerId, Account and UserDef fit 7, 7 and 12
                // characters; a null value throws here.
                bWriter.Write(ASCIIEncoder.GetBytes(BrokerId.PadRight(7, ' ')));
                bWriter.Write(ASCIIEncoder.GetBytes(Account.PadRight(7, ' ')));
                bWriter.Write(ASCIIEncoder.GetBytes(UserDef.PadRight(12, ' ')));

                // The array is taken before the finally block closes the writer and stream, so the
                // returned bytes stay usable afterwards.
                messages = memStream.ToArray();
            }
            finally
            {
                bWriter.Close();
                memStream.Close();
            }

            return messages;
        }
    }
}
