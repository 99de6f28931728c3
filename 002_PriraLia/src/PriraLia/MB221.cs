/*
 * Builds the outgoing request with data type 221: Branch_id and Acno, two sets of CommID, ComYM,
 * CP, StrikePrice and BS fields, then ApplyType, ApplyQty and CAFlag. Unlike MB220, toBytes
 * derives the Base64 block itself. It calls PlaintextBase64ToString on the current properties,
 * stores the byte counts in PlantxtBase64Len and SignedDataLen, and writes each length before its
 * data. The constructor sets MomBase's dataType and length, and toLog and ToString give a
 * pipe-separated text form.
 */
using VelneNo;
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace PriraLia
{
    public class MB221 : MomBase
    {
        #region Field
        private const string _topic = "FModify.Sv";
        public string Topic => _topic;
        /// <summary>
        /// The constructor copies these into MomBase's length and dataType; toBytes writes DT again
        /// after CertNo.
        /// </summary>
        private readonly UInt16 LEN = 180;
        private readonly UInt16 DT = 221;
        #region Headerfield
        #endregion Headerfield

        /// <summary>
        /// Written as a fixed two-byte value and not computed from the plaintext; PlaintextToString
        /// builds that plaintext at 84 characters, one byte each.
        /// </summary>
        public readonly UInt16 PlainTextLen = 71;
        #endregion Field

        #region Properties
        public UInt16 UserNo { get; set; }
        /// <summary>
        /// toBytes and toLog index elements 0 to 3, so the array needs at least four elements; any
        /// extras are ignored.
        /// </summary>
        public Byte[] IP { get; set; } = new byte[4];
        public String Source { get; set; }
        public String ID { get; set; }
        public String CertNo { get; set; }
        public String Userdef { get; set; }
        public String Branch_id { get; set; }
        public String Acno { get; set; }
        public String CommID { get; set; }
        public String ComYM1 { get; set; }
        public Char CP { get; set; }
        public String StrikePrice1 { get; set; }
        public Char BS { get; set; }
        public String CommID2 { get; set; }
        public String ComYM2 { get; set; }
        public Char CP2 { get; set; }
        public String StrikePrice2 { get; set; }
        public Char BS2 { get; set; }
        public Char ApplyType { get; set; }
        public String ApplyQty { get; set; }
        public Char CAFlag { get; set; }
        /// <summary>
        /// toBytes overwrites this with the byte count it writes, discarding any value set
        /// beforehand.
        /// </summary>
        public Int32 PlantxtBase64Len { get; set; }
        /// <summary>
        /// toBytes does not read this; it Base64-encodes the current fields instead, while toLog
        /// prints this property as assigned.
        /// </summary>
        public String PlantxtBase64 { get; set; }
        public Int32 SignedDataLen { get; set; }
        public String SignedData { get; set; }
        #endregion Properties

        #region Constructor
        /// <summary>
        /// Internal; sets the header type and length and leaves the string properties null. toBytes
        /// pads most of them, so those must be set first; CertNo alone has a null fallback.
        /// </summary>
        internal MB221()
        {
            dataType = DT;
            length = LEN;
        }
        #endregion Constructor

        #region Methods
        public override byte[] toBytes()
        {
            // The Base64 text is computed before the stream opens so its length prefix can be
            // written ahead of it. With one byte per character, the 84-byte plaintext becomes 112
            // Base64 characters.
            byte[] plantxtBase64Arr = ASCIIEncoder.GetBytes(PlaintextBase64ToString());
            // The cast to ushort wraps counts above 65535 before the value is stored in the Int32
            // property.
            PlantxtBase64Len = (ushort)plantxtBase64Arr.Length;
            byte[] SignedDataBase64 = ASCIIEncoder.GetBytes(SignedData);
            SignedDataLen = (ushort)SignedDataBase64.Length;
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            byte[] buf = null;
            try
            {
                // Two-byte values come from BitConverter in machine byte order, e.g. 221 is 0xDD
                // 0x00 on little-endian hardware.
                bw.Write(BitConverter.GetBytes(UserNo), 0, 2);
                bw.Write(IP[0]);
                bw.Write(IP[1]);
                bw.Write(IP[2]);
                bw.Write(IP[3]);
                // PadRight and PadLeft never truncate, so an over-long value widens its field and
                // shifts every later byte.
                bw.Write(ASCIIEncoder.GetBytes(Source.PadRight(3, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(ID.PadRight(12, ' ')));
                if (CertNo == null)
                    bw.Write(ASCIIEncoder.GetBytes(new string(' ', 50)));
                else
                    bw.Write(ASCIIEncoder.GetBytes(CertNo.PadRight(50, ' ')));
                bw.Write(BitConverter.GetBytes(DT), 0, 2);
                bw.Write(BitConverter.GetBytes(PlainTextLen), 0, 2);
                bw.Write(ASCIIEncoder.GetBytes(Userdef.PadRight(12, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Branch_id.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Acno.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(CommID.ToString().PadRight(10, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(ComYM1.PadRight(6, ' ')));
                // Char fields go through BinaryWriter's default UTF-8 encoding: one byte for
                // ASCII, more for any other character.
                bw.Write(CP);
                // Strike prices are zero-filled on the left to 13 characters, e.g. "1250" becomes
                // "0000000001250".
                bw.Write(ASCIIEncoder.GetBytes(StrikePrice1.PadLeft(13, '0')));
                bw.Write(BS);
                bw.Write(ASCIIEncoder.GetBytes(CommID2.ToString().PadRight(10, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(ComYM2.PadRight(6, ' ')));
                bw.Write(CP2);
                bw.Write(ASCIIEncoder.GetBytes(StrikePrice2.PadLeft(13, '0')));
                bw.Write(BS2);
                bw.Write(ApplyType);
                // Here ApplyQty is zero-filled on the left, e.g. "12" becomes "000012". Both
                // plaintext methods instead pad it on the right with spaces to "12    ", so the
                // Base64 block does not carry the same text as this field.
                bw.Write(ASCIIEncoder.GetBytes(ApplyQty.PadLeft(6, '0')));
                bw.Write(CAFlag);
                // The 25-space filler exists only in the body; the plaintext methods end at
                // CAFlag.
                bw.Write(ASCIIEncoder.GetBytes("".PadRight(25, ' ')));
                // Length prefixes are padded on the right with spaces rather than zeros, so 112
                // becomes "112 ".
                bw.Write(ASCIIEncoder.GetBytes(PlantxtBase64Len.ToString().PadRight(4, ' ')));
                bw.Write(plantxtBase64Arr);
                bw.Write(ASCIIEncoder.GetBytes(SignedDataLen.ToString().PadRight(4, ' ')));
                bw.Write(SignedDataBase64);

                // Copied inside the try, before the finally closes the writer and the stream; a
                // failed write propagates instead of returning a buffer.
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
        /// Pipe-joined with a trailing '|'. dataType appears both first and after CertNo, Userdef
        /// is left out, and PlantxtBase64 shows the property rather than the Base64 text toBytes
        /// sends.
        /// </summary>
        public override string toLog()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(dataType).Append('|');
            sb.Append(UserNo).Append('|');
            sb.Append(IP[0]).Append('.').Append(IP[1]).Append('.').Append(IP[2]).Append('.').Append(IP[3]).Append('|');
            sb.Append(Source).Append('|');
            sb.Append(ID).Append('|');
            sb.Append(CertNo).Append('|');
            sb.Append(dataType).Append('|');
            sb.Append(PlainTextLen).Append('|');
            sb.Append(Branch_id).Append('|');
            sb.Append(Acno).Append('|');
            sb.Append(CommID).Append('|');
            sb.Append(ComYM1).Append('|');
            sb.Append(CP).Append('|');
            sb.Append(StrikePrice1).Append('|');
            sb.Append(BS).Append('|');
            sb.Append(CommID2).Append('|');
            sb.Append(ComYM2).Append('|');
            sb.Append(CP2).Append('|');
            sb.Append(StrikePrice2).Append('|');
            sb.Append(BS2).Append('|');
            sb.Append(ApplyType).Append('|');
            sb.Append(ApplyQty).Append('|');
            sb.Append(CAFlag).Append('|');
            sb.Append(PlantxtBase64).Append('|');
            sb.Append(SignedData).Append('|');
            return sb.ToString();
        }
        public override string ToString()
        {
            return toLog();
        }
        /// <summary>
        /// Builds the fields from Branch_id to CAFlag and decodes them back to text:
        /// 7+7+10+6+1+13+1+10+6+1+13+1+1+6+1 = 84 characters at one byte each.
        /// </summary>
        public string PlaintextToString()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            string returnstr;
            try
            {
                bw.Write(ASCIIEncoder.GetBytes(Branch_id.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Acno.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(CommID.ToString().PadRight(10, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(ComYM1.PadRight(6, ' ')));
                bw.Write(CP);
                bw.Write(ASCIIEncoder.GetBytes(StrikePrice1.PadLeft(13, '0')));
                bw.Write(BS);
                bw.Write(ASCIIEncoder.GetBytes(CommID2.ToString().PadRight(10, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(ComYM2.PadRight(6, ' ')));
                bw.Write(CP2);
                bw.Write(ASCIIEncoder.GetBytes(StrikePrice2.PadLeft(13, '0')));
                bw.Write(BS2);
                bw.Write(ApplyType);
                bw.Write(ASCIIEncoder.GetBytes(ApplyQty.PadRight(6, ' ')));
                bw.Write(CAFlag);
                returnstr= ASCIIEncoder.GetString(ms.ToArray());
            }
            finally
            {
                bw.Close();
                ms.Close();
            }
            return returnstr;
        }

        /// <summary>
        /// Produces the same bytes as PlaintextToString, returned as Base64; toBytes calls it to
        /// build the block it sends.
        /// </summary>
        public string PlaintextBase64ToString()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            string returnstr;
            try
            {
                bw.Write(ASCIIEncoder.GetBytes(Branch_id.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Acno.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(CommID.ToString().PadRight(10, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(ComYM1.PadRight(6, ' ')));
                bw.Write(CP);
                bw.Write(ASCIIEncoder.GetBytes(StrikePrice1.PadLeft(13, '0')));
                bw.Write(BS);
                bw.Write(ASCIIEncoder.GetBytes(CommID2.ToString().PadRight(10, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(ComYM2.PadRight(6, ' ')));
                bw.Write(CP2);
                bw.Write(ASCIIEncoder.GetBytes(StrikePrice2.PadLeft(13, '0')));
                bw.Write(BS2);
                bw.Write(ApplyType);
                bw.Write(ASCIIEncoder.GetBytes(ApplyQty.PadRight(6, ' ')));
                bw.Write(CAFlag);
                returnstr = System.Convert.ToBase64String(ms.ToArray()); ;
            }
            finally
            {
                bw.Close();
                ms.Close();
            }
            return returnstr;
        }

        #endregion Methods
    }
}
