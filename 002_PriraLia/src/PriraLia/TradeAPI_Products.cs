/*
 * Downloads, checks and loads the exchange product tables for stocks (TSE/OTC), day-session
 * futures and options, and night-session futures and options. A version INI is fetched first, and
 * each of its three sections decides whether that group's zip is downloaded or the files already
 * on disk are reused. The download helpers write versioned files into the local product folder and
 * rename them to fixed paths, and the load helpers read those fixed paths into stk_products,
 * fut_products and opt_products. Stocks are always processed before futures, because the futures
 * loaders link to stk_products. The remaining public methods read product details, counts and
 * group lists from the loaded collections.
 */
using System;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;

using VelneNo;

namespace PriraLia
{
    public partial class TradeAPI : MomClient
    {

        /// <summary>
        /// 下載商品檔 (版本檔與各商品壓縮檔), 完成後載入
        /// </summary>
        /// <param name="url">商品檔下載網址 (以 '/' 結尾)</param>
        /// <param name="force">不比對版本, 一律下載</param>
        public void RetrieveProducts(string url, bool force)
        {
            // downloadAllProducts is async void, so this call returns at the first await inside
            // it, which is the version-file download. Callers learn the outcome only through
            // OnTradeAPIStatus and the log and prompt messages. Exceptions are handled inside it
            // and never reach this caller.
            downloadAllProducts(url, force);
        }

