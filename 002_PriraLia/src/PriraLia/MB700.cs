/*
 * Builds a transfer request for the "Remit.Sv" topic. Callers set the public properties after
 * construction; toBytes then packs them in a fixed order into fixed-width fields, and toLog
 * renders them pipe-separated. GetPlainText decodes the packed bytes back into one string. The
 * constructor only fixes the topic, the data type 700 and the length value. Every text property
 * must be assigned before toBytes, since a null one throws at PadRight.
 */
using VelneNo;
using System.IO;
using System.Text;

namespace PriraLia
{
    /// <summary>
    /// 集保轉撥申請
    /// </summary>
    public class MB700 : MomBase
    {
        /// <summary>
        /// 請求資金異動的 Topic
        /// </summary>
        public string Topic { get; }

        /// <summary>
        /// 資料來源使用的轉撥系統代號
        /// </summary>
        public string Channel { get; set; }

        /// <summary>
        /// '1'：轉撥查詢
        /// '2'：轉入申請
        /// '3'：轉出申請
        /// </summary>
        public char StpCode { get; set; }

        /// <summary>
        /// 資料來源Ip位址
        /// </summary>
        public string SourceIp { get; set; }

        /// <summary>
        /// 客戶身分證字號/法人統編/交易策略小組編號
        /// </summary>
        public string CertNo { get; set; }

        /// <summary>
        /// 交易市場
        /// 'T'：常規交易
        /// 'D'：鉅額交易
        /// </summary>
        public char Market { get; set; }

        /// <summary>
        /// 營業員代號
        /// </summary>
        public string Branch { get; set; }

        /// <summary>
        /// 轉出帳號
        /// </summary>
        public string OutAccount { get; set; }

        /// <summary>
        /// 轉入帳號
        /// </summary>
        public string InAccount { get; set; }

        /// <summary>
        /// 證券代號
        /// 交收市場為海外存託憑證時為證券交易市場碼「TW」
        /// </summary>
        public string Symbol { get; set; }

        /// <summary>
        /// 轉撥數量
        /// 交收市場為海外存託憑證時，轉撥數量為「劃撥股數(ADR)」*1000
        /// 轉撥數量需>0
        /// </summary>
        public decimal Quantity { get; set; }

        /// <summary>
        /// 原值傳回這個欄位
        /// </summary>
        public string UserDef { get; set; }

        public MB700()
        {
            Topic = "Remit.Sv";
            dataType = 700;
            length = 138;
        }

        public override byte[] toBytes()
        {
            using (MemoryStream memStream = new MemoryStream())
            {
                // Each text field is padded with spaces and then exactly its first N bytes are
                // written, so longer values are cut; a 7-character Channel keeps only its first 5.
                memStream.Write(ASCIIEncoder.GetBytes(Channel.PadRight(5)), 0, 5);
                // Char fields are written as one byte holding the low 8 bits of the character
                // code.
                memStream.WriteByte((byte)StpCode);
                memStream.Write(ASCIIEncoder.GetBytes(SourceIp.PadRight(25)), 0, 25);
                memStream.Write(ASCIIEncoder.GetBytes(CertNo.PadRight(32)), 0, 32);
                memStream.WriteByte((byte)Market);
                memStream.Write(ASCIIEncoder.GetBytes(Branch.PadRight(4)), 0, 4);
                memStream.Write(ASCIIEncoder.GetBytes(OutAccount.PadRight(11)), 0, 11);
                memStream.Write(ASCIIEncoder.GetBytes(InAccount.PadRight(11)), 0, 11);
                memStream.Write(ASCIIEncoder.GetBytes(Symbol.PadRight(6)), 0, 6);
                // Quantity is written as its decimal text in the current culture, padded to 15;
                // 2000 becomes "2000" followed by 11 spaces, and text longer than 15 characters is
                // cut.
                memStream.Write(ASCIIEncoder.GetBytes(Quantity.ToString().PadRight(15)), 0, 15);
                memStream.Write(ASCIIEncoder.GetBytes(UserDef.PadRight(7)), 0, 7);

                return memStream.ToArray();
            }
        }

        /// <summary>
        /// Channel is not part of the log line, which goes from the data type straight to StpCode.
        /// </summary>
        public override string toLog()
        {
            StringBuilder msg = new StringBuilder();

            msg.Append(dataType)
                .Append('|').Append(StpCode)
                .Append('|').Append(SourceIp)
                .Append('|').Append(CertNo)
                .Append('|').Append(Market)
                .Append('|').Append(Branch)
                .Append('|').Append(OutAccount)
                .Append('|').Append(InAccount)
                .Append('|').Append(Symbol)
                .Append('|').Append(Quantity)
                .Append('|').Append(UserDef);

            return msg.ToString();
        }

        /// <summary>
        /// 取得明碼文字
        /// </summary>
        /// <returns></returns>
        public string GetPlainText() => ASCIIEncoder.GetString(toBytes());
    }
}
