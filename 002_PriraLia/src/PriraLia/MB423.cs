/*
 * Decodes a reply body made of a 68-byte header followed by Rows items of 137 bytes each, and
 * renders it as a pipe-separated line. The header holds counters, account identifiers and three
 * amount totals. The constructor walks one offset through src, so field widths and order must
 * match the sender exactly: one wrong width misaligns every field after it. Amounts stay as
 * trimmed text, except each item's DealQty, which is parsed to long. toLog reads only the parsed
 * state.
 */
namespace PriraLia
{
    using VelneNo;
    using System;
    using System.Text;

    public class MB423 : MomBase
    {
        public String Account;
        public String BrokerId;
        public ushort Code;
        private readonly ushort DT = 423;
        private readonly ushort LEN = 120;
        /// <summary>
        /// Created with exactly Rows entries. toLog loops up to Rows, so a replacement array must
        /// be at least that long.
        /// </summary>
        public MB423Item[] Items;
        /// <summary>
        /// Kept as text, so a blank or non-numeric total does not stop the parse.
        /// </summary>
        public String NetAmtIn;
        public String NetAmtOut;
        public String NetAmtToT;
        public ushort NowCount;
        public String SubAccount;
        public ushort Rows;
        public ushort TotalCount;
        public string UserDef;

