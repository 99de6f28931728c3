/*
 * Parses and rebuilds a type-501 record: a fixed-width text body of order fields followed by a
 * message whose length varies. The byte[] constructor moves a cursor from momBodyStart through the
 * fields in a fixed order. It trims text fields and reads one-byte flags as chars. It divides the
 * three 13-digit price fields by 1,000,000 and uses the 3-character MsgLen to size the closing
 * UTF-8 message, then stores the number of bytes consumed in length. toBytes writes the reverse:
 * STX, the type code, a zero-padded topic, a zero byte, length, the same fields padded back to
 * width, the message and ETX. toLog and ToString return one pipe-joined line.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace PriraLia
{
    public class MB501 : VelneNo.MomBase
    {
        /// <summary>
        /// Only a starting value: the byte[] constructor replaces length with the number of body
        /// bytes it actually read.
        /// </summary>
        private readonly ushort LEN = 119;
        /// <summary>
        /// Stored in dataType and also written by toBytes as the 2-byte command that follows STX.
        /// </summary>
        private readonly ushort DT = 501;

        /// <summary>
        /// The read widths here must match the write widths in toBytes, because both sides advance
        /// by the same counts. A blank or non-numeric numeric field makes int.Parse, decimal.Parse
        /// or Convert.ToInt32 throw FormatException. A src too short for the fields throws an
        /// out-of-range exception, so no partly filled object is returned.
        /// </summary>
        public MB501(byte[] src)
        {
            this.dataType = DT;
            this.length = LEN;

            int pt = momBodyStart;
            this.UserDef = ASCIIEncoder.GetString(src, pt, 12).Trim(); pt += 12;
            // One-byte flags are cast from the raw byte to char, with no encoder involved.
            this.FuncCode = ((char)src[pt]); pt++; 
            this.BrokerID = ASCIIEncoder.GetString(src, pt, 3).Trim(); pt += 3;
            this.Account = ASCIIEncoder.GetString(src, pt, 7).Trim(); pt += 7;
            this.Department = ASCIIEncoder.GetString(src, pt, 4).Trim(); pt += 4;
            this.SubAcc = ASCIIEncoder.GetString(src, pt, 7).Trim(); pt += 7;
            this.Exchange = ASCIIEncoder.GetString(src, pt, 8).Trim(); pt += 8;
            this.SeqNo = ASCIIEncoder.GetString(src, pt, 8).Trim(); pt += 8;           
            this.FcmOrderNo = ASCIIEncoder.GetString(src, pt, 20).Trim(); pt += 20;
            this.TradeDate = ASCIIEncoder.GetString(src, pt, 8).Trim(); pt += 8;
            this.BS = ((char)src[pt]); pt++;
            this.Commodity = ASCIIEncoder.GetString(src, pt, 7).Trim(); pt += 7;
            this.ComYM = ASCIIEncoder.GetString(src, pt, 6).Trim(); pt += 6;
            this.ComYM2 = ASCIIEncoder.GetString(src, pt, 6).Trim(); pt += 6;
            // Prices arrive as 13 digits with six implied decimals: "0000012345000" parses to
            // 12345000, and dividing by 1,000,000 gives 12.345.
            this.StrikePri = decimal.Parse(ASCIIEncoder.GetString(src, pt, 13).Trim()) / 1000000M; pt += 13;
            this.CP = ((char)src[pt]); pt++;
            // Quantities are trimmed before parsing, so "5   " and "   5" both give 5.
            this.Qty = int.Parse(ASCIIEncoder.GetString(src, pt, 4).Trim()); pt += 4;
            this.Price = decimal.Parse(ASCIIEncoder.GetString(src, pt, 13).Trim()) / 1000000M; pt += 13;
            this.StopPri = decimal.Parse(ASCIIEncoder.GetString(src, pt, 13).Trim()) / 1000000M; pt += 13;
            this.PriType =  ((char)src[pt]); pt++;
            this.TimeInForce = ((char)src[pt]); pt++;
            this.OpenClose = ((char)src[pt]); pt++;
            // DayTrade is read from the one-byte slot that the layout table below lists as
            // STRATEGY_TYPE.
            this.DayTrade = ((char)src[pt]); pt++;
            this.Sales = ASCIIEncoder.GetString(src, pt, 5).Trim(); pt += 5;
            this.Keyin = ASCIIEncoder.GetString(src, pt, 5).Trim(); pt += 5;
            this.OrderDate = ASCIIEncoder.GetString(src, pt, 8).Trim(); pt += 8;
            this.OrderTime = ASCIIEncoder.GetString(src, pt, 9).Trim(); pt += 9;
            this.OrderNo = ASCIIEncoder.GetString(src, pt, 10).Trim(); pt += 10;
            this.OrgQty = int.Parse(ASCIIEncoder.GetString(src, pt, 4).Trim()); pt += 4;
            this.AvailQty = int.Parse(ASCIIEncoder.GetString(src, pt, 4).Trim()); pt += 4;
            this.DelQty = int.Parse(ASCIIEncoder.GetString(src, pt, 4).Trim()); pt += 4;
            this.SumDealQty = int.Parse(ASCIIEncoder.GetString(src, pt, 4).Trim()); pt += 4;
            this.SysID = ASCIIEncoder.GetString(src, pt, 3).Trim(); pt += 3;
            this.ErrCode = ASCIIEncoder.GetString(src, pt, 5).Trim(); pt += 5;
            // MsgLen is kept as text so toBytes can write the same three characters back. Its
            // numeric value is the message size in bytes.
            this.MsgLen = ASCIIEncoder.GetString(src, pt, 3).Trim(); pt += 3;
            int msgLen = Convert.ToInt32(this.MsgLen);
            // msgLen counts bytes, not characters: a multi-byte UTF-8 character uses more than one
            // of them. A MsgLen of "000" gives an empty Msg.
            this.Msg = UTF8Encoder.GetString(src, pt, msgLen).Trim(); pt += msgLen;

            // The fixed fields total 210 bytes, so a MsgLen of "020" makes length 230.
            this.length = (ushort)(pt - momBodyStart);
        }
        #region every app could read from
        /// <summary>
        /// These hold trimmed values, and toBytes pads each string back to width. Any string left
        /// null makes toBytes throw when it calls PadRight.
        /// </summary>
        public string UserDef { get; set; }
        public char FuncCode { get; set; }
        public string BrokerID { get; set; }
        public string Account { get; set; }
        public string Department { get; set; }
        public string SubAcc { get; set; }
        public string Exchange { get; set; }
        public string SeqNo { get; set; }
        public string FcmOrderNo { get; set; }
        public string TradeDate { get; set; }
        public char BS { get; set; }
        public string Commodity { get; set; }
        public string ComYM { get; set; }
        public string ComYM2 { get; set; }
        public decimal StrikePri { get; set; }
        public char CP { get; set; }
        public int Qty { get; set; }
        public decimal Price { get; set; }
        public decimal StopPri { get; set; }
        public char PriType { get; set; }
        public char TimeInForce { get; set; }
        public char OpenClose { get; set; }
        public char DayTrade { get; set; }
        public string Sales { get; set; }
        public string Keyin { get; set; }
        public string OrderDate { get; set; }
        public string OrderTime { get; set; }
        public string OrderNo { get; set; }
        public int OrgQty { get; set; }
        public int AvailQty { get; set; }
        public int DelQty { get; set; }
        public int SumDealQty { get; set; }
        public string SysID { get; set; }
        public string ErrCode { get; set; }
        public string MsgLen { get; set; }
        public string Msg { get; set; }
        #endregion
        //USER_DEF	String	12	
        //FUNC	String	1	毋使用
        //BROKER_ID	String	3	期貨商代號
        //ACCOUNT	String	7	客戶帳號
        //DEPARTMENT	String	4	客戶資料
        //SUB_ACCOUNT	String	        7		客戶帳號
        //EXCH	String	8	交易所
        //SEQ_NO	String	8	委託單來源資料
        //FCM_ORDER_NO	String	20	國內期系統委託單號
        //TRADE_DATE	String	8	交易日期
        //B_S	String	1	B/S
        //COMMODITY_ID	        String	7	商品代碼
        //COMMODITY_YM	String	6	到期年月
        //COMMODITY_YMD	String	6	到期年月
        //STRIKE_PRICE	String	13	履約價格
        //C_P	String	1	Call/Put
        //QUANTITY	String	4	委託數量
        //PRICE	        String	13	委託價格
        //STOP_PRICE	String	13	停損價格
        //PRICE_TYPE	String	1	價格種類
        //TIME_IN_FORCE	String	1	委託條件
        //OPEN_CLOSE	String	1	新平倉別
        //STRATEGY_TYPE	String	1	策略單別
        //SALES	        String	5	營業員
        //KEYIN	String	5	輸入員
        //ORDER_DATE	String	8	委託日期
        //ORDER_TIME	String	9	委託時間
        //ORDER_NO	String	10	交易所編號
        //ORG_QUANTITY	String	4	原委託量
        //AVAIL_QTY	String	4	可減/刪量
        //DELETED_QTY	String	4	已刪量
        //SUM_DEAL_QTY	String	4	累計成交量
        //SYS_ID	String	3	來源碼
        //ERR_CODE	String	5	意外代碼
        //MSG	String	n	長度不固定




        public override string toLog()
        {
            // Appends dataType, then every property in wire order, each followed by '|', ending
            // with Msg without a delimiter. Prices print as the scaled decimal, not as the
            // 13-digit field.
            StringBuilder sb = new StringBuilder();

            sb.Append(dataType).Append('|');
            sb.Append(UserDef).Append('|');
            sb.Append(FuncCode).Append('|');
            sb.Append(BrokerID).Append('|');
            sb.Append(Account).Append('|');
            sb.Append(Department).Append('|');
            sb.Append(SubAcc).Append('|');
            sb.Append(Exchange).Append('|');
            sb.Append(SeqNo).Append('|');
            sb.Append(FcmOrderNo).Append('|');
            sb.Append(TradeDate).Append('|');
            sb.Append(BS).Append('|');
            sb.Append(Commodity).Append('|');
            sb.Append(ComYM).Append('|');
            sb.Append(ComYM2).Append('|');
            sb.Append(StrikePri).Append('|');
            sb.Append(CP).Append('|');
            sb.Append(Qty).Append('|');
            sb.Append(Price).Append('|');
            sb.Append(StopPri).Append('|');
            sb.Append(PriType).Append('|');
            sb.Append(TimeInForce).Append('|');
            sb.Append(OpenClose).Append('|');
            sb.Append(DayTrade).Append('|');
            sb.Append(Sales).Append('|');
            sb.Append(Keyin).Append('|');
            sb.Append(OrderDate).Append('|');
            sb.Append(OrderTime).Append('|');
            sb.Append(OrderNo).Append('|');
            sb.Append(OrgQty).Append('|');
            sb.Append(AvailQty).Append('|');
            sb.Append(DelQty).Append('|');
            sb.Append(SumDealQty).Append('|');
            sb.Append(SysID).Append('|');
            sb.Append(ErrCode).Append('|');
            sb.Append(MsgLen).Append('|');
            sb.Append(Msg) ;
            return sb.ToString();
        }

        public override string ToString()
        {
            // Returns the same pipe-joined text as toLog.
            return (this.toLog());
        }

        public override byte[] toBytes()
        {
            // Builds a framed message in a MemoryStream: STX, header, body, ETX.
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            byte[] buf = null;
            int msgLength;
            try
            {
                
                // The header is STX, the 2-byte type in BitConverter's machine byte order, the
                // topic, one zero byte and the 2-byte length.
                bw.Write(STX);
                //CMD	Int16	2
                bw.Write(BitConverter.GetBytes(DT), 0, 2);
                //topic, FFReport.Sv
                bw.Write(ASCIIEncoder.GetBytes("FFReport.Sv"));
                // Pads the 11-character topic with zero bytes up to TOPIC_LEN.
                for (int ix = "FFReport.Sv".Length; ix < TOPIC_LEN; ix++)
                    bw.Write((byte)0);
                //Guarantee 固定長度
                bw.Write((byte)0);
                //length
                bw.Write(BitConverter.GetBytes(this.length), 0, 2);

                // Each string is space-padded on the right to its field width. A longer value is
                // not cut, so it would shift every later field.
                bw.Write(ASCIIEncoder.GetBytes(UserDef.PadRight(12, ' ')));
                // BinaryWriter.Write(char) encodes with the writer's encoding (UTF-8 by default),
                // so an ASCII flag becomes one byte.
                bw.Write(FuncCode);
                bw.Write(ASCIIEncoder.GetBytes(BrokerID.PadRight(3, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Account.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Department.PadRight(4, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(SubAcc.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Exchange.PadRight(8, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(SeqNo.PadRight(8, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(FcmOrderNo.PadRight(20, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(TradeDate.PadRight(8, ' ')));
                bw.Write(BS);
                bw.Write(ASCIIEncoder.GetBytes(Commodity.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(ComYM.PadRight(6, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(ComYM2.PadRight(6, ' ')));
                // Scaled by 1,000,000 and formatted to 13 characters: 12.345 gives
                // "0000012345000". A negative value uses the second format section, a minus sign
                // and 12 digits, which is still 13 characters. Any fraction beyond six decimals is
                // rounded away by the format.
                bw.Write(ASCIIEncoder.GetBytes((StrikePri * 1000000M).ToString("0000000000000;-000000000000")));
                bw.Write(CP);
                // Quantities are left-aligned: 5 becomes "5   ", and the constructor's Trim reads
                // it back as 5. A value above 9999 writes more than 4 bytes.
                bw.Write(ASCIIEncoder.GetBytes(Qty.ToString().PadRight(4, ' ')));
                bw.Write(ASCIIEncoder.GetBytes((Price * 1000000M).ToString("0000000000000;-000000000000")));
                bw.Write(ASCIIEncoder.GetBytes((StopPri * 1000000M).ToString("0000000000000;-000000000000")));
                bw.Write(PriType);
                bw.Write(TimeInForce);
                bw.Write(OpenClose);
                bw.Write(DayTrade);
                bw.Write(ASCIIEncoder.GetBytes(Sales.PadRight(5, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Keyin.PadRight(5, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(OrderDate.PadRight(8, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(OrderTime.PadRight(9, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(OrderNo.PadRight(10, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(OrgQty.ToString().PadRight(4, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(AvailQty.ToString().PadRight(4, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(DelQty.ToString().PadRight(4, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(SumDealQty.ToString().PadRight(4, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(SysID.PadRight(3, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(ErrCode.PadRight(5, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(MsgLen.PadRight(3, ' ')));
                // MsgLen must hold digits here, or Convert.ToInt32 throws FormatException.
                msgLength = Convert.ToInt32(this.MsgLen);
                // Padding to msgLength characters guarantees at least msgLength UTF-8 bytes, so
                // writing exactly msgLength bytes stays in range. Longer or multi-byte text is cut
                // at that byte count, which can split a character.
                bw.Write(UTF8Encoder.GetBytes(Msg.PadRight(msgLength, ' ')), 0, msgLength);
                //ETX
                bw.Write(ETX);
                
                // The array is taken inside try, before finally closes the stream.
                buf = ms.ToArray();
            }
            finally
            {
                // The writer and stream are closed on both the normal and the exception path.
                bw.Close();
                ms.Close();
            }
            return buf;
        }


    }
}