        /// <summary>
        /// Runs three stages in a fixed order: stock (TSE_OTC), then day futures and options
        /// (FUT_OPT), then night futures and options (FUT_OPT_N), each read from the freshly
        /// downloaded version INI. A stage that fails returns from the whole method, so later
        /// stages are skipped and the new INI is not promoted to the old path. The next run then
        /// compares against the last fully completed version and tries again.
        /// </summary>
        private async void downloadAllProducts(string urlBase, bool bForce = false)
        {
            // No new run starts while any of the three zip transfers is in progress. These flags
            // are set only around each DownloadFileTaskAsync call, so they do not cover the
            // version-file download, extraction or loading.
            if (stockProdFileDownloading)
            {
                if (OnTradeAPIStatus != null)
                    OnTradeAPIStatus(this, MESSAGE_TYPE.TYPE_ERROR, "[Q]證券商品檔下載中請稍後...!");
                return;
            }

            if (futureProdFileDownloading)
            {
                if (OnTradeAPIStatus != null)
                    OnTradeAPIStatus(this, MESSAGE_TYPE.TYPE_INFO, "[Q]期權商品檔下載中請稍後...!");
                return;
            }
            if (futureNightProdFileDownloading)
            {
                if (OnTradeAPIStatus != null)
                    OnTradeAPIStatus(this, MESSAGE_TYPE.TYPE_INFO, "[Q]期權盤後商品檔下載中請稍後...!");
                return;
            }

            // The version file goes to the "new" path first. It replaces the "old" copy only after
            // every required stage has loaded, so the old copy keeps describing the tables that
            // are actually on disk.
            string prodIniFileURL = urlBase + "prods/Common/CyvemexProductDataVersion.txt";
            FileInfo prodIniNewFile = new FileInfo(getCyvemexProductTableVersionNewPath());

            try
            {
                Task down = VelneNo.WebUtils.DownloadAsync(prodIniFileURL, prodIniNewFile.FullName);
                await down;
            }
            catch (Exception de)
            {
                // Without the version file there is nothing to compare or download, so the run
                // stops before any product file is touched.
                LogAndPromptError("[Q2001]期權商品下載資訊錯誤!! (" + de.Message + ")");
                return;
            }
            // The FileInfo was created before the download wrote the file, so Refresh makes it
            // re-read the file's current state.
            prodIniNewFile.Refresh();

            INIFile inif = new INIFile(prodIniNewFile.FullName);
            // inifOld is null on a first run, and then every stage downloads, exactly as when
            // force is set.
            INIFile inifOld = File.Exists(getCyvemexProductTableVersionOldPath()) ?
                                    new INIFile(getCyvemexProductTableVersionOldPath()) : null;

            // result = 0: need to download ; result = 1: no need to download
            int result = 0;
            try
            {
                string tseVersion = inif.Read("TSE_OTC", "Version");
                string tseZipMD5 = inif.Read("TSE_OTC", "MD5");
                long tseVersionValue = 0;
                // A version that is missing, not numeric, zero or negative stops the run. For
                // example, "abc" fails TryParse and "0" fails the greater-than-zero test.
                if (!long.TryParse(tseVersion, out tseVersionValue) || tseVersionValue <= 0)
                {
                    LogAndPromptError("[Q2001]商品版本資訊內容錯誤!!");
                    return;
                }

                if (!bForce)
                {
                    if (inifOld != null)
                    {
                        string tseOldVersion = inifOld.Read("TSE_OTC", "Version");
                        long tseOldVersionValue = 0;
                        // An unreadable old version parses as 0, so it is never >= a valid new
                        // version and a download follows. Example: old 105 and new 106 means
                        // download; old 106 and new 106 means the local files are loaded without
                        // downloading.
                        long.TryParse(tseOldVersion, out tseOldVersionValue);
                        if (tseOldVersionValue >= tseVersionValue)
                        {
                            // need to check product file is available
                            if (loadTseProducts() != 0)
                                return;
                            result = 1;
                        }
                    }
                }

                if (result == 0)
                {
                    // downloadTseProducts catches its own exceptions and deletes the zip when it
                    // fails. That is why the zip's existence is the only success signal checked
                    // here. It does not prove the extraction worked; loadTseProducts then verifies
                    // the files themselves.
                    Task t = downloadTseProducts(urlBase, tseVersion, tseZipMD5);
                    await t;
                    if (!File.Exists(getTseProdZipLocalPath()))
                        return;
                    if (loadTseProducts() != 0)
                        return;
                }
            }

            catch (Exception de)
            {
                {
                    // Clears the stock busy flag, so a later call is not turned away by the
                    // early-exit check at the top.
                    stockProdFileDownloading = false;
                    LogAndPromptError(string.Format("[Q2103]證券商品檔下載失敗:{0}", de.Message));
                    return;
                }

            }

            // Accounts without futures stop after the stock stage. The INI is promoted here
            // because stocks are the only stage these accounts need.
            if (!_hasFutureAccount)
            {
                // CopyTo with overwrite set replaces any previous old INI. The new file is then
                // deleted, so only one copy remains.
                prodIniNewFile.CopyTo(getCyvemexProductTableVersionOldPath(), true);
                prodIniNewFile.Delete();
                return;
            }

            // result = 0: need to download ; result = 1: no need to download
            result = 0;
            // Declared outside the try block because the night stage compares against this value
            // after the block ends.
            long futVersionValue = 0;
            try
            {
                string futVersion = inif.Read("FUT_OPT", "Version");
                string futZipMD5 = inif.Read("FUT_OPT", "MD5");

                if (!long.TryParse(futVersion, out futVersionValue) || futVersionValue <= 0)
                {
                    LogAndPromptError("[Q2001]商品版本資訊內容錯誤!!");
                    return;
                }

                if (!bForce)
                {
                    if (inifOld != null)
                    {
                        string futOldVersion = inifOld.Read("FUT_OPT", "Version");
                        long futOldVersionValue = 0;
                        long.TryParse(futOldVersion, out futOldVersionValue);
                        // Same rule as for stocks, applied to the FUT_OPT section: an old version
                        // at or above the new one means the local day files are loaded, and a
                        // failed load ends the run.
                        if (futOldVersionValue >= futVersionValue)
                        {
                            // need to check product file is available
                            if (loadFutProducts() != 0)
                                return;
                            result = 1;
                        }
                    }
                }

                if (result == 0)
                {
                    // As with stocks, a missing zip after the helper returns means it failed, and
                    // the run stops before anything is loaded.
                    Task t = downloadFutProducts(urlBase, futVersion, futZipMD5);
                    await t;
                    if (!File.Exists(getFutProdZipLocalPath()))
                        return;
                    if (loadFutProducts() != 0)
                        return;
                }

            }
            catch (Exception de)
            {
                {
                    futureProdFileDownloading = false;
                    LogAndPromptError(string.Format("[Q2103]期權商品檔下載失敗:{0}", de.Message));
                    return;
                }
            }

            result = 0;
            try
            {
                // The night stage is reached only by accounts with futures and only after the day
                // futures and options loaded.
                string futNightVersion = inif.Read("FUT_OPT_N", "Version");
                string futNightZipMD5 = inif.Read("FUT_OPT_N", "MD5");
                long futNightVersionValue = 0;
                if (!long.TryParse(futNightVersion, out futNightVersionValue) || futNightVersionValue <= 0)
                {
                    LogAndPromptError("[Q2001]商品版本盤後資訊內容錯誤!!");
                    return;
                }

                // Both versions are compared after integer division by 100, which drops their last
                // two digits. Example: day 70512 and night 70499 give 705 > 704, so the night
                // tables are skipped, the INI is promoted and the run ends normally. Night 70501
                // gives 705 = 705, and the night stage goes on.
                if (futVersionValue / 100 > futNightVersionValue / 100)
                {
                    prodIniNewFile.CopyTo(getCyvemexProductTableVersionOldPath(), true);
                    prodIniNewFile.Delete();
                    return;
                }

                if (!bForce)
                {
                    if (inifOld != null)
                    {
                        string futNightOldVersion = inifOld.Read("FUT_OPT_N", "Version");
                        long futNightOldVersionValue = 0;
                        long.TryParse(futNightOldVersion, out futNightOldVersionValue);
                        // Same old-against-new rule as the other stages, using the FUT_OPT_N
                        // section of each INI.
                        if (futNightOldVersionValue >= futNightVersionValue)
                        {
                            // need to check product file is available
                            if (loadFutNightProducts() != 0)
                                return;
                            result = 1;
                        }
                    }
                }

                if (result == 0)
                {
                    Task t = downloadFutNightProducts(urlBase, futNightVersion, futNightZipMD5);
                    await t;
                    if (!File.Exists(getFutNightProdZipLocalPath()))
                        return;

                    if (loadFutNightProducts() != 0)
                        return;
                }

                // Reaching this point means every required stage loaded, so the new INI becomes
                // the baseline for the next version comparison.
                prodIniNewFile.CopyTo(getCyvemexProductTableVersionOldPath(), true);
                prodIniNewFile.Delete();
            }
            catch (Exception de)
            {
                {
                    futureNightProdFileDownloading = false;
                    LogAndPromptError(string.Format("[Q2103]期權盤後商品檔下載失敗:{0}", de.Message));
                    return;
                }
            }
        }

