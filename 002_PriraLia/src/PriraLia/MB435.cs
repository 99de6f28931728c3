/*
 * Decodes and re-encodes a type-435 message holding account-level totals and per-symbol balance
 * rows, with every value kept as trimmed text except the counters and each row's single-byte
 * OrderType. The constructor reads a 132-byte header from momBodyStart, then Rows rows of 193
 * bytes each, and records the bytes consumed in length. toBytes writes a framed copy: STX, the
 * type, a fixed-size topic area, the length found by parsing, the same fields padded back to
 * width, then ETX. toLog gives a pipe-separated line for tracing.
 */
using System;
using System.Text;
using VelneNo;
using System.IO;


namespace PriraLia
{
    public class MB435 : MomBase
    {
        public ushort Code { get; set; }
        public ushort Rows { get; set; }
        public ushort Total_cnt  { get; set; }
        public ushort Now_cnt  { get; set; }

        public string BrokerId  { get; set; }
        public string Account  { get; set; }
        public string SubAccount  { get; set; }
        /// <summary>
        /// Account totals are kept as text exactly as received, minus surrounding whitespace; no
        /// numeric conversion is done.
        /// </summary>
        public string AllKeepRate { get; set; }
        public string AllUseCrAmt { get; set; }
        public string AllUserDbAmt { get; set; }
        public string AllCrQty { get; set; }
        public string AllDbQty { get; set; }
        public string AllCrAmt { get; set; }
        public string AllUDbAmt { get; set; }
        public string UserDef { get; set; }


        /// <summary>
        /// Holds exactly Rows entries in wire order; with Rows = 0 it is an empty array, not null,
        /// once the constructor finishes.
        /// </summary>
        public MB435Item[] Items;

        /// <summary>
        /// One 193-byte row: 8 and 6 bytes of text, one OrderType byte, then three 10-byte, seven
        /// 16-byte, one 10-byte, one 16-byte and one 10-byte field.
        /// </summary>
        public class MB435Item
        {
            public string TradeDate { get; set; }
            public string Symbol { get; set; }
            public char OrderType { get; set; }
            public string BalQty { get; set; }
            public string Quote { get; set; }
            public string AvgPrice { get; set; }
            public string CrSelfAmt { get; set; }
            public string CrAmt { get; set; }
            public string DbSelfAmt { get; set; }
            public string DbAmt { get; set; }
            public string CrInt { get; set; }
            public string DbInt { get; set; }
            public string Value { get; set; }
            public string MarginCallPri { get; set; }
            public string MarginCallAmt { get; set; }
            public string KeepRate { get; set; }
        }

