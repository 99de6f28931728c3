/*
 * Holds the shared state of the partial TradeAPI client: events reporting received data, status
 * text and recovery progress; login and certificate state that the order, money and query methods
 * read to fill user fields; a registry of multi-packet queries keyed by user-def; and product
 * tables. The constructor routes the base MomClient's receive and status events to this class's
 * handlers. The path helpers place every product, version and map file under ProductFolder,
 * creating it on demand.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using VelneNo;

namespace PriraLia
{
    public delegate void OnTradeAPIRcvData_EventHandler(TradeAPI sender, MomBase data);
    public delegate void OnTradeAPIStatus_EventHandler(TradeAPI sender, MESSAGE_TYPE status, string msg);
    public delegate void OnTradeAPIRecoverStatus_EventHandler(TradeAPI sender, string brokerId, string account, RECOVER_STATUS status);

    /// <summary>TradeAPI 的狀態、設定與共用函式</summary>
    public partial class TradeAPI : MomClient
    {
        #region 事件
        /// <summary>收到回報或查詢結果</summary>
        public event OnTradeAPIRcvData_EventHandler OnTradeAPIRcvData;
        /// <summary>連線、登入與訊息狀態</summary>
        public event OnTradeAPIStatus_EventHandler OnTradeAPIStatus;
        /// <summary>回報回補開始/結束</summary>
        public event OnTradeAPIRecoverStatus_EventHandler OnTradeAPIRecoverStatus;
        #endregion

        #region 設定
        /// <summary>登入後自動回補回報</summary>
        public bool AutoRecoverReport { get; set; }
        /// <summary>登入後自動訂閱帳號回報</summary>
        public bool AutoSubReport { get; set; }
        /// <summary>登入後自動下載商品檔</summary>
        public bool AutoRetrieveProductInfo { get; set; }
        /// <summary>商品檔下載網址 (以 '/' 結尾)</summary>
        public string productFileDownloadURL { get; set; }
        /// <summary>商品檔存放目錄</summary>
        public string ProductFolder { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Products");
        /// <summary>通道識別 (3碼)</summary>
        public string SourceId { get => _source_id; set => _source_id = value; }
        /// <summary>API 與應用程式版本</summary>
        public VersionRecord VersionRec { get; set; } = new VersionRecord();
        #endregion

        #region 帳號與登入
        /// <summary>已登入帳號, key = 分公司 + 帳號 + 子帳號</summary>
        public Dictionary<string, Account> accounts = new Dictionary<string, Account>();
        private MB125 user_accounts;
        private List<MB125> extra_accounts;
        private bool _hasFutureAccount;
        private bool _hasStockAccount;
        private bool _hasForeignFuturesAccount;
        private bool _loginOK;
        private bool _extraloginOK;
        /// <summary>
        /// Holds the ID of the first successful login; LoginTrade only overwrites it while _loginOK
        /// is false, and orders for the account marked is_first send it as their ID.
        /// </summary>
        private string _login_id = "";
        private char _server_flag;
        /// <summary>
        /// Prefixed to the account's trimmed branch code in the money requests, so with its empty
        /// default the broker ID sent is just the branch code.
        /// </summary>
        private string _branch = "";
        /// <summary>
        /// Defaults to "API"; SourceId reads and writes this field, and it is sent as the channel
        /// at login and as the Source of orders.
        /// </summary>
        private string _source_id = "API";
        /// <summary>
        /// Certificate serial for the main login, set by doCheckCertTwoWay when it gets no MB125;
        /// it stays empty when no certificate is found, which makes CAWDSigning return no
        /// signature.
        /// </summary>
        private string certNo = "";
        private bool isCertValid;

        public bool LoginOK { get { return _loginOK; } }
        #endregion

        #region 查詢佇列
        /// <summary>
        /// Pending multi-packet queries keyed by user-def string; PublishMultiPacketQuery removes
        /// an entry, under a lock on this dictionary, when its send fails.
        /// </summary>
        private Dictionary<string, MultiPacketQueryResult> MultiPacketContents = new Dictionary<string, MultiPacketQueryResult>();
        /// <summary>
        /// Reads Environment.TickCount afresh on each access: milliseconds since system start,
        /// wrapping to negative after about 24.9 days.
        /// </summary>
        private int QueueUpdateTick { get { return Environment.TickCount; } }
        private int MultiQueryCnt;
        private int recoverOrdDataCount;
        private int recoverRptDataCount;
        private List<string> _unableModifyOrdNo = new List<string>();
        #endregion

        #region 商品
        private FOProducts fut_products = new FOProducts();
        private FOProducts opt_products = new FOProducts();
        private STKProducts stk_products = new STKProducts();
        private Dictionary<string, decimal> fut_tick_tbl = new Dictionary<string, decimal>();
        private bool stockProdFileDownloading;
        private bool futureProdFileDownloading;
        private bool futureNightProdFileDownloading;
        #endregion

        /// <summary>
        /// Subscribes to the base client's events so that received packets and connection status
        /// changes pass through OnPushClientRcvData and OnPushClientStatus.
        /// </summary>
        public TradeAPI()
        {
            OnRcvData += OnPushClientRcvData;
            OnStatus += OnPushClientStatus;
        }

        /// <summary>
        /// Writes to the log first, then raises OnTradeAPIStatus; with no subscriber the ?. call
        /// skips the event and only the log entry remains.
        /// </summary>
        private void LogAndPrompt(string msg, MESSAGE_TYPE type)
        {
            Log(msg);
            OnTradeAPIStatus?.Invoke(this, type, msg);
        }

        private void LogAndPromptError(string msg)
        {
            LogAndPrompt(msg, MESSAGE_TYPE.ERROR);
        }

        /// <summary>文字轉數值後依格式輸出, 非數值則保留原文</summary>
        public static void TryParse(ref string value, string format)
        {
            decimal d;
            // decimal.TryParse follows the current culture; for example "12.5" with format "0.00"
            // becomes "12.50", while "N/A" is left unchanged.
            if (decimal.TryParse(value, out d))
                value = d.ToString(format);
        }

        /// <summary>
        /// Emits two hex digits per byte, so the output is twice the input length; { 0x0A, 0xFF }
        /// gives "0aff", or "0AFF" when upperCase is true.
        /// </summary>
        private static string ConvertToHex(byte[] bytes, bool upperCase)
        {
            StringBuilder sb = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
                sb.Append(b.ToString(upperCase ? "X2" : "x2"));
            return sb.ToString();
        }

        #region 商品檔路徑
        /// <summary>
        /// CreateDirectory does nothing when the folder already exists, so calling it from every
        /// path helper makes sure ProductFolder exists before a file is used there.
        /// </summary>
        private string getLocalFilePath()
        {
            Directory.CreateDirectory(ProductFolder);
            return ProductFolder;
        }
        private string getLocalFile(string name) { return Path.Combine(getLocalFilePath(), name); }
        private string getCyvemexProductTableVersionOldPath() { return getLocalFile("CyvemexProductDataVersion.txt"); }
        private string getCyvemexProductTableVersionNewPath() { return getLocalFile("CyvemexProductDataVersion.new"); }
        private string getTseProdZipLocalPath() { return getLocalFile("CFTseOtcPrd.zip"); }
        private string getFutProdZipLocalPath() { return getLocalFile("CFFutOptPrd.zip"); }
        private string getFutNightProdZipLocalPath() { return getLocalFile("CFFntOntPrd.zip"); }
        private string getTseProdFilePath() { return getLocalFile("TSE.dat"); }
        private string getOtcProdFilePath() { return getLocalFile("OTC.dat"); }
        private string getFutProdFilePath() { return getLocalFile("FUT.dat"); }
        private string getOptProdFilePath() { return getLocalFile("OPT.dat"); }
        private string getFntProdFilePath() { return getLocalFile("FNT.dat"); }
        private string getOntProdFilePath() { return getLocalFile("ONT.dat"); }
        private string getWarrantMapPath() { return getLocalFile("WarrantMap.dat"); }
        /// <summary>
        /// Versioned names are prefix, underscore, version and ".dat"; version "123" gives
        /// TSE_123.dat inside ProductFolder.
        /// </summary>
        private string getTseProdFilePathInZip(string version) { return getLocalFile("TSE_" + version + ".dat"); }
        private string getOtcProdFilePathInZip(string version) { return getLocalFile("OTC_" + version + ".dat"); }
        private string getFutProdFilePathInZip(string version) { return getLocalFile("FUT_" + version + ".dat"); }
        private string getOptProdFilePathInZip(string version) { return getLocalFile("OPT_" + version + ".dat"); }
        private string getFntProdFilePathInZip(string version) { return getLocalFile("FNT_" + version + ".dat"); }
        private string getOntProdFilePathInZip(string version) { return getLocalFile("ONT_" + version + ".dat"); }
        /// <summary>對照表路徑, suffix 如 @"\MapTable01.dat"</summary>
        private string getMapTablePath(string suffix) { return getLocalFile(suffix.TrimStart('\\', '/')); }
        #endregion
    }
}
