/*
 * Parses a type-413 trade report body into header fields and per-trade rows, and renders it back
 * as a '|'-separated log line or a framed byte packet. The byte constructor moves one cursor from
 * momBodyStart over the same 32-byte header as MB411. It then reads Rows records of 132 bytes, in
 * which most fields are trimmed text of 3 to 10 bytes and OrderType and BS are single raw bytes.
 * toBytes writes the fields back in that order with space padding, and toLog lists them, so all
 * three must change together when the layout does.
 */
using System;
using System.IO;
using System.Text;
using VelneNo;

namespace PriraLia
{
    /// <summary> 成交回報明細 </summary>
    public class MB413 : MomBase
    {
        /// <summary>
        /// Only the starting length; the byte constructor overwrites it with the number of bytes
        /// consumed.
        /// </summary>
        private readonly ushort LEN = 120;
        private readonly ushort DT = 413;

        // Additional Name Field
        public ushort Code; 
        /// <summary>
        /// Count from the wire that sizes Items and bounds the loops in toLog and toBytes.
        /// </summary>
        public ushort Rows; 
        public string BrokerId; 
        public string Account; 
        public string SubAccount; 
        public string UserDef;

        public MB413Items[] Items;
        /// <summary>
        /// One 132-byte trade row: 6+5+1+3+1+10+8+10+8+8+10+10+8+8+8+8+10+10. Amounts stay as
        /// trimmed strings, so no numeric parsing happens here.
        /// </summary>
        public class MB413Items
        {
            public string Symbol; 
            public string OrderNo; 
            /// <summary>
            /// Filled from a single byte by a cast, so no text decoding or trimming applies and a
            /// space byte stays a space.
            /// </summary>
            public char OrderType; 
            public string TaskType; 
            public char BS;
            public string DealPri; 
            public string DealQty; 
            public string DealAmt; 
            public string Fee; 
            public string TAX; 
            public string Margin; 
            public string CrDbMargin; 
            public string SBLCost; 
            public string LendCost; 
            public string InterestCost; 
            public string ExgTAX; 
            public string NetIncomeAmt; 
            public string NetPayAmt;
        }

        /// <summary>
        /// The header takes 2 + 2 + 4 + 7 + 5 + 12 = 32 bytes; Code and Rows use BitConverter, so
        /// they follow the machine's byte order, as toBytes does when writing them.
        /// </summary>
        public MB413(byte[] src)
        {
            dataType = DT;     // 資料類別
            length = LEN;      // 設定此MOM封包內容長度

            int index = momBodyStart; // 從Content開始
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

            Items = new MB413Items[Rows];
            // The cursor only advances, so row x starts at momBodyStart + 32 + 132x.
            for (int x = 0; x < Rows; x++)
            {
                Items[x] = new MB413Items();
                Items[x].Symbol = ASCIIEncoder.GetString(src, index, 6).Trim();
                index += 6;
                Items[x].OrderNo = ASCIIEncoder.GetString(src, index, 5).Trim();
                index += 5;
                // Casting the raw byte to char bypasses ASCIIEncoder; a byte above 127 becomes the
                // char with that same code point.
                Items[x].OrderType = (char)src[index];
                index += 1;
                Items[x].TaskType = ASCIIEncoder.GetString(src, index, 3).Trim();
                index += 3;
                Items[x].BS = (char)src[index];
                index += 1;
                Items[x].DealPri = ASCIIEncoder.GetString(src, index, 10).Trim();
                index += 10;
                Items[x].DealQty = ASCIIEncoder.GetString(src, index, 8).Trim();
                index += 8;
                Items[x].DealAmt = ASCIIEncoder.GetString(src, index, 10).Trim();
                index += 10;
                Items[x].Fee = ASCIIEncoder.GetString(src, index, 8).Trim();
                index += 8;
                Items[x].TAX = ASCIIEncoder.GetString(src, index, 8).Trim();
                index += 8;
                Items[x].Margin = ASCIIEncoder.GetString(src, index, 10).Trim();
                index += 10;
                Items[x].CrDbMargin = ASCIIEncoder.GetString(src, index, 10).Trim();
                index += 10;
                Items[x].SBLCost = ASCIIEncoder.GetString(src, index, 8).Trim();
                index += 8;
                Items[x].LendCost = ASCIIEncoder.GetString(src, index, 8).Trim();
                index += 8;
                Items[x].InterestCost = ASCIIEncoder.GetString(src, index, 8).Trim();
                index += 8;
                Items[x].ExgTAX = ASCIIEncoder.GetString(src, index, 8).Trim();
                index += 8;
                Items[x].NetIncomeAmt = ASCIIEncoder.GetString(src, index, 10).Trim();
                index += 10;
                Items[x].NetPayAmt = ASCIIEncoder.GetString(src, index, 10).Trim();
                index += 10;
            }
            // For Rows = 1 this gives 32 + 132 = 164, the value toBytes later writes as the length
            // field.
            length = (ushort)(index - momBodyStart);   // 實際內容長度

        }


