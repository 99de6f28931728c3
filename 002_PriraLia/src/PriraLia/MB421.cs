/*
 * Decodes a fixed-layout reply body into four counters, a 12-character text field and a list of
 * rows, and renders the result as one pipe-separated line. The constructor reads from momBodyStart
 * onward and advances one offset field by field. Each width therefore has to match the sender's
 * layout exactly. Rows decides how many 38-byte items follow the 20-byte header. toLog and
 * ToString only read the parsed state.
 */
namespace PriraLia
{
    using VelneNo;
    using System;
    using System.Text;

    public class MB421 : MomBase
    {
        public ushort Code;
        private readonly ushort DT = 421;
        private readonly ushort LEN = 120;
        /// <summary>
        /// Created with exactly Rows entries. toLog indexes it up to Rows, so any replacement array
        /// must hold at least that many.
        /// </summary>
        public MB421Item[] Items;
        public ushort NowCount;
        public ushort Rows;
        public ushort TotalCount;
        public String UserDef;

        public MB421(byte[] src)
        {
          base.dataType = this.DT;
          base.length = this.LEN;
          int offset = momBodyStart;
          // BitConverter uses the host's byte order, so the counters decode correctly only when
          // the sender wrote them in that order.
          this.Code = BitConverter.ToUInt16(src, offset);
          offset += 2;
          this.Rows = BitConverter.ToUInt16(src, offset);
          offset += 2;
          this.TotalCount = BitConverter.ToUInt16(src, offset);
          offset += 2;
          this.NowCount = BitConverter.ToUInt16(src, offset);
          offset += 2;
          this.UserDef = ASCIIEncoder.GetString(src, offset, 12).Trim();
          offset += 12;
          // Rows = 0 gives an empty array and stops after the header. With Rows = 3 the items span
          // 3 × 38 = 114 bytes, so src must reach 20 + 114 = 134 bytes past momBodyStart.
          this.Items = new MB421Item[this.Rows];
          for (int i = 0; i < this.Rows; i++)
          {
            this.Items[i] = new MB421Item();
            this.Items[i].Date = ASCIIEncoder.GetString(src, offset, 8).Trim();
            offset += 8;
            // long.Parse throws FormatException when the trimmed 10-character field is blank or
            // not numeric, and that aborts the whole parse.
            this.Items[i].NetAmtIn = long.Parse(ASCIIEncoder.GetString(src, offset, 10).Trim());
            offset += 10;
            this.Items[i].NetAmtOut = long.Parse(ASCIIEncoder.GetString(src, offset, 10).Trim());
            offset += 10;
            this.Items[i].NetAmtToT = long.Parse(ASCIIEncoder.GetString(src, offset, 10).Trim());
            offset += 10;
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
            builder.Append(this.UserDef).Append('|');
            for (int i = 0; i < this.Rows; i++)
            {
                builder.Append(this.Items[i].Date).Append('|');
                builder.Append(this.Items[i].NetAmtIn).Append('|');
                builder.Append(this.Items[i].NetAmtOut).Append('|');
                builder.Append(this.Items[i].NetAmtToT).Append('|');
            }
            // A '|' always follows UserDef, so dropping the last character removes only the
            // trailing separator, with or without rows.
            builder.Remove(builder.Length - 1, 1);
            return builder.ToString();
        }

        public override string ToString()
        {
            return this.toLog();
        }

        public class MB421Item
        {
            public String Date;
            public long NetAmtIn;
            public long NetAmtOut;
            public long NetAmtToT;
        }
    }
}
