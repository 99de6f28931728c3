/*
 * Holds a currency-conversion application (data type 269) and serializes it into the outgoing byte
 * layout, along with the plaintext block used for certificate comparison. It follows the same
 * sequence as MB267. Callers fill the properties, take the plaintext from PlaintextToString or
 * PlainTextBase64ToString, set PlantxtBase64 and SignedData, and then call toBytes. The plaintext
 * here is shorter: broker, account, zero-padded amount, direction code, CA flag, a 25-space blank
 * and the source flag.
 */
using System;
using System.IO;
using System.Text;

namespace PriraLia
{
    /// <summary>
    /// 幣別轉換申請
    /// </summary>
    class MB269: VelneNo.MomBase
    {
        #region Property
        /// <summary>
        /// 發送交易的User端NO.
        /// </summary>
        public string Topic { get; set; }
        /// <summary>
        /// User端序號.
        /// </summary>
        public UInt16 UserNo { get; set; }
        /// <summary>
        /// User端IP.
        /// </summary>
        public Byte[] IP { get; set; } = new Byte[4];
        /// <summary>
        /// Source
        /// </summary>
        public string Source { get; set; }
        /// <summary>
        /// 身份證號迄英外籍居留證或護照號碼.
        /// </summary>
        public string ID { get; set; }
        /// <summary>
        /// 憑證號碼.
        /// </summary>
        public string CertNo { get; set; }
        /// <summary>
        /// Written as the 2-byte plaintext length in toBytes; a fixed value, not derived from the
        /// fields actually written.
        /// </summary>
        public readonly UInt16 PlainTextLen = 40; //PlaintText的長度
        /// <summary>
        /// 自訂欄位.
        /// </summary>
        public string UserDef { get; set; }
        /// <summary>
        /// 券商別.
        /// </summary>
        public string BrokerId { get; set; }
        /// <summary>
        /// 帳號.
        /// </summary>
        public string Account { get; set; }
        /// <summary>
        /// 入出金額,需補14
        /// </summary>
        public string Amount { get; set; }
        /// <summary>
        /// 0=單向出(台幣轉外幣) ,1=單向入(外幣轉台幣)
        /// </summary>
        public char Code { get; set; }
        /// <summary>
        /// 是否由CA處理申請.
        /// </summary>
        public char CAFlag { get; set; }
        /// <summary>
        /// 來源, 預設為“W”
        /// </summary>
        public char Psource { get; set; }


        /// <summary>
        /// toBytes writes the two strings and prefixes each with its own Length as 4 digits; the
        /// two Len properties play no part in that.
        /// </summary>
        public int PlantxtBase64Len { get; set; }  //PlaintText 資料加密前的長度
        public string PlantxtBase64 { get; set; }  //PlaintText 資料加密過後再做Base64轉換
        public int SignedDataLen { get; set; }  //訊息加密後的長度
        public string SignedData { get; set; }  //憑證PK
        #endregion

        /// <summary>
        /// Assigned to the base length field in the constructor; it has the same value as in MB267.
        /// </summary>
        private readonly UInt16 LEN = 144;
        private readonly UInt16 DT = 269;
        /// <summary>
        /// MB269
        /// </summary>
        public MB269()
        {
            // Only the topic, type and length are preset. UserDef, BrokerId, Account, Amount,
            // Source, ID, PlantxtBase64 and SignedData must be non-null before toBytes, because
            // string methods are called on them.
            this.Topic = "Money.Sv";
            this.dataType = DT;
            this.length = LEN;
        }