        /// <summary>
        /// Loads the product tables already on disk; nothing is downloaded. The promoted old INI is
        /// used only to check that the versions are valid and to decide whether night tables are
        /// loaded. Returns (0, text) on success or a distinct negative code: -1 not logged in, -2
        /// no accounts, -3 to -5 a download in progress, -6 no version file, -7 to -9 stock errors,
        /// -10 to -12 day futures and options errors, -13 to -15 night errors.
        /// </summary>
        public Tuple<int, string> LoadAllLocalProducts()
        {
            if (!LoginOK)
            {
                LogAndPromptError("[Q9002]尚未登入，無權取得行情資訊!");
                return new Tuple<int, string>(-1, "尚未登入，無權取得行情資訊!");
            }

            // At least one account is required. The stock tables are loaded below whichever
            // account exists, and the futures loaders link to stk_products afterwards.
            if(!_hasFutureAccount && !_hasStockAccount)
            {
                LogAndPromptError("[Q9002]無帳戶資料，無權取得行情資訊!");
                return new Tuple<int, string>(-2, "無帳戶資料，無權取得行情資訊!");
            }

            if (stockProdFileDownloading)
            {
                if (OnTradeAPIStatus != null)
                    OnTradeAPIStatus(this, MESSAGE_TYPE.TYPE_ERROR, "[Q]證券商品檔下載中請稍後...!");
                return new Tuple<int, string>(-3, "證券商品檔下載中請稍後...!");
            }

            if (futureProdFileDownloading)
            {
                if (OnTradeAPIStatus != null)
                    OnTradeAPIStatus(this, MESSAGE_TYPE.TYPE_INFO, "[Q]期權商品檔下載中請稍後...!");
                return new Tuple<int, string>(-4, "期權商品檔下載中請稍後...!");
            }
            if (futureNightProdFileDownloading)
            {
                if (OnTradeAPIStatus != null)
                    OnTradeAPIStatus(this, MESSAGE_TYPE.TYPE_INFO, "[Q]期權盤後商品檔下載中請稍後...!");
                return new Tuple<int, string>(-5, "期權盤後商品檔下載中請稍後...!");
            }

            // Without the old INI there is no record of a completed download, so nothing is
            // loaded.
            if (!File.Exists(getCyvemexProductTableVersionOldPath()))
            {
                LogAndPromptError("[Q2001]商品版本資訊內容錯誤!!");
                return new Tuple<int, string>(-6, "商品版本檔案不存在!!");
            }

            INIFile inifOld = new INIFile(getCyvemexProductTableVersionOldPath());

            try
            {
                string tseVersion = inifOld.Read("TSE_OTC", "Version");
                string tseZipMD5 = inifOld.Read("TSE_OTC", "MD5");
                long tseVersionValue = 0;
                if (!long.TryParse(tseVersion, out tseVersionValue) || tseVersionValue <= 0)
                {
                    LogAndPromptError("[Q2001]商品版本資訊內容錯誤!!");
                    return new Tuple<int, string>(-7, "證券商品版本資訊錯誤!!");
                }

                // The version is only checked to be a positive integer. loadTseProducts reads the
                // fixed local paths, whatever version those files hold.
                if (loadTseProducts() != 0)
                    return new Tuple<int, string>(-8, "證券商品讀取錯誤");

            }
            catch (Exception de)
            {
                LogAndPromptError(string.Format("[Q2103]證券商品檔下載失敗:{0}", de.Message));
                return new Tuple<int, string>(-9, string.Format("證券商品讀取錯誤:{0}", de.Message));
            }

            // Stock-only accounts end here with success.
            if (!_hasFutureAccount)
            {
                return new Tuple<int, string>(0, "載入成功");
            }

            long versionFO = 0;

            try
            {
                string futVersion = inifOld.Read("FUT_OPT", "Version");
                string futZipMD5 = inifOld.Read("FUT_OPT", "MD5");

                if (!long.TryParse(futVersion, out versionFO) || versionFO <= 0)
                {
                    LogAndPromptError("[Q2001]商品版本資訊內容錯誤!!");
                    return new Tuple<int, string>(-10, "期權商品版本資訊錯誤!!");
                }

                if (loadFutProducts() != 0)
                     return new Tuple<int, string>(-11, "期權商品讀取錯誤");

            }
            catch (Exception de)
            {
                {
                    LogAndPromptError(string.Format("[Q2103]期權商品檔下載失敗:{0}", de.Message));
                    return new Tuple<int, string>(-12, string.Format("期權商品讀取錯誤:{0}", de.Message));
                }
            }

            try
            {
                string futNightVersion = inifOld.Read("FUT_OPT_N", "Version");
                string futNightZipMD5 = inifOld.Read("FUT_OPT_N", "MD5");
                long futNightVersionValue = 0;
                if (!long.TryParse(futNightVersion, out futNightVersionValue) || futNightVersionValue <= 0)
                {
                    LogAndPromptError("[Q2001]商品版本盤後資訊內容錯誤!!");
                    return new Tuple<int, string>(-13, "期權盤後商品版本資訊錯誤!!");
                }

                // Same drop-two-digits rule as in downloadAllProducts. When the day version's
                // prefix is larger, the night tables are not loaded and the call still reports
                // success.
                if (versionFO / 100 > futNightVersionValue / 100)
                {
                    return new Tuple<int, string>(0, "載入成功");
                }

                if (loadFutNightProducts() != 0)
                    return new Tuple<int, string>(-14, "期權盤後商品讀取錯誤");
            }
            catch (Exception de)
            {
                {
                    LogAndPromptError(string.Format("[Q2103]期權盤後商品檔下載失敗:{0}", de.Message));
                    return new Tuple<int, string>(-15, string.Format("期權盤後商品讀取錯誤:{0}", de.Message));
                }
            }

            return new Tuple<int, string>(0, "載入成功");
        }

