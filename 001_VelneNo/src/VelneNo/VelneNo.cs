/*
 * Declares the enums for markets, exchanges, connection and message states, order fields and order
 * result codes, plus three delegate types for data, status and product-filter callbacks. Many
 * enums use char literals as values, so a member's number is that character's code. Many also add
 * alias members that share the value of another member.
 */
using System;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Timers;
using ICSharpCode.SharpZipLib.GZip;

namespace VelneNo
{
  /// <summary>
  /// Values are the digit characters '1' to '4', so Future is 49 and (char)MarketType.Future is
  /// '1'.
  /// </summary>
  public enum MarketType
  {
    Future = '1', SingleOption = '2',
    ComboOption = '3', FutureSpread = '4'
  };
  /// <summary>
  /// EX_TWSE has no initializer, so it takes the value after '0', which is '1' (49).
  /// </summary>
  public enum EXCHANGE
  {
    EX_TAIFEX = '0',   //台灣期貨交易所
    EX_TWSE,           //台灣證券交易所
  }
  public enum STOCK_INDEX
  {
    TSE_INDEX = 1,
    OTC_INDEX = 2
  }
  public enum STOCK_GROUP
  {
    TSE = 1,       //上市
    OTC = 2,        //上櫃
    STOCK_GROUP_TSE = TSE, STOCK_GROUP_OTC = OTC
  }
  /// <summary>
  /// TSE_N shares 'T' with TSE, so turning 'T' back into a name can give either one.
  /// </summary>
  public enum STOCK_ORDER_GROUP
  {
    TSE = 'T', OTC = 'C', EMER = 'E',
    TSE_N = TSE
  }
  public enum RECOVER_TYPE
  {
    COVER_TYPE_ALL = 0,                 //全部回補
    CONVER_TYPE_DEAL_REPORT = 1,         //成交回報回補
    Recover = COVER_TYPE_ALL,
    MORNING = 2                         //早盤回補
  }
  public enum RECOVER_STATUS
  {
    RECOVER_STATUS_BEGIN = 0,           //回補開始
    RECOVER_STATUS_END = 1,              //回補結束
    START = RECOVER_STATUS_BEGIN,
    COMPLETE = RECOVER_STATUS_END
  }
  /// <summary>
  /// FUT, MARKET_FUT and the other aliases share their targets' letters. EMER here is 'R', while
  /// STOCK_ORDER_GROUP.EMER is 'E'.
  /// </summary>
  public enum MARKET
  {
    STOCK = 'S', FUTURES = 'F', OPTION = 'O', ALL = 'A', EMER = 'R',
    FUT = FUTURES, OPT = OPTION, STK = STOCK,
    MARKET_FUT = FUTURES, MARKET_OPT = OPTION,
    MARKET_TSE = 'T', MARKET_OTC = 'C', PSK = 'K', PFT = 'P'
  }
  public enum RISK_TYPE
  {
    ALL = 0,
    SYMBOL = 9001,
    TARGET_DAY = 9002,
    TARGET_MONTH = 9003
  }
  public enum CONNECTION_STATUS
  {
    CS_CONNECTREADY = 0,        //已建立socket連線
    CS_CONNECTING = 1,          //嘗試連線中
    CS_CONNECTED = 2,           //連線狀態
    CS_DISCONNECTED = 3         //已中斷連線
  }
  /// <summary>
  /// Values do not follow declaration order: MT_LOGIN_TWOWAY_FAIL is 38 and
  /// MT_EXTRA_LOGIN_TWOWAY_FAIL is 36. No member has 17, 21, 28, 33 to 35, 37 or 39.
  /// </summary>
  public enum MESSAGE_TYPE
  {
    MT_CONNECTING = 0,              // 正在連線
    MT_CONNECT_READY = 1,           // 連線已初始化
    MT_CONNECT_FAIL = 2,            // 連線失敗
    MT_DISCONNECTED = 3,            // 連線中斷    
    MT_SUBSCRIBE = 4,               // 報價傳送, data type == DT_STRUCT_QUOTE, body = FORM_QUOTE
    MT_UNSUBSCRIBE = 5,             // 取消報價傳送
    MT_HEART_BEAT = 6,              // 心跳回應
    MT_LOGIN_OK = 7,                // 通關登入成功
    MT_LOGIN_FAIL = 8,              // 通關登入失敗
    MT_LOGIN_TWOWAY_FAIL = 38,      // 通關登入雙向驗證失敗
    MT_ERROR = 9,                   // 系統錯誤
    MT_RETRIEVE_STK_IDY_UPDATE = 10,// 取得股票代號更新
    MT_RETRIEVE_STK_IDY_NOUPDATE = 11,// 最新商品檔
    MT_RETRIEVE_STK_LOADING = 12,   // 取得股票匯入      
    MT_RETRIEVE_STK_IDY_DONE = 13,  // 取得股票代號更新完成
    MT_RETRIEVE_STK_DONE = 14,      // 取得股票完成
    MT_RETRIEVE_FUT_LOADING = 15,   // 取得期貨開始
    MT_RETRIEVE_FUT_DONE = 16,      // 取得期貨完成
    MT_RETRIEVE_OPT_LOADING = 18,   // 取得選擇權開始
    MT_RETRIEVE_OPT_DONE = 19,      // 取得選擇權完成
    MT_RETRIEVE_ERR = 20,           // 取得資訊失敗
    MT_LOAD_FUT_DONE = 22,          // 載入期貨完成
    MT_LOAD_OPT_DONE = 23,          // 載入選擇權完成
    MT_LOAD_STK_IDY_DONE = 24,      // 載入股票代號完成
    MT_EXTRA_LOGIN_OK = 25,         // 二次通關成功
    MT_EXTRA_LOGIN_FAIL = 26,       // 二次通關失敗
    MT_EXTRA_LOGIN_TWOWAY_FAIL = 36,// 二次通關雙向驗證失敗
    MT_DEBUG = 27,                  // 除錯訊息
    MT_RETRIEVE_EMER_LOADING = 29,  // 取得興櫃股票匯入
    MT_RETRIEVE_EMER_DONE = 30,     // 取得興櫃股票完成
    MT_RETRIEVE_STK_ODD_LOADING = 31,// 取得零股股票匯入
    MT_RETRIEVE_STK_ODD_DONE = 32,   // 取得零股股票完成
    /// <summary>
    /// These are all 9. A switch over this enum can name only one of them, because a second would
    /// be a duplicate case label.
    /// </summary>
    ERROR = MT_ERROR, SYSTEM = MT_ERROR, LOG_PROMPT_ERROR = MT_ERROR, TYPE_ERROR = MT_ERROR, NORMAL_DLG = MT_ERROR,
    DEBUG = MT_DEBUG, LOG_OK = MT_DEBUG,
    HEARTBEAT = MT_HEART_BEAT,
    CONNECT_SUCCESS = MT_CONNECT_READY,
    CONNECT_FAIL = MT_CONNECT_FAIL,
    LOGIN_SUCCESS = MT_LOGIN_OK,
    TWOWAY_RUO_LOGIN_SUCCESS = MT_EXTRA_LOGIN_OK,
    TWOWAY_RUO_LOGIN_ERROR = MT_EXTRA_LOGIN_TWOWAY_FAIL,
    /// <summary>
    /// WARNING to TYPE_STOCK_PROD_OK take 40 to 43, which is above every MT_ value.
    /// </summary>
    WARNING = 40,                   // 警告訊息
    TYPE_INFO = 41,                 // 一般訊息
    TYPE_PRODUCT_OK = 42,           // 期權商品檔載入成功
    TYPE_STOCK_PROD_OK = 43         // 證券商品檔載入成功
  }

