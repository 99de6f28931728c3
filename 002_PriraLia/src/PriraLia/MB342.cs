/*
 * Builds an outgoing query request and serialises it to a fixed-width byte body. The filters are
 * account identifiers, settlement and trade date ranges, a trade time range, two product codes and
 * a query type. The parameterless constructor sets the topic, dataType and length. Callers must
 * then assign every string property, because toBytes pads each one and a null value throws.
 * toBytes writes space-padded ASCII fields in a set order, with the message type embedded between
 * the sales field and the date ranges. toLog produces a pipe-delimited view in that same order.
 */
using System;
using System.IO;
using System.Text;
using VelneNo;

namespace PriraLia
{
    /// <summary>
    /// 42 後台 XML 查詢 
    /// 工作 點(*)子項一
    /// 依使用者同一保母廠商存在各櫃商同一客戶不同後台群(子群一)簡單查詢條件。
    /// </summary>
    public class MB342 : MomBase
    {
        /// <summary>
        /// 標記對方窗戶
        /// </summary>
        public string Topic { get; set; }
        /// <summary>
        /// Value placed in the inherited length field by the constructor.
        /// </summary>
        private readonly UInt16 LEN = 135;
        private readonly UInt16 DT = 342;

        public MB342()
        {
            // Default routing topic for this request; callers may overwrite it.
            this.Topic = "VWap.Sv";
            this.dataType = DT;
            this.length = LEN;
        }
        /// <summary>
        /// 用戶序號
        /// </summary>
        public UInt16 User_no { get; set; }
        /// <summary>
        /// 券商代號
        /// </summary>
        public string BrokerID { get; set; }
        /// <summary>
        /// 帳號
        /// </summary>
        public string Account { get; set; }
        /// <summary>
        /// 分行
        /// </summary>
        public string Dep { get; set; }
        /// <summary>
        /// 副帳號
        /// </summary>
        public string SubAccount { get; set; }
        /// <summary>
        /// 營業員帳號
        /// </summary>
        public string Sales { get; set; }
        /// <summary>
        /// 交割日期起
        /// </summary>
        public string StartDate { get; set; }
        /// <summary>
        /// 交割日期終
        /// </summary>
        public string EndDate { get; set; }
        /// <summary>
        /// 成交日期-起
        /// </summary>
        public string StartDate2 { get; set; }
        /// <summary>
        /// 成交日期-終
        /// </summary>
        public string EndDate2 { get; set; }
        /// <summary>
        /// 成交時間-起
        /// </summary>
        public string StartMatchTime { get; set; }
        /// <summary>
        /// 成交時間-終
        /// </summary>
        public string EndMatchTime { get; set; }
        /// <summary>
        /// 商品代碼
        /// </summary>
        public string Contract { get; set; }
        /// <summary>
        /// 商品代碼
        /// </summary>
        public string Contract2 { get; set; }
        /// <summary>
        /// 用戶自訂欄位
        /// </summary>
        public string User_def { get; set; }
        /// <summary>
        /// （後台）
        /// 查詢服務種類
        /// "0": 國內期貨查詢 
        /// "1": 國內選擇權查詢
        /// "2": 海外期貨查詢
        /// "3": 海外選擇權查詢
        /// </summary>
        public string Qtype { get; set; }

        /// <summary>
        /// Joins the fields with '|' in the same order toBytes writes them, with no trailing
        /// separator since Qtype comes last.
        /// </summary>
        public override string toLog()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(this.User_no).Append('|')
                .Append(this.BrokerID).Append('|')
                .Append(this.Account).Append('|')
                .Append(this.Dep).Append('|')
                .Append(this.SubAccount).Append('|')
                .Append(this.Sales).Append('|')
                .Append(this.dataType).Append('|')
                .Append(this.StartDate).Append('|')
                .Append(this.EndDate).Append('|')
                .Append(this.StartDate2).Append('|')
                .Append(this.EndDate2).Append('|')
                .Append(this.StartMatchTime).Append('|')
                .Append(this.EndMatchTime).Append('|')
                .Append(this.Contract).Append('|')
                .Append(this.Contract2).Append('|')
                .Append(this.User_def).Append('|')
                .Append(this.Qtype);

            return sb.ToString();
        }
        public override string ToString()
        {
            return this.toLog();
        }

        /// <summary>
        /// Serialises the body fields only; BinaryWriter.Write(byte[]) copies raw bytes without a
        /// length prefix, so each position depends solely on the widths of the fields before it.
        /// </summary>
        public override byte[] toBytes()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            byte[] bytes = null;
            try
            {
                // The 2-byte user number is written in the platform's byte order from
                // BitConverter.
                bw.Write(BitConverter.GetBytes(this.User_no), 0, 2);
                // BrokerID is trimmed and then right-padded to 3 characters; PadRight never
                // shortens, so a longer value shifts every later field.
                bw.Write(ASCIIEncoder.GetBytes(this.BrokerID.Trim().PadRight(3, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(this.Account.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(this.Dep.PadRight(4, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(this.SubAccount.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(this.Sales.PadRight(5, ' ')));
                // The message type is written inside the body here, between the sales field and
                // the first date.
                bw.Write(BitConverter.GetBytes(dataType), 0, 2);
                bw.Write(ASCIIEncoder.GetBytes(this.StartDate.PadRight(8, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(this.EndDate.PadRight(8, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(this.StartDate2.PadRight(8, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(this.EndDate2.PadRight(8, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(this.StartMatchTime.PadRight(8, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(this.EndMatchTime.PadRight(8, ' ')));
                // Each product code takes 30 bytes as long as it has no more than 30 characters.
                bw.Write(ASCIIEncoder.GetBytes(this.Contract.PadRight(30, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(this.Contract2.PadRight(30, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(this.User_def.PadRight(12, ' ')));
                // Qtype is a single character choosing one of the query kinds listed on the
                // property.
                bw.Write(ASCIIEncoder.GetBytes(this.Qtype.PadRight(1, ' ')));

                // The array is taken inside the try so it is captured before the finally block
                // closes the writer and stream.
                bytes = ms.ToArray();
            }
            finally
            {
                bw.Close();
                ms.Close();
                bw = null;
                ms = null;
            }
            return bytes;
        }
    }
}