        /// <summary>
        /// Only a starting length; the constructor replaces it with the number of body bytes
        /// actually read.
        /// </summary>
        private readonly ushort LEN = 120;
        private readonly ushort DT = 435;
        public MB435(byte[] src)
        {
            //資料長度
            this.dataType = DT;
            this.length = LEN;

            //偏移量
            int offset = momBodyStart;

            // The counters are ushorts read in host byte order, and Rows alone decides how many
            // rows follow.
            Code = BitConverter.ToUInt16(src, offset); offset += 2;
            Rows = BitConverter.ToUInt16(src, offset); offset += 2;
            Total_cnt = BitConverter.ToUInt16(src, offset); offset += 2;
            Now_cnt = BitConverter.ToUInt16(src, offset); offset += 2;

            // The header text fields total 124 bytes (4+7+7, seven totals of 94 bytes, 12 for
            // UserDef), so the rows begin 132 bytes after momBodyStart.
            BrokerId = ASCIIEncoder.GetString(src, offset, 4).Trim(); offset += 4;
            Account = ASCIIEncoder.GetString(src, offset, 7).Trim(); offset += 7;
            SubAccount = ASCIIEncoder.GetString(src, offset, 7).Trim(); offset += 7;

            AllKeepRate = ASCIIEncoder.GetString(src, offset, 10).Trim(); offset += 10;
            AllUseCrAmt = ASCIIEncoder.GetString(src, offset, 16).Trim(); offset += 16;
            AllUserDbAmt = ASCIIEncoder.GetString(src, offset, 16).Trim(); offset += 16;
            AllCrQty = ASCIIEncoder.GetString(src, offset, 10).Trim(); offset += 10;
            AllDbQty = ASCIIEncoder.GetString(src, offset, 10).Trim(); offset += 10;
            AllCrAmt = ASCIIEncoder.GetString(src, offset, 16).Trim(); offset += 16;
            AllUDbAmt = ASCIIEncoder.GetString(src, offset, 16).Trim(); offset += 16;
            UserDef = ASCIIEncoder.GetString(src, offset, 12).Trim(); offset += 12;

            Items = new MB435Item[Rows];

            for (int i = 0; i < Rows; i++)
            {
                Items[i] = new MB435Item();
                // Every text field is trimmed of whitespace at both ends, so padding and any
                // leading blanks in right-aligned numbers are lost.
                Items[i].TradeDate = ASCIIEncoder.GetString(src, offset, 8).Trim(); offset+= 8;
                Items[i].Symbol = ASCIIEncoder.GetString(src, offset, 6).Trim(); offset += 6;
                // A single raw byte cast to char, not passed through the text decoder.
                Items[i].OrderType = (char)src[offset]; offset++;
                Items[i].BalQty = ASCIIEncoder.GetString(src, offset, 10).Trim(); offset += 10;
                Items[i].Quote = ASCIIEncoder.GetString(src, offset, 10).Trim(); offset += 10;
                Items[i].AvgPrice = ASCIIEncoder.GetString(src, offset, 10).Trim(); offset += 10;
                Items[i].CrSelfAmt = ASCIIEncoder.GetString(src, offset, 16).Trim(); offset += 16;
                Items[i].CrAmt = ASCIIEncoder.GetString(src, offset, 16).Trim(); offset += 16;
                Items[i].DbSelfAmt = ASCIIEncoder.GetString(src, offset, 16).Trim(); offset += 16;
                Items[i].DbAmt = ASCIIEncoder.GetString(src, offset, 16).Trim(); offset += 16;
                Items[i].CrInt = ASCIIEncoder.GetString(src, offset, 16).Trim(); offset += 16;
                Items[i].DbInt = ASCIIEncoder.GetString(src, offset, 16).Trim(); offset += 16;
                Items[i].Value = ASCIIEncoder.GetString(src, offset, 16).Trim(); offset += 16;
                Items[i].MarginCallPri = ASCIIEncoder.GetString(src, offset, 10).Trim(); offset += 10;
                Items[i].MarginCallAmt = ASCIIEncoder.GetString(src, offset, 16).Trim(); offset += 16;
                Items[i].KeepRate = ASCIIEncoder.GetString(src, offset, 10).Trim(); offset += 10;
            }
            // Example: Rows = 2 gives 132 + 2*193 = 518. The cast keeps only the low 16 bits, so
            // from Rows = 339 (132 + 193*339 = 65559) the value wraps.
            this.length = (ushort)(offset - momBodyStart);
        }

        public override string toLog()
        {
            StringBuilder sb = new StringBuilder();

            // Total_cnt and Now_cnt are not included in the log line.
            sb.Append(this.dataType).Append('|')
              .Append(Code).Append('|')
              .Append(Rows).Append('|')
              .Append(BrokerId).Append('|')
              .Append(Account).Append('|')
              .Append(SubAccount).Append('|')
              .Append(AllKeepRate).Append('|')
              .Append(AllUseCrAmt).Append('|')
              .Append(AllUserDbAmt).Append('|')
              .Append(AllCrQty).Append('|')
              .Append(AllDbQty).Append('|')
              .Append(AllCrAmt).Append('|')
              .Append(AllUDbAmt).Append('|')
              .Append(UserDef).Append('|');
            for (int i = 0; i < Rows; i++)
            {
                // Reads Items by index up to Rows, so it relies on the constructor having filled
                // the array.
                sb.Append(Items[i].TradeDate).Append('|')
                  .Append(Items[i].Symbol).Append('|')
                  .Append(Items[i].OrderType).Append('|')
                  .Append(Items[i].BalQty).Append('|')
                  .Append(Items[i].Quote).Append('|')
                  .Append(Items[i].AvgPrice).Append('|')
                  .Append(Items[i].CrSelfAmt).Append('|')
                  .Append(Items[i].CrAmt).Append('|')
                  .Append(Items[i].DbSelfAmt).Append('|')
                  .Append(Items[i].DbAmt).Append('|')
                  .Append(Items[i].CrInt).Append('|')
                  .Append(Items[i].DbInt).Append('|')
                  .Append(Items[i].Value).Append('|')
                  .Append(Items[i].MarginCallPri).Append('|')
                  .Append(Items[i].MarginCallAmt).Append('|')
                  .Append(Items[i].KeepRate);
            }

            return sb.ToString();
        }

