/*
 * Parses a binary product file of fixed-length records into a list of PUSH_s001 entries, each
 * tagged with a market group. products_idx maps every trimmed stock_id to its position in that
 * list. Other loaders read text files that attach warrant targets, index names and industry names.
 * The warrant map only touches ids already in products_idx, so it must be loaded after the product
 * file. Query methods turn stored scaled prices into PRODUCT_STOCK_DETAIL or
 * PRODUCT_WARRANT_DETAIL objects, split by whether is_warrant is 'Y'. Reloading one group replaces
 * only that group's entries and renumbers every index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace VelneNo
{
    public class STKProducts
    {
        /// <summary>
        /// The trailing byte counts add up to 167; the CTGCD byte is read only when packet_version
        /// is 9 or above, which leaves 166 without it. The index, group and target_id fields are
        /// not in the file: index and group are set while loading, and target_id is set by
        /// LoadFromDataFileWarrantMap.
        /// </summary>
        private class PUSH_s001
        {
            public int data_len;               // 4
            public char business_type;         // 1
            public char packet_type;           // 1
            public char packet_version;        // 1
            public int seq_no;                    // 4
            public string stock_id;           // 6
            public string stock_name;         // 32
            public string industry_type;     // 2
            public string stock_type;         // 2
            public string s_note;             // 2
            public int na_note;                  //4
            public int stock_kind_note;           // 4 
            public char CTGCD;                    // 1
            public long reference_price;          // 8
            public long up_limit_price;           // 8
            public long down_limit_price;         // 8
            public char notes_1;                  // 1
            public char notes_2;                  // 1
            public char notes_3;                  // 1
            public char notes_4;                  // 1
            public char notes_5;                  // 1
            public char notes_6;                  // 1
            public int cycle_sec;                 // 4 
            public char is_warrant;               // 1
            public long w_strike_price;           // 8
            public long w_last_execute_qty;       // 8
            public long w_last_cancel_qty;        // 8
            public long w_balance_of_bond;        // 8
            public int w_execute_rate;            // 4
            public long w_up_limit;               // 8
            public long w_down_limit;             // 8
            public int w_due_date;                // 4
            public char w_forient_stock;          // 1
            public int w_trade_unit;              // 4
            public string w_currency;             // 3
            public int w_ip_id;                   // 4
            //
            public int index = 0;
            public STOCK_GROUP group;
            public string target_id;
        }
        /// <summary>
        /// LoadFromDataFile tries this length first and falls back to s001_Len_old when the file
        /// size does not fit.
        /// </summary>
        private int s001_Len = 167;       // 由 FTS 12.1.1 版本開始支援
        private const int s001_Len_old = 166;       //  12.1.1 以前版本
        private Encoding utf8_encoder = Encoding.UTF8;
        private ASCIIEncoding ASCIIEncoder = new ASCIIEncoding();
        //
        List<PUSH_s001> products = new List<PUSH_s001>();
        public Dictionary<string, int> products_idx = new Dictionary<string, int>();
        /// <summary>
        /// Maps a target id to the warrant ids whose map lines named it; filled only by
        /// LoadFromDataFileWarrantMap.
        /// </summary>
        private Dictionary<string, List<string>> warrant_map_idx = new Dictionary<string, List<string>>();
        /// <summary>
        /// Keyed by the first column of the index product file, holding the full and short names
        /// from that line.
        /// </summary>
        public Dictionary<string, PRODUCT_NAME> indexTarget_map = new Dictionary<string, PRODUCT_NAME>();
        public Dictionary<string, string> industry_map = new Dictionary<string, string>();
        /// <summary>
        /// Maps an index product id to its name, from lines whose first column is "0";
        /// ListAllIndexProdMap tests the key's own first character for 'T' or 'O'.
        /// </summary>
        public Dictionary<string, string> indexProd_map = new Dictionary<string, string>();
        /// <summary>
        /// Values carry a "T," or "O," prefix marking which file supplied them;
        /// ListAllTwIndexProdMap strips those two characters.
        /// </summary>
        public Dictionary<string, string> twindexProd_map = new Dictionary<string, string>();
        /// <summary>
        /// Counts every loaded record of both groups, warrants included.
        /// </summary>
        public int Count
        {
            get { return products.Count; }
        }

        /// <summary>
        /// Checks run in order: length 4, or length 5 ending in A to E, gives 0; "00" then 5 to 9
        /// gives 1, as for "00632R"; '0' then 3 to 8 at length 6 gives 2, as for "031234"; anything
        /// else gives -1. A 4-character id such as "0050" therefore returns 0 before the "00" test.
        /// </summary>
        private int TSEProductFilter(string s_id)
        {
            if( s_id.Length==4) return 0;
            if (  s_id.Length == 5 && s_id[4] >= 'A' && s_id[4] <= 'E')
                return 0;
            if( s_id[0]=='0' && s_id[1]=='0' && s_id[2]>='5' && s_id[2]<='9')
                 return 1;
            if (s_id[0] == '0' && s_id[1] >= '3' && s_id[1] <= '8' && s_id.Length==6)
                return 2;
            return -1;
        }
        /// <summary>
        /// Same as TSEProductFilter except the case returning 2, which needs six characters
        /// starting with '7' then 0 to 3, as in "701234".
        /// </summary>
        private int OTCProductFilter(string s_id)
        {
            if (s_id.Length == 4) return 0;
            if (s_id.Length == 5 && s_id[4] >= 'A' && s_id[4] <= 'E')
                return 0;
            if (s_id[0] == '0' && s_id[1] == '0' && s_id[2] >= '5' && s_id[2] <= '9')
                return 1;
            if (s_id[0] == '7' && s_id[1] >= '0' && s_id[1] <= '3' && s_id.Length == 6)
                return 2;
            return -1;
        }
        /// <summary>
        /// Set to the TSE or OTC filter on each load, according to the group.
        /// </summary>
        private ProductFilterFunction filter_fun = null;
        /// <summary>
        /// Holds the message of the last exception caught by LoadFromDataFileTaiwanIndexMap; it is
        /// not reset when a later load succeeds.
        /// </summary>
        public string LastError;
        /// <summary>
        /// data_file_path should contains Encoding UTF-8
        /// </summary>
        /// <returns></returns>
        public int VerifyDataFile(string fn,STOCK_GROUP group =  STOCK_GROUP.TSE)
        {
            // Runs only the header and size checks; the verifyOnly exit comes before group is
            // used.
            return LoadFromDataFile(fn, group, true); 
        }
        /// <summary>
        /// data_file_path should contains Encoding UTF-8
        /// </summary>
        /// <returns></returns>
        public int LoadFromDataFile(string fn, STOCK_GROUP group = STOCK_GROUP.TSE, bool verifyOnly = false)
        {
            // Returns 0 on success, -1 for a header shorter than 16 bytes, -2 for a non-digit
            // header or a size that fits neither record length, and -9 for any exception while
            // reading.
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
                int RecordLen = s001_Len;
                // Chooses the record length from the file size: with TotalCount 2, a 334-byte body
                // means 167-byte records and a 332-byte body means 166; any other size returns -2.
                // A zero count always passes the first test.
                if (size - TotalCount * RecordLen != 0)      // check 12.1.1 version
                {
                    RecordLen = s001_Len_old;
                    if (size - TotalCount * RecordLen != 0)      // check old version
                    {
                        fs.Close(); fs = null; br = null;
                        return -2;
                    }
                }
                size -= TotalCount * RecordLen;

                if (verifyOnly)
                {
                    fs.Close(); fs = null; br = null;
                    return 0;
                }
                br.BaseStream.Position = 16;
                int CurrentIdx = products.Count;
                // Walks backwards so RemoveAt does not shift entries not yet visited. Entries of
                // the other group stay, so TSE and OTC files can be loaded one after the other
                // into the same list.
                for (int k = CurrentIdx - 1; k >= 0; k--)
                    if (products[k].group == group)
                        products.RemoveAt(k);
                // Cleared because removals shift positions; it is rebuilt over the whole list
                // after parsing.
                products_idx.Clear();
                if (group == STOCK_GROUP.TSE)
                    filter_fun = TSEProductFilter;
                else
                    filter_fun = OTCProductFilter;

                for (int i = 0; i < TotalCount; i++)
                {
                    byte[] packet = br.ReadBytes(RecordLen);
                    int offset = 0;
                    //
                    PUSH_s001 ele = new PUSH_s001();
                    ele.group = group;
                    ele.data_len = BitConverter.ToInt32(packet, offset); offset += 4;
                    ele.business_type = (char)packet[offset]; ++offset;
                    ele.packet_type = (char)packet[offset]; ++offset;
                    ele.packet_version = (char)packet[offset]; ++offset;
                    ele.seq_no = BitConverter.ToInt32(packet, offset); offset += 4;
                    ele.stock_id = ASCIIEncoder.GetString(packet, offset, 6).Trim(); offset += 6;
                    ele.stock_name = (utf8_encoder.GetString(packet, offset, 32).TrimEnd('\0')).Trim();  offset += 32;
                    ele.industry_type = ASCIIEncoder.GetString(packet, offset, 2).Trim(); offset += 2;
                    ele.stock_type = ASCIIEncoder.GetString(packet, offset, 2).Trim(); offset += 2;
                    ele.s_note = ASCIIEncoder.GetString(packet, offset, 2).Trim(); offset += 2;
                    ele.na_note = BitConverter.ToInt32(packet, offset); offset += 4;
                    ele.stock_kind_note = BitConverter.ToInt32(packet, offset); offset += 4;
                    // Records below packet version 9 carry no CTGCD byte, so CTGCD defaults to '0'
                    // and every later field starts one byte earlier.
                    ele.CTGCD = '0';
                    if (ele.packet_version >= '\x9')
                    {
                        ele.CTGCD = (char)packet[offset]; ++offset;
                    }
                    ele.reference_price = BitConverter.ToInt64(packet, offset); offset += 8;
                    ele.up_limit_price = BitConverter.ToInt64(packet, offset); offset += 8;
                    ele.down_limit_price = BitConverter.ToInt64(packet, offset); offset += 8;
                    ele.notes_1 = (char)packet[offset]; ++offset;
                    ele.notes_2 = (char)packet[offset]; ++offset;
                    ele.notes_3 = (char)packet[offset]; ++offset;
                    ele.notes_4 = (char)packet[offset]; ++offset;
                    ele.notes_5 = (char)packet[offset]; ++offset;
                    ele.notes_6 = (char)packet[offset]; ++offset;
                    ele.cycle_sec = BitConverter.ToInt32(packet, offset); offset += 4;
                    ele.is_warrant = (char)packet[offset]; ++offset;
                    ele.w_strike_price = BitConverter.ToInt64(packet, offset); offset += 8;
                    ele.w_last_execute_qty = BitConverter.ToInt64(packet, offset); offset += 8;
                    ele.w_last_cancel_qty = BitConverter.ToInt64(packet, offset); offset += 8;
                    ele.w_balance_of_bond = BitConverter.ToInt64(packet, offset); offset += 8;
                    ele.w_execute_rate = BitConverter.ToInt32(packet, offset); offset += 4;
                    ele.w_up_limit = BitConverter.ToInt64(packet, offset); offset += 8;
                    ele.w_down_limit = BitConverter.ToInt64(packet, offset); offset += 8;
                    ele.w_due_date = BitConverter.ToInt32(packet, offset); offset += 4;
                    ele.w_forient_stock = (char)packet[offset]; ++offset;
                    ele.w_trade_unit = BitConverter.ToInt32(packet, offset); offset += 4;
                    ele.w_currency = ASCIIEncoder.GetString(packet, offset, 3).Trim(); offset += 3;
                    ele.w_ip_id = BitConverter.ToInt32(packet, offset); offset += 4;

                    // Records with a zero or negative reference, up limit or down limit price are
                    // dropped and never reach products or products_idx.
                    if (ele.up_limit_price <= 0 || ele.down_limit_price <= 0 ||
                        ele.reference_price <= 0)
                    {
                        continue;
                    }
                    products.Add(ele);
                }
                // Renumbers every entry of both groups, so index and products_idx match list
                // positions after removal and appending. A stock_id that is already present makes
                // Dictionary.Add throw; the load then goes to the catch and returns -9 with
                // products already changed.
                int idx = 0;
                foreach (PUSH_s001 product in products)
                {
                    product.index = idx;
                    products_idx.Add(product.stock_id.Trim(), idx);
                    idx++;
                }
                fs.Close(); fs = null; br = null;


            }
            catch
            {
                // Any exception, including a short final record or a duplicate id, returns -9.
                fs.Close(); fs = null; br = null;
                return -9; // Read File Exception
            }
            return 0;
        }

        /// <summary>
        /// Builds "id|name|CTGCD|is_warrant|target_id" strings. With warrantOnly true only entries
        /// whose is_warrant is 'Y' are listed, otherwise every entry is. The target_id part is
        /// empty for entries never matched in the warrant map.
        /// </summary>
        public List<string> ListAllStock(bool warrantOnly = true)
        {
            List<string> res = new List<string>();
            foreach (var s in products)
            {
                if (warrantOnly && s.is_warrant == 'Y')
                    res.Add(s.stock_id + "|" + s.stock_name + "|" + s.CTGCD + "|" + s.is_warrant + "|" + s.target_id);
                else if (!warrantOnly)
                    res.Add(s.stock_id + "|" + s.stock_name + "|" + s.CTGCD + "|" + s.is_warrant + "|" + s.target_id);
            }
            return res;
        }
        /// <summary>
        /// Produces one "id,full_name,short_name" line per indexTarget_map entry, in dictionary
        /// order.
        /// </summary>
        public List<string> ListAllIndexProductMap()
        {
            List<string> res = new List<string>();
            foreach(string prod_id in indexTarget_map.Keys)
            {
                res.Add(prod_id + "," + indexTarget_map[prod_id].full_name + "," + indexTarget_map[prod_id].short_name);
            }
            return res;
        }
        /// <summary>
        /// Selects keys by their first character: 'T' for TSE and 'O' for any other group.
        /// </summary>
        public List<string> ListAllIndexProdMap(STOCK_GROUP gp = STOCK_GROUP.TSE)
        {
            List<string> res = new List<string>();
            foreach(string key in indexProd_map.Keys)
            {
                if (gp == STOCK_GROUP.TSE)
                {
                    if (key[0] == 'T')
                        res.Add(key + "," + indexProd_map[key]);
                }
                else
                {
                    if (key[0] == 'O')
                        res.Add(key + "," + indexProd_map[key]);
                }
            }
            return res;
        }
        /// <summary>
        /// Selects entries by the "T," or "O," prefix added when loading and drops that prefix: a
        /// value "T,name" comes back as "key,name".
        /// </summary>
        public List<string> ListAllTwIndexProdMap(STOCK_GROUP gp=STOCK_GROUP.TSE)
        {
            List<string> res = new List<string>();
            foreach (string key in twindexProd_map.Keys)
            {
                if (gp == STOCK_GROUP.TSE)
                {
                    if (twindexProd_map[key][0] == 'T')
                        res.Add(key + "," + twindexProd_map[key].Substring(2));
                }
                else
                {
                    if (twindexProd_map[key][0] == 'O')
                        res.Add(key + "," + twindexProd_map[key].Substring(2));
                }
            }
            return res;
        }

        /// <summary>
        /// Returns null for an out-of-range index or a warrant entry. Prices are stored as scaled
        /// integers and divided by MOMPublicVar.StkPriceDecimal.
        /// </summary>
        public PRODUCT_STOCK_DETAIL StockDetail(int idx)
        {
            if (idx >= 0 && idx < products.Count)
            {
                PUSH_s001 s = products[idx];
                if (s.is_warrant != 'Y')
                {
                    PRODUCT_STOCK_DETAIL res = new PRODUCT_STOCK_DETAIL();
                    res.group = s.group;
                    res.prod_id = s.stock_id;
                    res.prod_name = s.stock_name;
                    res.CTGCD = s.CTGCD;
                    res.industry_id = s.industry_type;
                    res.reference_price = (decimal)s.reference_price / MOMPublicVar.StkPriceDecimal;
                    res.up_limit_price = (decimal)s.up_limit_price / MOMPublicVar.StkPriceDecimal;
                    res.down_limit_price = (decimal)s.down_limit_price / MOMPublicVar.StkPriceDecimal;
                    return res;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Applies the same conversion as StockDetail(int) to every non-warrant entry of both
        /// groups, in list order; returns an empty list when there are none.
        /// </summary>
        public List<PRODUCT_STOCK_DETAIL> StockProductList()
        {
            List<PRODUCT_STOCK_DETAIL> res = new List<PRODUCT_STOCK_DETAIL>();
            foreach (PUSH_s001 s in products)
            {
                if (s.is_warrant != 'Y')
                {
                    PRODUCT_STOCK_DETAIL element = new PRODUCT_STOCK_DETAIL();
                    element.group = s.group;
                    element.prod_id = s.stock_id;
                    element.prod_name = s.stock_name;
                    element.CTGCD = s.CTGCD;
                    element.industry_id = s.industry_type;
                    element.reference_price = (decimal)s.reference_price / MOMPublicVar.StkPriceDecimal;
                    element.up_limit_price = (decimal)s.up_limit_price / MOMPublicVar.StkPriceDecimal;
                    element.down_limit_price = (decimal)s.down_limit_price / MOMPublicVar.StkPriceDecimal;
                    res.Add(element);
                }
            }
            return res;
        }

        /// <summary>
        /// Returns the warrant counterpart of StockProductList: entries whose is_warrant is 'Y',
        /// with strike and limit prices scaled the same way and target_id taken from the warrant
        /// map.
        /// </summary>
        public List<PRODUCT_WARRANT_DETAIL> WarrantProductList()
        {
            List<PRODUCT_WARRANT_DETAIL> res = new List<PRODUCT_WARRANT_DETAIL>();
            foreach (PUSH_s001 s in products)
            {
                if (s.is_warrant == 'Y')
                {
                    PRODUCT_WARRANT_DETAIL element = new PRODUCT_WARRANT_DETAIL();
                    element.group = s.group;
                    element.warrant_id = s.stock_id;
                    element.warrant_name = s.stock_name;
                    element.CTGCD = s.CTGCD;
                    element.strike_price = (decimal)s.w_strike_price / MOMPublicVar.StkPriceDecimal;
                    element.up_limit_price = (decimal)s.up_limit_price / MOMPublicVar.StkPriceDecimal;
                    element.reference_price = (decimal)s.reference_price / MOMPublicVar.StkPriceDecimal;
                    element.down_limit_price = (decimal)s.down_limit_price / MOMPublicVar.StkPriceDecimal;
                    element.last_execute_qty = s.w_last_execute_qty;
                    element.last_cancel_qty = s.w_last_cancel_qty;
                    element.expire_date = s.w_due_date;
                    element.balance_of_bond = s.w_balance_of_bond;
                    element.execute_rate = s.w_execute_rate;
                    element.target_id = s.target_id;

                    res.Add(element);
                }
            }
            return res;
        }

        /// <summary>
        /// The key must match the trimmed stock_id used to build products_idx; an unknown id or a
        /// warrant id gives null.
        /// </summary>
        public PRODUCT_STOCK_DETAIL StockDetail(string s_id)
        {
            int idx = -1;
            if (products_idx.ContainsKey(s_id))
            {
                idx = products_idx[s_id];
                return StockDetail(idx);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Mirrors StockDetail(int): gives null for an out-of-range index or a non-warrant entry.
        /// </summary>
        public PRODUCT_WARRANT_DETAIL WarrantDetail(int idx)
        {
            if (idx >= 0 && idx < products.Count)
            {
                PUSH_s001 s = products[idx];
                if (s.is_warrant == 'Y')
                {
                    PRODUCT_WARRANT_DETAIL res = new PRODUCT_WARRANT_DETAIL();
                    res.group = s.group;
                    res.warrant_id = s.stock_id;
                    res.warrant_name = s.stock_name;
                    res.CTGCD = s.CTGCD;
                    res.strike_price = (decimal)s.w_strike_price / MOMPublicVar.StkPriceDecimal;
                    res.up_limit_price = (decimal)s.up_limit_price / MOMPublicVar.StkPriceDecimal;
                    res.reference_price = (decimal)s.reference_price / MOMPublicVar.StkPriceDecimal;
                    res.down_limit_price = (decimal)s.down_limit_price / MOMPublicVar.StkPriceDecimal;
                    res.last_execute_qty = s.w_last_execute_qty;
                    res.last_cancel_qty = s.w_last_cancel_qty;
                    res.expire_date = s.w_due_date;
                    res.balance_of_bond = s.w_balance_of_bond;
                    res.execute_rate = s.w_execute_rate;
                    res.target_id = s.target_id;
                    return res;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// An unknown id, or an id that is not a warrant, gives null.
        /// </summary>
        public PRODUCT_WARRANT_DETAIL WarrantDetail(string s_id)
        {

            int idx = -1;
            if (products_idx.ContainsKey(s_id))
            {
                idx = products_idx[s_id];
                return WarrantDetail(idx);
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Each line is "warrant id,target id", and lines whose first column is not in products_idx
        /// are skipped. A reload of the product file creates entries with no target_id, so this
        /// must run again after it. Any exception, such as a matching line with no second column,
        /// ends reading silently and keeps what was mapped so far.
        /// </summary>
        public void LoadFromDataFileWarrantMap(string fn)
        {
            try
            {
                warrant_map_idx.Clear();
                foreach (var line in File.ReadLines(fn))
                {
                    var cols = line.Split(',');
                    if (products_idx.ContainsKey(cols[0]))
                    {
                        products[products_idx[cols[0]]].target_id = cols[1];
                        // A target named on several lines collects all its warrants in file order;
                        // a repeated line adds the same warrant twice.
                        if (warrant_map_idx.ContainsKey(cols[1]))
                        {
                            warrant_map_idx[cols[1]].Add(cols[0]);
                        }
                        else
                        {
                            List<string> tmp = new List<string>();
                            tmp.Add(cols[0]);
                            warrant_map_idx.Add(cols[1], tmp);
                        }
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Reads the TSE file and then the OTC file, both as comma-separated "kind,id,name" lines.
        /// Kind "0" goes into indexProd_map unprefixed; any other kind goes into twindexProd_map
        /// with a "T," or "O," prefix. The first occurrence of an id is kept, so the TSE entry wins
        /// on a clash. An exception stops loading and stores its message in LastError.
        /// </summary>
        public void LoadFromDataFileTaiwanIndexMap(string tsefn, string otcfn)
        {
            try
            {
                indexProd_map.Clear();
                twindexProd_map.Clear();
                foreach (var line in File.ReadLines(tsefn))
                {
                    var cols = line.Split(',');
                    if (cols[0].Equals("0"))
                    {
                        if (!indexProd_map.ContainsKey(cols[1]))
                        {
                            indexProd_map.Add(cols[1], cols[2]);
                        }
                    }
                    else
                    {
                        if (!twindexProd_map.ContainsKey(cols[1]))
                        {
                            twindexProd_map.Add(cols[1], "T," + cols[2]);
                        }
                    }
                }
                foreach (var line in File.ReadLines(otcfn))
                {
                    var cols = line.Split(',');
                    if (cols[0].Equals("0"))
                    {
                        if (!indexProd_map.ContainsKey(cols[1]))
                        {
                            indexProd_map.Add(cols[1], cols[2]);
                        }
                    }
                    else
                    {
                        if (!twindexProd_map.ContainsKey(cols[1]))
                        {
                            twindexProd_map.Add(cols[1], "O," + cols[2]);
                        }
                    }
                }
            }
            catch(Exception e)
            {
                LastError = e.Message;
            }
        }

        /// <summary>
        /// Both files are '|'-separated with a header line that is skipped. Column 0 is the key and
        /// column 1 the value, and a key already present keeps its TSE value. Exceptions are
        /// swallowed and leave whatever was read.
        /// </summary>
        public void LoadFromDataFileIndustryMap(string tsefn, string otcfn)
        {
            try
            {
                industry_map.Clear();
                bool first_line = true;
                foreach (var line in File.ReadLines(tsefn))
                {
                    if (first_line)
                    {
                        first_line = false;
                        continue;
                    }
                    var cols = line.Split('|');
                    if (!industry_map.ContainsKey(cols[0]))
                    {
                        industry_map.Add(cols[0], cols[1]);
                    }
                }

                first_line = true;
                foreach (var line in File.ReadLines(otcfn))
                {
                    if (first_line)
                    {
                        first_line = false;
                        continue;
                    }
                    var cols = line.Split('|');
                    if (!industry_map.ContainsKey(cols[0]))
                    {
                        industry_map.Add(cols[0], cols[1]);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Lines are "id,full name,short name"; the first line for an id is kept, and an error
        /// stops reading silently.
        /// </summary>
        public void LoadFromDataFileIndexProductMap(string fn)
        {
            try
            {
                indexTarget_map.Clear();
                foreach (var line in File.ReadLines(fn))
                {
                    var cols = line.Split(',');
                    if (!indexTarget_map.ContainsKey(cols[0]))
                    {
                        PRODUCT_NAME tmp = new PRODUCT_NAME();
                        tmp.full_name = cols[1];
                        tmp.short_name = cols[2];
                        indexTarget_map.Add(cols[0], tmp);
                    }
                }
            }
            catch { }
        }


        /// <summary>
        /// Lists non-warrant entries of one group as "id,name" or just "id". Returns null rather
        /// than an empty list when nothing matches.
        /// </summary>
        public List<string> GetStkGroupProductsList(STOCK_GROUP mk,bool withName=true)
        {
            List<string> res = new List<string>();
            foreach (PUSH_s001 s in products)
            {
                if (s.is_warrant != 'Y')
                {
                    if (s.group == mk)
                    {
                        if( withName ) 
                            res.Add(s.stock_id.Trim() + "," + s.stock_name.Trim());
                        else
                            res.Add(s.stock_id.Trim());
                    }
                }                
            }
            if (res.Count == 0)
            {
                res = null;
                return null;
            }
            else
                return res;
        }

        /// <summary>
        /// Returns only warrants that the warrant map file tied to a loaded product, grouped by
        /// target in dictionary order.
        /// </summary>
        public List<string> GetAllWarrantSymbol()
        {
            List<string> res = new List<string>();
            foreach (var map in warrant_map_idx)
            {
                res.AddRange(map.Value);
            }
            return res;
        }

        /// <summary>
        /// Returns null for an unknown target or one with no warrants listed. An element is null
        /// when its id no longer resolves to a warrant in products, for example after a reload
        /// dropped it.
        /// </summary>
        public List<PRODUCT_WARRANT_DETAIL> GetStockWarrantList(string s_id)
        {
            if (warrant_map_idx.ContainsKey(s_id))
            {
                if (warrant_map_idx[s_id].Count == 0)
                    return null;

                List<PRODUCT_WARRANT_DETAIL> res = new List<PRODUCT_WARRANT_DETAIL>();
                foreach (string w_id in warrant_map_idx[s_id])
                {
                    res.Add(WarrantDetail(w_id));
                }
                return res;
            }
            else
            {
                return null;
            }
        }
    }
}