        /// <summary>
        /// Fetches CFTseOtcPrd_&lt;version&gt;.zip to a fixed local path, checks its MD5 and
        /// extracts it into the local product folder. The versioned TSE and OTC files are then
        /// renamed to the fixed names. All exceptions are caught; on failure the busy flag is
        /// cleared and the zip deleted, so the caller sees failure as a missing zip.
        /// </summary>
        private async Task downloadTseProducts(string urlBase, string version, string zipMD5)
        {
            string zipFileURL = urlBase + "prods/TseOtc/CFTseOtcPrd_" + version + ".zip";
            string zipLocalFile = getTseProdZipLocalPath();
            try
            {
                string tseProdFilePath = getTseProdFilePath();
                string otcProdFilePath = getOtcProdFilePath();
                string warrantFilePath = getWarrantMapPath();
               
                // Deleting the previous zip first means that any zip found after the transfer came
                // from this download.
                if (File.Exists(zipLocalFile))
                    File.Delete(zipLocalFile);

                using (var wc = new System.Net.WebClient())
                {
                    // The flag covers only the network transfer. If the transfer throws, the reset
                    // below is skipped and the catch block clears the flag.
                    stockProdFileDownloading = true;
                    await wc.DownloadFileTaskAsync(new Uri(zipFileURL), zipLocalFile);
                    stockProdFileDownloading = false;
                }

                if (!File.Exists(zipLocalFile))
                {
                    LogAndPromptError("[Q2302]證券商品檔下載失敗!!");
                    return;
                }
                string dlZipMD5;
                using (var md5 = MD5.Create())
                {
                    using (var stream = File.OpenRead(zipLocalFile))
                    {
                        // The hex text of the hash is compared with the INI value as a plain
                        // string, so the two must match in letter case as well as in digits.
                        dlZipMD5 = ConvertToHex(md5.ComputeHash(stream), true);
                    }
                }
                // A mismatch is only logged, with the expected and computed values; extraction and
                // loading still go ahead.
                if (zipMD5 != dlZipMD5)
                {
                    LogAndPromptError(string.Format("[提示][取得證券商品特徵][{0}][{1}]", zipMD5, dlZipMD5));
                }

                string tseProdFilePathInZip = getTseProdFilePathInZip(version);
                string otcProdFilePathInZip = getOtcProdFilePathInZip(version);
                // ExtractToDirectory throws when a file it writes already exists, and File.Move
                // throws when its destination exists. So the versioned names, the fixed targets,
                // the warrant map and the five map tables are deleted first. File.Delete does
                // nothing for a file that is not there. Because the targets go before the
                // extraction, a failed extraction leaves no stock tables on disk.
                File.Delete(tseProdFilePathInZip);
                File.Delete(otcProdFilePathInZip);
                File.Delete(tseProdFilePath);
                File.Delete(otcProdFilePath);
                File.Delete(warrantFilePath);
                File.Delete(getMapTablePath(@"\MapTable01.dat"));
                File.Delete(getMapTablePath(@"\MapTable02.dat"));
                File.Delete(getMapTablePath(@"\MapTable03.dat"));
                File.Delete(getMapTablePath(@"\MapTable04.dat"));
                File.Delete(getMapTablePath(@"\MapTable05.dat"));

                // Extracts into getLocalFilePath(). The versioned names from
                // getTseProdFilePathInZip and getOtcProdFilePathInZip are then moved to the fixed
                // paths that loadTseProducts reads.
                ZipArchive zipf = ZipFile.Open(zipLocalFile, ZipArchiveMode.Read);
                zipf.ExtractToDirectory(getLocalFilePath());
                zipf.Dispose();
                File.Move(tseProdFilePathInZip, tseProdFilePath);
                File.Move(otcProdFilePathInZip, otcProdFilePath);
                
            }
            catch (Exception de)
            {
                {
                    stockProdFileDownloading = false;
                    LogAndPromptError(string.Format("[Q2103]證券商品檔下載失敗:{0}", de.Message));
                    if (File.Exists(zipLocalFile))
                        File.Delete(zipLocalFile);
                }
            }
        }

