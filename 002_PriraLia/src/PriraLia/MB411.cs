/*
 * Parses a data type 411 message body into header fields and an array of rows. It can turn that
 * data back into a '|'-separated log line or into a framed byte packet. The byte constructor moves
 * one cursor from momBodyStart through a 32-byte header, then through Rows records of 26 six-byte
 * text fields each. It trims every field and finally stores the number of bytes consumed in
 * length. toBytes writes the same fields in the same order, right-padding each with spaces, so a
 * layout change must be made in the constructor, toLog and toBytes together.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using VelneNo;

namespace PriraLia
{
    /// <summary> 庫存與額度 </summary>
    public class MB411 : MomBase
    {
        /// <summary>
        /// Only the starting content length; the byte constructor replaces it with the number of
        /// body bytes it actually consumed.
        /// </summary>
        private readonly ushort LEN = 120;
        /// <summary>
        /// Copied into dataType, and written by toBytes as the two-byte type field right after STX.
        /// </summary>
        private readonly ushort DT = 411;

        // Additional Name Field
        public ushort Code;
        /// <summary>
        /// Count taken from the wire; it sizes Items and bounds every loop in this class, so Items
        /// must always hold at least Rows entries or toLog and toBytes index past its end.
        /// </summary>
        public ushort Rows;
        public string BrokerId;
        public string Account;
        public string SubAccount;
        public string UserDef;

        /// <summary>
        /// One entry per row in wire order; an empty array when Rows is 0.
        /// </summary>
        public MB411Item[] Items;
        /// <summary>
        /// One 156-byte row held as 26 trimmed text fields of six bytes each; quantities stay
        /// strings, so no numeric parsing or range check happens here.
        /// </summary>
        public class MB411Item
        {
            public string Symbol;
            public string STDeposit;
            public string ORDQtyDEB;
            public string MatchQtyDEB;
            public string ORDQtyDES;
            public string MatchQtyDES;
            public string LaveDeposit;
            public string LaveDepositS;
            public string STCredit;
            public string ORDQtyCRB;
            public string MatchQtyCRB;
            public string ORDQtyCRS;
            public string MatchQtyCRS;
            public string LaveCredit;
            public string STLend;
            public string ORDQtyLEB;
            public string MatchQtyLEB;
            public string ORDQtyLES;
            public string MatchQtyLES;
            public string LaveLend;
            public string STDepositOdd;
            public string ORDQtyDEOddB;
            public string MatchQtyDEOddB;
            public string ORDQtyDEOddS;
            public string MatchQtyDEOddS;
            public string LaveDepositOdd;

        }

        /// <summary>
        /// The header is 2 + 2 + 4 + 7 + 5 + 12 = 32 bytes; Code and Rows go through BitConverter,
        /// so they use the machine's byte order, the same order GetBytes uses in toBytes.
        /// </summary>
        public MB411(byte[] src)
        {
            dataType = DT;     // 資料類別
            length = LEN;      // 設定此MOM封包內容長度

            int index = momBodyStart; // 從Content開始

            // BitConverter throws if fewer than two bytes remain at index, so a truncated buffer
            // fails here rather than yielding a zero.
            Code = BitConverter.ToUInt16(src, index);
            index += 2;
            Rows = BitConverter.ToUInt16(src, index);
            index += 2;
            // 證券商代號
            BrokerId = ASCIIEncoder.GetString(src, index, 4).Trim();
            index += 4;
            // 客戶帳號
            Account = ASCIIEncoder.GetString(src, index, 7).Trim();
            index += 7;
            // 子帳號
            SubAccount = ASCIIEncoder.GetString(src, index, 5).Trim();
            index += 5;
            // 用戶定義欄位
            UserDef = ASCIIEncoder.GetString(src, index, 12).Trim();
            index += 12;

            // 資料
            Items = new MB411Item[Rows];
            // Each pass consumes 26 × 6 = 156 bytes and the cursor is never reset, so row x starts
            // at momBodyStart + 32 + 156x.
            for (int x = 0; x < Rows; x++)
            {
                Items[x] = new MB411Item();
                Items[x].Symbol = ASCIIEncoder.GetString(src, index, 6).Trim();
                index += 6;
                Items[x].STDeposit = ASCIIEncoder.GetString(src, index, 6).Trim();
                index += 6;
                Items[x].ORDQtyDEB = ASCIIEncoder.GetString(src, index, 6).Trim();
                index += 6;
                Items[x].MatchQtyDEB = ASCIIEncoder.GetString(src, index, 6).Trim();
                index += 6;
                Items[x].ORDQtyDES = ASCIIEncoder.GetString(src, index, 6).Trim();
                index += 6;
                Items[x].MatchQtyDES = ASCIIEncoder.GetString(src, index, 6).Trim();
                index += 6;
                Items[x].LaveDeposit = ASCIIEncoder.GetString(src, index, 6).Trim();
                index += 6;
                Items[x].LaveDepositS = ASCIIEncoder.GetString(src, index, 6).Trim();
                index += 6;
                Items[x].STCredit = ASCIIEncoder.GetString(src, index, 6).Trim();
                index += 6;
                Items[x].ORDQtyCRB = ASCIIEncoder.GetString(src, index, 6).Trim();
                index += 6;
                Items[x].MatchQtyCRB = ASCIIEncoder.GetString(src, index, 6).Trim();
                index += 6;
                Items[x].ORDQtyCRS = ASCIIEncoder.GetString(src, index, 6).Trim();
                index += 6;
                Items[x].MatchQtyCRS = ASCIIEncoder.GetString(src, index, 6).Trim();
                index += 6;
                Items[x].LaveCredit = ASCIIEncoder.GetString(src, index, 6).Trim();
                index += 6;
                Items[x].STLend = ASCIIEncoder.GetString(src, index, 6).Trim();
                index += 6;
                Items[x].ORDQtyLEB = ASCIIEncoder.GetString(src, index, 6).Trim();
                index += 6;
                Items[x].MatchQtyLEB = ASCIIEncoder.GetString(src, index, 6).Trim();
                index += 6;
                Items[x].ORDQtyLES = ASCIIEncoder.GetString(src, index, 6).Trim();
                index += 6;
                Items[x].MatchQtyLES = ASCIIEncoder.GetString(src, index, 6).Trim();
                index += 6;
                Items[x].LaveLend = ASCIIEncoder.GetString(src, index, 6).Trim();
                index += 6;
                Items[x].STDepositOdd = ASCIIEncoder.GetString(src, index, 6).Trim();
                index += 6;
                Items[x].ORDQtyDEOddB = ASCIIEncoder.GetString(src, index, 6).Trim();
                index += 6;
                Items[x].MatchQtyDEOddB = ASCIIEncoder.GetString(src, index, 6).Trim();
                index += 6;
                Items[x].ORDQtyDEOddS = ASCIIEncoder.GetString(src, index, 6).Trim();
                index += 6;
                Items[x].MatchQtyDEOddS = ASCIIEncoder.GetString(src, index, 6).Trim();
                index += 6;
                Items[x].LaveDepositOdd = ASCIIEncoder.GetString(src, index, 6).Trim();
                index += 6;
            }
            // Records the measured body size: for Rows = 2 this is 32 + 2 × 156 = 344, and toBytes
            // later writes this value as the length field.
            length = (ushort)(index - momBodyStart);   // 實際內容長度

        }

        /// <summary>
        /// Lists dataType, the header fields and every row field, each followed by '|', then drops
        /// the final separator.
        /// </summary>
        public override string toLog()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(dataType).Append('|')
                .Append(Code).Append('|')
                .Append(Rows).Append('|')
                .Append(BrokerId).Append('|')
                .Append(Account).Append('|')
                .Append(SubAccount).Append('|')
                .Append(UserDef).Append('|');
            for (int x = 0; x < Rows; x++)
            {
                // Row fields are appended in the order the constructor reads them, so the log
                // columns line up with the wire layout.
                sb.Append(Items[x].Symbol).Append('|')
                    .Append(Items[x].STDeposit).Append('|')
                    .Append(Items[x].ORDQtyDEB).Append('|')
                    .Append(Items[x].MatchQtyDEB).Append('|')
                    .Append(Items[x].ORDQtyDES).Append('|')
                    .Append(Items[x].MatchQtyDES).Append('|')
                    .Append(Items[x].LaveDeposit).Append('|')
                    .Append(Items[x].LaveDepositS).Append('|')
                    .Append(Items[x].STCredit).Append('|')
                    .Append(Items[x].ORDQtyCRB).Append('|')
                    .Append(Items[x].MatchQtyCRB).Append('|')
                    .Append(Items[x].ORDQtyCRS).Append('|')
                    .Append(Items[x].MatchQtyCRS).Append('|')
                    .Append(Items[x].LaveCredit).Append('|')
                    .Append(Items[x].STLend).Append('|')
                    .Append(Items[x].ORDQtyLEB).Append('|')
                    .Append(Items[x].MatchQtyLEB).Append('|')
                    .Append(Items[x].ORDQtyLES).Append('|')
                    .Append(Items[x].MatchQtyLES).Append('|')
                    .Append(Items[x].LaveLend).Append('|')
                    .Append(Items[x].STDepositOdd).Append('|')
                    .Append(Items[x].ORDQtyDEOddB).Append('|')
                    .Append(Items[x].MatchQtyDEOddB).Append('|')
                    .Append(Items[x].ORDQtyDEOddS).Append('|')
                    .Append(Items[x].MatchQtyDEOddS).Append('|')
                    .Append(Items[x].LaveDepositOdd).Append('|');
            }
            // Every append above ends in '|', including UserDef when Rows is 0, so there is always
            // exactly one trailing separator to remove.
            sb.Remove(sb.Length - 1, 1);
            return sb.ToString();
        }

        public override string ToString()
        {
            return toLog();
        }
        /// <summary>
        /// Frame order: STX, two-byte type, zero-padded topic area, one reserved byte, two-byte
        /// length, the 32-byte header, the rows, then ETX.
        /// </summary>
        public override byte[] toBytes()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            byte[] raw = null;
            try
            {
                bw.Write(STX);
                bw.Write(BitConverter.GetBytes(DT), 0, 2);
                bw.Write(ASCIIEncoder.GetBytes("SFinancial.Sv"));
                // The topic string just written is 13 characters, so this fills the rest of the
                // TOPIC_LEN area with zero bytes.
                for (int x = 13; x < TOPIC_LEN; x++) bw.Write((byte)0);
                bw.Write((byte)0); // 保留位置
                // Writes length as stored, not a recount of what follows; after parsing it equals
                // the body size, so rows added or removed later must be matched by updating
                // length.
                bw.Write(BitConverter.GetBytes(length), 0, 2);
                bw.Write(BitConverter.GetBytes(Code), 0, 2);
                bw.Write(BitConverter.GetBytes(Rows), 0, 2);
                // PadRight only lengthens, so each value must already fit its width (4 here) or
                // every later field shifts; a null value throws.
                bw.Write(ASCIIEncoder.GetBytes(BrokerId.PadRight(4, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Account.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(SubAccount.PadRight(5, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(UserDef.PadRight(12, ' ')));
                for (int x = 0; x < Rows; x++)
                {
                    // Row fields go out in constructor order, each padded to six bytes.
                    bw.Write(ASCIIEncoder.GetBytes(Items[x].Symbol.PadRight(6, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(Items[x].STDeposit.PadRight(6, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(Items[x].ORDQtyDEB.PadRight(6, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(Items[x].MatchQtyDEB.PadRight(6, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(Items[x].ORDQtyDES.PadRight(6, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(Items[x].MatchQtyDES.PadRight(6, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(Items[x].LaveDeposit.PadRight(6, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(Items[x].LaveDepositS.PadRight(6, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(Items[x].STCredit.PadRight(6, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(Items[x].ORDQtyCRB.PadRight(6, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(Items[x].MatchQtyCRB.PadRight(6, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(Items[x].ORDQtyCRS.PadRight(6, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(Items[x].MatchQtyCRS.PadRight(6, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(Items[x].LaveCredit.PadRight(6, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(Items[x].STLend.PadRight(6, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(Items[x].ORDQtyLEB.PadRight(6, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(Items[x].MatchQtyLEB.PadRight(6, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(Items[x].ORDQtyLES.PadRight(6, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(Items[x].MatchQtyLES.PadRight(6, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(Items[x].LaveLend.PadRight(6, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(Items[x].STDepositOdd.PadRight(6, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(Items[x].ORDQtyDEOddB.PadRight(6, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(Items[x].MatchQtyDEOddB.PadRight(6, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(Items[x].ORDQtyDEOddS.PadRight(6, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(Items[x].MatchQtyDEOddS.PadRight(6, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(Items[x].LaveDepositOdd.PadRight(6, ' ')));
                }
                // ETX closes the frame after the last row; with Rows = 0 it follows UserDef
                // directly.
                bw.Write(ETX);
                raw = ms.ToArray();
            }
            finally
            {
                // Runs whether or not a write throws; ms.ToArray has already copied the bytes, so
                // closing afterwards does not lose them.
                bw.Close();
                ms.Close();
                bw = null;
                ms = null;
            }
            return raw;
        }
    }
}
