/*
 * Holds one type-230 order request as a fixed-width record and moves it between three forms:
 * parsed from a received buffer starting at the inherited body offset, written back to bytes, and
 * rendered as pipe-separated log text. The record is a 57-byte header (user number, four IP bytes,
 * source, ID, certificate number, type code, plaintext length) followed by a 92-byte plaintext
 * body, which together make the 149 bytes in LEN. toBytes emits header and body with no framing
 * bytes, while PlaintextToString and PlaintextBase64ToString emit only the body, with SeqNo, Qty
 * and Price aligned to the right instead of the left. SetForSpeedyAlternative changes the type
 * code that toBytes writes, so it has to run before toBytes for the change to appear in the
 * output.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Forms;

namespace PriraLia
{
    /// <summary>
    /// Text fields are space-padded on write and trimmed on read, so leading or trailing spaces in
    /// a value do not survive a round trip. PadRight never shortens a string, so a value longer
    /// than its field widens the output and shifts every later field out of place.
    /// </summary>
    public class MB230 : VelneNo.MomBase
    {
        #region Private Members
        #endregion

        #region Public Members

        #region Header
        public string Topic { get; set; }
        public ushort UserNo { get; set; }
        /// <summary>
        /// The byte constructor fills it in the order the bytes are received, and toBytes writes
        /// the whole array as it is. An array of any length other than four therefore changes the
        /// header size.
        /// </summary>
        public byte[] IP { get; set; } = new byte[4];
        public string Source { get; set; }
        public string ID { get; set; }
        public string CertNo { get; set; }
        /// <summary>
        /// This is the byte count of the plaintext body: 3+1+5+3+7+1+7+1+20+8+1+5+1+10+1+1+3+1+1+12
        /// = 92. The byte constructor replaces it with the value read from the buffer, and toBytes
        /// writes that value back unchanged.
        /// </summary>
        public readonly ushort plaintextLen = 92;
        #endregion
        #region Plaintext
        public string OrderMod { get; set; }
        public char Fcode { get; set; }
        public string OrderNo { get; set; }
        public string BranchID { get; set; }
        public string AcNo { get; set; }
        public char AcNoFlag { get; set; }
        public string SubAcNo { get; set; }
        public char Omkt { get; set; }
        public string Symbol { get; set; }
        public string SeqNo { get; set; }
        public char BScode { get; set; }
        public string Qty { get; set; }
        public char PriceFlag { get; set; }
        public string Price { get; set; }
        public char TimeInForce { get; set; }
        public char OffSet { get; set; }
        public string OrgWebID { get; set; }
        public char MarketType { get; set; }
        public char SysID { get; set; }
        public string UserDef { get; set; }
        #endregion
        #endregion

        #region Private Members
        /// <summary>
        /// This is the type code that toBytes writes into the header. It is not readonly because
        /// the byte constructor overwrites it with the received value and SetForSpeedyAlternative
        /// sets it to 207.
        /// </summary>
        private ushort DT = 230;
        /// <summary>
        /// The total record size is the 57-byte header (2+4+3+12+32+2+2) plus the 92-byte
        /// plaintext.
        /// </summary>
        private readonly ushort LEN = 149;
        #endregion

        #region Constructors
        /// <summary>
        /// Builds an outgoing request. Every string field except CertNo, OrderNo, SeqNo and
        /// OrgWebID must be assigned before toBytes, because toBytes dereferences them without a
        /// null check.
        /// </summary>
        public MB230()
        {
            Topic = "FOrder.Sv";
            base.dataType = DT;
            base.length = LEN;

        }

        /// <summary>
        /// Reads the fields in a fixed order from src, starting at momBodyStart, and src must hold
        /// at least momBodyStart + 149 bytes or a read throws. base.dataType is fixed at 230 before
        /// parsing, while the DT field and plaintextLen take whatever the buffer carries, so the
        /// two type codes can differ.
        /// </summary>
        public MB230(Byte[] src)
        {
            Topic = "FOrder.Sv";
            base.dataType = DT;
            base.length = LEN;

            // This is the offset supplied by the base class where the body begins. Each read below
            // advances it by the width noted in the comment above that read.
            Int32 index = momBodyStart;
            #region Header
            //2
            this.UserNo = BitConverter.ToUInt16(src, index);index += 2;
            //4
            IP[0] = src[index]; index += 1;
            IP[1] = src[index]; index += 1;
            IP[2] = src[index]; index += 1;
            IP[3] = src[index]; index += 1;
            //3
            this.Source = ASCIIEncoder.GetString(src, index, 3).Trim();index += 3;
            //12
            this.ID = ASCIIEncoder.GetString(src, index, 12).Trim();index += 12;
            //32
            this.CertNo = ASCIIEncoder.GetString(src, index, 32).Trim();index += 32;
            //2
            this.DT = BitConverter.ToUInt16(src, index); index += 2;
            //2
            this.plaintextLen = BitConverter.ToUInt16(src, index); index += 2;
            #endregion
            //3
            this.OrderMod = ASCIIEncoder.GetString(src, index, 3).Trim();index += 3;
            //1
            this.Fcode = (Char)src[index]; index += 1;
            //5
            this.OrderNo = ASCIIEncoder.GetString(src, index, 5).Trim();index += 5;
            //3
            this.BranchID = ASCIIEncoder.GetString(src, index, 3).Trim();index += 3;
            //7
            this.AcNo = ASCIIEncoder.GetString(src, index, 7).Trim();index += 7;
            //1
            this.AcNoFlag = (Char)src[index]; index += 1;
            //7
            this.SubAcNo = ASCIIEncoder.GetString(src, index, 7).Trim();index += 7;
            //1
            this.Omkt = (Char)src[index]; index += 1;
            //20
            this.Symbol = ASCIIEncoder.GetString(src, index, 20).Trim();index += 20;
            //8
            this.SeqNo = ASCIIEncoder.GetString(src, index, 8).Trim();index += 8;
            //1
            this.BScode = (Char)src[index]; index += 1;
            //5
            this.Qty = ASCIIEncoder.GetString(src, index, 5).Trim();index += 5;
            //1
            this.PriceFlag = (Char)src[index]; index += 1;
            //10
            this.Price = ASCIIEncoder.GetString(src, index, 10).Trim();index += 10;
            //1
            this.TimeInForce = (Char)src[index]; index += 1;
            //1
            this.OffSet = (Char)src[index]; index += 1;
            //3
            this.OrgWebID = ASCIIEncoder.GetString(src, index, 3).Trim();index += 3;
            //1
            this.MarketType = (Char)src[index]; index += 1;
            //1
            this.SysID = (Char)src[index]; index += 1;
            //12
            this.UserDef = ASCIIEncoder.GetString(src, index, 12).Trim();index += 12;
        }
        #endregion

        #region toString
        /// <summary>
        /// Renders the header and then the plaintext as one pipe-separated line, with the IP shown
        /// as dotted decimal. The DT and plaintextLen entries are the field values, so for a parsed
        /// record they show the received codes rather than base.dataType.
        /// </summary>
        public override string toLog()
        {
            StringBuilder sb = new StringBuilder();

            #region Header
            sb
                .Append(UserNo).Append('|')
                .Append(IP[0]).Append('.')
                .Append(IP[1]).Append('.')
                .Append(IP[2]).Append('.')
                .Append(IP[3]).Append('|')
                .Append(Source).Append('|')
                .Append(ID).Append('|')
                .Append(CertNo).Append('|')
                .Append(DT).Append('|')//dataType
                .Append(plaintextLen).Append('|')//length
                ;
            #endregion
            #region Plaintext
            sb
                .Append(OrderMod).Append('|')
                .Append(Fcode).Append('|')
                .Append(OrderNo).Append('|')
                .Append(BranchID).Append('|')
                .Append(AcNo).Append('|')
                .Append(AcNoFlag).Append('|')
                .Append(SubAcNo).Append('|')
                .Append(Omkt).Append('|')
                .Append(Symbol).Append('|')
                .Append(SeqNo).Append('|')
                .Append(BScode).Append('|')
                .Append(Qty).Append('|')
                .Append(PriceFlag).Append('|')
                .Append(Price).Append('|')
                .Append(TimeInForce).Append('|')
                .Append(OffSet).Append('|')
                .Append(OrgWebID).Append('|')
                .Append(MarketType).Append('|')
                .Append(SysID).Append('|')
                .Append(UserDef)
                ;
            #endregion
            return sb.ToString();
        }

        /// <summary>
        /// Delegates to toLog, so string formatting and the debugger show the same pipe-separated
        /// text.
        /// </summary>
        public override string ToString()
        {
            return this.toLog();
        }
        #endregion

        #region toBytes
        /// <summary>
        /// Writes the header and body only, without any framing bytes. UserNo, DT and plaintextLen
        /// go through BitConverter, so they are written in the machine's native byte order, which
        /// matches how the byte constructor reads them back.
        /// </summary>
        public override byte[] toBytes()
        {
            //===Variables===
            System.IO.MemoryStream _ms = new System.IO.MemoryStream();
            // The char fields below go through BinaryWriter.Write(char), which uses the writer's
            // default UTF-8 encoding, so each one takes a single byte only when the character is
            // ASCII.
            System.IO.BinaryWriter _bw = new System.IO.BinaryWriter(_ms);

            Byte[] _result_array = null;
            try
            {
                //===Plaintext===
                #region Header
                _bw.Write(BitConverter.GetBytes(UserNo), 0, 2);
                _bw.Write(IP);
                _bw.Write(ASCIIEncoder.GetBytes(Source.PadRight(3, ' ')));
                _bw.Write(ASCIIEncoder.GetBytes(ID.PadRight(12, ' ')));
                // A null certificate number is written as 32 spaces. OrderNo, SeqNo and OrgWebID
                // get the same substitution, so those four may be left unset on an outgoing order.
                if (CertNo == null)
                    _bw.Write(ASCIIEncoder.GetBytes("".PadRight(32, ' ')));
                else
                    _bw.Write(ASCIIEncoder.GetBytes(CertNo.PadRight(32, ' ')));
                // Writes the field value, which is 230 unless it was parsed from a buffer or
                // changed by SetForSpeedyAlternative.
                _bw.Write(BitConverter.GetBytes(DT), 0, 2);

                _bw.Write(BitConverter.GetBytes(plaintextLen), 0, 2);
                #endregion
                #region Plaintext
                _bw.Write(ASCIIEncoder.GetBytes(OrderMod.PadRight(3, ' ')));
                _bw.Write(Fcode);
                if (OrderNo == null)
                    _bw.Write(ASCIIEncoder.GetBytes("".PadRight(5, ' ')));
                else
                    _bw.Write(ASCIIEncoder.GetBytes(OrderNo.PadRight(5, ' ')));
                _bw.Write(ASCIIEncoder.GetBytes(BranchID.PadRight(3, ' ')));
                _bw.Write(ASCIIEncoder.GetBytes(AcNo.PadRight(7, ' ')));
                _bw.Write(AcNoFlag);
                _bw.Write(ASCIIEncoder.GetBytes(SubAcNo.PadRight(7, ' ')));
                _bw.Write(Omkt);
                _bw.Write(ASCIIEncoder.GetBytes(Symbol.PadRight(20, ' ')));
                if (SeqNo == null)
                    _bw.Write(ASCIIEncoder.GetBytes("".PadRight(8, ' ')));
                else
                _bw.Write(ASCIIEncoder.GetBytes(SeqNo.PadRight(8, ' ')));
                _bw.Write(BScode);
                _bw.Write(ASCIIEncoder.GetBytes(Qty.PadRight(5, ' ')));
                _bw.Write(PriceFlag);
                _bw.Write(ASCIIEncoder.GetBytes(Price.PadRight(10, ' ')));
                _bw.Write(TimeInForce);
                _bw.Write(OffSet);

                // A blank or whitespace-only OrgWebID is written as three spaces, so a tab, for
                // example, is replaced by spaces rather than copied.
                if (string.IsNullOrWhiteSpace(OrgWebID))
                    _bw.Write(ASCIIEncoder.GetBytes("".PadRight(3, ' ')));
                else
                    _bw.Write(ASCIIEncoder.GetBytes(OrgWebID.PadRight(3, ' ')));
                _bw.Write(MarketType);
                _bw.Write(SysID);
                _bw.Write(ASCIIEncoder.GetBytes(UserDef.PadRight(12, ' ')));

                #endregion
                _result_array = _ms.ToArray();
            }
            finally
            {
                // This runs even when a null field throws above, and it closes both streams. The
                // exception then propagates, so the method returns nothing.
                _bw.Close();
                _ms.Close();
            }

            return _result_array;
        }

        /// <summary>
        /// Writes the same fields as toBytes but returns them as a string. SeqNo (8), Qty (5) and
        /// Price (10) are padded on the left here, so Qty "3" becomes "    3" in this output but "3
        /// " in toBytes.
        /// </summary>
        public string PlaintextToString()
        {
            //===Variables===
            System.IO.MemoryStream _ms = new System.IO.MemoryStream();
            System.IO.BinaryWriter _bw = new System.IO.BinaryWriter(_ms);
            string _result = null;
            try
            {
                #region Plaintext
                _bw.Write(ASCIIEncoder.GetBytes(OrderMod.PadRight(3, ' ')));
                _bw.Write(Fcode);
                _bw.Write(ASCIIEncoder.GetBytes((OrderNo ?? "").PadRight(5, ' ')));
                _bw.Write(ASCIIEncoder.GetBytes(BranchID.PadRight(3, ' ')));
                _bw.Write(ASCIIEncoder.GetBytes(AcNo.PadRight(7, ' ')));
                _bw.Write(AcNoFlag);
                _bw.Write(ASCIIEncoder.GetBytes(SubAcNo.PadRight(7, ' ')));
                _bw.Write(Omkt);
                _bw.Write(ASCIIEncoder.GetBytes(Symbol.PadRight(20, ' ')));
                _bw.Write(ASCIIEncoder.GetBytes((SeqNo ?? "").PadLeft(8, ' ')));
                _bw.Write(BScode);
                _bw.Write(ASCIIEncoder.GetBytes(Qty.PadLeft(5, ' ')));
                _bw.Write(PriceFlag);
                _bw.Write(ASCIIEncoder.GetBytes(Price.PadLeft(10, ' ')));
                _bw.Write(TimeInForce);
                _bw.Write(OffSet);

                if (string.IsNullOrWhiteSpace(OrgWebID))
                    _bw.Write(ASCIIEncoder.GetBytes("".PadRight(3, ' ')));
                else
                    _bw.Write(ASCIIEncoder.GetBytes(OrgWebID.PadRight(3, ' ')));
                _bw.Write(MarketType);
                _bw.Write(SysID);
                _bw.Write(ASCIIEncoder.GetBytes(UserDef.PadRight(12, ' ')));

                #endregion
                // Turns the written bytes back into a string using the same encoder that produced
                // the text fields.
                _result = ASCIIEncoder.GetString(_ms.ToArray());
            }
            finally
            {
                _bw.Close();
                _ms.Close();
            }

            return _result;
        }

        /// <summary>
        /// Builds the same right-aligned body as PlaintextToString and returns it Base64-encoded.
        /// For the 92-byte body the result is 124 characters, because 92 bytes make 31 groups of 3
        /// and each group becomes 4 characters.
        /// </summary>
        public string PlaintextBase64ToString()
        {
            //===Variables===
            System.IO.MemoryStream _ms = new System.IO.MemoryStream();
            System.IO.BinaryWriter _bw = new System.IO.BinaryWriter(_ms);
            string _result = null;
            try
            {
                #region Plaintext
                _bw.Write(ASCIIEncoder.GetBytes(OrderMod.PadRight(3, ' ')));
                _bw.Write(Fcode);
                _bw.Write(ASCIIEncoder.GetBytes((OrderNo ?? "").PadRight(5, ' ')));
                _bw.Write(ASCIIEncoder.GetBytes(BranchID.PadRight(3, ' ')));
                _bw.Write(ASCIIEncoder.GetBytes(AcNo.PadRight(7, ' ')));
                _bw.Write(AcNoFlag);
                _bw.Write(ASCIIEncoder.GetBytes(SubAcNo.PadRight(7, ' ')));
                _bw.Write(Omkt);
                _bw.Write(ASCIIEncoder.GetBytes(Symbol.PadRight(20, ' ')));
                _bw.Write(ASCIIEncoder.GetBytes((SeqNo ?? "").PadLeft(8, ' ')));
                _bw.Write(BScode);
                _bw.Write(ASCIIEncoder.GetBytes(Qty.PadLeft(5, ' ')));
                _bw.Write(PriceFlag);
                _bw.Write(ASCIIEncoder.GetBytes(Price.PadLeft(10, ' ')));
                _bw.Write(TimeInForce);
                _bw.Write(OffSet);

                // Unlike PlaintextToString, this replaces only null: a whitespace-only OrgWebID is
                // padded and written as given.
                _bw.Write(ASCIIEncoder.GetBytes((OrgWebID ?? "").PadRight(3, ' ')));


                _bw.Write(MarketType);
                _bw.Write(SysID);
                _bw.Write(ASCIIEncoder.GetBytes(UserDef.PadRight(12, ' ')));

                #endregion
                _result = Convert.ToBase64String(_ms.ToArray());
            }
            finally
            {
                _bw.Close();
                _ms.Close();
            }

            return _result;
        }
        #endregion
        /// <summary>
        /// Sets both the base type code and the DT field that toBytes writes to 207. LEN and the
        /// field layout stay the same, so only the type code in the header changes.
        /// </summary>
        public void SetForSpeedyAlternative()
        {
            dataType = 207;
            this.DT = 207;
        }
    }
}