        /// <summary>
        /// Follows the same steps as downloadTseProducts, for CFFutOptPrd_&lt;version&gt;.zip and
        /// the day futures and options files, using the futures busy flag.
        /// </summary>
        private async Task downloadFutProducts(string urlBase, string version, string zipMD5)
        {
            string zipFileURL = urlBase + "prods/FutOpt/CFFutOptPrd_" + version + ".zip";
            string zipLocalFile = getFutProdZipLocalPath();
            try
            {

                if (File.Exists(zipLocalFile))
                    File.Delete(zipLocalFile);

                using (var wc = new System.Net.WebClient())
                {
                    futureProdFileDownloading = true;
                    await wc.DownloadFileTaskAsync(new Uri(zipFileURL), zipLocalFile);
                    futureProdFileDownloading = false;
                }

                if (!File.Exists(zipLocalFile))
                {
                    LogAndPromptError("[Q2103]期貨商品檔下載失敗!!");
                    return;
                }

                string dlZipMD5;
                using (var md5 = MD5.Create())
                {
                    using (var stream = File.OpenRead(zipLocalFile))
                    {
                        dlZipMD5 = ConvertToHex(md5.ComputeHash(stream), true);
                    }
                }
                if (zipMD5 != dlZipMD5)
                {
                    LogAndPromptError(string.Format("[提示][取得期權商品特徵][{0}][{1}]", zipMD5, dlZipMD5));
                }

                string futProdFilePathInZip = getFutProdFilePathInZip(version);
                string optProdFilePathInZip = getOptProdFilePathInZip(version);
                string futProdFilePath = getFutProdFilePath();
                string optProdFilePath = getOptProdFilePath();

                // Only the versioned names are removed before extraction. The fixed-name futures
                // and options files are deleted just before the moves, so a failed transfer or
                // extraction leaves the previous tables in place.
                File.Delete(futProdFilePathInZip);
                File.Delete(optProdFilePathInZip);

                ZipArchive zipf = ZipFile.Open(zipLocalFile, ZipArchiveMode.Read);
                zipf.ExtractToDirectory(getLocalFilePath());
                zipf.Dispose();
                File.Delete(futProdFilePath);
                File.Delete(optProdFilePath);
                File.Move(futProdFilePathInZip, futProdFilePath);
                File.Move(optProdFilePathInZip, optProdFilePath);

            }
            catch (Exception de)
            {
                {
                    futureProdFileDownloading = false;
                    LogAndPromptError(string.Format("[Q2103]期權商品檔下載失敗:{0}", de.Message));
                    if (File.Exists(zipLocalFile))
                        File.Delete(zipLocalFile);
                }
            }
        }

        /// <summary>
        /// Night-session counterpart of downloadFutProducts. It uses
        /// CFFntOntPrd_&lt;version&gt;.zip, the night busy flag and the Fnt/Ont path helpers, and
        /// keeps the same order: delete the versioned names, extract, delete the targets, move.
        /// </summary>
        private async Task downloadFutNightProducts(string urlBase, string version, string zipMD5)
        {
            string zipFileURL = urlBase + "prods/FutOpt/CFFntOntPrd_" + version + ".zip";
            string zipLocalFile = getFutNightProdZipLocalPath();
            try
            {
                if (File.Exists(zipLocalFile))
                    File.Delete(zipLocalFile);

                using (var wc = new System.Net.WebClient())
                {
                    futureNightProdFileDownloading = true;
                    await wc.DownloadFileTaskAsync(new Uri(zipFileURL), zipLocalFile);
                    futureNightProdFileDownloading = false;
                }

                if (!File.Exists(zipLocalFile))
                {
                    LogAndPromptError("[Q2103]期貨盤後商品檔下載失敗!!");
                    return;
                }

                string dlZipMD5;
                using (var md5 = MD5.Create())
                {
                    using (var stream = File.OpenRead(zipLocalFile))
                    {
                        dlZipMD5 = ConvertToHex(md5.ComputeHash(stream), true);
                    }
                }
                if (zipMD5 != dlZipMD5)
                {
                    LogAndPromptError(string.Format("[提示][取得期權盤後商品特徵][{0}][{1}]", zipMD5, dlZipMD5));
                }

                string futProdFilePathInZip = getFntProdFilePathInZip(version);
                string optProdFilePathInZip = getOntProdFilePathInZip(version);
                string futProdFilePath = getFntProdFilePath();
                string optProdFilePath = getOntProdFilePath();
                File.Delete(futProdFilePathInZip);
                File.Delete(optProdFilePathInZip);

                ZipArchive zipf = ZipFile.Open(zipLocalFile, ZipArchiveMode.Read);
                zipf.ExtractToDirectory(getLocalFilePath());
                zipf.Dispose();
                File.Delete(futProdFilePath);
                File.Delete(optProdFilePath);
                File.Move(futProdFilePathInZip, futProdFilePath);
                File.Move(optProdFilePathInZip, optProdFilePath);

            }
            catch (Exception de)
            {
                {
                    futureNightProdFileDownloading = false;
                    LogAndPromptError(string.Format("[Q2103]期權盤後商品檔下載失敗:{0}", de.Message));
                    if (File.Exists(zipLocalFile))
                        File.Delete(zipLocalFile);
                }
            }
        }

