/*
 * Decodes a reply body of a 95-byte header followed by Rows items of 180 bytes each, and renders
 * it as a pipe-separated line. The header holds counters, account identifiers and six totals. A
 * single index moves through src from momBodyStart, so the order and width of every read must
 * match the sender; one wrong width corrupts everything after it. Every value is kept as text, and
 * there is no numeric parsing that could throw. SymbolName is decoded as UTF-8, and each item's
 * OrderType is not trimmed.
 */
namespace PriraLia
{
    using VelneNo;
    using System;
    using System.Text;

    public class MB427 : MomBase
    {
        public ushort Code;
        private readonly ushort DT = 427;
        private readonly ushort LEN = 120;
        public String Account;
        public String AllAmt;
        public String AllCdAmt;
        public String AllIin;
        public String AllPROLOS;
        public String AllRatio;
        public String AllValue;
        public String BrokerId;
        /// <summary>
        /// Created with Rows entries. toLog loops to Rows, so the array must stay at least that
        /// long.
        /// </summary>
        public MB427Item[] Items;
        public ushort NowCount;
        public String SubAccount;
        public ushort Rows;
        public ushort TotalCount;
        public string UserDef;

        public MB427(byte[] src)
        {
          base.dataType = this.DT;
          base.length = this.LEN;
          int index = momBodyStart;
          // BitConverter uses host byte order, which has to match the order the sender wrote the
          // counters in.
          this.Code = BitConverter.ToUInt16(src, index);
          index += 2;
          this.Rows = BitConverter.ToUInt16(src, index);
          index += 2;
          this.TotalCount = BitConverter.ToUInt16(src, index);
          index += 2;
          this.NowCount = BitConverter.ToUInt16(src, index);
          index += 2;
          this.BrokerId = ASCIIEncoder.GetString(src, index, 4).Trim();
          index += 4;
          this.Account = ASCIIEncoder.GetString(src, index, 7).Trim();
          index += 7;
          this.SubAccount = ASCIIEncoder.GetString(src, index, 7).Trim();
          index += 7;
          this.AllValue = ASCIIEncoder.GetString(src, index, 10).Trim();
          index += 10;
          this.AllAmt = ASCIIEncoder.GetString(src, index, 10).Trim();
          index += 10;
          this.AllPROLOS = ASCIIEncoder.GetString(src, index, 10).Trim();
          index += 10;
          this.AllCdAmt = ASCIIEncoder.GetString(src, index, 10).Trim();
          index += 10;
          this.AllIin = ASCIIEncoder.GetString(src, index, 10).Trim();
          index += 10;
          // AllRatio is 7 bytes wide, unlike the five 10-byte totals before it. UserDef and the
          // items start only after it.
          this.AllRatio = ASCIIEncoder.GetString(src, index, 7).Trim();
          index += 7;
          this.UserDef = ASCIIEncoder.GetString(src, index, 12).Trim();
          index += 12;
          // With Rows = 2 the items take 360 bytes, so src must reach 95 + 360 = 455 bytes past
          // momBodyStart. Rows = 0 leaves Items empty.
          this.Items = new MB427Item[this.Rows];
          for (int i = 0; i < this.Rows; i++)
          {
            this.Items[i] = new MB427Item();
            this.Items[i].Symbol = ASCIIEncoder.GetString(src, index, 6).Trim();
            index += 6;
            // Fixed 30-byte slot decoded as UTF-8. A character split at the slot's end becomes
            // U+FFFD, and Trim leaves any NUL padding in place.
            this.Items[i].SymbolName = Encoding.UTF8.GetString(src, index, 30).Trim();
            index += 30;
            this.Items[i].TradeDate = ASCIIEncoder.GetString(src, index, 8).Trim();
            index += 8;
            // Left untrimmed, so both characters, including any padding space, are kept and
            // printed by toLog exactly as received.
            this.Items[i].OrderType = ASCIIEncoder.GetString(src, index, 2);
            index += 2;
            this.Items[i].DealPrice = ASCIIEncoder.GetString(src, index, 10).Trim();
            index += 10;
            this.Items[i].YQty = ASCIIEncoder.GetString(src, index, 10).Trim();
            index += 10;
            this.Items[i].TQty = ASCIIEncoder.GetString(src, index, 10).Trim();
            index += 10;
            this.Items[i].AQTY = ASCIIEncoder.GetString(src, index, 10).Trim();
            index += 10;
            this.Items[i].MKTPrice = ASCIIEncoder.GetString(src, index, 10).Trim();
            index += 10;
            this.Items[i].Value = ASCIIEncoder.GetString(src, index, 10).Trim();
            index += 10;
            // Cost is 6 bytes, narrower than the 10-byte fields around it. Any change in width
            // shifts PROLOS and the rest of the item.
            this.Items[i].Cost = ASCIIEncoder.GetString(src, index, 6).Trim();
            index += 6;
            this.Items[i].PROLOS = ASCIIEncoder.GetString(src, index, 10).Trim();
            index += 10;
            this.Items[i].PRatio = ASCIIEncoder.GetString(src, index, 7).Trim();
            index += 7;
            this.Items[i].SelfAmt = ASCIIEncoder.GetString(src, index, 10).Trim();
            index += 10;
            this.Items[i].CdAmt = ASCIIEncoder.GetString(src, index, 10).Trim();
            index += 10;
            this.Items[i].CdInt = ASCIIEncoder.GetString(src, index, 6).Trim();
            index += 6;
            this.Items[i].DnAmt = ASCIIEncoder.GetString(src, index, 10).Trim();
            index += 10;
            this.Items[i].OrderNo = ASCIIEncoder.GetString(src, index, 5).Trim();
            index += 5;
            // PSeq is the last 10 bytes of the item, leaving index at the start of the next item.
            this.Items[i].PSeq = ASCIIEncoder.GetString(src, index, 10).Trim();
            index += 10;
          }
        }

