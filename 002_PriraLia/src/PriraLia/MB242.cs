/*
 * Represents a type-242 fill report. The byte constructor parses a fixed 140-byte body from
 * momBodyStart, toLog renders it as pipe-separated text, and toBytes rebuilds a complete frame
 * around the same body. Among these message types, only this one writes its own framing in
 * toBytes: STX, the type code, the topic "FReport.Sv" zero-filled to TOPIC_LEN, one zero byte, the
 * length, the body and then ETX. The toBytes body mirrors the constructor field for field, so
 * changing a width means changing both places and LEN.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace PriraLia
{
    public class MB242 : VelneNo.MomBase
    {
        public string UserDef { get; set; }
        public char FCode { get; set; }
        public string OrderNo { get; set; }
        public string BranchID { get; set; }
        public string ActNo { get; set; }
        public string SubActNo { get; set; }
        public string OrdSeqNo { get; set; }
        public string MTime { get; set; }
        public string MarketNo { get; set; }
        public char Omkt { get; set; }
        public string Symbol { get; set; }
        public char BScode { get; set; }
        public char TimeInForce { get; set; }
        public char Offset { get; set; }
        public string TDate { get; set; }
        public char Cmbf { get; set; }
        public string DealPrice { get; set; }
        public string DealQty { get; set; }
        public string CumQty { get; set; }
        public string LeaveQty { get; set; }
        public string DealPrice1 { get; set; }
        public string DealPrice2 { get; set; }
        /// <summary>
        /// The body size is 12+1+5+3+7+7+8+9+10+1+20+1+1+1+8+1+10+5+5+5+10+10 = 140, and toBytes
        /// writes it as the frame length.
        /// </summary>
        private readonly ushort LEN = 140;
        private readonly ushort DT = 242;
        /// <summary>
        /// Fields are trimmed on read and right-padded on write, so a parsed report re-encodes to
        /// the same widths. src must hold momBodyStart + 140 bytes. Unlike MB241, this constructor
        /// does not recompute length, so it stays 140.
        /// </summary>
        public MB242(Byte[] src)
        {
            base.dataType = DT;
            base.length = LEN;

            #region plaintextAll + Checksum
            Int32 index = momBodyStart;
            //12 自定义
            this.UserDef = ASCIIEncoder.GetString(src, index, 12).Trim(); index += 12;
            //1 , "F"
            this.FCode = (Char)src[index]; index += 1;
            //5 单号
            this.OrderNo = ASCIIEncoder.GetString(src, index, 5).Trim(); index += 5;
            //3 分公司
            this.BranchID = ASCIIEncoder.GetString(src, index, 3).Trim(); index += 3;
            //7 账号
            this.ActNo = ASCIIEncoder.GetString(src, index, 7).Trim(); index += 7;
            //7 子账
            this.SubActNo = ASCIIEncoder.GetString(src, index, 7).Trim(); index += 7;
            //8 单序
            this.OrdSeqNo = ASCIIEncoder.GetString(src, index, 8).Trim(); index += 8;
            //9 Mtime
            this.MTime = ASCIIEncoder.GetString(src, index, 9).Trim(); index += 9;
            //10 MarketNo
            this.MarketNo = ASCIIEncoder.GetString(src, index, 10).Trim(); index += 10;
            //1 市场
            this.Omkt = (Char)src[index]; index += 1;
            //20 商品
            this.Symbol = ASCIIEncoder.GetString(src, index, 20).Trim(); index += 20;
            //1 买卖
            this.BScode = (Char)src[index]; index += 1;
            //1 时效 T包当日有效G不定日期有效
            this.TimeInForce = (Char)src[index]; index += 1;
            //1 开平
            this.Offset = (Char)src[index]; index += 1;
            //8 交易日期
            this.TDate = ASCIIEncoder.GetString(src, index, 8).Trim(); index += 8;
            // This is a single character read between the trade date and the deal price.
            this.Cmbf = (Char)src[index]; index += 1;
            //10 成交价
            this.DealPrice = ASCIIEncoder.GetString(src, index, 10).Trim(); index += 10;
            //5 Deal Qty
            this.DealQty = ASCIIEncoder.GetString(src, index, 5).Trim(); index += 5;
            //5 累计成交数量
            this.CumQty = ASCIIEncoder.GetString(src, index, 5).Trim(); index += 5;
            //5 剩余数量
            this.LeaveQty = ASCIIEncoder.GetString(src, index, 5).Trim(); index += 5;
            //10 Deal_price1
            this.DealPrice1 = ASCIIEncoder.GetString(src, index, 10).Trim(); index += 10;
            //10 Deal_price2
            this.DealPrice2 = ASCIIEncoder.GetString(src, index, 10).Trim();
            #endregion
        }
        #region toString
        /// <summary>
        /// Starts with base.dataType, then lists all 22 body fields in read order.
        /// </summary>
        public override string toLog()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(this.dataType).Append('|');
            #region plaintextAll
            sb.Append(UserDef).Append('|');
            sb.Append(FCode).Append('|');
            sb.Append(OrderNo).Append('|');
            sb.Append(BranchID).Append('|');
            sb.Append(ActNo).Append('|');
            sb.Append(SubActNo).Append('|');
            sb.Append(OrdSeqNo).Append('|');
            sb.Append(MTime).Append('|');
            sb.Append(MarketNo).Append('|');
            sb.Append(Omkt).Append('|');
            sb.Append(Symbol).Append('|');
            sb.Append(BScode).Append('|');
            sb.Append(TimeInForce).Append('|');
            sb.Append(Offset).Append('|');
            sb.Append(TDate).Append('|');
            sb.Append(Cmbf).Append('|');
            sb.Append(DealPrice).Append('|');
            sb.Append(DealQty).Append('|');
            sb.Append(CumQty).Append('|');
            sb.Append(LeaveQty).Append('|');
            sb.Append(DealPrice1).Append('|');
            sb.Append(DealPrice2);
            #endregion
            return sb.ToString();
        }

        public override string ToString()
        {
            return this.toLog();
        }
        #endregion

        #region toBytes
        /// <summary>
        /// Every string field is dereferenced without a null check. An instance built by the byte
        /// constructor has all of them set, but any field later set to null makes this method
        /// throw.
        /// </summary>
        public override byte[] toBytes()
        {
            //===Variables===
            System.IO.MemoryStream _ms = new System.IO.MemoryStream();
            System.IO.BinaryWriter _bw = new System.IO.BinaryWriter(_ms);

            Byte[] _result_array = null;
            try
            {
                //===Packages===
                #region non-plaintext
                _bw.Write(STX);
                // The type code comes from BitConverter as two bytes in native byte order.
                _bw.Write(BitConverter.GetBytes(DT), 0, 2);
                // The topic is written as its 10 characters, and the loop below adds zero bytes up
                // to TOPIC_LEN, so the topic field has that fixed width whenever TOPIC_LEN is at
                // least 10.
                _bw.Write(ASCIIEncoder.GetBytes("FReport.Sv"));
                //10 is the num of "FReport.Sv"
                for (Int32 i = 10; i < TOPIC_LEN; ++i)
                    _bw.Write((byte)0);
                // A single zero byte sits after the padded topic and before the length.
                _bw.Write((byte)0);
                // Writes base.length as two bytes; the constructor set it to 140.
                _bw.Write(BitConverter.GetBytes(length), 0, 2);
                #endregion
                #region plaintextAll
                _bw.Write(ASCIIEncoder.GetBytes(UserDef.PadRight(12, ' ')));
                _bw.Write(FCode);
                _bw.Write(ASCIIEncoder.GetBytes(OrderNo.PadRight(5, ' ')));
                _bw.Write(ASCIIEncoder.GetBytes(BranchID.PadRight(3, ' ')));
                _bw.Write(ASCIIEncoder.GetBytes(ActNo.PadRight(7, ' ')));
                _bw.Write(ASCIIEncoder.GetBytes(SubActNo.PadRight(7, ' ')));
                _bw.Write(ASCIIEncoder.GetBytes(OrdSeqNo.PadRight(8, ' ')));
                _bw.Write(ASCIIEncoder.GetBytes(MTime.PadRight(9, ' ')));
                _bw.Write(ASCIIEncoder.GetBytes(MarketNo.PadRight(10, ' ')));
                _bw.Write(Omkt);
                _bw.Write(ASCIIEncoder.GetBytes(Symbol.PadRight(20, ' ')));
                _bw.Write(BScode);
                _bw.Write(TimeInForce);
                _bw.Write(Offset);
                _bw.Write(ASCIIEncoder.GetBytes(TDate.PadRight(8, ' ')));

                // Char fields are written through BinaryWriter's default UTF-8 encoding, which
                // gives one byte for an ASCII character. The same applies to FCode, Omkt, BScode,
                // TimeInForce and Offset.
                _bw.Write(Cmbf);

                _bw.Write(ASCIIEncoder.GetBytes(DealPrice.PadRight(10, ' ')));
                _bw.Write(ASCIIEncoder.GetBytes(DealQty.PadRight(5, ' ')));
                _bw.Write(ASCIIEncoder.GetBytes(CumQty.PadRight(5, ' ')));
                _bw.Write(ASCIIEncoder.GetBytes(LeaveQty.PadRight(5, ' ')));
                _bw.Write(ASCIIEncoder.GetBytes(DealPrice1.PadRight(10, ' ')));
                _bw.Write(ASCIIEncoder.GetBytes(DealPrice2.PadRight(10, ' ')));
                #endregion
                #region non-plaintext
                // ETX closes the frame after the last body field.
                _bw.Write(ETX);
                #endregion
                _result_array = _ms.ToArray();
            }
            finally
            {
                _bw.Close();
                _ms.Close();
            }

            return _result_array;
        }
        #endregion
    }
}