        /// <summary>
        /// Verifies and then loads the TSE file, then the OTC file, into stk_products, followed by
        /// the warrant map and the five map tables. Returns 0 on success, -2 if the TSE file fails
        /// verification, -1 for a TSE load error or any OTC failure, and -3 on an exception.
        /// Callers only test for non-zero. The success message is sent only after every load has
        /// run.
        /// </summary>
        private int loadTseProducts()
        {
            try
            {
                string tseProdFilePath = getTseProdFilePath();
                string otcProdFilePath = getOtcProdFilePath();
                string warrantFilePath = getWarrantMapPath();
                int result = stk_products.VerifyDataFile(tseProdFilePath, STOCK_GROUP.STOCK_GROUP_TSE);
                if (result != 0)
                {
                    LogAndPromptError("[Q2301]證券商品檔格式錯誤!!(市)");
                    return -2;
                }

                // VerifyDataFile must return exactly 0, while LoadFromDataFile signals failure
                // with a negative value; any zero or positive load result is accepted.
                result = stk_products.LoadFromDataFile(tseProdFilePath, STOCK_GROUP.STOCK_GROUP_TSE, false);
                if (result < 0)
                {
                    LogAndPromptError("[Quote] 讀取證券商品檔資料內容錯誤!!(市) Code : " + result.ToString());
                    return -1;
                }

                result = stk_products.VerifyDataFile(otcProdFilePath, STOCK_GROUP.STOCK_GROUP_OTC);
                if (result != 0)
                {
                    LogAndPromptError("[Q2301]證券商品檔格式錯誤!!(櫃)");
                    return -1;
                }

                result = stk_products.LoadFromDataFile(otcProdFilePath, STOCK_GROUP.STOCK_GROUP_OTC, false);
                if (result < 0)
                {
                    LogAndPromptError("[Quote] 讀取證券商品檔資料內容錯誤!!(櫃) Code : " + result.ToString());
                    return -1;
                }

                // The results of these map loads are not inspected. A missing or bad map file
                // changes the outcome only if a loader throws, and that becomes -3 through the
                // catch.
                stk_products.LoadFromDataFileWarrantMap(warrantFilePath);
                stk_products.LoadFromDataFileIndexProductMap(getMapTablePath(@"\MapTable05.dat"));                
                stk_products.LoadFromDataFileIndustryMap(getMapTablePath(@"\MapTable04.dat"), getMapTablePath(@"\MapTable03.dat"));
                stk_products.LoadFromDataFileTaiwanIndexMap(getMapTablePath(@"\MapTable02.dat"), getMapTablePath(@"\MapTable01.dat"));

                LogAndPrompt("[Q2500]證券商品檔下載並載入成功!!", MESSAGE_TYPE.TYPE_STOCK_PROD_OK);
                return 0;
            }
            catch (Exception de)
            {
                LogAndPromptError(string.Format("[Q2103]證券商品檔下載失敗:{0}", de.Message));
                return -3;
            }
        }

        /// <summary>
        /// Fills fut_products and opt_products from the fixed day-session paths. Only the
        /// VerifyDataFile results decide failure; each LoadFromDataFile result is stored and then
        /// overwritten without a test. Returns 0, -2 if the futures file is invalid, -1 if the
        /// options file is invalid, or -3 on an exception.
        /// </summary>
        private int loadFutProducts()
        {
            try
            {
                string futProdFilePath = getFutProdFilePath();
                string optProdFilePath = getOptProdFilePath();

                int result = fut_products.VerifyDataFile(futProdFilePath);
                if (result != 0)
                {
                    LogAndPromptError("[Q2101]期貨商品檔格式錯誤!!");
                    return -2;
                }

                result = fut_products.LoadFromDataFile(futProdFilePath, false);

                result = opt_products.VerifyDataFile(optProdFilePath);
                if (result != 0)
                {
                    LogAndPromptError("[Q2201]選擇權商品檔格式錯誤!!");
                    return -1;
                }

                // Passes stk_products by reference, so the stock tables should already be loaded.
                // Both callers run the stock stage before this one.
                fut_products.SetIndustryData(ref this.stk_products);
                result = opt_products.LoadFromDataFile(optProdFilePath, false);

                LogAndPrompt("[Q2400]期貨及選擇權商品檔下載並載入成功!!", MESSAGE_TYPE.TYPE_PRODUCT_OK);
                return 0;
            }
            catch (Exception de)
            {
                LogAndPromptError(string.Format("[Q2103]期權商品檔下載失敗:{0}", de.Message));
                return -3;
            }
        }

        /// <summary>
        /// Night-session counterpart of loadFutProducts, with the same verification and return
        /// codes. The _NightSession loaders read the Fnt/Ont files into the same fut_products and
        /// opt_products objects used for the day session.
        /// </summary>
        private int loadFutNightProducts()
        {
            try
            {
                string futProdFilePath = getFntProdFilePath();
                string optProdFilePath = getOntProdFilePath();

                int result = fut_products.VerifyDataFile(futProdFilePath);
                if (result != 0)
                {
                    LogAndPromptError("[Q2101]期貨盤後商品檔格式錯誤!!");
                    return -2;
                }

                result = fut_products.LoadFromDataFile_NightSession(futProdFilePath, false);

                result = opt_products.VerifyDataFile(optProdFilePath);
                if (result != 0)
                {
                    LogAndPromptError("[Q2201]選擇權盤後商品檔格式錯誤!!");
                    return -1;
                }

                fut_products.SetIndustryData(ref this.stk_products);
                result = opt_products.LoadFromDataFile_NightSession(optProdFilePath, false);

                LogAndPrompt("[Q2400]期貨及選擇權盤後商品檔下載並載入成功!!", MESSAGE_TYPE.TYPE_PRODUCT_OK);
                return 0;
            }
            catch (Exception de)
            {
                LogAndPromptError(string.Format("[Q2103]期權盤後商品檔下載失敗:{0}", de.Message));
                return -3;
            }
        }