        public override string toLog()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(base.dataType).Append('|');
            builder.Append(this.Code).Append('|');
            builder.Append(this.Rows).Append('|');
            builder.Append(this.TotalCount).Append('|');
            builder.Append(this.NowCount).Append('|');
            builder.Append(this.BrokerId).Append('|');
            builder.Append(this.Account).Append('|');
            builder.Append(this.SubAccount).Append('|');
            builder.Append(this.AllValue).Append('|');
            builder.Append(this.AllAmt).Append('|');
            builder.Append(this.AllPROLOS).Append('|');
            builder.Append(this.AllCdAmt).Append('|');
            builder.Append(this.AllIin).Append('|');
            builder.Append(this.AllRatio).Append('|');
            builder.Append(this.UserDef).Append('|');
            for (int i = 0; i < this.Rows; i++)
            {
                builder.Append(this.Items[i].Symbol).Append('|');
                builder.Append(this.Items[i].SymbolName).Append('|');
                builder.Append(this.Items[i].TradeDate).Append('|');
                builder.Append(this.Items[i].OrderType).Append('|');
                builder.Append(this.Items[i].DealPrice).Append('|');
                builder.Append(this.Items[i].YQty).Append('|');
                builder.Append(this.Items[i].TQty).Append('|');
                builder.Append(this.Items[i].AQTY).Append('|');
                builder.Append(this.Items[i].MKTPrice).Append('|');
                builder.Append(this.Items[i].Value).Append('|');
                builder.Append(this.Items[i].Cost).Append('|');
                builder.Append(this.Items[i].PROLOS).Append('|');
                builder.Append(this.Items[i].PRatio).Append('|');
                builder.Append(this.Items[i].SelfAmt).Append('|');
                builder.Append(this.Items[i].CdAmt).Append('|');
                builder.Append(this.Items[i].CdInt).Append('|');
                builder.Append(this.Items[i].DnAmt).Append('|');
                builder.Append(this.Items[i].OrderNo).Append('|');
                builder.Append(this.Items[i].PSeq).Append('|');
            }
            // A '|' always follows UserDef, so removing the last character drops only the trailing
            // separator.
            builder.Remove(builder.Length - 1, 1);
            return builder.ToString();
        }

        public override string ToString()
        {
            return this.toLog();
        }

        /// <summary>
        /// One item's fields. All are strings, with OrderType the only one not trimmed.
        /// </summary>
        public class MB427Item
        {
            public String Cost;
            public String AQTY;
            public String CdAmt;
            public String CdInt;
            public String DealPrice;
            public String DnAmt;
            public String MKTPrice;
            public String OrderNo;
            public String OrderType;
            public String PRatio;
            public String PROLOS;
            public String PSeq;
            public String SelfAmt;
            public String Symbol;
            public String SymbolName;
            public String TQty;
            public string TradeDate;
            public String YQty;
            public String Value;
        }
    }
}
