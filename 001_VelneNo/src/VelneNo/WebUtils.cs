/*
 * Stream, download and unzip helpers. DownloadAsync fetches a URI with HttpClient and writes the
 * body to a local file through CopyToStreamAsync. It reports failure through the shared static
 * DownloadResult and DownloadException rather than by throwing, so callers read those fields after
 * awaiting. Concurrent downloads overwrite each other's status. Download is the blocking WebClient
 * variant. UnZip extracts an archive into a folder, skipping entries whose paths resolve outside
 * it.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.IO.Compression;
using ICSharpCode.SharpZipLib.Zip;


namespace VelneNo
{
    /// <summary>
    /// 提供與 Web 相關的常用公用程式。
    /// </summary>
    public static class WebUtils
    {
        /// <summary>
        /// Set to 0 when DownloadAsync starts its request and to -1 if anything in it throws;
        /// shared by all calls.
        /// </summary>
        public static int DownloadResult = 0;

        /// <summary>
        /// Message of the last exception caught by DownloadAsync. It is never cleared on success,
        /// so it only means something when DownloadResult is -1.
        /// </summary>
        public static string DownloadException = "";

        /// <summary>
        /// 提供非同步複製資料流程時的預設緩衝大小。
        /// </summary>
        /// <value>
        /// 設定為 768。
        /// </value>
        public const int BufferSize = 768;

        /// <summary>
        /// 提供非同步下載檔案時的緩衝大小。
        /// </summary>
        /// <value>
        /// 設定為標準 768 的 1024 倍數。
        /// </value>
        public const int LargeBufferSize = BufferSize * 1024;

        /// <summary>
        /// Overload that copies with the 768-byte default buffer.
        /// </summary>
        public static Task CopyToStreamAsync(this Stream source, Stream destination)
        {
            return CopyToStreamAsync(source, destination, BufferSize);
        }

        /// <summary>
        /// Renders a byte count with two decimals in the largest binary unit not above it. For
        /// example, 1536 gives "1.50 KB" and 500 gives "500.00 bytes". It is used only in the
        /// end-of-stream error message.
        /// </summary>
        private static string FormatBytes(long bytes)
        {
            string result = String.Empty;

            if (bytes < 1024)
                result = String.Format("{0:F2} bytes", bytes);
            else if (bytes >= 1024 && bytes < 1048576)
                result = String.Format("{0:F2} KB", Math.Round((Double)bytes / 1024, 2, MidpointRounding.AwayFromZero));
            else if (bytes >= 1048576 && bytes < 1073741824)
                result = String.Format("{0:F2} MB", Math.Round((Double)bytes / 1048576, 2, MidpointRounding.AwayFromZero));
            else if (bytes >= 1073741824 && bytes < 1099511627776)
                result = String.Format("{0:F2} GB", Math.Round((Double)bytes / 1073741824, 2, MidpointRounding.AwayFromZero));
            else if (bytes >= 1099511627776 && bytes < 1125899906842624)
                result = String.Format("{0:F2} TB", Math.Round((Double)bytes / 1099511627776, 2, MidpointRounding.AwayFromZero));
            else if (bytes >= 1125899906842624 && bytes < 1152921504606846976)
                result = String.Format("{0:F2} PB", Math.Round((Double)bytes / 1125899906842624, 2, MidpointRounding.AwayFromZero));
            else if (bytes >= 1152921504606846976)
                result = String.Format("{0:F2} EB", Math.Round((Double)bytes / 1152921504606846976, 2, MidpointRounding.AwayFromZero));

            return result;
        }

        /// <summary>
        /// 以非同步方式讀取來源資料流程，並寫入目的資料流程。
        /// </summary>
        /// <param name="source">來源資料流程。</param>
        /// <param name="destination">目的資料流程。</param>
        /// <param name="bufferSize">緩衝大小。</param>
        /// <returns>回應為非同步作業的工作。</returns>
        public static async Task CopyToStreamAsync(this Stream source, Stream destination, Int32 bufferSize)
        {
            if (source == null) throw new ArgumentNullException("source");
            if (destination == null) throw new ArgumentNullException("destination");
            if (bufferSize <= 0) throw new ArgumentOutOfRangeException("bufferSize", "bufferSize must be greater than zero");

            var size = bufferSize;
            // For a seekable source, the buffer shrinks to the stream length: a 100-byte stream
            // copied with 786432 allocates only 100 bytes. If Length still throws
            // NotSupportedException, the copy falls back to read-until-zero mode.
            var canSeek = source.CanSeek;

            if (canSeek)
            {
                try
                {
                    size = (Int32)Math.Min(bufferSize, source.Length);
                }
                catch (NotSupportedException)
                {
                    canSeek = false;
                }
            }

            var buffer = new byte[size];
            // In seekable mode the bytes left are counted down from Length. A zero-length stream
            // gets a zero-size buffer, and the loop never runs.
            var remaining = canSeek ? source.Length : 0L;
            // Non-seekable sources loop until ReadAsync returns 0; seekable ones stop once
            // remaining reaches zero.
            while (!canSeek || remaining > 0L)
            {
                var read = await source.ReadAsync(buffer, 0, size);
                if (read <= 0)
                {
                    if (!canSeek)
                    {
                        break;
                    }
                    // A seekable source that ends early counts as truncated; being 300 bytes short
                    // reports "300.00 bytes" remaining.
                    throw new EndOfStreamException(String.Format("End of stream reached, but {0} remained to be read.", FormatBytes(remaining)));
                }
                await destination.WriteAsync(buffer, 0, read);
                // Only seekable mode counts down; otherwise remaining stays 0 and the loop ends on
                // a zero read.
                remaining -= canSeek ? read : 0;
            }
        }

        /// <summary>
        /// 以阻斷方式從指定的 URI 下載本機檔案。
        /// </summary>
        /// <param name="requestUri">一個 string，其中包含所要求之 URI。</param>
        /// <param name="filename">所接收到資料將被寫入其中的本機檔案名稱。</param>
        public static void Download(String requestUri, String filename)
        {
            // Blocking variant with no timeout set; it leaves the status fields untouched and lets
            // errors propagate to the caller.
            using (var webClient = new WebClient())
            {
                webClient.DownloadFile(requestUri, filename);
            }
        }

        /// <summary>
        /// 以非同步方式從指定的 URI 下載本機檔案
        /// </summary>
        /// <param name="requestUri">一個 string，其中包含所要求之 URI。</param>
        /// <param name="filename">所接收到資料將被寫入其中的本機檔案名稱。</param>
        /// <returns>回應為非同步作業的工作。</returns>
        public static Task DownloadAsync(String requestUri, String filename)
        {
            if (requestUri == null)
                throw new ArgumentNullException("requestUri");
            // new Uri throws UriFormatException on a malformed string, and it does so
            // synchronously, before any Task is returned.
            return DownloadAsync(new Uri(requestUri), filename);
        }


        /// <summary>
        /// 以非同步方式從指定的 URI 下載本機檔案。
        /// </summary>
        /// <param name="requestUri">一個 System.Uri，其中包含所要求之 URI。</param>
        /// <param name="filename">所接收到資料將被寫入其中的本機檔案名稱。</param>
        /// <returns>回應為非同步作業的工作。</returns>
        public static async Task DownloadAsync(Uri requestUri, String filename)
        {
            // Only this check throws; every later failure is reported through the static fields.
            if (filename == null)
                throw new ArgumentNullException("filename");

            // A new client is created and disposed on each call, so the timeout applies to this
            // download alone.
            using (HttpClient httpClient = new HttpClient())
            {
                //指定下載逾時標準為10秒
                httpClient.Timeout = TimeSpan.FromMilliseconds(10000);
                
                using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, requestUri))
                {
                    try
                    {
                        // Reset before the request so an earlier failure does not linger;
                        // DownloadException is left as it was.
                        DownloadResult = 0;

                        // With the default completion option, SendAsync returns only after the
                        // whole body is buffered. The 10-second limit therefore covers the full
                        // transfer, and a timeout surfaces as an exception caught below.
                        HttpResponseMessage response = await httpClient.SendAsync(request);
                        using (Stream contentStream = await response.Content.ReadAsStreamAsync())
                        {
                            // FileMode.Create truncates any existing file of that name before the
                            // status is checked; the last argument turns on asynchronous file I/O.
                            using (Stream savedStream = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None, LargeBufferSize, true))
                            {
                                //錯誤狀態時不存回應內容, 檔案留空
                                response.EnsureSuccessStatusCode();
                                // Copies in chunks of LargeBufferSize, 786432 bytes.
                                await CopyToStreamAsync(contentStream, savedStream, LargeBufferSize);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Any failure lands here, including a non-success status, a name lookup
                        // error or a timeout; the caller sees -1 and the message instead of an
                        // exception.
                        DownloadResult = -1;
                        DownloadException = e.Message;
                    }

                }
            }
        }


        /// <summary>
        /// Extracts every file entry of zipFile into folderPath, creating folders as needed and
        /// overwriting same-named files. It throws FileNotFoundException when the archive is
        /// absent.
        /// </summary>
        public static void UnZip(String zipFile, String folderPath)
        {
            if (!File.Exists(zipFile))
            {
                throw new FileNotFoundException();
            }
            Directory.CreateDirectory(folderPath);
            // The trailing separator keeps the prefix check below from letting "C:\out" match
            // "C:\output\x".
            string baseFullPath = Path.GetFullPath(folderPath);
            if (!baseFullPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseFullPath += Path.DirectorySeparatorChar;
            using (ZipInputStream s = new ZipInputStream(File.OpenRead(zipFile)))
            {
                ZipEntry theEntry;
                while ((theEntry = s.GetNextEntry()) != null)
                {

                    if (!string.IsNullOrWhiteSpace(theEntry.Name))
                    {
                        // Each entry name is resolved to a full path; a name like "../x.txt" lands
                        // outside the base folder and is skipped silently.
                        string pathToZip = Path.GetFullPath(Path.Combine(folderPath, theEntry.Name));
                        if (!pathToZip.StartsWith(baseFullPath, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }
                        // Creates the parent folder even for file entries whose folder has no
                        // entry of its own. A directory entry such as "sub/" resolves to
                        // "...\sub\", so its own folder is created here before the IsDirectory
                        // skip.
                        Directory.CreateDirectory(Path.GetDirectoryName(pathToZip));
                        if (theEntry.IsDirectory) continue;
                        using (FileStream streamWriter = File.Create(pathToZip))
                        {
                            int size = 2048;
                            byte[] data = new byte[2048];
                            while (true)
                            {
                                // ZipInputStream.Read returns only the current entry's
                                // decompressed bytes, in chunks of up to 2048, and 0 at the end of
                                // that entry.
                                size = s.Read(data, 0, data.Length);
                                if (size > 0)
                                {
                                    streamWriter.Write(data, 0, size);
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
