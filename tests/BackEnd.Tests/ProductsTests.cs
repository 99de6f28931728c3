/*
 * Tests the product catalogue of TradeAPI against a TradeHarness that serves product files over
 * HTTP and holds a login session. It covers automatic and explicit retrieval, version checks that
 * skip or repeat downloads, a corrupted archive, reloading from local files, and lookups across
 * futures, options, stocks, warrants, groups and indices. Each download test gives the API a fresh
 * temp folder and deletes it in finally, and it logs in first because loading before login is
 * refused. Most expected values are read from the harness's ProductList in h.Store, so the API's
 * view is compared with that list, with a few literal names and prices checked as well. Symbol
 * building and alert-code parsing run on a bare TradeAPI with no connection.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip;
using PriraLia;
using TradeServer;
using VelneNo;
using Xunit;

namespace BackEnd.Tests
{
    public class ProductsTests
    {
        /// <summary>
        /// Returns a unique path under the temp folder without creating it; the download tests rely
        /// on the API creating it, since their finally blocks delete it without checking that it
        /// exists.
        /// </summary>
        private static string NewFolder()
        {
            return Path.Combine(Path.GetTempPath(), "products-" + Guid.NewGuid().ToString("N"));
        }

        /// <summary>Waits for the three loaded statuses, then until the version is recorded (the new version file moved).</summary>
        private static void WaitDownloaded(TradeHarness h, string folder)
        {
            // Only the second TYPE_PRODUCT_OK status must carry "盤後"; the three waits follow the
            // order in which the statuses are raised.
            h.WaitStatus(MESSAGE_TYPE.TYPE_STOCK_PROD_OK);
            h.WaitStatus(MESSAGE_TYPE.TYPE_PRODUCT_OK);
            Assert.Contains("盤後", h.WaitStatus(MESSAGE_TYPE.TYPE_PRODUCT_OK));
            // Later assertions read the version file and the request log, so they wait up to five
            // seconds for the .new file to be moved into place.
            Assert.True(SpinWait.SpinUntil(() => !File.Exists(Path.Combine(folder, "CyvemexProductDataVersion.new")), 5000));
        }

        /// <summary>
        /// Returns the first requested archive path whose name contains the given text, read from
        /// the request log kept by the harness's product server.
        /// </summary>
        private static string Zip(TradeHarness h, string name)
        {
            return h.Products.Requests.First(r => r.EndsWith(".zip") && r.Contains(name));
        }

        [Fact]
        public void AutoRetrieveAfterLogin_DownloadsLoadsAndLooksUpProducts()
        {
            string folder = NewFolder();
            using (var h = new TradeHarness())
            {
                try
                {
                    TradeAPI api = h.Api;
                    // Folder and URL are set before Login because AutoRetrieveProductInfo makes
                    // the login itself start the download into that folder, with no explicit
                    // retrieve call.
                    api.ProductFolder = folder;
                    api.productFileDownloadURL = h.Products.BaseUrl;
                    api.AutoRetrieveProductInfo = true;
                    h.Login();
                    WaitDownloaded(h, folder);
                    ProductList list = h.Store.Products;

                    // futures and options
                    Assert.Equal(list.Products.Count(p => p.Kind.Market == 'F'), api.ProductCount(MARKET.FUT));
                    // Counts are compared with the list by market letter, 'F' for futures and 'O'
                    // for options, so they hold for whatever catalogue the harness serves.
                    Assert.Equal(list.Products.Count(p => p.Kind.Market == 'O'), api.ProductCount(MARKET.OPT));
                    string txo = api.GenOptSymbol("TXO", "202612", "23000", "C");
                    // The generated symbol (TXO23000L6, see the symbol test below) must match
                    // exactly one listed product id.
                    ProductList.Product listed = list.Products.Single(p => p.Id == txo);
                    PRODUCT_DETAIL d = api.ProductDetail(MARKET.OPT, txo);
                    Assert.Equal("臺指選擇權", d.Name);
                    // ProductDetail scales prices by ten, in line with the one price decimal
                    // asserted below, so a listed reference of 350 is reported as 3500.
                    Assert.Equal(listed.Reference * 10, d.ReferencePrice);
                    Assert.Equal(listed.LastDay, d.EndDate);
                    Assert.True(d.IsHot);
                    // GetProductInfo and GetStrikePriceDecimal take the id with a TW. prefix,
                    // while ProductDetail and GetPriceDecimal take it bare.
                    PT01802 info = api.GetProductInfo("TW." + txo);
                    // RisePrice and FallPrice are the last entries of the listed up and down limit
                    // ladders.
                    Assert.Equal(listed.Up.Last(), info.RisePrice);
                    Assert.Equal(listed.Down.Last(), info.FallPrice);
                    Assert.Equal(1, api.GetPriceDecimal(txo));
                    Assert.Equal(0, api.GetStrikePriceDecimal("TW." + txo));
                    // The sequences are compared element by element, so GetProductDetailList must
                    // keep the list's order.
                    Assert.Equal(list.Products.Where(p => p.Kind.Id == "TXO").Select(p => p.Id), api.GetProductDetailList("TXO").Select(p => p.ComId));
                    PT01802 detail = api.GetProductDetailList("TXO").Single(p => p.ComId == txo);
                    // The detail keeps the listed up-limit levels as its first three entries; the
                    // assertion passes only if the listed ladder has three levels.
                    Assert.Equal(listed.Up, detail.UpLimitLevels.Take(3));
                    Assert.Equal(listed.Up.Last(), detail.RisePrice);

                    // Product bases are looked up by kind id with the TW. prefix.
                    PT01801 txf = api.GetProductBase("TW.TXF");
                    Assert.Equal("臺股期貨", txf.ComCName);
                    Assert.Equal('F', txf.ComType);
                    Assert.Equal(200m, txf.ContractValue);
                    // Each base list entry is "id,name", in the order of the list's kinds.
                    Assert.Equal(list.Kinds.Select(k => k.Id + "," + k.Name), api.GetProductBaseList());
                    // Hot futures are given as month symbol plus name and month; 202612 appears as
                    // the code L6.
                    Assert.Equal(new[] { "TXFL6,臺股期貨202612", "MXFL6,小型臺指202612", "CDFL6,台積電期貨202612" }, api.GetHotProducts(MARKET.FUT));
                    // Assert.Single requires exactly one futures product tied to stock 2330, and
                    // its code, industry and name are then checked together.
                    PIProList cdf = Assert.Single(api.GetProListByStockKind(STOCK_QUERY_FIELD.STOCK_NUMBER, "2330"));
                    Assert.Equal(new[] { "CD", "半導體業", "台積電" }, new[] { cdf.StockCode, cdf.StockKind, cdf.StockName });

                    // stocks, warrants, groups and indices
                    Assert.Equal(list.Stocks.Count, api.StockProductCount());
                    // Stock details carry the limit prices: a reference of 1000 with limits of
                    // 1100 and 900, ten percent either way.
                    PRODUCT_STOCK_DETAIL tsmc = api.StockProductDetail("2330");
                    Assert.Equal("台積電", tsmc.prod_name);
                    Assert.Equal("24", tsmc.industry_id);
                    Assert.Equal(new[] { 1000m, 1100m, 900m }, new[] { tsmc.reference_price, tsmc.up_limit_price, tsmc.down_limit_price });
                    PRODUCT_WARRANT_DETAIL w = api.WarrantProductDetail("030001");
                    Assert.Equal("台積電元大購01", w.warrant_name);
                    Assert.Equal(1200m, w.strike_price);
                    // The expiry is held as a yyyyMMdd number, not text.
                    Assert.Equal(20270630, w.expire_date);
                    Assert.Equal("2330", w.target_id);
                    // The warrant list is keyed by the target stock, so warrant 030001 appears
                    // under 2330.
                    Assert.Equal(new[] { "030001" }, api.GetStockWarrantList("2330").Select(x => x.warrant_id));
                    Assert.Equal(new[] { "2330,台積電", "2317,鴻海" }, api.GetStockkGroupList(STOCK_GROUP.TSE));
                    // Passing false drops the name, so bare ids are returned instead of "id,name".
                    Assert.Equal(new[] { "6488" }, api.GetStockkGroupList(STOCK_GROUP.OTC, false));
                    Assert.Equal(new[] { "24,半導體業", "31,其他電子業" }, api.GetIndustryGroups());
                    // In this catalogue the TSE and OTC group lists both equal the full industry
                    // list.
                    Assert.Equal(api.GetIndustryGroups(), api.GetTSEGroups());
                    Assert.Equal(api.GetIndustryGroups(), api.GetOTCGroups());
                    Assert.Equal(new[] { "T24,半導體類指數" }, api.GetStockIndeies(STOCK_GROUP.TSE));
                    Assert.Equal(new[] { "O24,櫃買半導體類指數" }, api.GetStockIndeies(STOCK_GROUP.OTC));
                    Assert.Equal(new[] { "IX0001,發行量加權股價指數" }, api.GetStockTwIndeies(STOCK_GROUP.TSE));
                    Assert.Equal(new[] { "IX0043,櫃買指數" }, api.GetStockTwIndeies(STOCK_GROUP.OTC));
                    // Each index target row is joined with commas to match the API's string form.
                    Assert.Equal(list.IndexTargets.Select(i => string.Join(",", i)), api.GetStockTargetIndeies());

                    // loading again from the files kept gives the same products
                    Assert.Equal(new Tuple<int, string>(0, "載入成功"), api.LoadAllLocalProducts());
                    // After the reload returns 0, the counts, the warrant list and the scaled
                    // reference 3500 must match the downloaded state, so the files kept in the
                    // folder hold everything that was loaded.
                    Assert.Equal(list.Stocks.Count, api.StockProductCount());
                    Assert.Single(api.GetStockWarrantList("2330"));
                    Assert.Equal(3500, api.ProductDetail(MARKET.OPT, txo).ReferencePrice);
                }
                finally
                {
                    Directory.Delete(folder, true);
                }
            }
        }

        [Fact]
        public void RetrieveProducts_SameVersionFetchesNothing_NewVersionFetchesAgain()
        {
            string folder = NewFolder();
            using (var h = new TradeHarness())
            {
                try
                {
                    h.Api.ProductFolder = folder;
                    h.Login();
                    // Retrieval is started explicitly after login here, rather than through
                    // AutoRetrieveProductInfo.
                    h.Api.RetrieveProducts(h.Products.BaseUrl, false);
                    WaitDownloaded(h, folder);
                    int first = h.Products.Requests.Length;
                    // Four requests: the version file, then one archive each for the TseOtc set
                    // and the two FutOpt sets.
                    Assert.Equal(4, first);

                    h.Api.RetrieveProducts(h.Products.BaseUrl, false);
                    WaitDownloaded(h, folder);
                    // With the local version equal to the served one, only the version file is
                    // fetched and no archive.
                    Assert.Equal(new[] { "prods/Common/CyvemexProductDataVersion.txt" }, h.Products.Requests.Skip(first));

                    // Publishing a higher version changes the served version file, so the next
                    // round fetches all three archives again with the new number in their names.
                    long version = h.Products.Version + 1;
                    h.Products.Publish(version);
                    h.Api.RetrieveProducts(h.Products.BaseUrl, false);
                    WaitDownloaded(h, folder);
                    // Skip(first + 1) steps past the single request made in the second round.
                    Assert.Equal(new[]
                    {
                        "prods/Common/CyvemexProductDataVersion.txt", "prods/TseOtc/CFTseOtcPrd_" + version + ".zip",
                        "prods/FutOpt/CFFutOptPrd_" + version + ".zip", "prods/FutOpt/CFFntOntPrd_" + version + ".zip"
                    }, h.Products.Requests.Skip(first + 1));
                    // The local version file is rewritten with the new number once the round
                    // completes.
                    Assert.Contains("Version=" + version, File.ReadAllText(Path.Combine(folder, "CyvemexProductDataVersion.txt")));
                }
                finally
                {
                    Directory.Delete(folder, true);
                }
            }
        }

        [Fact]
        public void RetrieveProducts_CorruptZip_ReportsMd5MismatchAndFailure()
        {
            string folder = NewFolder();
            using (var h = new TradeHarness())
            {
                try
                {
                    // The indexer on h.Products reads and replaces the bytes served at a path;
                    // cutting the TseOtc archive to half its length gives it a different MD5.
                    string zip = "prods/TseOtc/CFTseOtcPrd_" + h.Products.Version + ".zip";
                    byte[] good = h.Products[zip];
                    h.Products[zip] = good.Take(good.Length / 2).ToArray();
                    h.Api.ProductFolder = folder;
                    h.Login();
                    h.Api.RetrieveProducts(h.Products.BaseUrl, false);

                    // Two ERROR statuses arrive in order: the stock product prompt, then the Q2103
                    // download failure.
                    Assert.StartsWith("[提示][取得證券商品特徵]", h.WaitStatus(MESSAGE_TYPE.ERROR));
                    Assert.StartsWith("[Q2103]證券商品檔下載失敗", h.WaitStatus(MESSAGE_TYPE.ERROR));
                    // the zip is deleted just after the status is raised
                    Assert.True(SpinWait.SpinUntil(() => !File.Exists(Path.Combine(folder, "CFTseOtcPrd.zip")), 5000));
                    // No version file is written after a failed download, so a later load returns
                    // -6, the same code as for a folder with no files.
                    Assert.False(File.Exists(Path.Combine(folder, "CyvemexProductDataVersion.txt")));
                    Assert.Equal(-6, h.Api.LoadAllLocalProducts().Item1);
                }
                finally
                {
                    Directory.Delete(folder, true);
                }
            }
        }

        [Fact]
        public async Task WebUtils_DownloadErrorStatusFails_UnZipMakesFolders()
        {
            string folder = NewFolder();
            Directory.CreateDirectory(folder);
            using (var h = new TradeHarness())
            {
                try
                {
                    string saved = Path.Combine(folder, "version.txt");
                    await WebUtils.DownloadAsync(h.Products.BaseUrl + "prods/Common/CyvemexProductDataVersion.txt", saved);
                    // DownloadResult is a static member set by the last DownloadAsync, and it is 0
                    // after a success.
                    Assert.Equal(0, WebUtils.DownloadResult);
                    Assert.Equal(h.Products["prods/Common/CyvemexProductDataVersion.txt"], File.ReadAllBytes(saved));
                    await WebUtils.DownloadAsync(h.Products.BaseUrl + "prods/none.txt", saved);
                    // A missing path gives -1, and the saved file is left empty rather than
                    // keeping the previous download.
                    Assert.Equal(-1, WebUtils.DownloadResult);
                    Assert.Empty(File.ReadAllBytes(saved));

                    string zip = Path.Combine(folder, "files.zip");
                    // Disposing the stream at the end of the using block finishes the archive
                    // before UnZip reads it.
                    using (var z = new ZipOutputStream(File.Create(zip)))
                    {
                        // sub/ is a directory entry with no data; no entry names sub/inner, so
                        // UnZip has to create it to write a.txt.
                        z.PutNextEntry(new ZipEntry("sub/"));
                        z.PutNextEntry(new ZipEntry("sub/inner/a.txt"));
                        z.Write(new byte[] { 1, 2, 3 }, 0, 3);
                    }
                    WebUtils.UnZip(zip, Path.Combine(folder, "out"));
                    Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(folder, "out", "sub", "inner", "a.txt")));
                }
                finally
                {
                    Directory.Delete(folder, true);
                }
            }
        }

        [Fact]
        public void LoadAllLocalProducts_BeforeLoginOrWithoutFiles_ReturnsItsCodes()
        {
            string folder = NewFolder();
            using (var h = new TradeHarness())
            {
                try
                {
                    // Only ProductFolder is set and nothing is downloaded, so the folder may never
                    // exist, which is why finally checks Exists.
                    h.Api.ProductFolder = folder;
                    // Before login every product call is refused: the load returns -1,
                    // ProductCount returns -1 and lookups return null.
                    Assert.Equal(new Tuple<int, string>(-1, "尚未登入，無權取得行情資訊!"), h.Api.LoadAllLocalProducts());
                    Assert.Equal(-1, h.Api.ProductCount(MARKET.FUT));
                    Assert.Null(h.Api.GetProductBase("TXF"));

                    h.Login();
                    // After login the refusal moves to the missing version file, with code -6.
                    Assert.Equal(new Tuple<int, string>(-6, "商品版本檔案不存在!!"), h.Api.LoadAllLocalProducts());
                }
                finally
                {
                    if (Directory.Exists(folder)) Directory.Delete(folder, true);
                }
            }
        }

        [Fact]
        public void OutOptionProductQuery_GivesTheOptionKindsOfTheList()
        {
            using (var h = new TradeHarness())
            {
                h.Login();
                // The reply lists the catalogue's option kinds (market 'O') in catalogue order,
                // each tagged with the requesting user id.
                h.Api.OutOptionProductQuery(TradeHarness.UserId, "01");

                MB107 reply = h.WaitData<MB107>();
                Assert.Equal("01", reply.QueryType);
                Assert.Equal(h.Store.Products.Kinds.Where(k => k.Market == 'O').Select(k => k.Id), reply.item.Select(i => i.ComID));
                Assert.All(reply.item, i => Assert.Equal(TradeHarness.UserId, i.Id));

                // the 106 request parses back (query type included) to the same bytes
                var request = new MB106(h.Api.VersionRec) { user_no = h.Api.UserNo, id = TradeHarness.UserId, channel = "API", queryType = "01" };
                byte[] body = request.toBytes();
                Assert.Equal(body, new MB106(TradeHarness.Frame(body)).toBytes());
            }
        }

        [Fact]
        public void GenSymbols_BuildSymbolsAndRefuseBadInput()
        {
            // Symbol building and message parsing need no connection or login, so a bare TradeAPI
            // with an empty LogFile is enough.
            var api = new TradeAPI { LogFile = "" };

            // A futures spread is the kind, the near month code, a slash and the far month code:
            // 202612 gives L6 and 202701 gives A7, and the two months may be passed in either
            // order.
            Assert.Equal("TXFL6/A7", api.GenFutSymbol("TXF", "202612", "202701"));
            Assert.Equal("TXFL6/A7", api.GenFutSymbol("TXF", "202701", "202612"));
            // Bad input returns a message text in place of a symbol, so callers can tell the two
            // apart only by content.
            Assert.Equal("日期格式應為 YYYYMM!", api.GenFutSymbol("TXF", "2612", "202701"));
            Assert.Equal("月份資料錯誤!(202613)", api.GenFutSymbol("TXF", "202612", "202613"));
            Assert.StartsWith("請輸入3碼商品", api.GenFutSymbol("TX", "202612", "202701"));
            Assert.StartsWith("期貨價差商品限用於不同月份", api.GenFutSymbol("TXF", "202612", "202612"));
            // A non-numeric month yields some message, and only the absence of the kind shows it
            // is not a symbol.
            Assert.DoesNotContain("TXF", api.GenFutSymbol("TXF", "20261A", "202701"));

            // An option symbol pads the strike to five digits and adds the month code, which for
            // December 2026 is L6 for a call and X6 for a put.
            Assert.Equal("TXO23000L6", api.GenOptSymbol("TXO", "202612", "23000", "C"));
            Assert.Equal("TXO09500X6", api.GenOptSymbol("TXO", "202612", "9500", "P"));
            Assert.StartsWith("請輸入3碼商品", api.GenOptSymbol("TXOO", "202612", "23000", "C"));
            // A six-digit strike no longer fits the five-digit field and is rejected.
            Assert.Equal("履約價溢位!(100000)", api.GenOptSymbol("TXO", "202612", "100000", "C"));
            Assert.DoesNotContain("TXO", api.GenOptSymbol("TXO", "202612", "23k", "C"));
            Assert.Equal("請輸入 C/P", api.GenOptSymbol("TXO", "202612", "23000", "X"));

            // As the cases show, two strikes in one month and type put a slash between the
            // strikes, and two months put a slash between the month codes. A call and a put of one
            // month that are both bought or both sold use a colon, and buying one and selling the
            // other at one strike uses a dash.
            Assert.Equal("TXO23000/23100L6", api.GenOptDoubleSymbol("TXO", "202612", "23000", "C", "B", "202612", "23100", "C", "S"));
            Assert.Equal("TXO23000L6/A7", api.GenOptDoubleSymbol("TXO", "202612", "23000", "C", "S", "202701", "23000", "C", "B"));
            Assert.Equal("TXO23000L6:X6", api.GenOptDoubleSymbol("TXO", "202612", "23000", "C", "B", "202612", "23000", "P", "B"));
            Assert.Equal("TXO23100L6:22900X6", api.GenOptDoubleSymbol("TXO", "202612", "23100", "C", "S", "202612", "22900", "P", "S"));
            Assert.Equal("TXO23000L6-X6", api.GenOptDoubleSymbol("TXO", "202612", "23000", "C", "B", "202612", "23000", "P", "S"));
            // An empty call/put value on the second leg is refused like any other wrong value.
            Assert.Equal("請輸入 C/P", api.GenOptDoubleSymbol("TXO", "202612", "23000", "C", "B", "202612", "23100", "", "S"));
            Assert.Equal("請輸入 B/S", api.GenOptDoubleSymbol("TXO", "202612", "23000", "C", "X", "202612", "23100", "C", "S"));
            // Each remaining case breaks one combination rule: two call buys, two months with two
            // strikes, a call and a put across months, and a buy-sell call/put pair with different
            // strikes.
            Assert.StartsWith("同買權(賣權)組合限一買一賣", api.GenOptDoubleSymbol("TXO", "202612", "23000", "C", "B", "202612", "23100", "C", "B"));
            Assert.StartsWith("價差組合限", api.GenOptDoubleSymbol("TXO", "202612", "23000", "C", "B", "202701", "23100", "C", "S"));
            Assert.StartsWith("買權賣權組合限用於相同月份", api.GenOptDoubleSymbol("TXO", "202612", "23000", "C", "B", "202701", "23000", "P", "B"));
            Assert.StartsWith("轉換/逆轉組合限相同履約價", api.GenOptDoubleSymbol("TXO", "202612", "23000", "C", "B", "202612", "23100", "P", "S"));
        }

        [Fact]
        public void AlertMessagesAndMessageCodes()
        {
            var api = new TradeAPI { LogFile = "" };

            // Code 0 maps to a fixed success text.
            Assert.Equal("[T9000]作業成功!", api.GetAPIAlertMsg(0));
            Assert.Equal("", api.GetAPIAlertMsg(5));

            string[] texts = { "[T1105]登入失敗", null, "[T11]", "[T1x05]登入失敗" };
            // GetMessageCode reads the digits of the bracketed [T prefix, giving 1105 here; null
            // gives -1, too few digits -2 and a non-digit inside -3. It takes the text by ref, so
            // each lambda passes its own parameter.
            Assert.Equal(new[] { 1105, -1, -2, -3 }, texts.Select(t => api.GetMessageCode(ref t)));
        }
    }
}
