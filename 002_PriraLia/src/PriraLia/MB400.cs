/*
 * Builds an outgoing order message of data type 400 from settable properties and turns it into
 * fixed-width bytes or a pipe-separated log line. toBytes and ToBytesWithSignature write the same
 * layout: a 57-byte header (user number, IP, source, ID, certificate number, data type, plaintext
 * length) followed by a 99-byte plaintext body, with each string right-padded with spaces to its
 * width. PlaintextToString writes only that 99-byte body and returns it as text. toBytes
 * overwrites CertNo with a fixed value before writing it, so calling it changes what a later
 * ToBytesWithSignature or toLog shows.
 */
using System;
using System.Text;
using System.IO;
using VelneNo;

namespace PriraLia
{
    public class MB400 : MomBase
    {
        /// <summary>
        /// Fixed topic string with no setter, unlike the settable topic on the other request
        /// messages.
        /// </summary>
        public string Topic { get { return "SOrder.Sv"; } }
        public ushort UserNo { get; set; }
        /// <summary>
        /// The serializers write this whole array into the header, so it must hold exactly four
        /// bytes to keep later fields at their offsets; toLog reads indices 0 to 3 and throws on a
        /// shorter or null array.
        /// </summary>
        public byte[] IP { get; set; } = new byte[4];
        public string Source { get; set; }
        public string ID { get; set; }
        public string CertNo { get; set; }
        public ushort DataType { get; set; }
        /// <summary>
        /// Matches the size of the body written after the header:
        /// 1+4+7+7+1+5+1+1+6+1+10+1+8+5+12+20+8+1 = 99 bytes. This holds only while every string
        /// fits its width and each char encodes to one byte.
        /// </summary>
        public ushort PlaintextLen { get; } = 99;
        public char FunctionCode { get; set; }
        public string BranchID { get; set; }
        public string AccountNo { get; set; }
        public string SubAccountNo { get; set; }
        public char OrderMarket { get; set; }
        public string OrderNo { get; set; }
        public char Section { get; set; }
        public char OrderType { get; set; }
        public string Symbol { get; set; }
        public char BS { get; set; }
        public string Price { get; set; }
        public char PriceType { get; set; }
        public string Qty { get; set; }
        public string SalesNo { get; set; }
        public string UserDef { get; set; }
        public string SequenceNo { get; set; }
        public string OrderDate { get; set; }
        public char TimeInForce { get; set; }

        #region private變數
        //訊息長度
        private readonly ushort LEN = 200;
        /// <summary>
        /// Assigned to both the base dataType and the DataType property in the constructor, so the
        /// header field and the start of the log line carry the same code.
        /// </summary>
        private readonly ushort DT = 400;
        #endregion
        public MB400() : base()
        {
            // All order fields start unset. Every body string except OrderNo and SequenceNo must
            // be assigned before any serializer runs, since PadRight on null throws.
            base.dataType = DT;      //通訊協定的代碼
            base.length = LEN;   //本身資料格式長度
            DataType = DT;
        }

        public override string toLog()
        {
            StringBuilder sLog = new StringBuilder();

            // Fields are joined with '|' in wire order, with the base dataType first and the IP in
            // dotted form. A null string field appends nothing, leaving an empty slot between two
            // pipes.
            sLog.Append(dataType).Append('|')
                .Append(UserNo).Append('|')
                .Append(IP[0]).Append('.').Append(IP[1]).Append('.').Append(IP[2]).Append('.').Append(IP[3]).Append('|')
                .Append(Source).Append('|')
                .Append(ID).Append('|')
                .Append(CertNo).Append('|')
                .Append(DataType).Append('|')
                .Append(PlaintextLen).Append('|')
                .Append(FunctionCode).Append('|')
                .Append(BranchID).Append('|')
                .Append(AccountNo).Append('|')
                .Append(SubAccountNo).Append('|')
                .Append(OrderMarket).Append('|')
                .Append(OrderNo).Append('|')
                .Append(Section).Append('|')
                .Append(OrderType).Append('|')
                .Append(Symbol).Append('|')
                .Append(BS).Append('|')
                .Append(Price).Append('|')
                .Append(PriceType).Append('|')
                .Append(Qty).Append('|')
                .Append(SalesNo).Append('|')
                .Append(UserDef).Append('|')
                .Append(SequenceNo).Append('|')
                .Append(OrderDate).Append('|')
                .Append(TimeInForce);
            return sLog.ToString();
        }
        public override string ToString()
        {
            return toLog();
        }

