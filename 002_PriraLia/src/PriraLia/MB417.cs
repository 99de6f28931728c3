/*
 * Decodes a paged reply of type 417. It holds a result code, row and page counts, an account key
 * and a caller tag, then Rows fixed-width records of a symbol, its name and 25 quantity fields
 * held as digit text. Only the byte[] constructor fills it, and the setters are private or
 * internal, so other assemblies see it as read-only once built. toLog walks the same Items array
 * to build a pipe-delimited line, which ToString returns.
 */
using System;
using System.Text;

namespace PriraLia
{
    public class MB417 : VelneNo.MomBase
    {
        private readonly ushort LEN = 19 + 50 + 51;
        private readonly ushort DT = 417;

        public ushort Code { get; private set; }
        public ushort Rows { get; private set; }

        public ushort TotalCount { get; private set; }

        public ushort NowCount { get; private set; }

        public string BrokerId { get; private set; }
        public string Account { get; private set; }
        public string SubAccount { get; private set; }

        public string UserDef { get; private set; }

        /// <summary>
        /// One decoded row. Its setters are internal, so only code in this assembly can assign the
        /// fields.
        /// </summary>
        public class MB417Item
        {
            public string Symbol { get; internal set; }
            public string SymbolName { get; internal set; }

            public long NorBalQty { get; internal set; }
            public long NorBuyQty { get; internal set; }

            public long NorBuyQtyMat { get; internal set; }
            public long NorSellQty { get; internal set; }
            public long NorSellQtyMat { get; internal set; }

            public long NorDTBuyBalQty { get; internal set; }
            public long NorDTSellBalQty { get; internal set; }

            public long CrBalQty { get; internal set; }

            public long CrBuyQty { get; internal set; }

            public long CrBuyQtyMat { get; internal set; }
            public long CrSellQty { get; internal set; }
            public long CrSellQtyMat { get; internal set; }
            public long CrLastBalQty { get; internal set; }

            public long DbBalQty { get; internal set; }

            public long DbBuyQty { get; internal set; }

            public long DbBuyQtyMat { get; internal set; }
            public long DbSellQty { get; internal set; }
            public long DbSellQtyMat { get; internal set; }
            public long DbLastBalQty { get; internal set; }

            public long OddBalQty { get; internal set; }
            public long OddBuyQty { get; internal set; }

            public long OddBuyQtyMat { get; internal set; }
            public long OddSellQty { get; internal set; }
            public long OddSellQtyMat { get; internal set; }
            public long OddLastBalQty { get; internal set; }
        }

        public MB417Item[] Items { get; private set; }

        /// <summary>
        /// The header takes 38 bytes after momBodyStart. Each row then takes 205 bytes: 36 for
        /// symbol and name, 7 fields of 7, 12 of 7 and 6 of 6. So row i starts at momBodyStart + 38
        /// + 205 × i, and with Rows = 2 the buffer must reach momBodyStart + 448.
        /// </summary>
        public MB417(byte[] src)
        {

            this.dataType = DT;
            this.length = LEN;

            int index = momBodyStart;
            this.Code = BitConverter.ToUInt16(src, index); index += 2;
            this.Rows = BitConverter.ToUInt16(src, index); index += 2;

            this.TotalCount = BitConverter.ToUInt16(src, index); index += 2;
            this.NowCount = BitConverter.ToUInt16(src, index); index += 2;

            this.BrokerId = ASCIIEncoder.GetString(src, index, 4).Trim(); index += 4;
            this.Account = ASCIIEncoder.GetString(src, index, 7).Trim(); index += 7;

            this.SubAccount = ASCIIEncoder.GetString(src, index, 7).Trim(); index += 7;
            this.UserDef = ASCIIEncoder.GetString(src, index, 12).Trim(); index += 12;


            // Rows alone sizes the array and drives the loop, while TotalCount and NowCount are
            // only stored. A Rows of zero gives an empty array and no row reads.
            this.Items = new MB417Item[Rows];
            for (int i = 0; i < Rows; i++)
            {
                this.Items[i] = new MB417Item();

                Items[i].Symbol = ASCIIEncoder.GetString(src, index, 6).Trim(); index += 6;
                // The name is a 30-byte UTF-8 span, not 30 characters. A name with multi-byte
                // characters therefore holds fewer than 30 characters, but the cursor always moves
                // 30 bytes.
                Items[i].SymbolName = Encoding.UTF8.GetString(src, index, 30).Trim(); index += 30;

                // Each quantity is space-padded digit text: Trim removes the spaces and long.Parse
                // converts, so "   1200" gives 1200. A field that is all blanks or not numeric
                // throws FormatException and aborts the whole constructor.
                Items[i].NorBalQty = long.Parse(ASCIIEncoder.GetString(src, index, 7).Trim()); index += 7;
                Items[i].NorBuyQty = long.Parse(ASCIIEncoder.GetString(src, index, 7).Trim()); index += 7;

                Items[i].NorBuyQtyMat = long.Parse(ASCIIEncoder.GetString(src, index, 7).Trim()); index += 7;
                Items[i].NorSellQty = long.Parse(ASCIIEncoder.GetString(src, index, 7).Trim()); index += 7;
                Items[i].NorSellQtyMat = long.Parse(ASCIIEncoder.GetString(src, index, 7).Trim()); index += 7;

                Items[i].NorDTBuyBalQty = long.Parse(ASCIIEncoder.GetString(src, index, 7).Trim()); index += 7;
                Items[i].NorDTSellBalQty = long.Parse(ASCIIEncoder.GetString(src, index, 7).Trim()); index += 7;

                Items[i].CrBalQty = long.Parse(ASCIIEncoder.GetString(src, index, 7).Trim()); index += 7;

                Items[i].CrBuyQty = long.Parse(ASCIIEncoder.GetString(src, index, 7).Trim()); index += 7;

                Items[i].CrBuyQtyMat = long.Parse(ASCIIEncoder.GetString(src, index, 7).Trim()); index += 7;
                Items[i].CrSellQty = long.Parse(ASCIIEncoder.GetString(src, index, 7).Trim()); index += 7;
                Items[i].CrSellQtyMat = long.Parse(ASCIIEncoder.GetString(src, index, 7).Trim()); index += 7;
                Items[i].CrLastBalQty = long.Parse(ASCIIEncoder.GetString(src, index, 7).Trim()); index += 7;

                Items[i].DbBalQty = long.Parse(ASCIIEncoder.GetString(src, index, 7).Trim()); index += 7;

                Items[i].DbBuyQty = long.Parse(ASCIIEncoder.GetString(src, index, 7).Trim()); index += 7;

                Items[i].DbBuyQtyMat = long.Parse(ASCIIEncoder.GetString(src, index, 7).Trim()); index += 7;
                Items[i].DbSellQty = long.Parse(ASCIIEncoder.GetString(src, index, 7).Trim()); index += 7;
                Items[i].DbSellQtyMat = long.Parse(ASCIIEncoder.GetString(src, index, 7).Trim()); index += 7;
                Items[i].DbLastBalQty = long.Parse(ASCIIEncoder.GetString(src, index, 7).Trim()); index += 7;

                // The odd-lot group switches to 6-byte fields. Reading these as 7 would misalign
                // every later field and row.
                Items[i].OddBalQty = long.Parse(ASCIIEncoder.GetString(src, index, 6).Trim()); index += 6;
                Items[i].OddBuyQty = long.Parse(ASCIIEncoder.GetString(src, index, 6).Trim()); index += 6;

                Items[i].OddBuyQtyMat = long.Parse(ASCIIEncoder.GetString(src, index, 6).Trim()); index += 6;
                Items[i].OddSellQty = long.Parse(ASCIIEncoder.GetString(src, index, 6).Trim()); index += 6;
                Items[i].OddSellQtyMat = long.Parse(ASCIIEncoder.GetString(src, index, 6).Trim()); index += 6;
                Items[i].OddLastBalQty = long.Parse(ASCIIEncoder.GetString(src, index, 6).Trim()); index += 6;


            }
        }

