/*
 * Parses a received type-241 reply into string and char fields and renders it as pipe-separated
 * log text; toBytes throws NotSupportedException, so the type is read-only. Fields are read at
 * fixed widths from momBodyStart, 141 bytes up to and including a 4-character decimal length. A
 * variable-length error message of that many bytes follows. All text is decoded with ASCIIEncoder
 * except the error message, which uses UTF8Encoder, and every value is trimmed of surrounding
 * spaces.
 */
using System;
using System.Linq;
using System.Text;
namespace PriraLia
{
    public class MB241 : VelneNo.MomBase
    {
        #region Private Members
        #endregion

        #region Public Members
        public string UserDef { get; set; }
        public char Fcode { get; set; }
        public string OrderNo { get; set; }
        public string BranchID { get; set; }
        public string AcNo { get; set; }
        public string SubAcNo { get; set; }
        public string SeqNo { get; set; }
        public string RTime { get; set; }
        public char Omkt { get; set; }
        public string Symbol { get; set; }
        public char BSCode { get; set; }
        public char TimeInForce { get; set; }
        public char OffSet { get; set; }
        public string TDate { get; set; }
        public char PriceFlag { get; set; }
        public string Price { get; set; }
        public string Channel { get; set; }
        public string BeforeQty { get; set; }
        public string AfterQty { get; set; }
        public string OrgWebID { get; set; }
        public string OrgReqID { get; set; }
        public string PreOrderSeqNo { get; set; }
        public char SysID { get; set; }
        public string ErrCode { get; set; }
        public string ErrLength { get; set; }
        public string ErrMsg { get; set; }
        #endregion
        #region Private Members
        private readonly ushort LEN = 119;
        private readonly ushort DT = 241;
        #endregion
        #region Constructors
        /// <summary>
        /// src must contain momBodyStart + 141 bytes plus the stated message length. base.length
        /// starts at LEN, and the end of this constructor replaces it with the offset reached.
        /// </summary>
        public MB241(Byte[] src)
        {
            base.dataType = DT;
            base.length = LEN;

            Int32 index = momBodyStart;
            //12 自定义
            this.UserDef = ASCIIEncoder.GetString(src, index, 12).Trim(); index += 12;
            //1 , "F"
            this.Fcode = (Char)src[index]; index += 1;
            //5 单号
            this.OrderNo = ASCIIEncoder.GetString(src, index, 5).Trim(); index += 5;
            //3 分公司
            this.BranchID = ASCIIEncoder.GetString(src, index, 3).Trim(); index += 3;
            //7 账号
            this.AcNo = ASCIIEncoder.GetString(src, index, 7).Trim(); index += 7;
            //7 子账
            this.SubAcNo = ASCIIEncoder.GetString(src, index, 7).Trim(); index += 7;
            //8 单序
            this.SeqNo = ASCIIEncoder.GetString(src, index, 8).Trim(); index += 8;
            //9 时间
            this.RTime = ASCIIEncoder.GetString(src, index, 9).Trim(); index += 9;
            //1 市场
            this.Omkt = (Char)src[index]; index += 1;
            //20 商品
            this.Symbol = ASCIIEncoder.GetString(src, index, 20).Trim(); index += 20;
            //1 买卖
            this.BSCode = (Char)src[index]; index += 1;
            //1 时效 T包当日有效G不定日期有效
            this.TimeInForce = (Char)src[index]; index += 1;
            //1 开平
            this.OffSet = (Char)src[index]; index += 1;
            //8 交易日期
            this.TDate = ASCIIEncoder.GetString(src, index, 8).Trim(); index += 8;
            //1 下单价格类别
            this.PriceFlag = (Char)src[index]; index += 1;
            //10 下单价
            this.Price = ASCIIEncoder.GetString(src, index, 10).Trim(); index += 10;
            //5 通道
            this.Channel = ASCIIEncoder.GetString(src, index, 5).Trim(); index += 5;
            //5 修改前数量
            this.BeforeQty = ASCIIEncoder.GetString(src, index, 5).Trim(); index += 5;
            //5 修改后数量
            this.AfterQty = ASCIIEncoder.GetString(src, index, 5).Trim(); index += 5;
            //3 原委托BranchID
            this.OrgWebID = ASCIIEncoder.GetString(src, index, 3).Trim(); index += 3;
            //8 原委托请求识别码
            this.OrgReqID = ASCIIEncoder.GetString(src, index, 8).Trim(); index += 8;
            //8 预约审核批次号
            this.PreOrderSeqNo = ASCIIEncoder.GetString(src, index, 8).Trim(); index += 8;
            //1 委託方式
            this.SysID = (Char)src[index]; index += 1;
            //7 Err Code
            this.ErrCode = ASCIIEncoder.GetString(src, index, 7).Trim(); index += 7;
            //4 Err Msg Length
            this.ErrLength = ASCIIEncoder.GetString(src, index, 4).Trim(); index += 4;
            // The field is decimal text, so "0025", for example, gives 25 bytes of message. A
            // blank field trims to an empty string, which Convert.ToInt32 rejects with a
            // FormatException. The count is passed to UTF8Encoder, so a multi-byte character uses
            // several of those bytes.
            Int32 errMsgLen = Convert.ToInt32(ErrLength);
            //rest is Err Msg
            this.ErrMsg = UTF8Encoder.GetString(src, index, errMsgLen).Trim(); index += errMsgLen;
            // Stores the end offset measured from the start of src, so it includes momBodyStart.
            // With a 25-byte message, for example, it is momBodyStart + 141 + 25.
            this.length = (ushort)index;
        }
        #endregion

        #region toString
        /// <summary>
        /// Starts with base.dataType and then lists every parsed field in read order, including the
        /// raw ErrLength text just before the message.
        /// </summary>
        public override string toLog()
        {
            StringBuilder sb = new StringBuilder();
            sb
                .Append(this.dataType).Append('|')
                .Append(this.UserDef).Append('|')
                .Append(this.Fcode).Append('|')
                .Append(this.OrderNo).Append('|')
                .Append(this.BranchID).Append('|')
                .Append(this.AcNo).Append('|')
                .Append(this.SubAcNo).Append('|')
                .Append(this.SeqNo).Append('|')
                .Append(this.RTime).Append('|')
                .Append(this.Omkt).Append('|')
                .Append(this.Symbol).Append('|')
                .Append(this.BSCode).Append('|')
                .Append(this.TimeInForce).Append('|')
                .Append(this.OffSet).Append('|')
                .Append(this.TDate).Append('|')
                .Append(this.PriceFlag).Append('|')
                .Append(this.Price).Append('|')
                .Append(this.Channel).Append('|')
                .Append(this.BeforeQty).Append('|')
                .Append(this.AfterQty).Append('|')
                .Append(this.OrgWebID).Append('|')
                .Append(this.OrgReqID).Append('|')
                .Append(this.PreOrderSeqNo).Append('|')
                .Append(this.SysID).Append('|')
                .Append(this.ErrCode).Append('|')
                .Append(this.ErrLength).Append('|')
                .Append(this.ErrMsg)
                ;
            return sb.ToString();
        }

        public override string ToString()
        {
            return this.toLog();
        }
        #endregion

        /// <summary>
        /// Instances come only from received bytes, so encoding one for sending is refused.
        /// </summary>
        public override byte[] toBytes()
        {
            throw new NotSupportedException();
        }
    }
}
