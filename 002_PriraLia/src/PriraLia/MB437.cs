/*
 * Parses a per-user risk result response made of a header and Rows item records, renders it for
 * logging, and can write the whole message back out as a framed byte array. The constructor reads
 * from momBodyStart, sizes Items from Rows and fills each item in turn, then sets length to the
 * body bytes consumed. toBytes relies on that length and on Items holding Rows entries. It
 * rebuilds the frame with STX, the type and a zero-padded topic ahead of the body, and ETX after
 * it.
 */
using System;
using System.IO;
using System.Text;
using VelneNo;

namespace PriraLia
{
    /// <summary>
    /// RESPONSE 37- 高張風險控管SERVER功能
    /// 客戶風險控管依User_no顯示結果查詢
    /// </summary>
    public class MB437 : MomBase
    {
        private readonly UInt16 LEN = 120;
        private readonly UInt16 DT = 437;
        public MB437(byte[] src)
        {
            dataType = DT;
            length = LEN;
            int p = momBodyStart;
            Code = BitConverter.ToUInt16(src, p);
            p += 2;
            Rows = BitConverter.ToUInt16(src, p);
            p += 2;
            Total_cnt = BitConverter.ToUInt16(src, p);
            p += 2;
            Now_cnt = BitConverter.ToUInt16(src, p);
            p += 2;
            ModifyDate = ASCIIEncoder.GetString(src, p, 8).Trim();
            p += 8;
            UserDef = ASCIIEncoder.GetString(src, p, 12).Trim();
            p += 12;
            // Items has exactly Rows slots; Rows = 0 gives an empty array.
            Items = new MB437Item[Rows];

            for (int i = 0; i < Rows; i++)
            {
                this.Items[i] = new MB437Item();
                Items[i].Symbol = ASCIIEncoder.GetString(src, p, 6).Trim();
                p += 6;
                // SymbolName is decoded as UTF-8 from a fixed 30-byte slot.
                Items[i].SymbolName = UTF8Encoder.GetString(src, p, 30).Trim();
                p += 30;
                Items[i].SingleWarn = ASCIIEncoder.GetString(src, p, 13).Trim();
                p += 13;
                Items[i].MultWarn = ASCIIEncoder.GetString(src, p, 13).Trim();
                p += 13;
            }
            // Body size is 28 header bytes plus 62 per item, so Rows = 2 gives 152.
            length = (UInt16)(p - momBodyStart);
        }
        public UInt16 Code { get; set; }

        public UInt16 Rows { get; set; }

        public UInt16 Total_cnt { get; set; }

        public UInt16 Now_cnt { get; set; }

        public string ModifyDate { get; set; }
        public string UserDef { get; set; }

        public MB437Item[] Items;

        /// <summary>
        /// Every value, including each item field, is followed by '|', and the trailing separator
        /// is kept.
        /// </summary>
        public override string toLog()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(this.dataType).Append('|')
                .Append(this.Code).Append('|')
                .Append(this.Rows).Append('|')
                .Append(this.Total_cnt).Append('|')
                .Append(this.Now_cnt).Append('|')
                .Append(this.ModifyDate).Append('|')
                .Append(this.UserDef).Append('|');
            for (int i = 0; i < this.Rows; i++)
            {
                sb.Append(this.Items[i].Symbol).Append('|')
            .Append(this.Items[i].SymbolName).Append('|')
            .Append(this.Items[i].SingleWarn).Append('|')
            .Append(this.Items[i].MultWarn).Append('|');
            }
            return sb.ToString();
        }

        public override string ToString()
        {
            return toLog();
        }

        public override byte[] toBytes()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            byte[] bytes = null;
            try
            {
                // Unlike the body-only writers, this writes the full frame, starting with the STX
                // marker.
                bw.Write(STX);
                bw.Write(BitConverter.GetBytes(this.DT), 0, 2);
                // The 13-character topic is written and then zero-filled up to TOPIC_LEN, which is
                // why the padding loop starts at 13.
                bw.Write(ASCIIEncoder.GetBytes("SFinancial.Sv"));
                for (int i = 13; i < TOPIC_LEN; i++)
                    bw.Write((byte)0);
                // One more zero byte follows the padded topic, before the length field.
                bw.Write((byte)0);
                // Writes the body length computed at parse time.
                bw.Write(BitConverter.GetBytes(length), 0, 2);
                bw.Write(BitConverter.GetBytes(this.Code), 0, 2);
                bw.Write(BitConverter.GetBytes(this.Rows), 0, 2);
                bw.Write(BitConverter.GetBytes(this.Total_cnt), 0, 2);
                bw.Write(BitConverter.GetBytes(this.Now_cnt), 0, 2);
                bw.Write(ASCIIEncoder.GetBytes(this.ModifyDate.PadRight(8, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(this.UserDef.PadRight(12, ' ')));
                for (int i = 0; i < this.Rows; i++)
                {
                    bw.Write(ASCIIEncoder.GetBytes(this.Items[i].Symbol.PadRight(6, ' ')));
                    // Padding to 30 characters guarantees at least 30 encoded bytes, and writing
                    // exactly 30 keeps the slot fixed; any bytes beyond that point are cut off.
                    bw.Write(UTF8Encoder.GetBytes(this.Items[i].SymbolName.PadRight(30, ' ')), 0, 30);
                    bw.Write(ASCIIEncoder.GetBytes(this.Items[i].SingleWarn.PadRight(13, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(this.Items[i].MultWarn.PadRight(13, ' ')));
                }
                // Closes the frame with the ETX marker after the last item.
                bw.Write(ETX);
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

        /// <summary>
        /// One item record of four text fields, 6, 30, 13 and 13 bytes wide on the wire.
        /// </summary>
        public class MB437Item
        {
            public string Symbol { get; set; }

            public string SymbolName { get; set; }

            public string SingleWarn { get; set; }

            public string MultWarn { get; set; }
        }
    }
}