        /// <summary>
        /// Each header field and each row field is followed by '|', so the line always ends in one
        /// extra '|' that the Remove call drops. With Rows = 0 that removes the separator after
        /// UserDef.
        /// </summary>
        public override string toLog()
        {
            StringBuilder sbLog = new StringBuilder();

            sbLog.Append(dataType).Append('|').Append(Code).Append('|').Append(Rows).Append('|')
                 .Append(TotalCount).Append('|').Append(NowCount).Append('|')
                 .Append(BrokerId).Append('|').Append(Account).Append('|')
                 .Append(SubAccount).Append('|').Append(UserDef).Append('|');

            // Loops over Rows rather than Items.Length; the two are equal because the constructor
            // sized Items from Rows.
            for (int i = 0; i < Rows; i++)
            {
                sbLog.Append(Items[i].Symbol).Append('|').Append(Items[i].SymbolName).Append('|')
                     .Append(Items[i].NorBalQty).Append('|').Append(Items[i].NorBuyQty).Append('|')
                     .Append(Items[i].NorBuyQtyMat).Append('|').Append(Items[i].NorSellQty).Append('|').Append(Items[i].NorSellQtyMat).Append('|')
                     .Append(Items[i].NorDTBuyBalQty).Append('|').Append(Items[i].NorDTSellBalQty).Append('|')
                     .Append(Items[i].CrBalQty).Append('|')
                     .Append(Items[i].CrBuyQty).Append('|')
                     .Append(Items[i].CrBuyQtyMat).Append('|').Append(Items[i].CrSellQty).Append('|').Append(Items[i].CrSellQtyMat).Append('|').Append(Items[i].CrLastBalQty).Append('|')
                     .Append(Items[i].DbBalQty).Append('|')
                     .Append(Items[i].DbBuyQty).Append('|')
                     .Append(Items[i].DbBuyQtyMat).Append('|').Append(Items[i].DbSellQty).Append('|').Append(Items[i].DbSellQtyMat).Append('|').Append(Items[i].DbLastBalQty).Append('|')
                     .Append(Items[i].OddBalQty).Append('|')
                     .Append(Items[i].OddBuyQty).Append('|')
                     .Append(Items[i].OddBuyQtyMat).Append('|').Append(Items[i].OddSellQty).Append('|').Append(Items[i].OddSellQtyMat).Append('|').Append(Items[i].OddLastBalQty).Append('|');
            }
            sbLog.Remove(sbLog.Length - 1, 1);//去掉最後一個'|'

            return sbLog.ToString();
        }

        public override string ToString()
        {
            return toLog();
        }

    }
}