        /// <summary>
        /// Unlike MB411, separators are placed between values rather than trimmed afterwards: each
        /// row's last field has no '|', and one is inserted before every row except the first.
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
            // With Rows = 0 the loop adds nothing, so the result ends with the '|' that follows
            // UserDef.
            for (int x = 0; x < Rows; x++)
            {
                if (x > 0) sb.Append('|');
                sb.Append(Items[x].Symbol).Append('|')
                    .Append(Items[x].OrderNo).Append('|')
                    .Append(Items[x].OrderType).Append('|')
                    .Append(Items[x].TaskType).Append('|')
                    .Append(Items[x].BS).Append('|')
                    .Append(Items[x].DealPri).Append('|')
                    .Append(Items[x].DealQty).Append('|')
                    .Append(Items[x].DealAmt).Append('|')
                    .Append(Items[x].Fee).Append('|')
                    .Append(Items[x].TAX).Append('|')
                    .Append(Items[x].Margin).Append('|')
                    .Append(Items[x].CrDbMargin).Append('|')
                    .Append(Items[x].SBLCost).Append('|')
                    .Append(Items[x].LendCost).Append('|')
                    .Append(Items[x].InterestCost).Append('|')
                    .Append(Items[x].ExgTAX).Append('|')
                    .Append(Items[x].NetIncomeAmt).Append('|')
                    .Append(Items[x].NetPayAmt);
            }
            return sb.ToString();
        }

        public override string ToString()
        {
            return toLog();
        }
        /// <summary>
        /// Writes STX, type, zero-padded topic, reserved byte, length, header, rows and ETX, the
        /// same frame layout as MB411.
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
                for ( int x = 13; x < TOPIC_LEN; x++) bw.Write((byte)0);
                bw.Write((byte)0); // 保留位置
                // Writes length as stored; if rows or field values change after parsing, length
                // must be updated to match the new body size.
                bw.Write(BitConverter.GetBytes(length), 0, 2);
                bw.Write(BitConverter.GetBytes(Code), 0, 2);
                bw.Write(BitConverter.GetBytes(Rows), 0, 2);
                bw.Write(ASCIIEncoder.GetBytes(BrokerId.PadRight(4, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Account.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(SubAccount.PadRight(5, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(UserDef.PadRight(12, ' ')));

                for (int x = 0; x < Rows; x++)
                {
                    bw.Write(ASCIIEncoder.GetBytes(Items[x].Symbol.PadRight(6, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(Items[x].OrderNo.PadRight(5, ' ')));
                    // BinaryWriter.Write(char) encodes the character with the writer's encoding,
                    // UTF-8 by default, so an ASCII char takes one byte but a char above 127 takes
                    // more and shifts every later field.
                    bw.Write(Items[x].OrderType);
                    bw.Write(ASCIIEncoder.GetBytes(Items[x].TaskType.PadRight(3, ' ')));
                    bw.Write(Items[x].BS);
                    bw.Write(ASCIIEncoder.GetBytes(Items[x].DealPri.PadRight(10, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(Items[x].DealQty.PadRight(8, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(Items[x].DealAmt.PadRight(10, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(Items[x].Fee.PadRight(8, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(Items[x].TAX.PadRight(8, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(Items[x].Margin.PadRight(10, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(Items[x].CrDbMargin.PadRight(10, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(Items[x].SBLCost.PadRight(8, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(Items[x].LendCost.PadRight(8, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(Items[x].InterestCost.PadRight(8, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(Items[x].ExgTAX.PadRight(8, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(Items[x].NetIncomeAmt.PadRight(10, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(Items[x].NetPayAmt.PadRight(10, ' ')));
                }

                bw.Write(ETX);
                raw = ms.ToArray();
            }
            finally
            {
                // Runs even if a write throws; ms.ToArray has already copied the bytes, so closing
                // here does not lose them.
                bw.Close();
                ms.Close();
                bw = null;
                ms = null;
            }
            return raw;
        }
    }
}