        /// <summary>
        /// 取得含有型態、欄位資訊的紀錄字串
        /// </summary>
        /// <returns>a|...|n</returns>
        public override string toLog()
        {
            var sb = new StringBuilder();
            // This log line includes the Base64 plaintext and the signature strings but not their
            // two length values, and it ends with a trailing '|'.
            sb.Append(dataType).Append('|')
                .Append(UserNo).Append('|')
                .Append(IP[0]).Append('.')
                .Append(IP[1]).Append('.')
                .Append(IP[2]).Append('.')
                .Append(IP[3])
                .Append('|')
                .Append(Source).Append('|')
                .Append(ID).Append('|')
                .Append(CertNo).Append('|')
                .Append(PlainTextLen).Append('|')
                .Append(UserDef).Append('|')
                .Append(BrokerId).Append('|')
                .Append(Account).Append('|')
                .Append(Amount).Append('|')
                .Append(Code).Append('|')
                .Append(CAFlag).Append('|')
                .Append(Psource).Append('|')
                .Append(PlantxtBase64).Append('|')
                .Append(SignedData).Append('|');
            return
                sb.ToString();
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
        /// 以電文格式組訊息
        /// </summary>
        public override byte[] toBytes()
        {
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter bw = new BinaryWriter(ms))
            {
                byte[] output = null;
                //Fixed 固定長度; typeFix
                bw.Write(BitConverter.GetBytes(UserNo), 0, 2);
                bw.Write(this.IP[0]);
                bw.Write(this.IP[1]);
                bw.Write(this.IP[2]);
                bw.Write(this.IP[3]);
                bw.Write(ASCIIEncoder.GetBytes(Source.PadRight(3, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(ID.PadRight(12, ' ')));
                // A null CertNo becomes 50 spaces, so the header keeps its fixed width.
                if (CertNo == null)
                    bw.Write(ASCIIEncoder.GetBytes(new string(' ',50)));
                else
                    bw.Write(ASCIIEncoder.GetBytes(CertNo.PadRight(50, ' ')));
                // The type number and the plaintext length, 2 raw bytes each, separate the header
                // from the plaintext fields.
                bw.Write(BitConverter.GetBytes(DT), 0, 2);
                bw.Write(BitConverter.GetBytes(PlainTextLen), 0, 2);
                bw.Write(ASCIIEncoder.GetBytes(UserDef.PadRight(12, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(BrokerId.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Account.PadRight(7, ' ')));
                // Amount is zero-filled on the left to 14 digits, e.g. "2500" becomes
                // "00000000002500"; longer input is written whole, not cut.
                bw.Write(ASCIIEncoder.GetBytes(Amount.PadLeft(14, '0')));
                // Code is the direction flag, written as a single UTF-8 char, which is one byte
                // for '0' or '1'.
                bw.Write(Code);
                bw.Write(CAFlag);
                // Twenty-five spaces sit between CAFlag and Psource. Both plaintext methods write
                // the same blank, so their bytes match this section.
                bw.Write(ASCIIEncoder.GetBytes("".PadRight(25, ' ')));
                bw.Write(Psource);
                // A 4-digit zero-padded length prefix comes first, then the Base64 text itself;
                // the same pattern follows for SignedData.
                bw.Write(ASCIIEncoder.GetBytes(PlantxtBase64.Length.ToString().PadLeft(4, '0')));
                bw.Write(ASCIIEncoder.GetBytes(PlantxtBase64.PadRight(PlantxtBase64.Length, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(SignedData.Length.ToString().PadLeft(4, '0')));
                bw.Write(ASCIIEncoder.GetBytes(SignedData.PadRight(SignedData.Length, ' ')));
                output = ms.ToArray();
                bw.Close();
                ms.Close();
                return output;
            }
        }
        /// <summary>
        /// EDCA原文內容(供憑證比對用)
        /// </summary>
        public string PlaintextToString()
        {
            // Rebuilds the plaintext section of toBytes, BrokerId through Psource, and decodes it
            // as ASCII. Field order and widths must match toBytes exactly.
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter bw = new BinaryWriter(ms))
            {
                string output = null;

                bw.Write(ASCIIEncoder.GetBytes(BrokerId.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Account.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Amount.PadLeft(14, '0')));
                bw.Write(Code);
                bw.Write(CAFlag);
                bw.Write(ASCIIEncoder.GetBytes("".PadRight(25, ' ')));
                bw.Write(Psource);
                output = ASCIIEncoder.GetString(ms.ToArray());
                bw.Close();
                ms.Close();
                return output;
            }
        }
        /// <summary>
        /// Produces the same bytes as PlaintextToString, returned as Base64; n bytes give 4 ×
        /// ceil(n / 3) characters.
        /// </summary>
        public string PlainTextBase64ToString()
        {
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter bw = new BinaryWriter(ms))
            {
                string output = null;

                bw.Write(ASCIIEncoder.GetBytes(BrokerId.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Account.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Amount.PadLeft(14, '0')));
                bw.Write(Code);
                bw.Write(CAFlag);
                bw.Write(ASCIIEncoder.GetBytes("".PadRight(25, ' ')));
                bw.Write(Psource);
                output = Convert.ToBase64String(ms.ToArray());
                bw.Close();
                ms.Close();
                return output;
            }
        }
    }
}
