/*
 * Loads a binary file of fixed-size records into a dictionary of PUSH_r001 entries keyed by
 * trimmed symbol. The file is a 16-byte header of ASCII digits followed by exactly TotalCount
 * records of 87 bytes each. LoadFromDataFile checks the header and the file size before parsing
 * anything. VerifyDataFile runs the same checks and leaves products untouched. The dictionary is
 * never cleared, so a later load adds to the existing entries or overwrites them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;


namespace VelneNo
{
    /// <summary>
    /// 興櫃商品
    /// </summary>
    public class EmerProducts
    {
        /// <summary>
        /// One 87-byte record as LoadFromDataFile reads it: two 4-byte ints, a format byte, a
        /// 6-byte ASCII symbol, a 32-byte UTF-8 name, a 16-byte ASCII name, a 2-byte kind, two
        /// 8-byte integers, two single bytes and a 4-byte int.
        /// </summary>
        public class PUSH_r001
        {
            public int seq_no;
            public int broadcast_time;
            public byte format_code;
            public string symbol;
            public string chinese_name;
            public string english_name;
            public string factory_kind;
            public Int64 stock_valumes;
            public Decimal last_ave_price;
            public char index_mark;
            public char trade_status;
            public int status_date;
        }

        /// <summary>
        /// r004 record
        /// </summary>
        public class R004_item
        {
            public string broker_id { get; set; }
            public string account { get; set; }
        }

        /// <summary>
        /// Counts distinct symbols, since a later record with the same symbol replaces the earlier
        /// one.
        /// </summary>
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
            // Returns the same codes as a full load but stops after the size check, so products
            // stays unchanged.
            return LoadFromDataFile(fn, true); 
        }
        /// <summary>
        /// data_file_path should contains Encoding UTF-8
        /// </summary>
        /// <returns></returns>
        public int LoadFromDataFile(string fn, bool verifyOnly=false)
        {

            // Returns 0 on success, -1 for a header shorter than 16 bytes, -2 for a non-digit
            // header or a wrong file size, and -9 for an exception while reading.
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
                // The first 8 header digits go into CreateYMD and the last 8 into TotalCount; a
                // header ending in 00000003 gives TotalCount 3.
                CreateYMD = 0;
                for (int i = 0; i < 8; i++)
                    CreateYMD = CreateYMD * 10 + head[i] - '0';
                TotalCount = 0;
                for (int i = 8; i < 16; i++)
                    TotalCount = TotalCount * 10 + head[i] - '0';
                //
                size -= 16;
                // The body must hold exactly TotalCount records: with TotalCount 3 the file must
                // be 16 + 3 * 87 = 277 bytes, otherwise -2 is returned, the same code as a
                // non-digit header.
                size -= TotalCount * r001_Len;
                if (size != 0)      
                {
                    fs.Close(); fs = null; br = null;
                    return -2;
                }

                if (verifyOnly)
                {
                    fs.Close(); fs = null; br = null;
                    return 0;
                }
                br.BaseStream.Position = 16;


                for (int i = 0; i < TotalCount; i++)
                {
                    byte[] packet = br.ReadBytes(r001_Len);
                    int offset = 0;
                    //
                    PUSH_r001 ele = new PUSH_r001();
                    ele.seq_no = BitConverter.ToInt32(packet, offset); offset += 4;
                    ele.broadcast_time = BitConverter.ToInt32(packet, offset); offset += 4;
                    ele.format_code = packet[offset]; offset += 1;
                    ele.symbol = Encoding.ASCII.GetString(packet, offset, 6).Trim(); offset += 6;
                    // Names are padded, so NULs and spaces are stripped; the English name also
                    // loses trailing '?' and '@' characters.
                    ele.chinese_name = (Encoding.UTF8.GetString(packet, offset, 32).TrimEnd('\0')).Trim(); offset += 32;
                    ele.english_name = Encoding.ASCII.GetString(packet, offset, 16).Trim().TrimEnd('\0', '?', '@').Trim(); offset += 16;
                    ele.factory_kind = Encoding.ASCII.GetString(packet, offset, 2).Trim(); offset += 2;
                    ele.stock_valumes = BitConverter.ToInt64(packet, offset); offset += 8;
                    // The price is stored as a scaled 64-bit integer and converted by dividing by
                    // MOMPublicVar.StkPriceDecimal.
                    ele.last_ave_price = (decimal)BitConverter.ToInt64(packet, offset) / MOMPublicVar.StkPriceDecimal;	offset += 8;
                    ele.index_mark = (char)packet[offset]; offset += 1;
                    ele.trade_status = (char)packet[offset]; offset += 1;
                    ele.status_date = BitConverter.ToInt32(packet, offset); offset += 4;

                    // Assigning through the indexer means a duplicate symbol overwrites the
                    // earlier record instead of throwing.
                    products[ele.symbol] = ele;
                }
                fs.Close(); fs = null; br = null;
            }
            catch 
            {
                // Records added before the failure stay in products.
                fs.Close(); fs = null; br = null;
                return -9; // Read File Exception
            }
            return 0; 
        }

        public Dictionary<string, PUSH_r001> products = new Dictionary<string, PUSH_r001>();
        /// <summary>
        /// Must equal the sum of the field widths read per record in LoadFromDataFile.
        /// </summary>
        private const int r001_Len = 87;
    }
}
