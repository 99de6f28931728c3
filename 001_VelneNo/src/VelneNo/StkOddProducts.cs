/*
 * Loads a binary file of 88-byte records into a dictionary of PUSH_s022 objects keyed by stock id.
 * LoadFromDataFile applies the same 16-digit header and exact-size rule as the other product
 * loaders. It then hands each record to the PUSH_s022 constructor, which decodes the fields
 * starting at byte 4. A record that fails to parse or repeats an id is counted and skipped, and
 * that count is the return value on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace VelneNo
{
    public class StkOddProducts
    {
        public int Count
        {
            get { return products.Count; }
        }

        /// <summary>
        /// data_file_path should contains Encoding UTF-8
        /// </summary>
        /// <returns></returns>
        public int VerifyDataFile(string fn)
        {
            return LoadFromDataFile(fn, true); 
        }
        /// <summary>
        /// data_file_path should contains Encoding UTF-8
        /// </summary>
        /// <returns></returns>
        public int LoadFromDataFile(string fn, bool verifyOnly=false)
        {
            // Counts records that threw while parsing or adding. A positive result therefore still
            // means the file loaded.
            int error_line = 0;
            FileInfo file_info = new FileInfo(fn);
            long size = file_info.Length;
            FileStream fs = File.OpenRead(fn);
            BinaryReader br = new BinaryReader(fs);
            try
            {
                br.BaseStream.Position = 0;
                byte[] head = br.ReadBytes(16);
                if (head.Length < 16)
                {
                    fs.Close(); fs = null; br = null;
                    return -1; // File Header Error
                }
                //
                int CreateYMD, TotalCount;
                for (int i = 0; i < 16; i++)
                {
                    byte digit = head[i];
                    if (digit < '0' || digit > '9')
                    {
                        fs.Close(); fs = null; br = null;
                        return -2;   // File Header not digit
                    }
                }
                // The first 8 header digits go into CreateYMD and the last 8 into TotalCount.
                CreateYMD = 0;
                for (int i = 0; i < 8; i++)
                    CreateYMD = CreateYMD * 10 + head[i] - '0';
                TotalCount = 0;
                for (int i = 8; i < 16; i++)
                    TotalCount = TotalCount * 10 + head[i] - '0';
                //
                size -= 16;
                // With TotalCount 5 the file must be 16 + 5 * 88 = 456 bytes, otherwise -2 is
                // returned.
                size -= TotalCount * s022_Len;
                if (size != 0)
                {
                    fs.Close(); fs = null; br = null;
                    return -2;
                }
                //

                if (verifyOnly)
                {
                    fs.Close(); fs = null; br = null;
                    return 0;
                }
                br.BaseStream.Position = 16;
                for (int i = 0; i < TotalCount; i++)
                {
                    // The inner catch keeps one bad record from ending the load. Dictionary.Add
                    // throws on a repeated stock_id, so the first record for an id is kept and
                    // later ones count as errors. products is never cleared, so loading again
                    // counts every id already present as an error.
                    try
                    {
                        byte[] buf = br.ReadBytes(s022_Len);
                        // Decoding starts at byte 4 of the record, so the first four bytes are not
                        // read into any field.
                        PUSH_s022 sw = new PUSH_s022(buf, 4);
                        products.Add(sw.stock_id, sw);
                    }
                    catch
                    {
                        ++error_line;
                    }

                }
                fs.Close(); fs = null; br = null;
            }
            catch 
            {
                fs.Close(); fs = null; br = null;
                return -9; // Read File Exception
            }
            return error_line; 
        }

        public Dictionary<string, PUSH_s022> products = new Dictionary<string, PUSH_s022>();
        private const int s022_Len = 88;

        public class PUSH_s022 : MomBase
        {
            /// <summary>
            /// Writes dataType and then each field, pipe-separated in declaration order;
            /// packet_type and packet_version are printed as two hex digits.
            /// </summary>
            public override string toLog()
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(dataType).Append('|');
                sb.Append(business_type).Append('|');
                sb.Append(Convert.ToByte(packet_type).ToString("x2")).Append('|');
                sb.Append(Convert.ToByte(packet_version).ToString("x2")).Append('|');
                sb.Append(seq_no).Append('|');
                sb.Append(stock_id).Append('|');
                sb.Append(stock_name).Append('|');
                sb.Append(s_note).Append('|');
                sb.Append(na_note).Append('|');
                sb.Append(reference_price).Append('|');
                sb.Append(up_limit_price).Append('|');
                sb.Append(down_limit_price).Append('|');
                sb.Append(day_trade).Append('|');
                sb.Append(cycle_sec).Append('|');
                sb.Append(trade_unit).Append('|');
                sb.Append(user_define);
                return sb.ToString();
            }

            public override string ToString()
            {
                return toLog();
            }

            /// <summary>
            /// Always returns null, so this type cannot be turned back into bytes.
            /// </summary>
            public override byte[] toBytes()
            {
                return null;
            }

            public char business_type;           // (T)(O) (non-UTF8)
            public char packet_type;             // (non-UTF8)
            public char packet_version;          // 8-bit (non-UTF8)
            public int seq_no;                  // 32-bit 
            public string stock_id;          // 6 prod id  (non UTF-8)
            public string stock_name;        // 32 (UTF-8) 
            public string s_note;            // 2  (non-UTF8)
            public int na_note;                  // 4
            public decimal reference_price;      // 8 
            public decimal up_limit_price;       // 8
            public decimal down_limit_price;     // 8
            public char day_trade;               // 1 
            public int cycle_sec;                // 4 
            public int trade_unit;               // 4 
            public int user_define;              // 4

            /// <summary>
            /// The constructor copies these into length and dataType.
            /// </summary>
            readonly ushort LEN = 25; readonly ushort DT = 0x265;

            internal PUSH_s022(byte[] src, int sIdx)
            {
                this.dataType = DT;
                this.length = LEN;

                int offset = sIdx;
                // A business byte of 1 maps to 'T'; any other value maps to 'O'.
                this.business_type = (src[offset] == 1) ? 'T' : 'O'; ++offset;
                this.packet_type = (char)src[offset]; ++offset;
                this.packet_version = (char)src[offset]; ++offset;
                this.seq_no = BitConverter.ToInt32(src, offset); offset += 4;
                this.stock_id = Encoding.ASCII.GetString(src, offset, 6).Trim(); offset += 6;
                this.stock_name = (Encoding.UTF8.GetString(src, offset, 32)).TrimEnd('\0').Trim(); offset += 32;
                this.s_note = Encoding.ASCII.GetString(src, offset, 2).Trim(); offset += 2;
                this.na_note = BitConverter.ToInt32(src, offset); offset += 4;
                // Prices are scaled 64-bit integers divided by StkPriceDecimal.
                this.reference_price = (decimal)BitConverter.ToInt64(src, offset) / StkPriceDecimal; offset += 8;
                this.up_limit_price = (decimal)BitConverter.ToInt64(src, offset) / StkPriceDecimal; offset += 8;
                this.down_limit_price = (decimal)BitConverter.ToInt64(src, offset) / StkPriceDecimal; offset += 8;
                this.day_trade = (char)src[offset]; ++offset;
                this.cycle_sec = BitConverter.ToInt32(src, offset); offset += 4;
                this.trade_unit = BitConverter.ToInt32(src, offset); offset += 4;
                this.user_define = 0;
                // user_define is read only when four more bytes remain. An 88-byte file record
                // decoded from offset 4 finishes trade_unit at offset 88, so user_define stays 0
                // for those records.
                if (src.Length >= offset + 4)
                {
                    this.user_define = BitConverter.ToInt32(src, offset); offset += 4;
                }
            }

            /// <summary>
            /// Decodes from offset 23 of src instead of 4.
            /// </summary>
            public PUSH_s022(byte[] src) : this(src, 23) { }
        }
    }
}