        //不加簽
        public override byte[] toBytes()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter sw = new BinaryWriter(ms);

            byte[] rs = null;
            try
            {
                // Only the two bytes of the ushort are written, in the platform's byte order as
                // BitConverter gives them.
                sw.Write(BitConverter.GetBytes(UserNo), 0, 2);
                sw.Write(IP);
                // PadRight only pads. A value longer than its width is written in full and shifts
                // every later field, so each string must stay within its width; a null value here
                // throws NullReferenceException. Example: Source "AB" becomes "AB " (3 bytes).
                sw.Write(ASCIIEncoder.GetBytes(Source.PadRight(3, ' ')));
                sw.Write(ASCIIEncoder.GetBytes(ID.PadRight(12, ' ')));
                // Replaces whatever the caller set, and the new value stays on the object after
                // this call returns.
                CertNo = "NoCert";
                sw.Write(ASCIIEncoder.GetBytes(CertNo.PadRight(32, ' ')));
                sw.Write(BitConverter.GetBytes(DataType), 0, 2);
                sw.Write(BitConverter.GetBytes(PlaintextLen), 0, 2);
                // BinaryWriter encodes a char with its text encoding (UTF-8 by default). An ASCII
                // char takes one byte; any other char takes more and moves every later field.
                sw.Write(FunctionCode);
                sw.Write(ASCIIEncoder.GetBytes(BranchID.PadRight(4, ' ')));
                sw.Write(ASCIIEncoder.GetBytes(AccountNo.PadRight(7, ' ')));
                // Unlike the other strings, this field is both padded and cut to exactly seven
                // characters: "12" becomes "12" plus five spaces, and "ABCDEFGH" becomes
                // "ABCDEFG". The final PadRight changes nothing.
                sw.Write(ASCIIEncoder.GetBytes(SubAccountNo.PadRight(7, ' ').Substring(0, 7).PadRight(7, ' ')));
                sw.Write(OrderMarket);
                // OrderNo and SequenceNo are the only body strings allowed to be null. Each null
                // is replaced by spaces of its width, so the following fields keep their offsets.
                if(null != OrderNo)
                {
                    sw.Write(ASCIIEncoder.GetBytes(OrderNo.PadRight(5, ' ')));
                }
                else
                {
                    sw.Write(ASCIIEncoder.GetBytes(new string(' ', 5)));
                }
                sw.Write(Section);
                sw.Write(OrderType);
                sw.Write(ASCIIEncoder.GetBytes(Symbol.PadRight(6, ' ')));
                sw.Write(BS);
                sw.Write(ASCIIEncoder.GetBytes(Price.PadRight(10, ' ')));
                sw.Write(PriceType);
                sw.Write(ASCIIEncoder.GetBytes(Qty.PadRight(8, ' ')));
                sw.Write(ASCIIEncoder.GetBytes(SalesNo.PadRight(5, ' ')));
                sw.Write(ASCIIEncoder.GetBytes(UserDef.PadRight(12, ' ')));
                // A null SequenceNo becomes 20 spaces, so OrderDate still starts at its fixed
                // offset.
                if(null != SequenceNo)
                {
                    sw.Write(ASCIIEncoder.GetBytes(SequenceNo.PadRight(20, ' ')));
                }
                else
                {
                    sw.Write(ASCIIEncoder.GetBytes(new string(' ', 20)));
                }

                sw.Write(ASCIIEncoder.GetBytes(OrderDate.PadRight(8, ' ')));
                sw.Write(TimeInForce);

                // Read before the finally block closes the writer and stream. When every field
                // fits, the result is 57 header bytes plus 99 body bytes, 156 in all.
                rs = ms.ToArray();
            }
            finally
            {
                sw.Close();
                ms.Close();
            }
            return rs;
        }

