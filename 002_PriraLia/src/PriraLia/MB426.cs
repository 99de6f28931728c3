/*
 * Builds and parses a fixed-width request body of 39 bytes. An outgoing message comes from the
 * parameterless constructor plus property setters and is serialized by toBytes. An incoming one is
 * read by the byte[] constructor from momBodyStart in the same field order. toLog gives a
 * pipe-separated form of the same fields.
 */
namespace PriraLia
{
    using VelneNo;
    using System;
    using System.IO;
    using System.Text;

    public class MB426 : MomBase
    {
        private readonly ushort DT = 426;
        private readonly ushort LEN = 13;

        public MB426()
        {
          // Only this constructor assigns topic. A parsed instance leaves it null.
          this.topic = "SFinancial.Sv";
          base.dataType = this.DT;
          base.length = this.LEN;
        }

        /// <summary>
        /// Reads 2+4+7+7+6+1+12 = 39 bytes from momBodyStart, in toBytes' order.
        /// </summary>
        public MB426(byte[] src)
        {
          base.dataType = this.DT;
          base.length = this.LEN;
          int offset = momBodyStart;
          this.UserNo = BitConverter.ToUInt16(src, offset);
          offset += 2;
          this.BranchCode = ASCIIEncoder.GetString(src, offset, 4).Trim();
          offset += 4;
          this.Account = ASCIIEncoder.GetString(src, offset, 7).Trim();
          offset += 7;
          this.SubAccount = ASCIIEncoder.GetString(src, offset, 7).Trim();
          offset += 7;
          this.Commodity = ASCIIEncoder.GetString(src, offset, 6).Trim();
          offset += 6;
          // A single raw byte cast to char, so the value is between 0 and 255.
          this.OrderType = (char)src[offset++];
          this.UserDef = ASCIIEncoder.GetString(src, offset, 12).Trim();
          offset += 12;
        }

        /// <summary>
        /// Every string property must be assigned, or PadRight throws NullReferenceException. The
        /// parameterless constructor leaves them null.
        /// </summary>
        public override byte[] toBytes()
        {
            byte[] buffer;
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            try
            {
                // The buffer starts at UserNo, with nothing written for the bytes that precede
                // momBodyStart when parsing.
                writer.Write(BitConverter.GetBytes(this.UserNo), 0, 2);
                // PadRight fills up to the width but keeps longer values whole, so an oversized
                // value shifts all later fields.
                writer.Write(ASCIIEncoder.GetBytes(this.BranchCode.PadRight(4)));
                writer.Write(ASCIIEncoder.GetBytes(this.Account.PadRight(7)));
                writer.Write(ASCIIEncoder.GetBytes(this.SubAccount.PadRight(7)));
                writer.Write(ASCIIEncoder.GetBytes(this.Commodity.PadRight(6)));
                // BinaryWriter writes the char through its encoding, UTF-8 by default. A non-ASCII
                // value takes more than one byte.
                writer.Write(this.OrderType);
                writer.Write(ASCIIEncoder.GetBytes(this.UserDef.PadRight(12)));
                buffer = stream.ToArray();
            }
            finally
            {
                writer.Close();
                stream.Close();
                writer = null;
                stream = null;
            }
            return buffer;
        }

        public override string toLog()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(base.dataType).Append('|');
            builder.Append(((int)this.UserNo)).Append('|');
            builder.Append(this.BranchCode).Append('|');
            builder.Append(this.Account).Append('|');
            builder.Append(this.SubAccount).Append('|');
            builder.Append(this.Commodity).Append('|');
            builder.Append(this.OrderType).Append('|');
            // No separator follows UserDef, so nothing is removed from the end.
            builder.Append(this.UserDef);
            return builder.ToString();
        }

        public override string ToString()
        {
            return this.toLog();
        }

        public string Account { get; set; }

        public string BranchCode { get; set; }

        public string Commodity { get; set; }

        public char OrderType { get; set; }

        public string SubAccount { get; set; }

        public string topic { get; set; }

        public ushort UserNo { get; set; }

        public string UserDef { get; set; }
    }
}
