/*
 * Parses and reserializes a 140-byte report message of type 208 made of 22 fixed-width fields. The
 * byte[] constructor reads the fields from momBodyStart and trims whitespace. toBytes writes the
 * frame: STX, the type code, the topic "FReport.Sv" zero-padded to TOPIC_LEN, one zero byte, the
 * length, the same fields space-padded, and ETX. toLog lists the fields in that same order,
 * separated by '|'.
 */
using System;
using System.IO;
using System.Runtime;
using System.Text;
using VelneNo;

namespace PriraLia
{
    public class MB208 : MomBase
    {
        /// <summary>
        /// 140 = 12+1+5+3+7+7+8+9+10+1+20+1+1+1+8+1+10+5+5+5+10+10, the body widths. toBytes writes
        /// this value as the length field.
        /// </summary>
        private readonly ushort LEN = 140;
        private readonly ushort DT = 208;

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
        /// src needs at least momBodyStart + 140 bytes; the last read starts 10 bytes before that,
        /// at DealPrice2. Trim() removes spaces but leaves NUL bytes in the values.
        /// </summary>
        public MB208(byte[] src)
        {
            dataType = DT;
            length = LEN;

            int p = momBodyStart;
            UserDef = ASCIIEncoder.GetString(src, p, 12).Trim(); p += 12;
            FCode = (char)src[p]; p++;
            OrderNo = ASCIIEncoder.GetString(src, p, 5).Trim(); p += 5;
            BranchID = ASCIIEncoder.GetString(src, p, 3).Trim(); p += 3;
            ActNo = ASCIIEncoder.GetString(src, p, 7).Trim(); p += 7;
            SubActNo = ASCIIEncoder.GetString(src, p, 7).Trim(); p += 7;
            OrdSeqNo = ASCIIEncoder.GetString(src, p, 8).Trim(); p += 8;
            // MTime is 9 characters wide while TDate is 8, so the two widths differ.
            MTime = ASCIIEncoder.GetString(src, p, 9).Trim(); p += 9;
            MarketNo = ASCIIEncoder.GetString(src, p, 10).Trim(); p += 10;
            Omkt = (char)src[p]; p++;
            Symbol = ASCIIEncoder.GetString(src, p, 20).Trim(); p += 20;
            BScode = (char)src[p]; p++;
            TimeInForce = (char)src[p]; p++;
            Offset = (char)src[p]; p++;
            TDate = ASCIIEncoder.GetString(src, p, 8).Trim(); p += 8;
            Cmbf = (char)src[p]; p++;
            DealPrice = ASCIIEncoder.GetString(src, p, 10).Trim(); p += 10;
            DealQty = ASCIIEncoder.GetString(src, p, 5).Trim(); p += 5;
            CumQty = ASCIIEncoder.GetString(src, p, 5).Trim(); p += 5;
            LeaveQty = ASCIIEncoder.GetString(src, p, 5).Trim(); p += 5;
            DealPrice1 = ASCIIEncoder.GetString(src, p, 10).Trim(); p += 10;
            DealPrice2 = ASCIIEncoder.GetString(src, p, 10).Trim();
        }

        public override string toLog()
        {
            StringBuilder strMessage = new StringBuilder();
            // The line starts with dataType, so a parsed report logs as "208|" followed by
            // UserDef.
            strMessage.Append(dataType).Append('|');
            strMessage.Append(UserDef).Append('|');
            strMessage.Append(FCode).Append('|');
            strMessage.Append(OrderNo).Append('|');
            strMessage.Append(BranchID).Append('|');
            strMessage.Append(ActNo).Append('|');
            strMessage.Append(SubActNo).Append('|');
            strMessage.Append(OrdSeqNo).Append('|');
            strMessage.Append(MTime).Append('|');
            strMessage.Append(MarketNo).Append('|');
            strMessage.Append(Omkt).Append('|');
            strMessage.Append(Symbol).Append('|');
            strMessage.Append(BScode).Append('|');
            strMessage.Append(TimeInForce).Append('|');
            strMessage.Append(Offset).Append('|');
            strMessage.Append(TDate).Append('|');
            strMessage.Append(Cmbf).Append('|');
            strMessage.Append(DealPrice).Append('|');
            strMessage.Append(DealQty).Append('|');
            strMessage.Append(CumQty).Append('|');
            strMessage.Append(LeaveQty).Append('|');
            strMessage.Append(DealPrice1).Append('|');
            strMessage.Append(DealPrice2);

            return strMessage.ToString();
        }
        public override string ToString()
        {
            return toLog();
        }