        public MB423(byte[] src)
        {
          base.dataType = this.DT;
          base.length = this.LEN;
          int offset = momBodyStart;
          // BitConverter uses the host's byte order, so the four counters decode correctly only
          // when the sender wrote them in that order.
          this.Code = BitConverter.ToUInt16(src, offset);
          offset += 2;
          this.Rows = BitConverter.ToUInt16(src, offset);
          offset += 2;
          this.TotalCount = BitConverter.ToUInt16(src, offset);
          offset += 2;
          this.NowCount = BitConverter.ToUInt16(src, offset);
          offset += 2;
          this.BrokerId = ASCIIEncoder.GetString(src, offset, 4).Trim();
          offset += 4;
          this.Account = ASCIIEncoder.GetString(src, offset, 7).Trim();
          offset += 7;
          this.SubAccount = ASCIIEncoder.GetString(src, offset, 7).Trim();
          offset += 7;
          this.NetAmtIn = ASCIIEncoder.GetString(src, offset, 10).Trim();
          offset += 10;
          this.NetAmtOut = ASCIIEncoder.GetString(src, offset, 10).Trim();
          offset += 10;
          this.NetAmtToT = ASCIIEncoder.GetString(src, offset, 10).Trim();
          offset += 10;
          this.UserDef = ASCIIEncoder.GetString(src, offset, 12).Trim();
          offset += 12;
          // Rows = 0 yields an empty array and the parse ends after the header. With Rows = 2 the
          // items take 274 bytes, so src must reach 68 + 274 = 342 bytes past momBodyStart.
          this.Items = new MB423Item[this.Rows];
          for (int i = 0; i < this.Rows; i++)
          {
            this.Items[i] = new MB423Item();
            this.Items[i].OrderType = ASCIIEncoder.GetString(src, offset, 2).Trim();
            offset += 2;
            this.Items[i].Commodity = ASCIIEncoder.GetString(src, offset, 6).Trim();
            offset += 6;
            // This is the only numeric conversion per item. A blank or non-numeric 10-character
            // quantity makes long.Parse throw FormatException, and the whole object is lost.
            this.Items[i].DealQty = long.Parse(ASCIIEncoder.GetString(src, offset, 10).Trim());
            offset += 10;
            // Kept as raw text, so any sign, decimal point or leading zeros that survive the trim
            // reach callers and the log unchanged.
            this.Items[i].DealPri = ASCIIEncoder.GetString(src, offset, 10).Trim();
            offset += 10;
            this.Items[i].DealAMt = ASCIIEncoder.GetString(src, offset, 10).Trim();
            offset += 10;
            this.Items[i].Fee = ASCIIEncoder.GetString(src, offset, 6).Trim();
            offset += 6;
            this.Items[i].Tax = ASCIIEncoder.GetString(src, offset, 6).Trim();
            offset += 6;
            this.Items[i].CrSecurityAMt = ASCIIEncoder.GetString(src, offset, 10).Trim();
            offset += 10;
            this.Items[i].CrAmt = ASCIIEncoder.GetString(src, offset, 10).Trim();
            offset += 10;
            this.Items[i].DbAmt = ASCIIEncoder.GetString(src, offset, 10).Trim();
            offset += 10;
            this.Items[i].DbMargin = ASCIIEncoder.GetString(src, offset, 10).Trim();
            offset += 10;
            this.Items[i].DbFee = ASCIIEncoder.GetString(src, offset, 6).Trim();
            offset += 6;
            this.Items[i].DLFee = ASCIIEncoder.GetString(src, offset, 6).Trim();
            offset += 6;
            this.Items[i].Interest = ASCIIEncoder.GetString(src, offset, 6).Trim();
            offset += 6;
            this.Items[i].InTax = ASCIIEncoder.GetString(src, offset, 6).Trim();
            offset += 6;
            this.Items[i].NetAmt = ASCIIEncoder.GetString(src, offset, 10).Trim();
            offset += 10;
            // OrderDate and OrderNo close each 137-byte item, after which offset points at the
            // start of the next item.
            this.Items[i].OrderDate = ASCIIEncoder.GetString(src, offset, 8).Trim();
            offset += 8;
            this.Items[i].OrderNo = ASCIIEncoder.GetString(src, offset, 5).Trim();
            offset += 5;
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
            builder.Append(this.NetAmtIn).Append('|');
            builder.Append(this.NetAmtOut).Append('|');
            builder.Append(this.NetAmtToT).Append('|');
            builder.Append(this.UserDef).Append('|');
            for (int i = 0; i < this.Rows; i++)
            {
                builder.Append(this.Items[i].OrderType).Append('|');
                builder.Append(this.Items[i].Commodity).Append('|');
                builder.Append(this.Items[i].DealQty).Append('|');
                builder.Append(this.Items[i].DealPri).Append('|');
                builder.Append(this.Items[i].DealAMt).Append('|');
                builder.Append(this.Items[i].Fee).Append('|');
                builder.Append(this.Items[i].Tax).Append('|');
                builder.Append(this.Items[i].CrSecurityAMt).Append('|');
                builder.Append(this.Items[i].CrAmt).Append('|');
                builder.Append(this.Items[i].DbAmt).Append('|');
                builder.Append(this.Items[i].DbMargin).Append('|');
                builder.Append(this.Items[i].DbFee).Append('|');
                builder.Append(this.Items[i].DLFee).Append('|');
                builder.Append(this.Items[i].Interest).Append('|');
                builder.Append(this.Items[i].InTax).Append('|');
                builder.Append(this.Items[i].NetAmt).Append('|');
                builder.Append(this.Items[i].OrderDate).Append('|');
                builder.Append(this.Items[i].OrderNo).Append('|');
            }
            // A '|' always follows UserDef, so removing the last character drops only the trailing
            // separator, whether or not rows exist.
            builder.Remove(builder.Length - 1, 1);
            return builder.ToString();
        }

        public override string ToString()
        {
            return this.toLog();
        }

        /// <summary>
        /// Holds one item's fields. The declaration order differs from the wire order, which the
        /// constructor alone defines. Apart from DealQty, every value is trimmed text.
        /// </summary>
        public class MB423Item
        {
            public String Commodity;
            public String CrAmt;
            public String CrSecurityAMt;
            public String DbAmt;
            public String DbFee;
            public String DbMargin;
            public String DealAMt;
            public long DealQty;
            public String DealPri;
            public String DLFee;
            public String Fee;
            public String InTax;
            public String Interest;
            public String NetAmt;
            public String OrderDate;
            public String OrderNo;
            public String OrderType;
            public String Tax;
        }
    }
}
