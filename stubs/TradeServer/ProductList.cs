// Stand-in for the broker's trading server, used for development and tests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace TradeServer
{
    /// <summary>
    /// The product list (data/products.txt): futures and options with their months, strikes and limits,
    /// TSE/OTC stocks and warrants, industry and index groups. Builds the product files in the layouts
    /// the client's FOProducts and STKProducts read, and the option white list (106 -> 107).
    /// </summary>
    public sealed class ProductList
    {
        public sealed class Kind
        {
            public char Market;             // 'F' futures, 'O' options
            public string Id, Name, StockId;
            public char SubType, Underlying;
            public decimal ContractSize;
            public int Decimals, StrikeDecimals;
        }

        public sealed class Product
        {
            public Kind Kind;
            public int Month, LastDay;      // yyyyMM, yyyyMMdd
            public decimal Strike;
            public char CP;                 // 'C' / 'P' for options
            public decimal Reference;
            public decimal[] Up, Down;      // limit levels
            public bool Night;

            /// <summary>Kind + strike (options) + month letter (A-L, puts M-X) + last digit of the year.</summary>
            public string Id
            {
                get
                {
                    string strike = Kind.Market == 'O' ? Scale(Strike, Kind.StrikeDecimals).ToString("00000") : "";
                    return Kind.Id + strike + (char)((CP == 'P' ? 'M' : 'A') + Month % 100 - 1) + (Month / 100 % 10);
                }
            }
        }

        public sealed class Stock
        {
            public char Group;              // 'T' TSE, 'O' OTC
            public string Id, Name, Industry, Target;   // Target: the warrant's stock, null for a stock
            public decimal Reference, Up, Down, Strike;
            public int Expiry;
        }

        public long Version;
        public readonly List<Kind> Kinds = new List<Kind>();
        public readonly List<Product> Products = new List<Product>();
        public readonly List<Stock> Stocks = new List<Stock>();
        public readonly List<string[]> Industries = new List<string[]>();    // group, id, name
        public readonly List<string[]> Indices = new List<string[]>();       // group, 0/1, id, name
        public readonly List<string[]> IndexTargets = new List<string[]>();  // id, full name, short name

        /// <summary>data/products.txt beside the program.</summary>
        public static string DefaultFile
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "products.txt"); }
        }

        public static ProductList Load(string file)
        {
            ProductList list = new ProductList();
            foreach (string raw in File.ReadAllLines(file))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                string[] f = line.Split('|');
                switch (f[0])
                {
                    case "V": list.Version = long.Parse(f[1]); break;
                    case "K":
                        list.Kinds.Add(new Kind
                        {
                            Market = f[1][0], Id = f[2], Name = f[3], StockId = f[4], SubType = f[5][0],
                            ContractSize = Num(f[6]), Decimals = int.Parse(f[7]), StrikeDecimals = int.Parse(f[8]), Underlying = f[9][0]
                        });
                        break;
                    case "P":
                        list.Products.Add(new Product
                        {
                            Kind = list.Kinds.First(k => k.Id == f[1]), Month = int.Parse(f[2]), LastDay = int.Parse(f[3]),
                            Strike = f[4] == "" ? 0 : Num(f[4]), CP = f[5] == "" ? ' ' : f[5][0], Reference = Num(f[6]),
                            Up = f[7].Split(',').Select(Num).ToArray(), Down = f[8].Split(',').Select(Num).ToArray(), Night = f[9].Contains('N')
                        });
                        break;
                    case "S":
                        list.Stocks.Add(new Stock
                        {
                            Group = f[1][0], Id = f[2], Name = f[3], Industry = f[4], Reference = Num(f[5]), Up = Num(f[6]), Down = Num(f[7])
                        });
                        break;
                    case "W":
                        list.Stocks.Add(new Stock
                        {
                            Group = f[1][0], Id = f[2], Name = f[3], Industry = "", Target = f[4], Strike = Num(f[5]),
                            Expiry = int.Parse(f[6]), Reference = Num(f[7]), Up = Num(f[8]), Down = Num(f[9])
                        });
                        break;
                    case "G": list.Industries.Add(f.Skip(1).ToArray()); break;
                    case "I": list.Indices.Add(f.Skip(1).ToArray()); break;
                    case "X": list.IndexTargets.Add(f.Skip(1).ToArray()); break;
                }
            }
            return list;
        }

        /// <summary>
        /// The files of the web service for this version: prods/Common/CyvemexProductDataVersion.txt
        /// (sections TSE_OTC, FUT_OPT, FUT_OPT_N with Version and MD5) and the three zips.
        /// </summary>
        public Dictionary<string, byte[]> BuildFiles(long version)
        {
            string v = version.ToString();
            int day = (int)(version / 100);
            Encoding utf8 = new UTF8Encoding(false);
            byte[] tse = Zip(
                ("TSE_" + v + ".dat", StockFile('T', day)), ("OTC_" + v + ".dat", StockFile('O', day)),
                ("WarrantMap.dat", utf8.GetBytes(Lines(Stocks.Where(s => s.Target != null).Select(s => s.Id + "," + s.Target)))),
                ("MapTable01.dat", utf8.GetBytes(Lines(Indices.Where(i => i[0] == "O").Select(i => i[1] + "," + i[2] + "," + i[3])))),
                ("MapTable02.dat", utf8.GetBytes(Lines(Indices.Where(i => i[0] == "T").Select(i => i[1] + "," + i[2] + "," + i[3])))),
                ("MapTable03.dat", utf8.GetBytes(Lines(new[] { "id|name" }.Concat(Industries.Where(i => i[0] == "O").Select(i => i[1] + "|" + i[2]))))),
                ("MapTable04.dat", utf8.GetBytes(Lines(new[] { "id|name" }.Concat(Industries.Where(i => i[0] == "T").Select(i => i[1] + "|" + i[2]))))),
                ("MapTable05.dat", utf8.GetBytes(Lines(IndexTargets.Select(i => string.Join(",", i))))));
            byte[] fut = Zip(("FUT_" + v + ".dat", FOFile('F', false, day)), ("OPT_" + v + ".dat", FOFile('O', false, day)));
            byte[] night = Zip(("FNT_" + v + ".dat", FOFile('F', true, day)), ("ONT_" + v + ".dat", FOFile('O', true, day)));
            string ini = "[TSE_OTC]\r\nVersion=" + v + "\r\nMD5=" + Md5(tse) + "\r\n"
                       + "[FUT_OPT]\r\nVersion=" + v + "\r\nMD5=" + Md5(fut) + "\r\n"
                       + "[FUT_OPT_N]\r\nVersion=" + v + "\r\nMD5=" + Md5(night) + "\r\n";
            return new Dictionary<string, byte[]>
            {
                { "prods/Common/CyvemexProductDataVersion.txt", Encoding.ASCII.GetBytes(ini) },
                { "prods/TseOtc/CFTseOtcPrd_" + v + ".zip", tse },
                { "prods/FutOpt/CFFutOptPrd_" + v + ".zip", fut },
                { "prods/FutOpt/CFFntOntPrd_" + v + ".zip", night },
            };
        }

        /// <summary>107: the option kinds of the list, for the id and query type of the 106 request.</summary>
        public byte[] WhiteList(byte[] request)
        {
            BodyReader r = new BodyReader(request);
            r.Skip(2);
            string id = r.Ascii(12);
            r.Skip(3 + 4 + 4);
            string queryType = r.Ascii(2);
            List<Kind> options = Kinds.Where(k => k.Market == 'O').ToList();
            BodyWriter w = new BodyWriter().U16(0).Ascii(queryType, 2).Ascii("", 17).U16(options.Count);
            foreach (Kind k in options)
            {
                byte[] comId = Encoding.UTF8.GetBytes(k.Id);
                w.Ascii(k.Market.ToString(), 2).Ascii(id, 12).Char('N').Ascii("TAIFEX", 20).U16(comId.Length).Raw(comId);
            }
            return w.ToArray();
        }

        // "kinds\nproducts\nlimits\n", then 71-byte kind, 36-byte product and 226-byte limit records.
        private byte[] FOFile(char market, bool night, int day)
        {
            List<Product> products = Products.Where(p => p.Kind.Market == market && (p.Night || !night)).ToList();
            List<Kind> kinds = Kinds.Where(k => products.Any(p => p.Kind == k)).ToList();
            Encoding big5 = Encoding.GetEncoding(950);
            BodyWriter w = new BodyWriter().Raw(Encoding.ASCII.GetBytes(kinds.Count + "\n" + products.Count + "\n" + products.Count + "\n"));
            foreach (Kind k in kinds)
            {
                w.Char(k.Market).Ascii(k.Id, 4).Char(' ').Raw(Pad(big5, k.Name, 30)).Char(' ').Ascii(k.StockId, 6).Char(' ')
                 .Char(k.SubType).U64((ulong)Scale(k.ContractSize, 4)).Char('N').Char('1').Char((char)k.Decimals).Char((char)k.StrikeDecimals)
                 .Char('Y').Ascii(day.ToString(), 8).Char(' ').Char('N').Char('M').Char(k.Underlying).Char('1');
            }
            foreach (Product p in products)
            {
                w.Char(market).Char('1').Ascii(p.Id, 10).Char(' ').I32((int)Scale(p.Reference, p.Kind.Decimals)).Char(market)
                 .Char((char)p.Kind.Decimals).Char((char)p.Kind.StrikeDecimals).I32(day).I32(p.LastDay).Char('1').I32(p.LastDay)
                 .Char('Y').Char((char)p.Up.Length).Char((char)p.Down.Length);
            }
            int seq = 0;
            foreach (Product p in products)
            {
                w.Char(market).U64(0).I32(++seq).Char('1').Ascii(p.Id, 10);
                foreach (decimal[] levels in new[] { p.Up, p.Down })
                {
                    w.Char((char)levels.Length);
                    for (int j = 0; j < 20; j++)
                        w.Char((char)(j + 1)).I32(j < levels.Length ? (int)Scale(levels[j], p.Kind.Decimals) : 0);
                }
            }
            return w.ToArray();
        }

        // 16 digits (date, count), then 167-byte records (packet version 9, with CTGCD); prices scaled by 10000.
        private byte[] StockFile(char group, int day)
        {
            List<Stock> stocks = Stocks.Where(s => s.Group == group).ToList();
            BodyWriter w = new BodyWriter().Ascii(day.ToString("00000000") + stocks.Count.ToString("00000000"), 16);
            int seq = 0;
            foreach (Stock s in stocks)
            {
                w.I32(167).Char('1').Char('1').Char((char)9).I32(++seq).Ascii(s.Id, 6).Utf8(s.Name, 32, '\0')
                 .Ascii(s.Industry, 2).Ascii("", 2).Ascii("", 2).I32(0).I32(0).Char('0')
                 .U64((ulong)Scale(s.Reference, 4)).U64((ulong)Scale(s.Up, 4)).U64((ulong)Scale(s.Down, 4))
                 .Ascii("", 6).I32(0).Char(s.Target != null ? 'Y' : 'N').U64((ulong)Scale(s.Strike, 4))
                 .U64(0).U64(0).U64(0).I32(0).U64((ulong)Scale(s.Up, 4)).U64((ulong)Scale(s.Down, 4))
                 .I32(s.Expiry).Char('N').I32(1000).Ascii("TWD", 3).I32(0);
            }
            return w.ToArray();
        }

        private static byte[] Zip(params (string Name, byte[] Data)[] entries)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                {
                    foreach (var e in entries)
                    {
                        using (Stream s = zip.CreateEntry(e.Name).Open())
                            s.Write(e.Data, 0, e.Data.Length);
                    }
                }
                return ms.ToArray();
            }
        }

        private static string Md5(byte[] data)
        {
            using (MD5 md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(data).Select(b => b.ToString("X2")));
        }

        private static string Lines(IEnumerable<string> lines)
        {
            return string.Concat(lines.Select(l => l + "\r\n"));
        }

        private static byte[] Pad(Encoding encoding, string text, int width)
        {
            byte[] field = Enumerable.Repeat((byte)' ', width).ToArray();
            byte[] bytes = encoding.GetBytes(text);
            Array.Copy(bytes, field, Math.Min(width, bytes.Length));
            return field;
        }

        private static long Scale(decimal value, int decimals)
        {
            for (int i = 0; i < decimals; i++) value *= 10;
            return (long)value;
        }

        private static decimal Num(string s)
        {
            return decimal.Parse(s, CultureInfo.InvariantCulture);
        }
    }
}