        //含簽章
        public byte[] ToBytesWithSignature()
        {
            // Writes the same bytes as toBytes except in the certificate field. Here CertNo is
            // written as set, a null becomes 32 spaces, and the property is not modified.
            MemoryStream ms = new MemoryStream();
            BinaryWriter sw = new BinaryWriter(ms);

            byte[] rs = null;
            try
            {
                sw.Write(BitConverter.GetBytes(UserNo), 0, 2);
                sw.Write(IP);
                sw.Write(ASCIIEncoder.GetBytes(Source.PadRight(3, ' ')));
                sw.Write(ASCIIEncoder.GetBytes(ID.PadRight(12, ' ')));
                if (null == CertNo)
                {
                    sw.Write(ASCIIEncoder.GetBytes(new string(' ', 32))); //CertNo
                }
                else
                {
                    sw.Write(ASCIIEncoder.GetBytes(CertNo.PadRight(32, ' '))); //CertNo
                }
                sw.Write(BitConverter.GetBytes(DataType), 0, 2);
                sw.Write(BitConverter.GetBytes(PlaintextLen), 0, 2);
                sw.Write(FunctionCode);
                sw.Write(ASCIIEncoder.GetBytes(BranchID.PadRight(4, ' ')));
                sw.Write(ASCIIEncoder.GetBytes(AccountNo.PadRight(7, ' ')));
                sw.Write(ASCIIEncoder.GetBytes(SubAccountNo.PadRight(7, ' ').Substring(0, 7).PadRight(7, ' ')));
                sw.Write(OrderMarket);
                if (null != OrderNo)
                {
                    sw.Write(ASCIIEncoder.GetBytes(OrderNo.PadRight(5, ' ')));
                }
                else
                {
                    sw.Write(ASCIIEncoder.GetBytes(new string(' ', 5)));
                }
                sw.Write(Section);
                sw.Write(OrderType);
                sw.Write(ASCIIEncoder.GetBytes(Symbol.PadRight(6, ' ')));
                sw.Write(BS);
                sw.Write(ASCIIEncoder.GetBytes(Price.PadRight(10, ' ')));
                sw.Write(PriceType);
                sw.Write(ASCIIEncoder.GetBytes(Qty.PadRight(8, ' ')));
                sw.Write(ASCIIEncoder.GetBytes(SalesNo.PadRight(5, ' ')));
                sw.Write(ASCIIEncoder.GetBytes(UserDef.PadRight(12, ' ')));
                if (null != SequenceNo)
                {
                    sw.Write(ASCIIEncoder.GetBytes(SequenceNo.PadRight(20, ' ')));
                }
                else
                {
                    sw.Write(ASCIIEncoder.GetBytes(new string(' ', 20)));
                }
                
                sw.Write(ASCIIEncoder.GetBytes(OrderDate.PadRight(8, ' ')));
                sw.Write(TimeInForce);

                rs = ms.ToArray();
            }
            finally
            {
                sw.Close();
                ms.Close();
            }
            return rs;
        }

        public string PlaintextToString()
        {
            // Builds the 99-byte body alone, without the header, using the same field rules and
            // null handling as toBytes. It then turns those bytes back into text through
            // ASCIIEncoder.
            MemoryStream ms = new MemoryStream();
            BinaryWriter sw = new BinaryWriter(ms);
            string rs;
            try
            {
                sw.Write(FunctionCode);
                sw.Write(ASCIIEncoder.GetBytes(BranchID.PadRight(4, ' ')));
                sw.Write(ASCIIEncoder.GetBytes(AccountNo.PadRight(7, ' ')));
                sw.Write(ASCIIEncoder.GetBytes(SubAccountNo.PadRight(7, ' ').Substring(0, 7).PadRight(7, ' ')));
                sw.Write(OrderMarket);
                if (null != OrderNo)
                {
                    sw.Write(ASCIIEncoder.GetBytes(OrderNo.PadRight(5, ' ')));
                }
                else
                {
                    sw.Write(ASCIIEncoder.GetBytes(new string(' ', 5)));
                }
                sw.Write(Section);
                sw.Write(OrderType);
                sw.Write(ASCIIEncoder.GetBytes(Symbol.PadRight(6, ' ')));
                sw.Write(BS);
                sw.Write(ASCIIEncoder.GetBytes(Price.PadRight(10, ' ')));
                sw.Write(PriceType);
                sw.Write(ASCIIEncoder.GetBytes(Qty.PadRight(8, ' ')));
                sw.Write(ASCIIEncoder.GetBytes(SalesNo.PadRight(5, ' ')));
                sw.Write(ASCIIEncoder.GetBytes(UserDef.PadRight(12, ' ')));
                if (null != SequenceNo)
                {
                    sw.Write(ASCIIEncoder.GetBytes(SequenceNo.PadRight(20, ' ')));
                }
                else
                {
                    sw.Write(ASCIIEncoder.GetBytes(new string(' ', 20)));
                }
                sw.Write(ASCIIEncoder.GetBytes(OrderDate.PadRight(8, ' ')));
                sw.Write(TimeInForce);

                rs = ASCIIEncoder.GetString(ms.ToArray());
            }
            finally
            {
                sw.Close();
                ms.Close();
            }
            return rs;
        }
    }
}
