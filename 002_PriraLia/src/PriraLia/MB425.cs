/*
 * Decodes a reply body of a 75-byte header followed by Rows items of 120 bytes each, and formats
 * it as a pipe-separated line. One index walks src from momBodyStart, so every width below must
 * match the sender exactly. Most text fields go through ASCIIEncoder, but each item's SymbolName
 * is decoded as UTF-8 from a fixed 30-byte slot. All amounts and ratios are kept as trimmed text,
 * so no numeric field can make the parse throw.
 */
namespace PriraLia
{
    using VelneNo;
    using System;
    using System.Text;

    public class MB425 : MomBase
    {
        public String Account;
        public String BrokerId;
        public ushort Code;
        private readonly ushort DT = 425;
        private readonly ushort LEN = 120;
        /// <summary>
        /// Sized to Rows by the constructor, and toLog indexes it up to Rows.
        /// </summary>
        public MB425Item[] Items;
        public ushort NowCount;
        public String SubAccount;
        public ushort Rows;
        public String TotalAmtB;
        public String TotalAmtS;
        public String TotalPRTLOS;
        public String TotalPRTLOSRatio;
        public ushort TotalCount;
        public string UserDef;

        public MB425(byte[] src)
        {
          base.dataType = this.DT;
          base.length = this.LEN;
          int index = momBodyStart;
          // BitConverter follows the host's byte order, so the counters are correct only if the
          // sender used the same order.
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
          this.TotalAmtB = ASCIIEncoder.GetString(src, index, 10).Trim();
          index += 10;
          this.TotalAmtS = ASCIIEncoder.GetString(src, index, 10).Trim();
          index += 10;
          this.TotalPRTLOS = ASCIIEncoder.GetString(src, index, 10).Trim();
          index += 10;
          // This ratio is 7 bytes wide rather than the 10 used by the three totals before it.
          // Changing either width shifts UserDef and every item.
          this.TotalPRTLOSRatio = ASCIIEncoder.GetString(src, index, 7).Trim();
          index += 7;
          this.UserDef = ASCIIEncoder.GetString(src, index, 12).Trim();
          index += 12;
          // With Rows = 2 the items take 240 bytes, so src must reach 75 + 240 = 315 bytes past
          // momBodyStart. Rows = 0 ends after the header.
          this.Items = new MB425Item[this.Rows];
          for (int i = 0; i < this.Rows; i++)
          {
            this.Items[i] = new MB425Item();
            this.Items[i].BuyDate = ASCIIEncoder.GetString(src, index, 8).Trim();
            index += 8;
            this.Items[i].SellDate = ASCIIEncoder.GetString(src, index, 8).Trim();
            index += 8;
            // One byte cast directly to char, giving a code from 0 to 255.
            this.Items[i].OrderType = (char)src[index++];
            this.Items[i].Symbol = ASCIIEncoder.GetString(src, index, 6).Trim();
            index += 6;
            // The slot is cut at exactly 30 bytes. A multi-byte character split at that boundary
            // decodes as U+FFFD, and Trim removes spaces but not NUL padding.
            this.Items[i].SymbolName = Encoding.UTF8.GetString(src, index, 30).Trim();
            index += 30;
            this.Items[i].DealQty = ASCIIEncoder.GetString(src, index, 10).Trim();
            index += 10;
            this.Items[i].BuyPrice = ASCIIEncoder.GetString(src, index, 10).Trim();
            index += 10;
            this.Items[i].SellPrice = ASCIIEncoder.GetString(src, index, 10).Trim();
            index += 10;
            this.Items[i].BuyAmt = ASCIIEncoder.GetString(src, index, 10).Trim();
            index += 10;
            this.Items[i].SellAmt = ASCIIEncoder.GetString(src, index, 10).Trim();
            index += 10;
            this.Items[i].PRTLOS = ASCIIEncoder.GetString(src, index, 10).Trim();
            index += 10;
            // The 7-byte ratio closes the item, leaving index at the next item's BuyDate.
            this.Items[i].PRTLOSRatio = ASCIIEncoder.GetString(src, index, 7).Trim();
            index += 7;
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
            builder.Append(this.TotalAmtB).Append('|');
            builder.Append(this.TotalAmtS).Append('|');
            builder.Append(this.TotalPRTLOS).Append('|');
            builder.Append(this.TotalPRTLOSRatio).Append('|');
            builder.Append(this.UserDef).Append('|');
            for (int i = 0; i < this.Rows; i++)
            {
                builder.Append(this.Items[i].BuyDate).Append('|');
                builder.Append(this.Items[i].SellDate).Append('|');
                builder.Append(this.Items[i].OrderType).Append('|');
                builder.Append(this.Items[i].Symbol).Append('|');
                builder.Append(this.Items[i].SymbolName).Append('|');
                builder.Append(this.Items[i].DealQty).Append('|');
                builder.Append(this.Items[i].BuyPrice).Append('|');
                builder.Append(this.Items[i].SellPrice).Append('|');
                builder.Append(this.Items[i].BuyAmt).Append('|');
                builder.Append(this.Items[i].SellAmt).Append('|');
                builder.Append(this.Items[i].PRTLOS).Append('|');
                builder.Append(this.Items[i].PRTLOSRatio).Append('|');
            }
            // A '|' always follows UserDef, so this strips just the final separator.
            builder.Remove(builder.Length - 1, 1);
            return builder.ToString();
        }

        public override string ToString()
        {
            return this.toLog();
        }

        /// <summary>
        /// One item's fields. All are text except OrderType, a single char.
        /// </summary>
        public class MB425Item
        {
            public String BuyAmt;
            public String BuyDate;
            public String BuyPrice;
            public String DealQty;
            public char OrderType;
            public String PRTLOS;
            public String PRTLOSRatio;
            public String SellAmt;
            public String SellDate;
            public String SellPrice;
            public String Symbol;
            public String SymbolName;
        }
    }
}