        public override string ToString()
        {
            return this.toLog();
        }

        public override byte[] toBytes()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            byte[] buff = null;
            try
            {
                // Frame order is STX, the two-byte DT, a topic area of TOPIC_LEN bytes, one zero
                // byte, the two-byte length, then the body and ETX.
                bw.Write(STX);
                bw.Write(BitConverter.GetBytes(DT), 0, 2);
                bw.Write(ASCIIEncoder.GetBytes("SFinancial.Sv"));

                // The topic text is 13 characters, so zero bytes fill positions 13 up to TOPIC_LEN
                // to complete the topic area.
                for (int j = 13; j < TOPIC_LEN; j++) bw.Write((byte)0);

                bw.Write((byte)0);
                // Uses the length recorded while parsing; it matches the bytes written below only
                // if every field still fits its width, since PadRight never shortens a value.
                bw.Write(BitConverter.GetBytes(base.length), 0, 2);
                bw.Write(BitConverter.GetBytes(Code), 0, 2);
                bw.Write(BitConverter.GetBytes(Rows), 0, 2);
                bw.Write(BitConverter.GetBytes(Total_cnt), 0, 2);
                bw.Write(BitConverter.GetBytes(Now_cnt), 0, 2);
                // Header fields are written back in the same order and widths the constructor read
                // them, so trimmed values return to full width with trailing spaces.
                bw.Write(ASCIIEncoder.GetBytes(BrokerId.PadRight(4, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Account.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(SubAccount.PadRight(7, ' ')));

                bw.Write(ASCIIEncoder.GetBytes(AllKeepRate.PadRight(10, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(AllUseCrAmt.PadRight(16, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(AllUserDbAmt.PadRight(16, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(AllCrQty.PadRight(10, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(AllDbQty.PadRight(10, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(AllCrAmt.PadRight(16, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(AllUDbAmt.PadRight(16, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(UserDef.PadRight(12, ' ')));



                // Iterates up to Rows rather than Items.Length; the two agree for an instance
                // built by the constructor.
                for ( int j=0; j< Rows;j++)
                {
                    bw.Write(ASCIIEncoder.GetBytes(Items[j].TradeDate.PadRight(8, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(Items[j].Symbol.PadRight(6, ' ')));
                    // BinaryWriter writes a char through its encoding, UTF-8 by default, which
                    // gives one byte for an ASCII code but more for other characters.
                    bw.Write(Items[j].OrderType);

                    bw.Write(ASCIIEncoder.GetBytes(Items[j].BalQty.PadRight(10, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(Items[j].Quote.PadRight(10, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(Items[j].AvgPrice.PadRight(10, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(Items[j].CrSelfAmt.PadRight(16, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(Items[j].CrAmt.PadRight(16, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(Items[j].DbSelfAmt.PadRight(16, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(Items[j].DbAmt.PadRight(16, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(Items[j].CrInt.PadRight(16, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(Items[j].DbInt.PadRight(16, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(Items[j].Value.PadRight(16, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(Items[j].MarginCallPri.PadRight(10, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(Items[j].MarginCallAmt.PadRight(16, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(Items[j].KeepRate.PadRight(10, ' ')));
                }

                // ETX closes the frame after the last row, or straight after UserDef when Rows is
                // 0.
                bw.Write(ETX);
                // ms.ToArray copies the bytes written so far, so buff stays usable after the
                // stream is closed.
                buff = ms.ToArray();

            }
            finally
            {
                // Closing both in finally releases the writer and stream even when a null field
                // makes a PadRight call throw.
                bw.Close();
                ms.Close();
                bw = null;
                ms = null;
            }
            return buff;
        }
    }
}
