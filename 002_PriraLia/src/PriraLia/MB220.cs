/*
 * Builds the outgoing request message with data type 220. Callers fill the public properties, and
 * the constructor sets MomBase's dataType and length. toBytes then lays the properties out as a
 * fixed-width binary record: a header, the run of order fields that PlaintextToString and
 * PlaintextBase64ToString also build, a four-digit length with the PlantxtBase64 text, and a
 * four-digit length with SignedData. toBytes reads PlantxtBase64 and SignedData as given and never
 * derives them, so both must be assigned before it is called. toLog and ToString give a
 * pipe-separated text form for logging.
 */
using VelneNo;
using System;
using System.IO;

namespace PriraLia
{
    public class MB220 : MomBase
    {
        #region Field
        /// <summary>
        /// Fixed topic string, exposed read-only through Topic; MB221 and MB223 use the same value.
        /// </summary>
        private const string _topic = "FModify.Sv";
        public string Topic => _topic;
        /// <summary>
        /// The constructor copies LEN and DT into MomBase's length and dataType; toBytes also
        /// writes DT again inside the body.
        /// </summary>
        private readonly UInt16 LEN = 140;
        private readonly UInt16 DT = 220;

        #region Headerfield

        #endregion Headerfield

        /// <summary>
        /// toBytes writes this as a fixed two-byte value and toLog prints it; it is not computed
        /// from the fields, so changing the plaintext layout does not change it.
        /// </summary>
        public readonly UInt16 plaintext_len = 77;
        #endregion Field

        #region Properties
        public UInt16 User_no { get; set; }
        /// <summary>
        /// Defaults to a four-byte array. toLog and toBytes index elements 0 to 3, so a shorter
        /// array throws IndexOutOfRangeException and any extra elements are ignored.
        /// </summary>
        public Byte[] IP { get; set; } = new byte[4];
        public String Source { get; set; }
        public String ID { get; set; }
        public String Cert_no { get; set; }
        public String Userdef { get; set; }
        public String Branch_id { get; set; }
        public String Account { get; set; }
        public Char ApplyType { get; set; }
        public String TradeDate { get; set; }
        public String OrderNo { get; set; }
        public String MatchSeq { get; set; }
        public String OrderNoSeq { get; set; }
        public String OrderNo2 { get; set; }
        public String MatchSeq2 { get; set; }
        public String OrderNoSeq2 { get; set; }
        public String Qty { get; set; }
        public String TradeDate2 { get; set; }
        public Char CAFlag { get; set; }
        /// <summary>
        /// toBytes reads neither PlantxtBase64Len nor SignedDataLen; it takes the length prefixes
        /// from the string lengths of PlantxtBase64 and SignedData instead.
        /// </summary>
        public Int32 PlantxtBase64Len { get; set; }
        public String PlantxtBase64 { get; set; }
        public Int32 SignedDataLen { get; set; }
        public String SignedData { get; set; }
        #endregion Properties

        #region Constructor
        /// <summary>
        /// Internal, so only code in this assembly can create instances. It sets the header type
        /// and length and leaves every string property null; toBytes calls PadRight or Length on
        /// all of them except Cert_no, so each must be assigned first.
        /// </summary>
        internal MB220()
        {
            dataType = DT;
            length = LEN;
        }
        #endregion Constructor

        #region Methods

