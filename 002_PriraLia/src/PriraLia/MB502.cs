/*
 * Represents a fill report of data type 502 with order, contract, price and entry fields, decoded
 * from and re-encoded to one fixed-width text layout. The byte constructor reads 26 fields in
 * sequence from momBodyStart, trimming space padding and scaling the two prices down by 1,000,000,
 * then records the bytes consumed as length. toBytes writes the full frame: STX, type, the
 * zero-padded "FFReport.Sv" topic, a zero byte, length, the same fields in the same order, and
 * ETX.
 */
using VelneNo;
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace PriraLia
{
    public class MB502 : MomBase
    {
        public string UserDef { get; set; }
        public char FuncCode { get; set; }
        public string BrokerID { get; set; }
        public string Account { get; set; }
        public string Department { get; set; }
        public string SubAcc { get; set; }
        public string Exchange { get; set; }
        public string OrgSeqNo { get; set; }
        public string FcmOrderNo { get; set; }
        public string TradeDate { get; set; }
        public char BS { get; set; }
        public string Commodity { get; set; }
        public string ComYM { get; set; }
        public decimal StrikePri { get; set; }
        public char CP { get; set; }
        public int DealQty { get; set; }
        public decimal DealPrice { get; set; }
        public char OpenClose { get; set; }
        public char DayTrade { get; set; }
        public string Sales { get; set; }
        public string Keyin { get; set; }
        public string OrderDate { get; set; }
        public string OrderTime { get; set; }
        public string OrderNo { get; set; }
        public string DealCnt { get; set; }
        public string SysID { get; set; }

        /// <summary>
        /// This is only the initial value; the byte constructor overwrites length with the number
        /// of bytes it actually read.
        /// </summary>
        private readonly ushort LEN = 119;
        private readonly ushort DT = 502;

        public MB502(byte[] src)
        {
            this.dataType = DT;
            this.length = LEN;

            int index = momBodyStart;

            // Trim() removes spaces and other whitespace, so a blank field becomes an empty
            // string, which toBytes pads back to its width.
            UserDef = ASCIIEncoder.GetString(src, index, 12).Trim();
            index += 12;
            FuncCode = (char)src[index];
            index += 1;
            BrokerID = ASCIIEncoder.GetString(src, index, 3).Trim();
            index += 3;
            Account = ASCIIEncoder.GetString(src, index, 7).Trim();
            index += 7;
            Department = ASCIIEncoder.GetString(src, index, 4).Trim();
            index += 4;
            SubAcc = ASCIIEncoder.GetString(src, index, 7).Trim();
            index += 7;
            Exchange = ASCIIEncoder.GetString(src, index, 8).Trim();
            index += 8;
            OrgSeqNo = ASCIIEncoder.GetString(src, index, 8).Trim();
            index += 8;
            FcmOrderNo = ASCIIEncoder.GetString(src, index, 20).Trim();
            index += 20;
            TradeDate = ASCIIEncoder.GetString(src, index, 8).Trim();
            index += 8;
            BS = (char)src[index];
            index += 1;
            Commodity = ASCIIEncoder.GetString(src, index, 7).Trim();
            index += 7;
            ComYM = ASCIIEncoder.GetString(src, index, 6).Trim();
            index += 6;
            // The 13 text digits hold the price times 1,000,000, so "0000012500000" parses to
            // 12500000 and divides to 12.5; decimal.Parse throws on blank text, so this field must
            // be present.
            StrikePri = (decimal.Parse(ASCIIEncoder.GetString(src, index, 13).Trim()) / 1000000);
            index += 13;
            CP = (char)src[index];
            index += 1;
            // int.Parse also throws on an all-space field; the 4-byte quantity is written back
            // left-justified, for example 25 as "25  ", which Trim undoes here.
            DealQty = int.Parse(ASCIIEncoder.GetString(src, index, 4).Trim());
            index += 4;
            DealPrice = (decimal.Parse(ASCIIEncoder.GetString(src, index, 13).Trim()) / 1000000);
            index += 13;
            OpenClose = (char)src[index];
            index += 1;
            DayTrade = (char)src[index];
            index += 1;
            Sales = ASCIIEncoder.GetString(src, index, 5).Trim();
            index += 5;
            Keyin = ASCIIEncoder.GetString(src, index, 5).Trim();
            index += 5;
            OrderDate = ASCIIEncoder.GetString(src, index, 8).Trim();
            index += 8;
            OrderTime = ASCIIEncoder.GetString(src, index, 9).Trim();
            index += 9;
            OrderNo = ASCIIEncoder.GetString(src, index, 10).Trim();
            index += 10;
            DealCnt = ASCIIEncoder.GetString(src, index, 10).Trim();
            index += 10;
            SysID = ASCIIEncoder.GetString(src, index, 3).Trim();
            index += 3;

            // The fields span 12+1+3+7+4+7+8+8+20+8+1+7+6+13+1+4+13+1+1+5+5+8+9+10+10+3 = 175
            // bytes, so length becomes 175 regardless of LEN.
            this.length = (ushort)(index - momBodyStart);
        }

        public override string toLog()
        {
            StringBuilder sb = new StringBuilder();

            // Fields appear in wire order separated by '|', with the prices in their unscaled
            // decimal form.
            sb.Append(this.dataType).Append('|').Append(UserDef).Append('|').Append(FuncCode).Append('|').Append(BrokerID).Append('|').Append(Account).Append('|').Append(Department).Append('|').Append(SubAcc).
                Append('|').Append(Exchange).Append('|').Append(OrgSeqNo).Append('|').Append(FcmOrderNo).Append('|').Append(TradeDate).Append('|').Append(BS).Append('|').Append(Commodity).Append('|').Append(ComYM).Append('|').Append(StrikePri).
                Append('|').Append(CP).Append('|').Append(DealQty).Append('|').Append(DealPrice).Append('|').Append(OpenClose).Append('|').Append(DayTrade).Append('|').Append(Sales).Append('|').Append(Keyin).Append('|').Append(OrderDate).
                Append('|').Append(OrderTime).Append('|').Append(OrderNo).Append('|').Append(DealCnt).Append('|').Append(SysID);

            return sb.ToString();
        }

        public override string ToString()
        {
            return toLog();
        }

        public override byte[] toBytes()
        {
            MemoryStream MS = new MemoryStream();
            BinaryWriter BW = new BinaryWriter(MS);
            byte[] rByte = null;

            try
            {
                // Unlike the body-only serializers of the other request types, this writes the
                // whole frame, with the type and length as 2-byte values in machine byte order.
                BW.Write(STX);
                BW.Write(BitConverter.GetBytes(DT), 0, 2);

                /* Topic */
                string strTopic = "FFReport.Sv";
                BW.Write(ASCIIEncoder.GetBytes(strTopic));
                // Zero bytes fill the topic up to TOPIC_LEN; a topic at or beyond that length gets
                // no fill.
                for (int i = strTopic.Length; i < TOPIC_LEN; i++) BW.Write((byte)0);
                

                BW.Write((byte)0);
                BW.Write(BitConverter.GetBytes(this.length), 0, 2);

                BW.Write(ASCIIEncoder.GetBytes(UserDef.PadRight(12, ' ')));
                // BinaryWriter encodes a char with its encoding, UTF-8 by default, so these
                // single-character fields take one byte only for ASCII values.
                BW.Write(FuncCode);
                BW.Write(ASCIIEncoder.GetBytes(BrokerID.PadRight(3, ' ')));
                BW.Write(ASCIIEncoder.GetBytes(Account.PadRight(7, ' ')));
                BW.Write(ASCIIEncoder.GetBytes(Department.PadRight(4, ' ')));
                BW.Write(ASCIIEncoder.GetBytes(SubAcc.PadRight(7, ' ')));
                BW.Write(ASCIIEncoder.GetBytes(Exchange.PadRight(8, ' ')));
                BW.Write(ASCIIEncoder.GetBytes(OrgSeqNo.PadRight(8, ' ')));
                BW.Write(ASCIIEncoder.GetBytes(FcmOrderNo.PadRight(20, ' ')));
                BW.Write(ASCIIEncoder.GetBytes(TradeDate.PadRight(8, ' ')));
                BW.Write(BS);
                BW.Write(ASCIIEncoder.GetBytes(Commodity.PadRight(7, ' ')));
                BW.Write(ASCIIEncoder.GetBytes(ComYM.PadRight(6, ' ')));
                // The custom format rounds the scaled price to a whole number and yields 13
                // characters within range: 12.5 becomes "0000012500000" and -1.5 becomes
                // "-000001500000", the negative section spending one digit on the sign.
                BW.Write(ASCIIEncoder.GetBytes((StrikePri * 1000000).ToString("0000000000000;-000000000000")));
                BW.Write(CP);
                // Written left-justified with spaces, matching the Trim in the constructor; a
                // quantity over four digits is not cut and lengthens the frame.
                BW.Write(ASCIIEncoder.GetBytes(DealQty.ToString().PadRight(4, ' ')));
                BW.Write(ASCIIEncoder.GetBytes((DealPrice * 1000000).ToString("0000000000000;-000000000000")));
                BW.Write(OpenClose);
                BW.Write(DayTrade);
                BW.Write(ASCIIEncoder.GetBytes(Sales.PadRight(5, ' ')));
                BW.Write(ASCIIEncoder.GetBytes(Keyin.PadRight(5, ' ')));
                BW.Write(ASCIIEncoder.GetBytes(OrderDate.PadRight(8, ' ')));
                BW.Write(ASCIIEncoder.GetBytes(OrderTime.PadRight(9, ' ')));
                BW.Write(ASCIIEncoder.GetBytes(OrderNo.PadRight(10, ' ')));
                BW.Write(ASCIIEncoder.GetBytes(DealCnt.PadRight(10, ' ')));
                BW.Write(ASCIIEncoder.GetBytes(SysID.PadRight(3, ' ')));

                BW.Write(ETX);

                rByte = MS.ToArray();
            }
            finally
            {
                BW.Close();
                MS.Close();
            }

            return rByte;
        }
    }
}