  public enum DATA_TYPE
  {
    DT_HAND_SHAKE = 0,      //交握封包
    DT_HEART_BEAT = 1,      //心跳
    DT_SUBSCRIBE_TOPIC = 2, //市場報價
    DT_UNSUBSCRIBE_TOPIC = 3, //取消市場報價
    DT_ENCODE_KEY = 4,      //編碼資訊
    DT_DISCONNECT = 5,      //斷線
    DT_RECONNECT = 6        //重連
  }

  /// <summary>
  /// Bid levels 1 to 5 map to 2 to 6 and ask levels map to 7 to 11, so ask level n is PS_ASK_1 + n
  /// - 1. For example, level 3 is 9.
  /// </summary>
  public enum PRICE_SPECIES
  {
    PS_CURRENT_PRICE = 0,
    PS_CLOSE_PRICE = 1,
    PS_BID_1 = 2,
    PS_BID_2 = 3,
    PS_BID_3 = 4,
    PS_BID_4 = 5,
    PS_BID_5 = 6,
    PS_ASK_1 = 7,
    PS_ASK_2 = 8,
    PS_ASK_3 = 9,
    PS_ASK_4 = 10,
    PS_ASK_5 = 11
  }

  public enum CALL_PUT
  {
    CALL = 'C',
    PUT = 'P'
  }

  public enum HEDGE_FLAG
  {
    SPECULATION = '1',
    ARBITRAGE = '2',
    HEDGING = '3'
  }