        public override byte[] toBytes()
        {
            // Unlike the constructor, this writes its own header before the body. The type code
            // comes from the DT constant, not from dataType.
            MemoryStream m = new MemoryStream();
            BinaryWriter w = new BinaryWriter(m);
            byte[] result = null;

            try
            {
                w.Write(STX);
                w.Write(BitConverter.GetBytes(DT), 0, 2);
                // The topic is 10 ASCII bytes. The loop adds zeros from index 10 up to TOPIC_LEN,
                // so the topic field takes TOPIC_LEN bytes when TOPIC_LEN is at least 10.
                // Otherwise the loop adds nothing.
                w.Write(ASCIIEncoder.GetBytes("FReport.Sv"));

                for (int i = 10; i < TOPIC_LEN; i++)
                    w.Write((byte)0);

                w.Write((byte)0);
                // length is the inherited field set to 140 in the constructor, written as 2 bytes
                // in host byte order.
                w.Write(BitConverter.GetBytes(length), 0, 2);
                // Every string must be non-null and fit its width: PadRight throws on null and
                // never truncates. For example, OrderNo "123" becomes "123  ", but a 6-character
                // value shifts every later field by one byte.
                w.Write(ASCIIEncoder.GetBytes(UserDef.PadRight(12, ' ')));
                // Char fields go through BinaryWriter's default UTF-8 encoding and take one byte
                // only for ASCII characters.
                w.Write(FCode);
                w.Write(ASCIIEncoder.GetBytes(OrderNo.PadRight(5, ' ')));
                w.Write(ASCIIEncoder.GetBytes(BranchID.PadRight(3, ' ')));
                w.Write(ASCIIEncoder.GetBytes(ActNo.PadRight(7, ' ')));
                w.Write(ASCIIEncoder.GetBytes(SubActNo.PadRight(7, ' ')));
                w.Write(ASCIIEncoder.GetBytes(OrdSeqNo.PadRight(8, ' ')));
                w.Write(ASCIIEncoder.GetBytes(MTime.PadRight(9, ' ')));
                w.Write(ASCIIEncoder.GetBytes(MarketNo.PadRight(10, ' ')));
                w.Write(Omkt);
                w.Write(ASCIIEncoder.GetBytes(Symbol.PadRight(20, ' ')));
                w.Write(BScode);
                w.Write(TimeInForce);
                w.Write(Offset);
                w.Write(ASCIIEncoder.GetBytes(TDate.PadRight(8, ' ')));
                w.Write(Cmbf);
                w.Write(ASCIIEncoder.GetBytes(DealPrice.PadRight(10, ' ')));
                w.Write(ASCIIEncoder.GetBytes(DealQty.PadRight(5, ' ')));
                w.Write(ASCIIEncoder.GetBytes(CumQty.PadRight(5, ' ')));
                w.Write(ASCIIEncoder.GetBytes(LeaveQty.PadRight(5, ' ')));
                w.Write(ASCIIEncoder.GetBytes(DealPrice1.PadRight(10, ' ')));
                w.Write(ASCIIEncoder.GetBytes(DealPrice2.PadRight(10, ' ')));
                w.Write(ETX);

                // Copied before the finally block closes the stream, so the bytes stay valid.
                result = m.ToArray();
            }
            finally
            {
                w.Close();
                m.Close();

                w = null;
                m = null;
            }

            return result;
        }
    }
}
