/*
 * Parses and reserializes a 140-byte report message of type 212 with 22 fixed-width fields. Its
 * layout matches the type 208 report field for field; only the type code differs. The byte[]
 * constructor reads the body from momBodyStart and trims whitespace. toBytes wraps the same fields
 * in STX, type code, zero-padded "FReport.Sv" topic, a zero byte and length, then ETX. toLog lists
 * them '|'-separated.
 */
using System;
using System.IO;
using System.Text;
using VelneNo;

namespace PriraLia
{
    public class MB212 : MomBase
    {
        /// <summary>
        /// 140 is the sum of the body widths read below, from UserDef's 12 bytes to DealPrice2's
        /// 10. toBytes writes it as the length field.
        /// </summary>
        private readonly ushort LEN = 140;
        private readonly ushort DT = 212;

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
        /// src must hold at least momBodyStart + 140 bytes, or a read near the end throws. Trim()
        /// strips surrounding spaces but not NUL bytes, and the cursor is not advanced after the
        /// last field.
        /// </summary>
        public MB212(byte[] src)
        {
            dataType = DT;
            length = LEN;

            int pos = momBodyStart;
            UserDef = ASCIIEncoder.GetString(src, pos, 12).Trim(); pos += 12;
            // Single bytes are cast to char as-is, so 0x42 is read as 'B'.
            FCode = (char)src[pos]; pos++;
            OrderNo = ASCIIEncoder.GetString(src, pos, 5).Trim(); pos += 5;
            BranchID = ASCIIEncoder.GetString(src, pos, 3).Trim(); pos += 3;
            ActNo = ASCIIEncoder.GetString(src, pos, 7).Trim(); pos += 7;
            SubActNo = ASCIIEncoder.GetString(src, pos, 7).Trim(); pos += 7;
            OrdSeqNo = ASCIIEncoder.GetString(src, pos, 8).Trim(); pos += 8;
            MTime = ASCIIEncoder.GetString(src, pos, 9).Trim(); pos += 9;
            MarketNo = ASCIIEncoder.GetString(src, pos, 10).Trim(); pos += 10;
            Omkt = (char)src[pos]; pos++;
            Symbol = ASCIIEncoder.GetString(src, pos, 20).Trim(); pos += 20;
            BScode = (char)src[pos]; pos++;
            TimeInForce = (char)src[pos]; pos++;
            Offset = (char)src[pos]; pos++;
            TDate = ASCIIEncoder.GetString(src, pos, 8).Trim(); pos += 8;
            Cmbf = (char)src[pos]; pos++;
            DealPrice = ASCIIEncoder.GetString(src, pos, 10).Trim(); pos += 10;
            DealQty = ASCIIEncoder.GetString(src, pos, 5).Trim(); pos += 5;
            CumQty = ASCIIEncoder.GetString(src, pos, 5).Trim(); pos += 5;
            LeaveQty = ASCIIEncoder.GetString(src, pos, 5).Trim(); pos += 5;
            DealPrice1 = ASCIIEncoder.GetString(src, pos, 10).Trim(); pos += 10;
            DealPrice2 = ASCIIEncoder.GetString(src, pos, 10).Trim();
        }

        public override string toLog()
        {
            StringBuilder sb = new StringBuilder();
            // Values are joined by '|' in wire order after dataType, so a parsed report starts
            // with "212|".
            sb.Append(dataType).Append('|')
              .Append(UserDef).Append('|')
              .Append(FCode).Append('|')
              .Append(OrderNo).Append('|')
              .Append(BranchID).Append('|')
              .Append(ActNo).Append('|')
              .Append(SubActNo).Append('|')
              .Append(OrdSeqNo).Append('|')
              .Append(MTime).Append('|')
              .Append(MarketNo).Append('|')
              .Append(Omkt).Append('|')
              .Append(Symbol).Append('|')
              .Append(BScode).Append('|')
              .Append(TimeInForce).Append('|')
              .Append(Offset).Append('|')
              .Append(TDate).Append('|')
              .Append(Cmbf).Append('|')
              .Append(DealPrice).Append('|')
              .Append(DealQty).Append('|')
              .Append(CumQty).Append('|')
              .Append(LeaveQty).Append('|')
              .Append(DealPrice1).Append('|')
              .Append(DealPrice2);

            return sb.ToString();
        }
        public override string ToString()
        {
            return toLog();
        }

        public override byte[] toBytes()
        {
            // The header written here is built in this method; the type code comes from DT rather
            // than from dataType.
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            byte[] packet = null;

            try
            {
                writer.Write(STX);
                writer.Write(BitConverter.GetBytes(DT), 0, 2);
                // "FReport.Sv" fills 10 topic bytes, and the loop pads with zeros up to TOPIC_LEN.
                // If TOPIC_LEN were below 10, no padding would be added.
                writer.Write(ASCIIEncoder.GetBytes("FReport.Sv"));

                for (int idx = 10; idx < TOPIC_LEN; idx++)
                    writer.Write((byte)0);

                // A single zero byte separates the topic field from the 2-byte length.
                writer.Write((byte)0);
                // length holds 140 from the constructor and is written in host byte order.
                writer.Write(BitConverter.GetBytes(length), 0, 2);
                // Strings are space-padded but never cut. A null value throws in PadRight, and one
                // longer than its width pushes every following field along. For example, Symbol of
                // 21 characters shifts BScode by one byte.
                writer.Write(ASCIIEncoder.GetBytes(UserDef.PadRight(12, ' ')));
                // BinaryWriter writes a char with its default UTF-8 encoding, so these fields stay
                // one byte only for ASCII values.
                writer.Write(FCode);
                writer.Write(ASCIIEncoder.GetBytes(OrderNo.PadRight(5, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(BranchID.PadRight(3, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(ActNo.PadRight(7, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(SubActNo.PadRight(7, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(OrdSeqNo.PadRight(8, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(MTime.PadRight(9, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(MarketNo.PadRight(10, ' ')));
                writer.Write(Omkt);
                writer.Write(ASCIIEncoder.GetBytes(Symbol.PadRight(20, ' ')));
                writer.Write(BScode);
                writer.Write(TimeInForce);
                writer.Write(Offset);
                writer.Write(ASCIIEncoder.GetBytes(TDate.PadRight(8, ' ')));
                writer.Write(Cmbf);
                writer.Write(ASCIIEncoder.GetBytes(DealPrice.PadRight(10, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(DealQty.PadRight(5, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(CumQty.PadRight(5, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(LeaveQty.PadRight(5, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(DealPrice1.PadRight(10, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(DealPrice2.PadRight(10, ' ')));
                writer.Write(ETX);

                // Read before the finally block closes writer and stream; ToArray returns a copy,
                // so the returned packet outlives them.
                packet = stream.ToArray();
            }
            finally
            {
                writer.Close();
                stream.Close();
            }

            return packet;
        }
    }
}