  /// <summary>
  /// Some members share a value: WEB and SIPH are both 'H', and GIPH and GIPD are both 'G'.
  /// Converting one of these values back to a name can give either member.
  /// </summary>
  public enum SysID
  {
    TAP = 'K',
    KBC = 'E',
    GAP = 'C',
    API = 'S',
    WEB = 'H',

    VIP = 100,     // 'd' 不明用途
    HHS = 0,       // '\0' 期貨 API 用來告知下單者身分
    OHS = '9',     // '9'  選擇權 API 用來告知下單者身分
    SIPH = 'H',    // 內層商品封包識別
    DIPH = 'D',    // 內層商品封包識別
    GIPH = 'G',    // 內層商品封包識別
    MIPH = 'M',    // 內層商品封包識別
    JIPD = 'J',    // TWSE商品代號封包識別
    GIPD = 'G',    // TWSE商品代號封包識別
    FLOC = 'f'
  }

  /// <summary>
  /// These codes differ from FUNCTION_STOCK: a new order is 'I' here but 'O' there, and a price
  /// change is 'R' here but 'P' there. 'M' and 'C' match in both.
  /// </summary>
  public enum FUNCTION
  {
    NEW = 'I',
    CH_QTY = 'M',
    CH_PRICE = 'R',
    CANCEL = 'C',
    New = NEW
  }

  public enum FUNCTION_STOCK
  {
    NEW = 'O',        //新單
    CH_QTY = 'M',     //改量
    CANCEL = 'C',     //刪單
    CH_Price = 'P',   //改價
    F_NEW = NEW
  }

  public enum POSITION_EFFECT
  {
    OPEN = '0',
    CLOSE = '1',
    HEDGE = '4',
    AUTO = 'A'
  }

  public enum POSITION_DIRECTION
  {
    CLEAN = '1',
    BULL = '2',
    BEAR = '3'
  }

  public enum PRICEFLAG
  {
    MARKET_PRICE = 'M',
    LIMIT_PRICE = 'L',
    R_PRICE = 'P',
    LIMIT = LIMIT_PRICE, MARKET = MARKET_PRICE
  }
  /// <summary>
  /// STOCK_PRICE_TYP_LMT and STOCK_PRICE_TYP_MKT are aliases of 'L' and 'M'. STAGE and HOLD have
  /// different values, 'S' and 'H'.
  /// </summary>
  public enum PRICEFLAG_STOCK
  {
    LIMIT_PRICE = 'L',    //限價, 特殊限價
    UP_LIMIT_PRICE = 'U', //漲停價
    DOWN_LIMIT_PRICE = 'D', //跌停價
    MARKET_PRICE = 'M',   //市價
    REFERENCE_PRICE = 'E',//參考價
    LIMIT = LIMIT_PRICE,
    STOCK_PRICE_TYP_LMT = LIMIT_PRICE,
    STOCK_PRICE_TYP_MKT = MARKET_PRICE,
    STOCK_PRICE_TYP_OWN = 'O',   //委託價
    STOCK_PRICE_TYP_STAGE = 'S', //暫不送出
    STOCK_PRICE_TYP_HOLD = 'H'   //暫不送出
  }

  public enum SIDE
  {
    BUY = 'B', SELL = 'S'
  }

  public enum TIME_IN_FORCE
  {
    IOC = 'I', ROD = 'R', FOK = 'F'
  }

  /// <summary>
  /// With ROD as an alias of NORMAL, there are six distinct values: '0', '3', '4', '5', '6' and
  /// 'X'.
  /// </summary>
  public enum STOCK_ORDER_TYPE
  {  // 共有下列六種
    NORMAL = '0',               // 現股買賣
    MARGIN_PURCHASE = '3',      // 融資買賣(融資自備款 < 50%)
    SHORT_SALE = '4',           // 融券賣出
    NORMAL_STOCK_LENDING_SALE = '5', // 現股借券賣出
    SHORT_LENDING_SALE = '6',   // 融券借券賣出
    OFFSET_SALE = 'X',           // 沖消
    ROD = NORMAL
  }

  public enum STOCK_TRADE_SEGMENT
  {
    NORMAL = 'N',         //盤中整股
    AFTER_MARKET = 'F',   //盤後定價
    ODD_LOT = 'L',        //盤中零股
    NormalOdd = 'D',       // 新制 : 整股與零股
    INTRA_DAY = NORMAL
  }