        /// <summary>
        /// These index lists come straight from stk_products. They hold whatever the map loads in
        /// loadTseProducts produced, or nothing before any load.
        /// </summary>
        public List<String> GetStockTargetIndeies()
        {
            return stk_products.ListAllIndexProductMap();
        }
        public List<String> GetStockIndeies(STOCK_GROUP gp = STOCK_GROUP.STOCK_GROUP_TSE)
        {
            return stk_products.ListAllIndexProdMap(gp);
        }
        public List<String> GetStockTwIndeies(STOCK_GROUP gp = STOCK_GROUP.STOCK_GROUP_TSE)
        {
            return stk_products.ListAllTwIndexProdMap(gp);
        }


        /// <summary>
        /// Pass-through accessors to stk_products. How an unknown id or an empty group is handled
        /// is left entirely to stk_products.
        /// </summary>
        public List<String> GetStockkGroupList(STOCK_GROUP gp, bool withName = true)
        {
            return stk_products.GetStkGroupProductsList(gp, withName);
        }
        public List<PRODUCT_WARRANT_DETAIL> GetStockWarrantList(string s_id)
        {
            return stk_products.GetStockWarrantList(s_id);
        }
        public int StockProductCount()
        {
            return stk_products.Count;
        }
        public PRODUCT_STOCK_DETAIL StockProductDetail(string s_id)
        {
            return stk_products.StockDetail(s_id);
        }
        public PRODUCT_WARRANT_DETAIL WarrantProductDetail(string s_id)
        {
            return stk_products.WarrantDetail(s_id);
        }
        /// <summary>
        /// Returns the product count for futures or options, or -1 with an error message when that
        /// table is empty. TSE, OTC and any other market value return 0, so 0 does not mean the
        /// stock table is empty.
        /// </summary>
        public int ProductCount(MARKET mkt)
        {
            int cnt = 0;
            switch (mkt)
            {
                case MARKET.MARKET_FUT:
                    if (fut_products.Count <= 0)
                    {
                        LogAndPrompt("[T2002]無期貨商品資料!!", MESSAGE_TYPE.TYPE_ERROR);
                        cnt = -1;
                    }
                    else
                        cnt = fut_products.Count;
                    break;
                case MARKET.MARKET_OPT:
                    if (opt_products.Count <= 0)
                    {
                        LogAndPrompt("[T2003]無選擇權商品資料!!", MESSAGE_TYPE.TYPE_ERROR);
                        cnt = -1;
                    }
                    else
                        cnt = opt_products.Count;
                    break;
                case MARKET.MARKET_TSE:
                    break;
                case MARKET.MARKET_OTC:
                    break;
            }
            return cnt;
        }

