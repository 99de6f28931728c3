/*
 * Builds and parses fixed-width binary message bodies, each class extending VelneNo.MomBase and
 * setting its dataType and length in every constructor. MB438, MB450, MB452 and MB518 are filled
 * through properties and turned into bytes by toBytes, which space-pads each text field to a set
 * width. MB438, MB439, MB451 and MB453 read a received array from momBodyStart with a running
 * index, so every read width and order must match the sender byte for byte. MB451 and MB453 read a
 * fixed header, then cap their row count to what the buffer can hold before reading repeated item
 * records. toLog gives a '|'-separated line that ToString returns, and MB519Detail is a standalone
 * record with a comma-separated ToString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace PriraLia
{
    /// <summary>
    /// Can be built empty and serialized, or rebuilt from bytes. Both paths use the same body
    /// layout: a 2-byte UserNo, then ASCII fields of 4, 7, 7 and 12 characters, 32 bytes in all.
    /// </summary>
    public class MB438 : VelneNo.MomBase
    {
        public string Topic { get; set; }

        readonly ushort LEN = 120;
        readonly ushort DT = 438;

        public ushort UserNo { get; set; }
        public string BrokerId { get; set; }
        public string Account { get; set; }
        public string SubAccount { get; set; }
        public string UserDef { get; set; }
        /// <summary>
        /// Only this constructor sets Topic. An instance built from bytes keeps Topic null.
        /// </summary>
        public MB438() {
            Topic = "SFinancial.Sv";
            dataType = DT;
            length = LEN;
        }

        /// <summary>
        /// Parsing starts at momBodyStart, so src needs at least momBodyStart + 32 bytes, or
        /// BitConverter or GetString throws. Trim strips the padding spaces, so a field that was
        /// all spaces becomes an empty string.
        /// </summary>
        public MB438(byte[] src)
        {
            dataType = DT;
            length = LEN;
            int index = momBodyStart;
            // BitConverter reads in the host's byte order, the same order toBytes writes with
            // GetBytes.
            UserNo = BitConverter.ToUInt16(src, index);
            index += sizeof(UInt16);
            BrokerId = ASCIIEncoder.GetString(src, index, 4).Trim();
            index += 4;
            Account = ASCIIEncoder.GetString(src, index, 7).Trim();
            index += 7;
            SubAccount = ASCIIEncoder.GetString(src, index, 7).Trim();
            index += 7;
            UserDef = ASCIIEncoder.GetString(src, index, 12).Trim();
            index += 12;
        }

        /// <summary>
        /// Starts with dataType and joins every field with '|', then drops the final separator. The
        /// result has the form "438|UserNo|BrokerId|Account|SubAccount|UserDef".
        /// </summary>
        override public string toLog()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(dataType).Append('|');
            sb.Append(UserNo).Append('|');
            sb.Append(BrokerId).Append('|');
            sb.Append(Account).Append('|');
            sb.Append(SubAccount).Append('|');
            sb.Append(UserDef).Append('|');
            sb.Remove(sb.Length - 1, 1);
            return sb.ToString();
        }
        override public string ToString()
        {
            return toLog();
        }
        /// <summary>
        /// Writes only the body fields, in the same order and widths the byte constructor reads
        /// them. When no value exceeds its width, the result is 2+4+7+7+12 = 32 bytes.
        /// </summary>
        override public byte[] toBytes()
        {

            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            byte[] raw = null;
            try
            {
                // Writes exactly the two bytes of UserNo, in the host's byte order.
                bw.Write(BitConverter.GetBytes(UserNo), 0, 2);
                // PadRight only pads and never cuts. A value longer than its width is written
                // whole and shifts every later field, and a null property throws
                // NullReferenceException. For example, BrokerId "12" is written as "12" plus two
                // spaces.
                bw.Write(ASCIIEncoder.GetBytes(BrokerId.PadRight(4, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Account.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(SubAccount.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(UserDef.PadRight(12, ' ')));
                raw = ms.ToArray();
            }
            finally { bw.Close(); ms.Close(); bw = null; ms = null; }

            return raw;
        }
    }
    /// <summary>
    /// Parse-only type with a 107-byte body that matches LEN. The layout is a 2-byte Code, account
    /// keys of 4, 7 and 7 characters, three groups of date, type and amount, then a 12-character
    /// UserDef.
    /// </summary>
    public class MB439 : VelneNo.MomBase
    {
        readonly ushort LEN = 107;
        readonly ushort DT = 439;

        /// <summary>
        /// Only Code has a setter. Every other property is get-only and is assigned once, in the
        /// constructor.
        /// </summary>
        public ushort Code { get; set; }
        public string BranchID { get; }
        public string AccountNo { get; }
        public string SubAccountNo { get; }
        public string StockDate { get; }
        public string StockType { get; }
        /// <summary>
        /// Amounts stay as trimmed text. Nothing parses them as numbers, so whatever characters the
        /// field holds pass through.
        /// </summary>
        public string Amt { get; }
        public string StockDate1 { get; }
        public string StockType1 { get; }
        public string Amt1 { get; }
        public string StockDate2 { get; }
        public string StockType2 { get; }
        public string Amt2 { get; }
        public string UserDef { get; }

        public MB439(byte[] src)
        {
            dataType = DT;
            length = LEN;

            int index = momBodyStart;
            Code = BitConverter.ToUInt16(src, index);
            index += sizeof(UInt16);
            BranchID = ASCIIEncoder.GetString(src, index, 4).Trim();
            index += 4;
            AccountNo = ASCIIEncoder.GetString(src, index, 7).Trim();
            index += 7;
            SubAccountNo = ASCIIEncoder.GetString(src, index, 7).Trim();
            index += 7;
            // Each group takes 25 bytes: an 8-character date, a 1-character type and a
            // 16-character amount. The three groups together occupy 75 bytes.
            StockDate = ASCIIEncoder.GetString(src, index, 8).Trim();
            index += 8;
            StockType = ASCIIEncoder.GetString(src, index, 1).Trim();
            index++;
            Amt = ASCIIEncoder.GetString(src, index, 16).Trim();
            index  += 16;
            StockDate1 = ASCIIEncoder.GetString(src, index, 8).Trim();
            index += 8;
            StockType1 = ASCIIEncoder.GetString(src, index, 1).Trim();
            index++;
            Amt1 = ASCIIEncoder.GetString(src, index, 16).Trim();
            index += 16;
            StockDate2 = ASCIIEncoder.GetString(src, index, 8).Trim();
            index += 8;
            StockType2 = ASCIIEncoder.GetString(src, index, 1).Trim();
            index++;
            Amt2 = ASCIIEncoder.GetString(src, index, 16).Trim();
            index += 16; ;
            UserDef = ASCIIEncoder.GetString(src, index, 12).Trim();
            index += 12;
        }

        /// <summary>
        /// Unlike MB438, this keeps the trailing '|' after UserDef.
        /// </summary>
        override public string toLog()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(dataType).Append('|');
            sb.Append(Code).Append('|');
            sb.Append(BranchID).Append('|');
            sb.Append(AccountNo).Append('|');
            sb.Append(SubAccountNo).Append('|');
            sb.Append(StockDate).Append('|');
            sb.Append(StockType).Append('|');
            sb.Append(Amt).Append('|');
            sb.Append(StockDate1).Append('|');
            sb.Append(StockType1).Append('|');
            sb.Append(Amt1).Append('|');
            sb.Append(StockDate2).Append('|');
            sb.Append(StockType2).Append('|');
            sb.Append(Amt2).Append('|');
            sb.Append(UserDef).Append('|');
            return sb.ToString();
        }
        override public string ToString()
        {
            return toLog();
        }
    }

    /// <summary>
    /// Serialize-only query type. Its body is 2+4+7+7+1+1+6+1+1+8+8+1+12 = 59 bytes, matching LEN,
    /// as long as no string exceeds its width and every char encodes to one byte.
    /// </summary>
    class MB450 : VelneNo.MomBase
    {
        /// <summary>
        /// Get-only, so the topic set in the constructor cannot be changed afterwards.
        /// </summary>
        public string Topic { get; }

        readonly ushort LEN = 59;
        readonly ushort DT = 450;

        public ushort UserNo { get; set; }
        public string BranchID { get; set; }
        public string AccountNo { get; set; }
        public string SubAccountNo { get; set; }
        /// <summary>
        /// Char properties go through BinaryWriter.Write(char), which encodes with the writer's
        /// encoding, UTF-8 by default. That is one byte for an ASCII character and more for others.
        /// An unset char is '\0' and writes a zero byte.
        /// </summary>
        public char Status { get; set; }
        public char ProductFilter { get; set; }
        public string Symbol { get; set; }
        public char TradeKind { get; set; }
        public char Type { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public char DeleteFlag { get; set; }
        public string UserDef { get; set; }

        public MB450()
        {
            Topic = "SQuery.Sv";
            dataType = DT;
            length = LEN;
        }
        override public byte[] toBytes()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            byte[] raw = null;
            try
            {
                bw.Write(BitConverter.GetBytes(UserNo), 0, 2);
                bw.Write(ASCIIEncoder.GetBytes(BranchID.PadRight(4, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(AccountNo.PadRight(7, ' ')));


                // Only the sub-account is trimmed to width. Null, empty or whitespace produces
                // seven spaces, "ABCDEFGHI" becomes "ABCDEFG", and a short value is padded.
                string subno = "";
                if (!string.IsNullOrWhiteSpace(SubAccountNo))
                    subno = SubAccountNo.Length > 7 ? SubAccountNo.Substring(0, 7) : SubAccountNo;

                bw.Write(ASCIIEncoder.GetBytes(subno.PadRight(7, ' ')));


                bw.Write(Status);
                bw.Write(ProductFilter);
                // Symbol, StartDate, EndDate and UserDef go through PadRight alone, so each must
                // be non-null and no longer than its width to keep the 59-byte layout.
                bw.Write(ASCIIEncoder.GetBytes(Symbol.PadRight(6, ' ')));
                bw.Write(TradeKind);
                bw.Write(Type);
                bw.Write(ASCIIEncoder.GetBytes(StartDate.PadRight(8, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(EndDate.PadRight(8, ' ')));
                bw.Write(DeleteFlag);
                bw.Write(ASCIIEncoder.GetBytes(UserDef.PadRight(12, ' ')));
                raw = ms.ToArray();
            }
            finally { bw.Close(); ms.Close(); }

            return raw;
        }

        /// <summary>
        /// Unlike MB438, this leaves out dataType and ends without a separator, because UserDef is
        /// appended bare.
        /// </summary>
        override public string toLog()
        {
            StringBuilder sb = new StringBuilder(); ;
            sb.Append(UserNo).Append('|');
            sb.Append(BranchID).Append('|');
            sb.Append(AccountNo).Append('|');
            sb.Append(SubAccountNo).Append('|');
            sb.Append(Status).Append('|');
            sb.Append(ProductFilter).Append('|');
            sb.Append(Symbol).Append('|');
            sb.Append(TradeKind).Append('|');
            sb.Append(Type).Append('|');
            sb.Append(StartDate).Append('|');
            sb.Append(EndDate).Append('|');
            sb.Append(DeleteFlag).Append('|');
            sb.Append(UserDef);

            return sb.ToString();
        }
        override public string ToString()
        {
            return toLog();
        }
    }

    /// <summary>
    /// Parses a reply made of a 66-byte header (four ushorts, 4 + 7 characters, a 5-byte error-code
    /// slot, a 30-byte message and 12 bytes of UserDef), followed by rows of 235 bytes each.
    /// </summary>
    public class MB451 : VelneNo.MomBase
    {
        readonly ushort LEN = 234;
        readonly ushort DT = 451;
        /// <summary>
        /// Stays null when Rows ends up 0. toLog loops on Rows, so it never touches Item in that
        /// case.
        /// </summary>
        public MB451Item[] Item;

        public ushort Code { get; set; }
        public ushort Rows { get; set; }
        public ushort Total_cnt { get; set; }
        public ushort Now_cnt { get; set; }
        public string BrokerId { get; set; }
        public string Account { get; set; }
        public string UserDef { get; set; }
        public ushort ErrCode { get; set; }
        public string ErrMsg { get; set; }

        public MB451(byte[] src)
        {
            dataType = DT;
            length = LEN;

            int index = momBodyStart;
            // The four counters are read back to back as host-order ushorts, 8 bytes in all.
            Code = BitConverter.ToUInt16(src, index);
            index += sizeof(UInt16);
            Rows = BitConverter.ToUInt16(src, index);
            index += sizeof(UInt16);
            Total_cnt = BitConverter.ToUInt16(src, index);
            index += sizeof(UInt16);
            Now_cnt = BitConverter.ToUInt16(src, index);
            index += sizeof(UInt16);
            BrokerId = ASCIIEncoder.GetString(src, index, 4).Trim();
            index += 4;
            Account = ASCIIEncoder.GetString(src, index, 7).Trim();
            index += 7;
            // ErrCode reads two bytes, but the index then moves five. The slot is five bytes wide
            // and its last three bytes are skipped.
            ErrCode = BitConverter.ToUInt16(src, index);
            index += 5;
            // Decoded as UTF-8 over a fixed 30 bytes, so a multi-byte character split at the
            // boundary decodes as a replacement character.
            ErrMsg = Encoding.UTF8.GetString(src, index, 30).Trim();
            index += 30;
            UserDef = ASCIIEncoder.GetString(src, index, 12).Trim();
            index += 12;

            // A row advances the index by 235 bytes, but the last row needs only 234, because
            // Trantype reads one byte of a two-byte step. So fit = 1 for the first 234 bytes plus
            // one per further 235. For example, 469 remaining bytes gives (469-234)/235+1 = 2, 468
            // gives 1, and 233 gives 0.
            int avail = src.Length - index;
            int fit = avail < 234 ? 0 : (avail - 234) / 235 + 1;
            // Rows is lowered to what the buffer holds, so afterwards it is the number of rows
            // actually parsed. Total_cnt and Now_cnt keep the sender's values.
            if (Rows > fit)
                Rows = (ushort)fit;

            if (Rows > 0)
            {
                Item = new MB451Item[Rows];

                for (int i = 0; i < Rows; i++)
                {
                    Item[i] = new MB451Item();
                    // Single-byte fields are cast straight from byte to char, so byte value n
                    // becomes code point n.
                    Item[i].Omkt=(char)src[index]; index++;
                    Item[i].Mktt = (char)src[index]; index++;
                    Item[i].Statusc =(char)src[index]; index++;
                    // A 2-byte host-order read, so index moves by two here.
                    Item[i].TsCode = BitConverter.ToUInt16(src, index); index += sizeof(UInt16);
                    Item[i].brokerId = ASCIIEncoder.GetString(src, index, 4).Trim(); index += 4;
                    Item[i].account = ASCIIEncoder.GetString(src, index, 7).Trim(); index += 7;
                    Item[i].Symbol = ASCIIEncoder.GetString(src, index, 6).Trim(); index += 6;
                    // SymbName, Sbuys, Emsg and TuStatus are decoded as UTF-8. The other text
                    // fields use ASCIIEncoder.
                    Item[i].SymbName = Encoding.UTF8.GetString(src, index, 30).Trim(); index += 30;
                    Item[i].Okind = (char)src[index]; index++;
                    Item[i].Otype = (char)src[index]; index++;
                    Item[i].Bscode = (char)src[index]; index++;
                    Item[i].Sbuys = Encoding.UTF8.GetString(src, index, 30).Trim(); index += 30;
                    Item[i].Pritype = (char)src[index]; index++;
                    // In this row type Oprc stays as text, while AdPrc below is parsed as a
                    // decimal.
                    Item[i].Oprc = Encoding.UTF8.GetString(src, index, 10).Trim();index += 10;
                    // int.Parse uses the current culture and throws FormatException on a blank or
                    // non-numeric field. That aborts the whole constructor, so none of the four
                    // quantity fields may be all spaces.
                    Item[i].Oqty = int.Parse(ASCIIEncoder.GetString(src, index, 10).Trim());index += 10;
                    Item[i].WorkQty = int.Parse(ASCIIEncoder.GetString(src, index, 10).Trim());index += 10;
                    Item[i].KillQty = int.Parse(ASCIIEncoder.GetString(src, index, 10).Trim());index += 10;
                    Item[i].DealQty = int.Parse(ASCIIEncoder.GetString(src, index, 10).Trim());index += 10;
                    Item[i].OrderNo = ASCIIEncoder.GetString(src, index, 5).Trim(); index += 5;
                    Item[i].Tdate = ASCIIEncoder.GetString(src, index, 8).Trim(); index += 8;
                    Item[i].Odate = ASCIIEncoder.GetString(src, index, 8).Trim(); index += 8;
                    Item[i].Otime = ASCIIEncoder.GetString(src, index, 6).Trim(); index += 6;
                    Item[i].Osrc = (char)src[index]; index++;
                    Item[i].Olin = (char)src[index]; index++;
                    // decimal.Parse also uses the current culture, so which decimal separator is
                    // accepted depends on the thread's culture. Blank text throws.
                    Item[i].AdPrc = decimal.Parse(ASCIIEncoder.GetString(src, index, 10).Trim());index += 10;
                    Item[i].Oseq = ASCIIEncoder.GetString(src, index, 6).Trim();index += 6;
                    Item[i].Ecod = ASCIIEncoder.GetString(src, index, 4).Trim(); index += 4;
                    Item[i].Emsg = Encoding.UTF8.GetString(src, index, 30).Trim();index += 30;
                    Item[i].Rtime = ASCIIEncoder.GetString(src, index, 6).Trim(); index += 6;
                    Item[i].Dflag = (char)src[index]; index++;
                    Item[i].Ordcond = (char)src[index]; index++;
                    Item[i].TuStatus = Encoding.UTF8.GetString(src, index, 10).Trim(); index += 10;
                    // Only the first byte of the two-byte slot is read, so Trantype ranges 0–255.
                    // Stepping by 2 keeps the next row aligned.
                    Item[i].Trantype =  src[index]; index += 2;
                }
            }
        }
        /// <summary>
        /// Writes the header fields, then every field of each parsed row, all joined by '|', and
        /// removes the last separator. With zero rows the line ends at UserDef.
        /// </summary>
        override public string toLog()
        {
            StringBuilder sb = new StringBuilder(); ;
            sb.Append(dataType).Append('|');
            sb.Append(Code).Append('|');
            sb.Append(Rows).Append('|');
            sb.Append(Total_cnt).Append('|');
            sb.Append(Now_cnt).Append('|');
            sb.Append(BrokerId).Append('|');
            sb.Append(Account).Append('|');
            sb.Append(ErrCode).Append('|');
            sb.Append(ErrMsg).Append('|');
            sb.Append(UserDef).Append('|');
            for (int i=0;i < Rows;i++)
            {
                sb.Append(Item[i].Omkt).Append('|');
                sb.Append(Item[i].Mktt).Append('|');
                sb.Append(Item[i].Statusc).Append('|');
                sb.Append(Item[i].TsCode).Append('|');
                sb.Append(Item[i].brokerId).Append('|');
                sb.Append(Item[i].account).Append('|');
                sb.Append(Item[i].Symbol).Append('|');
                sb.Append(Item[i].SymbName).Append('|');
                sb.Append(Item[i].Okind).Append('|');
                sb.Append(Item[i].Otype).Append('|');
                sb.Append(Item[i].Bscode).Append('|');
                sb.Append(Item[i].Sbuys).Append('|');
                sb.Append(Item[i].SymbName).Append('|');
                sb.Append(Item[i].Pritype).Append('|');
                sb.Append(Item[i].Oprc).Append('|');
                sb.Append(Item[i].Oqty).Append('|');
                sb.Append(Item[i].WorkQty).Append('|');
                sb.Append(Item[i].KillQty).Append('|');
                sb.Append(Item[i].DealQty).Append('|');
                sb.Append(Item[i].OrderNo).Append('|');
                sb.Append(Item[i].Tdate).Append('|');
                sb.Append(Item[i].Odate).Append('|');
                sb.Append(Item[i].Otime).Append('|');
                sb.Append(Item[i].Osrc).Append('|');
                sb.Append(Item[i].Olin).Append('|');
                sb.Append(Item[i].AdPrc).Append('|');
                sb.Append(Item[i].Oseq).Append('|');
                sb.Append(Item[i].Ecod).Append('|');
                sb.Append(Item[i].Emsg).Append('|');
                sb.Append(Item[i].Rtime).Append('|');
                sb.Append(Item[i].Dflag).Append('|');
                sb.Append(Item[i].Ordcond).Append('|');
                sb.Append(Item[i].TuStatus).Append('|');
                sb.Append(Item[i].Trantype).Append('|');
            }
            sb.Remove(sb.Length - 1, 1);

            return sb.ToString();
        }
        public override string ToString()
        {
            return toLog();
        }

        /// <summary>
        /// One 235-byte row, filled field by field by the MB451 constructor in declaration order.
        /// </summary>
        public class MB451Item
        {
            public char Omkt { get; set; }
            public char Mktt { get; set; }
            public char Statusc { get; set; }
            public ushort TsCode { get; set; }
            public string brokerId { get; set; }
            public string account { get; set; }
            public string Symbol { get; set; }
            public string SymbName { get; set; }
            public char Okind { get; set; }
            public char Otype { get; set; }
            public char Bscode { get; set; }
            public string Sbuys { get; set; }
            public char Pritype { get; set; }
            public string Oprc { get; set; }
            public int Oqty { get; set; }
            public int WorkQty { get; set; }
            public int KillQty { get; set; }
            public int DealQty { get; set; }
            public string OrderNo { get; set; }
            public string Tdate { get; set; }
            public string Odate { get; set; }
            public string Otime { get; set; }
            public char Osrc { get; set; }
            public char Olin { get; set; }
            public decimal AdPrc { get; set; }
            public string Oseq { get; set; }
            public string Ecod { get; set; }
            public string Emsg { get; set; }
            public string Rtime { get; set; }
            public char Dflag { get; set; }
            public char Ordcond { get; set; }
            public string TuStatus { get; set; }
            public ushort Trantype { get; set; }
        }
    }

    /// <summary>
    /// Serialize-only query type shaped like MB450, but without Status and DeleteFlag. Its body is
    /// 2+4+7+7+1+6+1+1+8+8+12 = 57 bytes, matching LEN, under the same width and one-byte-char
    /// conditions.
    /// </summary>
    class MB452 : VelneNo.MomBase
    {
        public string Topic { get; }

        readonly ushort LEN = 57;
        readonly ushort DT = 452;

        public ushort UserNo { get; set; }
        public string BranchID { get; set; }
        public string AccountNo { get; set; }
        public string SubAccountNo { get; set; }
        public char ProductFilter { get; set; }
        public string Symbol { get; set; }
        public char TradeKind { get; set; }
        public char Type { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public string UserDef { get; set; }

        public MB452() {
            Topic = "SQuery.Sv";
            dataType = DT;
            length = LEN;
        }
        override public byte[] toBytes()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            byte[] raw = null;
            try
            {
                // Uses the same field order as MB450 up to the sub-account, so the two share their
                // first 20 bytes.
                bw.Write(BitConverter.GetBytes(UserNo), 0, 2);
                bw.Write(ASCIIEncoder.GetBytes(BranchID.PadRight(4, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(AccountNo.PadRight(7, ' ')));

                // Same rule as MB450: a null or whitespace sub-account becomes seven spaces, and
                // anything longer than seven is cut to seven.
                string subno = "";
                if (!string.IsNullOrWhiteSpace(SubAccountNo))
                    subno = SubAccountNo.Length > 7 ? SubAccountNo.Substring(0, 7) : SubAccountNo;

                bw.Write(ASCIIEncoder.GetBytes(subno.PadRight(7, ' ')));

                bw.Write(ProductFilter);
                // Symbol, StartDate, EndDate and UserDef must be non-null and within width, or the
                // call throws or the layout shifts.
                bw.Write(ASCIIEncoder.GetBytes(Symbol.PadRight(6, ' ')));
                bw.Write(TradeKind);
                bw.Write(Type);
                bw.Write(ASCIIEncoder.GetBytes(StartDate.PadRight(8, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(EndDate.PadRight(8, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(UserDef.PadRight(12, ' ')));
                raw = ms.ToArray();
            }
            finally { bw.Close(); ms.Close(); }

            return raw;
        }

        /// <summary>
        /// Like MB450.toLog: there is no dataType and no trailing separator.
        /// </summary>
        override public string toLog()
        {
            StringBuilder sb = new StringBuilder(); ;
            sb.Append(UserNo).Append('|');
            sb.Append(BranchID).Append('|');
            sb.Append(AccountNo).Append('|');
            sb.Append(SubAccountNo).Append('|');
            sb.Append(ProductFilter).Append('|');
            sb.Append(Symbol).Append('|');
            sb.Append(TradeKind).Append('|');
            sb.Append(Type).Append('|');
            sb.Append(StartDate).Append('|');
            sb.Append(EndDate).Append('|');
            sb.Append(UserDef);

            return sb.ToString();
        }
        override public string ToString()
        {
            return toLog();
        }
    }

    /// <summary>
    /// Parses a reply whose 66-byte header reads exactly like MB451's, followed by rows of 119
    /// bytes each, the same as LEN.
    /// </summary>
    public class MB453 : VelneNo.MomBase
    {
        readonly ushort LEN = 119;
        readonly ushort DT = 453;
        public MB453Item[] Item;
        public ushort Code { get; set; }
        public ushort Rows { get; set; }
        public ushort Total_cnt { get; set; }
        public ushort Now_cnt { get; set; }
        public string BrokerId { get; set; }
        public string Account { get; set; }
        public string UserDef { get; set; }
        public ushort ErrCode { get; set; }
        public string ErrMsg { get; set; }
        public MB453(byte[] src)
        {
            dataType = DT;
            length = LEN;

            int index = momBodyStart;
            Code = BitConverter.ToUInt16(src, index);
            index += sizeof(UInt16);
            Rows = BitConverter.ToUInt16(src, index);
            index += sizeof(UInt16);
            Total_cnt = BitConverter.ToUInt16(src, index);
            index += sizeof(UInt16);
            Now_cnt = BitConverter.ToUInt16(src, index);
            index += sizeof(UInt16);
            BrokerId = ASCIIEncoder.GetString(src, index, 4).Trim();
            index += 4;
            Account = ASCIIEncoder.GetString(src, index, 7).Trim();
            index += 7;
            // As in MB451, only two bytes of the five-byte error-code slot are read.
            ErrCode = BitConverter.ToUInt16(src, index);
            index += 5;
            ErrMsg = Encoding.UTF8.GetString(src, index, 30).Trim();
            index += 30;
            UserDef = ASCIIEncoder.GetString(src, index, 12).Trim();
            index += 12;

            // Every row, including the last, consumes exactly 119 bytes, so plain division gives
            // the count. For example, 250 remaining bytes gives 2 rows, and 118 gives 0. Math.Max
            // keeps fit from going negative.
            int fit = Math.Max(0, (src.Length - index) / 119);
            // Capping Rows here means the loop below cannot read past the end of src.
            if (Rows > fit)
                Rows = (ushort)fit;

            if (Rows > 0)
            {
                Item = new MB453Item[Rows];

                for (int i = 0; i < Rows; i++)
                {
                    Item[i] = new MB453Item();
                    Item[i].Omkt = (char)src[index]; index++;
                    Item[i].brokerId = ASCIIEncoder.GetString(src, index, 4).Trim(); index += 4;
                    Item[i].account = ASCIIEncoder.GetString(src, index, 7).Trim(); index += 7;
                    Item[i].Symbol = ASCIIEncoder.GetString(src, index, 6).Trim(); index += 6;
                    Item[i].SymbName = Encoding.UTF8.GetString(src, index, 30).Trim(); index += 30;
                    Item[i].Okind = (char)src[index]; index++;
                    Item[i].Otype = (char)src[index]; index++;
                    Item[i].Bscode = (char)src[index]; index++;
                    // Unlike MB451, Oprc is parsed as a decimal with the current culture. It
                    // throws on a blank or non-numeric field, as do the int.Parse calls that
                    // follow.
                    Item[i].Oprc = decimal.Parse(ASCIIEncoder.GetString(src, index, 10).Trim());index += 10;
                    Item[i].Oqty = int.Parse(ASCIIEncoder.GetString(src, index, 10).Trim());index += 10;
                    Item[i].DealQty = int.Parse(ASCIIEncoder.GetString(src, index, 10).Trim());index += 10;
                    Item[i].OrderNo = ASCIIEncoder.GetString(src, index, 5).Trim(); index += 5;
                    Item[i].Tdate = ASCIIEncoder.GetString(src, index, 8).Trim(); index += 8;
                    Item[i].Otime = ASCIIEncoder.GetString(src, index, 6).Trim(); index += 6;
                    Item[i].Osrc = (char)src[index]; index++;
                    Item[i].Olin = (char)src[index]; index++;
                    Item[i].AdPrc = decimal.Parse(ASCIIEncoder.GetString(src, index, 10).Trim());index += 10;
                    Item[i].Oseq = ASCIIEncoder.GetString(src, index, 6).Trim();index += 6;
                    // Ordcond is the last byte of the row, which brings the total to 119.
                    Item[i].Ordcond = (char)src[index]; index++;
                }
            }
        }
        /// <summary>
        /// Same shape as MB451.toLog: header, then each row's fields, all '|'-joined, with the last
        /// separator removed.
        /// </summary>
        override public string toLog()
        {
            StringBuilder sb = new StringBuilder(); ;
            sb.Append(dataType).Append('|');
            sb.Append(Code).Append('|');
            sb.Append(Rows).Append('|');
            sb.Append(Total_cnt).Append('|');
            sb.Append(Now_cnt).Append('|');
            sb.Append(BrokerId).Append('|');
            sb.Append(Account).Append('|');
            sb.Append(ErrCode).Append('|');
            sb.Append(ErrMsg).Append('|');
            sb.Append(UserDef).Append('|');
            for (int i = 0; i < Rows; i++)
            {
                sb.Append(Item[i].Omkt).Append('|');
                sb.Append(Item[i].brokerId).Append('|');
                sb.Append(Item[i].account).Append('|');
                sb.Append(Item[i].Symbol).Append('|');
                sb.Append(Item[i].SymbName).Append('|');
                sb.Append(Item[i].Okind).Append('|');
                sb.Append(Item[i].Otype).Append('|');
                sb.Append(Item[i].Bscode).Append('|');
                sb.Append(Item[i].SymbName).Append('|');
                sb.Append(Item[i].Oprc).Append('|');
                sb.Append(Item[i].Oqty).Append('|');
                sb.Append(Item[i].DealQty).Append('|');
                sb.Append(Item[i].OrderNo).Append('|');
                sb.Append(Item[i].Tdate).Append('|');
                sb.Append(Item[i].Otime).Append('|');
                sb.Append(Item[i].Osrc).Append('|');
                sb.Append(Item[i].Olin).Append('|');
                sb.Append(Item[i].AdPrc).Append('|');
                sb.Append(Item[i].Oseq).Append('|');
                sb.Append(Item[i].Ordcond).Append('|');
            }
            sb.Remove(sb.Length - 1, 1);

            return sb.ToString();
        }
        override public string ToString()
        {
            return toLog();
        }

        /// <summary>
        /// One 119-byte row, filled in declaration order by the MB453 constructor.
        /// </summary>
        public class MB453Item
        {
            public char Omkt { get; set; }
            public string brokerId { get; set; }
            public string account { get; set; }
            public string Symbol { get; set; }
            public string SymbName { get; set; }
            public char Okind { get; set; }
            public char Otype { get; set; }
            public char Bscode { get; set; }
            public decimal Oprc { get; set; }
            public int Oqty { get; set; }
            public int DealQty { get; set; }
            public string OrderNo { get; set; }
            public string Tdate { get; set; }
            public string Otime { get; set; }
            public char Osrc { get; set; }
            public char Olin { get; set; }
            public decimal AdPrc { get; set; }
            public string Oseq { get; set; }
            public char Ordcond { get; set; }
        }
    }

    /// <summary>
    /// Serialize-only query type on a different topic from MB450 and MB452. Its body is
    /// 2+4+7+4+7+1+8+8+1+12 = 54 bytes, matching LEN.
    /// </summary>
    public class MB518 : VelneNo.MomBase
    {
        public string Topic { get; set; }

        readonly ushort LEN = 54;
        readonly ushort DT = 518;

        public ushort UserNo { get; set; }
        public string BranchCode { get; set; }
        public string Account { get; set; }
        public string Dep { get; set; }
        public string SubAccount { get; set; }
        public char Type { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public char FunCode { get; set; }
        public string UserDef { get; set; }

        /// <summary>
        /// Sets Topic here. The setter is public, so callers can still change it before sending.
        /// </summary>
        public MB518()
        {
            Topic = "FQuery.Sv";
            dataType = DT;
            length = LEN;
        }

        /// <summary>
        /// Starts with dataType and ends with UserDef and no separator.
        /// </summary>
        override public string toLog()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(dataType).Append('|');
            sb.Append(UserNo).Append('|');
            sb.Append(BranchCode).Append('|');
            sb.Append(Account).Append('|');
            sb.Append(Dep).Append('|');
            sb.Append(SubAccount).Append('|');
            sb.Append(Type).Append('|');
            sb.Append(StartDate).Append('|');
            sb.Append(EndDate).Append('|');
            sb.Append(FunCode).Append('|');
            sb.Append(UserDef);
            return sb.ToString();
        }
        override public string ToString()
        {
            return toLog();
        }
        /// <summary>
        /// Unlike MB450 and MB452, SubAccount is neither cut nor null-checked. Every string
        /// property, Dep included, must be non-null and within its width to keep 54 bytes.
        /// </summary>
        override public byte[] toBytes()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            byte[] raw = null;
            try
            {
                bw.Write(BitConverter.GetBytes(UserNo), 0, 2);
                bw.Write(ASCIIEncoder.GetBytes(BranchCode.PadRight(4, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Account.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Dep.PadRight(4, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(SubAccount.PadRight(7, ' ')));
                bw.Write(Type);
                bw.Write(ASCIIEncoder.GetBytes(StartDate.PadRight(8, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(EndDate.PadRight(8, ' ')));
                // FunCode and Type are chars written with the writer's encoding, one byte each for
                // ASCII values.
                bw.Write(FunCode);
                bw.Write(ASCIIEncoder.GetBytes(UserDef.PadRight(12, ' ')));
                raw = ms.ToArray();
            }
            finally { bw.Close(); ms.Close(); }

            return raw;
        }
    }

    /// <summary>
    /// Plain property holder. Nothing shown reads it from bytes or writes it to bytes. Its only
    /// behaviour is the comma-separated ToString.
    /// </summary>
    public class MB519Detail
    {
        public string BrokerId { get; set; }
        public string Account { get; set; }
        public string Department { get; set; }
        public string SubAccount { get; set; }
        public char FCode { get; set; }
        public string Exchange { get; set; }
        public string FCM { get; set; }
        public string FcmAcc { get; set; }
        public string OrgSysID { get; set; }
        public string OrgReqID { get; set; }
        public string FcmOrderNo { get; set; }
        public string TradeDate { get; set; }
        public char BS { get; set; }
        public string Commodity { get; set; }
        public string ComYM { get; set; }
        public decimal StrikePrice { get; set; }
        public char CP { get; set; }
        public int Qty { get; set; }
        public decimal Price { get; set; }
        public decimal StopPri { get; set; }
        public char PriType { get; set; }
        public char TimeInForce { get; set; }
        public char OpenClose { get; set; }
        public char DayTrade { get; set; }
        public string Sales { get; set; }
        public string OrderDate { get; set; }
        public string OrderTime { get; set; }
        public string DealTime { get; set; }
        public string OrderNo { get; set; }
        public string SysCnt { get; set; }
        public string UserDef { get; set; }
        public int OrgQty { get; set; }
        public int AvailQty { get; set; }
        public int DelQty { get; set; }
        public int SumDealQty { get; set; }
        public decimal AvgDealPrice { get; set; }
        public string ErrCode { get; set; }
        public int MsgLen { get; set; }
        public string Msg { get; set; }
        /// <summary>
        /// Fields are written in a fixed order that differs from the declarations: FCode comes
        /// after PriType. Every field, including the last, is followed by a comma. A null string
        /// appends nothing, which leaves two adjacent commas. Numbers are formatted with the
        /// current culture, so a decimal may itself contain a comma.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(BrokerId).Append(',');
            sb.Append(Account).Append(',');
            sb.Append(Department).Append(',');
            sb.Append(SubAccount).Append(',');
            sb.Append(Exchange).Append(',');
            sb.Append(FCM).Append(',');
            sb.Append(FcmAcc).Append(',');
            sb.Append(OrgSysID).Append(',');
            sb.Append(OrgReqID).Append(',');
            sb.Append(FcmOrderNo).Append(',');
            sb.Append(TradeDate).Append(',');
            sb.Append(BS).Append(',');
            sb.Append(Commodity).Append(',');
            sb.Append(ComYM).Append(',');
            sb.Append(StrikePrice).Append(',');
            sb.Append(CP).Append(',');
            sb.Append(Qty).Append(',');
            sb.Append(Price).Append(',');
            sb.Append(StopPri).Append(',');
            sb.Append(PriType).Append(',');
            sb.Append(FCode).Append(',');
            sb.Append(TimeInForce).Append(',');
            sb.Append(OpenClose).Append(',');
            sb.Append(DayTrade).Append(',');
            sb.Append(Sales).Append(',');
            sb.Append(OrderDate).Append(',');
            sb.Append(OrderTime).Append(',');
            sb.Append(DealTime).Append(',');
            sb.Append(OrderNo).Append(',');
            sb.Append(SysCnt).Append(',');
            sb.Append(UserDef).Append(',');
            sb.Append(OrgQty).Append(',');
            sb.Append(AvailQty).Append(',');
            sb.Append(DelQty).Append(',');
            sb.Append(SumDealQty).Append(',');
            sb.Append(AvgDealPrice).Append(',');
            sb.Append(ErrCode).Append(',');
            sb.Append(MsgLen).Append(',');
            sb.Append(Msg).Append(',');
            return sb.ToString();
        }
    }
}
