/*
 * Tests the futures/options and stock product loaders by writing binary data files to temporary
 * files and checking what the loaders report. The helpers build fixed-length kind, product and
 * stock records byte by byte at set offsets. WriteFile joins a header and those records into one
 * file, and each test deletes its files in a finally block. The first test checks counts, product
 * details and the refusal of a file shorter than its header declares. The second checks how a
 * night-session file merges into a day-session load, and that both stock record lengths are read.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using VelneNo;
using Xunit;

namespace BackEnd.Tests
{
    public class FOProductsTests
    {
        // Header "kinds\nproducts\nlimits\n", then 71-byte kind records, 36-byte product records, 226-byte limit records.
        private static byte[] KindRecord(string kindId, string name, long contractSize)
        {
            // The record is 71 bytes whatever its contents, and any byte not written below stays
            // zero.
            byte[] r = new byte[71];
            r[0] = (byte)'F';
            Encoding.ASCII.GetBytes(kindId.PadRight(4)).CopyTo(r, 1);
            Encoding.ASCII.GetBytes(new string(' ', 30)).CopyTo(r, 6);
            // The name field is first filled with 30 spaces, then the code page 950 bytes of the
            // name overwrite its start, so a shorter name keeps trailing spaces.
            Encoding.GetEncoding(950).GetBytes(name).CopyTo(r, 6);
            // Contract size is stored as an 8-byte long in the machine's byte order, the same
            // order BitConverter uses to read it back.
            BitConverter.GetBytes(contractSize).CopyTo(r, 45);
            Encoding.ASCII.GetBytes("20240101").CopyTo(r, 58);
            return r;
        }

        private static byte[] ProductRecord(string prodId, int referencePrice, int endDate)
        {
            byte[] r = new byte[36];
            r[0] = (byte)'F';
            // The product id starts at offset 2, padded to 10 characters, so byte 1 stays zero.
            Encoding.ASCII.GetBytes(prodId.PadRight(10)).CopyTo(r, 2);
            BitConverter.GetBytes(referencePrice).CopyTo(r, 13);
            // The start date is the same for every product; only the reference price and end date
            // come from the caller.
            BitConverter.GetBytes(20240101).CopyTo(r, 20);
            BitConverter.GetBytes(endDate).CopyTo(r, 24);
            return r;
        }

        private static string WriteFile(params byte[][] parts)
        {
            // The caller owns the temporary file and must delete it, as both tests do in their
            // finally blocks.
            string path = Path.GetTempFileName();
            using (var file = File.Create(path))
            {
                foreach (byte[] part in parts) file.Write(part, 0, part.Length);
            }
            return path;
        }

        [Fact]
        public void LoadFromDataFile_ReadsCountsAndProducts_AndRefusesWrongLength()
        {
            // Header counts: one kind, two products, no limit records.
            byte[] header = Encoding.ASCII.GetBytes("1\n2\n0\n");
            byte[] kind = KindRecord("TXF", "臺股期貨", 200);
            byte[] near = ProductRecord("TXFA5", 2300000, 20250115);
            byte[] far = ProductRecord("TXFB5", 2310000, 20250219);
            string good = WriteFile(header, kind, near, far);
            // Same header over only one product, so the file is one 36-byte product record shorter
            // than the header declares.
            string bad = WriteFile(header, kind, near);
            try
            {
                var products = new FOProducts();
                // A return of 0 means the file loaded.
                Assert.Equal(0, products.LoadFromDataFile(good));
                Assert.Equal(1, products.KindCount);
                Assert.Equal(2, products.Count);

                PRODUCT_DETAIL p = products.ProductDetail("TXFB5");
                Assert.Equal(2310000, p.ReferencePrice);
                Assert.Equal(20250219, p.EndDate);
                Assert.Equal("TXF", p.KindID);
                Assert.Equal("臺股期貨", p.Name);
                Assert.Equal(200, p.ContractSize);
                // With these records, TXFA5, which has the earlier end date, is expected to be
                // hot, and TXFB5 is not.
                Assert.False(p.IsHot);
                Assert.True(products.ProductDetail("TXFA5").IsHot);

                // A file whose length does not match its header counts gives -2.
                Assert.Equal(-2, new FOProducts().LoadFromDataFile(bad));
            }
            finally
            {
                File.Delete(good);
                File.Delete(bad);
            }
        }

        // 16 digits (date, count), then 166-byte records (before packet version 9) or 167-byte ones (with CTGCD).
        private static byte[] StockRecord(string stockId, bool withCtgcd, char isWarrant)
        {
            // more is the extra CTGCD byte of version 9 records. It lies before offset 63, so the
            // stock id at offset 11 keeps its place while the later fields move by one.
            int more = withCtgcd ? 1 : 0;
            byte[] r = new byte[166 + more];
            // Byte 6 carries the packet version: 9 with CTGCD and 8 without, matching the record
            // length.
            r[6] = (byte)(withCtgcd ? 9 : 8);
            Encoding.ASCII.GetBytes(stockId.PadRight(6)).CopyTo(r, 11);
            for (int i = 0; i < 3; i++)
                BitConverter.GetBytes(1000000L).CopyTo(r, 63 + more + i * 8);
            r[97 + more] = (byte)isWarrant;
            return r;
        }

        [Fact]
        public void LoadFromDataFile_NightSessionKindsAndProducts_StockFileFormats()
        {
            // day: TXF, MXF, CDF; night: TXF again, BBB without products, EEE with a new product
            string day = WriteFile(Encoding.ASCII.GetBytes("3\n3\n0\n"), KindRecord("TXF", "臺股期貨", 200), KindRecord("MXF", "小型臺指", 50),
                KindRecord("CDF", "台積電期貨", 2000), ProductRecord("TXFA5", 2300000, 20250115), ProductRecord("MXFA5", 2300000, 20250115),
                ProductRecord("CDFA5", 10000, 20250115));
            // The night file repeats TXF, adds BBB with no products, and adds EEE with one
            // product, EEEA5.
            string night = WriteFile(Encoding.ASCII.GetBytes("3\n2\n0\n"), KindRecord("TXF", "臺股期貨", 200), KindRecord("BBB", "無商品", 1),
                KindRecord("EEE", "新商品", 10), ProductRecord("TXFA5", 2310000, 20250115), ProductRecord("EEEA5", 500, 20250115));
            // The 16-digit header is a date followed by a record count of 1.
            string oldStocks = WriteFile(Encoding.ASCII.GetBytes("2025010100000001"), StockRecord("2330", false, 'N'));
            string newStocks = WriteFile(Encoding.ASCII.GetBytes("2025010100000001"), StockRecord("030001", true, 'Y'));
            try
            {
                var products = new FOProducts();
                Assert.Equal(0, products.LoadFromDataFile(day));
                Assert.Equal(0, products.LoadFromDataFile_NightSession(night));
                // TXF is not counted twice and BBB is not added, so the day file's three kinds
                // plus EEE make 4.
                Assert.Equal(4, products.KindCount);
                Assert.Equal(-1, products.FindKind("BBB"));
                Assert.Equal("EEE", products.ProductDetail("EEEA5").KindID);

                var stocks = new STKProducts();
                Assert.Equal(0, stocks.LoadFromDataFile(oldStocks, STOCK_GROUP.TSE));
                Assert.Equal(0, stocks.LoadFromDataFile(newStocks, STOCK_GROUP.OTC));
                // Entries are '|'-separated with the id first. The parameterless call is expected
                // to list only 030001, while ListAllStock(false) lists both stocks in load order.
                Assert.Equal(new[] { "030001" }, stocks.ListAllStock().Select(s => s.Split('|')[0]));
                Assert.Equal(new[] { "2330", "030001" }, stocks.ListAllStock(false).Select(s => s.Split('|')[0]));
            }
            finally
            {
                foreach (string file in new[] { day, night, oldStocks, newStocks }) File.Delete(file);
            }
        }
    }
}