        public List<String> GetIndustryGroups()
        {
            try
            {
                // The list comes from stk_products.industry_map but is returned only when futures
                // or options are loaded. Otherwise, and on any exception, the result is null
                // rather than an empty list. Each entry is "key,value", built from a map key and
                // its value.
                if (fut_products.Count > 0 || opt_products.Count > 0)
                {
                    List<String> list_groups = new List<String>();
                    foreach (string group in stk_products.industry_map.Keys)
                    {
                        list_groups.Add(group + "," + stk_products.industry_map[group]);
                    }
                    return list_groups;
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The TSE and OTC variants both return the same combined industry list; neither filters by
        /// market.
        /// </summary>
        public List<String> GetTSEGroups()
        {
            return GetIndustryGroups();
        }
        public List<String> GetOTCGroups()
        {
            return GetIndustryGroups();
        }

        
        
        /// <summary>
        /// Builds a PT01801 for a futures or options kind. The id is looked up in fut_products
        /// first, then in opt_products, and null is returned if neither has it. The "TW." test
        /// searches only the first three characters, so symbol must have at least three characters
        /// or IndexOf throws ArgumentOutOfRangeException. Example: "TW.XYZ" becomes "XYZ", while
        /// "ABCTW." is left unchanged.
        /// </summary>
        public PT01801 GetProductBase(string symbol)
        {
            string s_Id = "";

            if (symbol.IndexOf("TW.", 0, 3) == 0)
                s_Id = symbol.Substring(3);
            else
                s_Id = symbol;
            int k_ind = fut_products.FindKind(s_Id);
            if (k_ind >= 0)
            {
                PRODUCT_KIND_DETAIL kind = fut_products.ProductKindDetail(k_ind);
                PT01801 p1801 = new PT01801();
                p1801.ComId = kind.kind_id;
                p1801.ComCName = kind.name;
                p1801.ComType = 'F';
                p1801.ContractType = kind.subtype;
                // When underlying_type is 'E', the kind's subtype is replaced by '0' as the
                // contract type.
                if (kind.underlying_type == 'E')
                    p1801.ContractType = '0';
                // The contract size is divided by 10000; for example, contract_size 2000000 gives
                // a ContractValue of 200.
                p1801.ContractValue = new decimal(kind.contract_size);
                p1801.ContractValue = decimal.Divide(p1801.ContractValue, new decimal(10000));
                p1801.isFrom1801PKG = true;
                p1801.StkPriceDecimal = (int)kind.strike_price_decimal_locate;
                p1801.StockId = kind.stock_id;
                p1801.TaxRate = new decimal(49);
                // The futures tick comes from fut_tick_tbl when the kind id is present, and
                // TickType is then 1. Otherwise the tick is 1 with TickType 0, which options below
                // always use.
                if (fut_tick_tbl.ContainsKey(kind.kind_id))
                {
                    p1801.Tick = fut_tick_tbl[kind.kind_id];
                    p1801.TickType = 1;
                }
                else
                {
                    p1801.Tick = Decimal.One;
                    p1801.TickType = 0;
                }
                return p1801;
            }
            else
            {
                k_ind = opt_products.FindKind(s_Id);
                if (k_ind >= 0)
                {
                    PRODUCT_KIND_DETAIL kind = opt_products.ProductKindDetail(k_ind);
                    PT01801 p1801 = new PT01801();
                    p1801.ComId = kind.kind_id;
                    p1801.ComCName = kind.name;
                    p1801.ComType = 'O';
                    p1801.ContractType = kind.subtype;
                    if (kind.underlying_type == 'E')
                        p1801.ContractType = '0';
                    p1801.ContractValue = new decimal(kind.contract_size);
                    p1801.ContractValue = decimal.Divide(p1801.ContractValue, new decimal(10000));
                    p1801.isFrom1801PKG = true;
                    p1801.StkPriceDecimal = (int)kind.strike_price_decimal_locate;
                    p1801.StockId = kind.stock_id;
                    p1801.TaxRate = new decimal(49);
                    p1801.Tick = Decimal.One;
                    p1801.TickType = 0;
                    return p1801;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns price limits and decimal places for one product id, trying futures first and
        /// then options. When fut_products is empty, options are not searched and null is returned.
        /// The same "TW." handling and three-character minimum apply as in GetProductBase.
        /// </summary>
        public PT01802 GetProductInfo(string symbol)
        {
            string s_Id = "";

            if (symbol.IndexOf("TW.", 0, 3) == 0)
                s_Id = symbol.Substring(3);
            else
                s_Id = symbol;

            if (fut_products.Count > 0)
            {
                PRODUCT_DETAIL detail = fut_products.ProductDetail(s_Id);
                if (detail == null)
                {
                    detail = opt_products.ProductDetail(s_Id);
                    if (detail != null)
                    {
                        PT01802 p1802 = new PT01802();
                        p1802.ComId = detail.ProdID;
                        p1802.ComType = 'O';
                        // The decimal(lo, mid, hi, isNegative, scale) constructor treats the raw
                        // integer as scaled by DecimalLocate: 1234567 with DecimalLocate 2 gives
                        // 12345.67. A DecimalLocate above 28 makes the constructor throw.
                        p1802.FallPrice = new decimal(detail.DownLimitPriceMax, 0, 0, false, (byte)detail.DecimalLocate);
                        p1802.Hot = detail.IsHot;
                        p1802.IsFrom1802PKG = true;
                        p1802.PriceDecimal = (int)detail.DecimalLocate;
                        p1802.RisePrice = new decimal(detail.UpLimitPriceMax, 0, 0, false, (byte)detail.DecimalLocate);
                        p1802.StkPriceDecimal = (int)detail.StrikePriceDecimalLocate;
                        return p1802;
                    }
                }
                else
                {
                    PT01802 p1802 = new PT01802();
                    p1802.ComId = detail.ProdID;
                    p1802.ComType = 'F';
                    p1802.FallPrice = new decimal(detail.DownLimitPriceMax, 0, 0, false, (byte)detail.DecimalLocate);
                    p1802.Hot = detail.IsHot;
                    p1802.IsFrom1802PKG = true;
                    p1802.PriceDecimal = (int)detail.DecimalLocate;
                    p1802.RisePrice = new decimal(detail.UpLimitPriceMax, 0, 0, false, (byte)detail.DecimalLocate);
                    p1802.StkPriceDecimal = (int)detail.StrikePriceDecimalLocate;
                    return p1802;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns an empty string when sp is a valid strike price, otherwise an error text.
        /// Convert.ToInt32 throws on non-numeric input or values outside the int range, and that
        /// exception's message is returned. A null sp converts to 0 and passes. The upper limit is
        /// 99999: "99999" passes and "100000" fails. Negative values are not rejected.
        /// </summary>
        private string checkStrikePrice(string sp)
        {
            int strikePrice = 0;
            try
            {
                strikePrice = Convert.ToInt32(sp);
            }
            catch (Exception ec)
            {
                if (ec.Message == "")
                    return "數值轉換錯誤!(" + sp + ")";
                else
                    return ec.Message;
            }
            if (strikePrice > 99999)
                return "履約價溢位!(" + sp + ")";
            return "";
        }

        /// <summary>
        /// Checks a six-character YYYYMM string, returning an empty string when valid or an error
        /// text. Only the length, the integer parse and the month (value % 100) are checked; the
        /// year part is not. Example: "123412" passes with month 12, and "123413" fails as month
        /// 13. "-12345" has six characters and parses, but its month of -45 fails the range test. A
        /// null ym throws NullReferenceException at the length check.
        /// </summary>
        private string checkYM(string ym)
        {
            if (ym.Length != 6)
                return "日期格式應為 YYYYMM!";
            int ymInt = 0;
            try
            {
                ymInt = Convert.ToInt32(ym);
            }
            catch (Exception ec)
            {
                if (ec.Message == "")
                    return "數值轉換錯誤!(" + ym + ")";
                else
                    return ec.Message;
            }
            int year = ymInt / 100;
            int mon = ymInt % 100;
            if (mon < 1 || mon > 12)
                return "月份資料錯誤!(" + ym + ")";
            return "";
        }
    }
}