        #region Converter
        /// <summary>
        /// Joins the values with '|' and ends with a trailing '|'. The order is not the wire order:
        /// Userdef comes last here but right after plaintext_len in toBytes, and both dataType and
        /// DT are printed. A null string prints as empty, and the IP is shown dotted, e.g.
        /// {10,0,0,1} as 10.0.0.1.
        /// </summary>
        public override string toLog()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(dataType).Append('|');
            sb.Append(User_no).Append('|');
            sb.Append(IP[0]).Append('.').Append(IP[1]).Append('.').Append(IP[2]).Append('.').Append(IP[3]).Append('|');
            sb.Append(Source).Append('|');
            sb.Append(ID).Append('|');
            sb.Append(Cert_no).Append('|');
            sb.Append(DT).Append('|');
            sb.Append(plaintext_len).Append('|');
            sb.Append(Branch_id).Append('|');
            sb.Append(Account).Append('|');
            sb.Append(ApplyType).Append('|');
            sb.Append(TradeDate).Append('|');
            sb.Append(OrderNo).Append('|');
            sb.Append(MatchSeq).Append('|');
            sb.Append(OrderNoSeq).Append('|');
            sb.Append(OrderNo2).Append('|');
            sb.Append(MatchSeq2).Append('|');
            sb.Append(OrderNoSeq2).Append('|');
            sb.Append(Qty).Append('|');
            sb.Append(TradeDate2).Append('|');
            sb.Append(CAFlag).Append('|');
            sb.Append(PlantxtBase64).Append('|');
            sb.Append(SignedData).Append('|');
            sb.Append(Userdef).Append('|');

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
            Byte[] buf = null;
            try
            {
                // BitConverter gives the two bytes in the machine's byte order, e.g. DT 220
                // becomes 0xDC 0x00 on little-endian hardware.
                bw.Write(BitConverter.GetBytes(User_no), 0, 2);
                bw.Write(IP[0]);
                bw.Write(IP[1]);
                bw.Write(IP[2]);
                bw.Write(IP[3]);
                // PadRight never truncates, so an over-long value widens its field and shifts
                // every later byte of the record.
                bw.Write(ASCIIEncoder.GetBytes(Source.PadRight(3, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(ID.PadRight(12, ' ')));
                // A null Cert_no becomes 50 spaces; no other field here has a null fallback.
                if (Cert_no == null)
                    bw.Write(ASCIIEncoder.GetBytes(new string(' ', 50)));
                else
                    bw.Write(ASCIIEncoder.GetBytes(Cert_no.PadRight(50, ' ')));
                bw.Write(BitConverter.GetBytes(DT), 0, 2);
                bw.Write(BitConverter.GetBytes(plaintext_len), 0, 2);
                bw.Write(ASCIIEncoder.GetBytes(Userdef.PadRight(12, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Branch_id.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Account.PadRight(7, ' ')));
                // BinaryWriter.Write(char) encodes with the writer's default UTF-8 encoding. An
                // ASCII character takes one byte, but any other character takes more and moves the
                // rest of the layout.
                bw.Write(ApplyType);
                bw.Write(ASCIIEncoder.GetBytes(TradeDate.PadRight(10, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(OrderNo.PadRight(8, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(MatchSeq.PadRight(10, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(OrderNoSeq.PadRight(3, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(OrderNo2.PadRight(8, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(MatchSeq2.PadRight(10, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(OrderNoSeq2.PadRight(3, ' ')));
                // Qty is the only body field padded on the left with zeros, e.g. "12" becomes
                // "0012".
                bw.Write(ASCIIEncoder.GetBytes(Qty.PadLeft(4, '0')));
                bw.Write(ASCIIEncoder.GetBytes(TradeDate2.PadRight(10, ' ')));
                bw.Write(CAFlag);
                // 25 spaces of filler close the fixed part of the body; the plaintext methods end
                // with the same filler.
                bw.Write(ASCIIEncoder.GetBytes("".PadRight(25, ' ')));
                // The prefix is the character count zero-padded to four digits. With one byte per
                // character, the 107-byte plaintext from PlaintextBase64ToString gives 144 Base64
                // characters, written as "0144". A length of 10000 or more yields five digits.
                bw.Write(ASCIIEncoder.GetBytes(PlantxtBase64.Length.ToString().PadLeft(4, '0')));
                // Padding a string to its own length adds nothing, so the text is written as it
                // stands; a null PlantxtBase64 or SignedData throws before any buffer is returned.
                bw.Write(ASCIIEncoder.GetBytes(PlantxtBase64.PadRight(PlantxtBase64.Length, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(SignedData.Length.ToString().PadLeft(4, '0')));
                bw.Write(ASCIIEncoder.GetBytes(SignedData.PadRight(SignedData.Length, ' ')));

                // Taken inside the try so the bytes are copied before the finally closes the
                // writer and the stream. If any write throws, the exception propagates and nothing
                // is returned.
                buf = ms.ToArray();
            }
            finally
            {
                bw.Close();
                ms.Close();
            }

            return buf;
        }
        /// <summary>
        /// Rebuilds the body fields from Branch_id through the 25-space filler exactly as toBytes
        /// writes them, then decodes the bytes back to a string. With one byte per character that
        /// is 7+7+1+10+8+10+3+8+10+3+4+10+1+25 = 107 characters.
        /// </summary>
        internal string PlaintextToString()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            string returnstr;
            try
            {
                bw.Write(ASCIIEncoder.GetBytes(Branch_id.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Account.PadRight(7, ' ')));
                bw.Write(ApplyType);
                bw.Write(ASCIIEncoder.GetBytes(TradeDate.PadRight(10, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(OrderNo.PadRight(8, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(MatchSeq.PadRight(10, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(OrderNoSeq.PadRight(3, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(OrderNo2.PadRight(8, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(MatchSeq2.PadRight(10, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(OrderNoSeq2.PadRight(3, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Qty.PadLeft(4, '0')));
                bw.Write(ASCIIEncoder.GetBytes(TradeDate2.PadRight(10, ' ')));
                bw.Write(CAFlag);
                bw.Write(ASCIIEncoder.GetBytes("".PadRight(25, ' ')));
                returnstr = ASCIIEncoder.GetString(ms.ToArray());
            }
            finally
            {
                bw.Close();
                ms.Close();
            }
            return returnstr;
        }
        /// <summary>
        /// Produces the same bytes as PlaintextToString but returns them as Base64 instead of
        /// decoded text, so the result uses only the Base64 alphabet.
        /// </summary>
        internal string PlaintextBase64ToString()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            string returnstr;
            try
            {
                bw.Write(ASCIIEncoder.GetBytes(Branch_id.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Account.PadRight(7, ' ')));
                bw.Write(ApplyType);
                bw.Write(ASCIIEncoder.GetBytes(TradeDate.PadRight(10, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(OrderNo.PadRight(8, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(MatchSeq.PadRight(10, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(OrderNoSeq.PadRight(3, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(OrderNo2.PadRight(8, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(MatchSeq2.PadRight(10, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(OrderNoSeq2.PadRight(3, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Qty.PadLeft(4, '0')));
                bw.Write(ASCIIEncoder.GetBytes(TradeDate2.PadRight(10, ' ')));
                bw.Write(CAFlag);
                bw.Write(ASCIIEncoder.GetBytes("".PadRight(25, ' ')));
                returnstr = Convert.ToBase64String(ms.ToArray());
            }
            finally
            {
                bw.Close();
                ms.Close();
            }
            return returnstr;
        }
        #endregion Converter
        #endregion Methods
    }
}