  /// <summary>
  /// Members after NONE count up from 0, so STOCK_CODE is 1 and STOCK_KIND is 4. The aliases
  /// NO_ARGUMENT, STOCK_NUMBER and INDUSTRY_NAME take 0, 2 and 4.
  /// </summary>
  public enum STOCK_QUERY_FIELD
  {
    NONE = 0,
    STOCK_CODE,   //股票代號
    STOCK_NO,     //股票編號
    STOCK_NAME,   //股票名稱
    STOCK_KIND,    //證券別
    NO_ARGUMENT = NONE, STOCK_NUMBER = STOCK_NO, INDUSTRY_NAME = STOCK_KIND
  }

  /// <summary>
  /// SUCCESS is 0 and every failure is negative. Each CKnnn member equals minus nnn, so CK010 is
  /// -10. Many RESULT_FAID_ and ORDER_ERR_ names are aliases of these codes.
  /// </summary>
  public enum ORDER_RETURN_CODE
  {
    SUCCESS = 0,
    UNKNOWN_ERROR = -1,
    SYMBOL_LENGTH_ERROR = -2,
    PRICE_ZERO_ERROR = -3,
    ACCOUNT_NOT_FOUND_ERROR = -4,
    SIGN_OBJECT_ERROR = -5,
    CERT_NOT_FOUND = -6,
    ORDERNO_EMPTY_ERROR = -7,
    NO_SPEEDY_AUTHORIZE = -8,
    ORDERNO_NOT_EMPTY_ERROR = -9,
    PRICE_OR_QUANTITY_ERROR = -10,
    SEQ_LENGTH_ERROR = -11,
    UNABLE_MODIFT_OR_DELETE = -12,
    ORDER_DATE_ERROR = -13,
    ORDER_SUCCESS = SUCCESS, NO_ERROR = SUCCESS, RESULT_CHK_OK = SUCCESS,
    CK002 = -2, CK003 = -3, CK004 = -4, CK005 = -5, CK006 = -6, CK007 = -7,
    CK008 = -8, CK009 = -9, CK010 = -10, CK011 = -11, CK012 = -12,
    RESULT_FAID_NO_ACCOUNT = ACCOUNT_NOT_FOUND_ERROR, ORDER_ERR_NO_SUBACCT = ACCOUNT_NOT_FOUND_ERROR,
    /// <summary>
    /// TRADE_CLOSED and TRADE_UNSUPPORTED also equal -4, so a -4 result cannot tell them apart from
    /// a missing account.
    /// </summary>
    TRADE_CLOSED = ACCOUNT_NOT_FOUND_ERROR, TRADE_UNSUPPORTED = ACCOUNT_NOT_FOUND_ERROR,
    RESULT_FAID_INVALID_SYMBOL = SYMBOL_LENGTH_ERROR, ORDER_ERR_PRODUCT = SYMBOL_LENGTH_ERROR,
    SYSTEM_COMMODITY_ERROR = SYMBOL_LENGTH_ERROR,
    RESULT_FAID_PRICE_ERROR = PRICE_ZERO_ERROR,
    RESULT_FAID_QTY_INVALID = PRICE_OR_QUANTITY_ERROR,
    RESULT_FAID_SEQUENCE_ERROR = SEQ_LENGTH_ERROR,
    RESULT_FAID_ORDERNO_ERROR = ORDERNO_EMPTY_ERROR,
    RESULT_FAID_ORDERNO_NOT_ALLOWED = ORDERNO_NOT_EMPTY_ERROR,
    RESULT_FAID_DATE_ERR = ORDER_DATE_ERROR, SYSTEM_TIRMINATE_DATE_ERR = ORDER_DATE_ERROR,
    RESULT_FAID_OTHER_ERROR = UNKNOWN_ERROR,
    RESULT_FAID_TRADE_RESTRICTED = NO_SPEEDY_AUTHORIZE, RC_ERR_NO_PRIVILIGE = NO_SPEEDY_AUTHORIZE,
    /// <summary>
    /// -14 to -16 follow ORDER_DATE_ERROR's -13 and have no CK alias.
    /// </summary>
    ORDER_ERR_INTPUT = -14,         //輸入格式錯誤
    SYSTEM_TRADETYPE_ERROR = -15,   //委託別錯誤
    CIP_USER_ID_ERROR = -16         //自訂成本錯誤
  }

  /// <summary>
  /// dataType has the same UInt16 width as the DT values 103, 114 and 9000 of the message classes.
  /// </summary>
  public delegate void OnRcvData_EventHandler(object sender, UInt16 dataType, byte[] body);
  public delegate void OnStatus_EventHandler(object sender, MESSAGE_TYPE status, byte[] msg);
  public delegate int ProductFilterFunction(string s_id);
}
