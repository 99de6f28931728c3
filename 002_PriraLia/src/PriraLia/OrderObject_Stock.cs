/*
 * Presents one stock order as properties over a single MB400 message. Every order property except
 * account converts its value, writes it into mb400 and reads it back from there, so mb400 is the
 * only place the order data lives. Both constructors run Init after the mb400 initializer has
 * created the message, giving a new order defaults for market, price type, order type, segment and
 * time in force. Enum-typed properties store each member's numeric value as a character and cast
 * it back on read.
 */
using VelneNo;
using System;

namespace PriraLia
{
    /// <summary>
    /// 證券委託資料結構
    /// </summary>
    public class OrderObject_Stock
    {
        /// <summary>
        /// 使用者帳號
        /// </summary>
        public Account account { get; set; }

        public STOCK_ORDER_GROUP market
        {
            set { mb400.OrderMarket = (char)value; }
            get { return (STOCK_ORDER_GROUP)mb400.OrderMarket; }
        }

        /// <summary>
        /// '1'：new（新單）
        /// '2'：change（改量）
        /// '3'：delete（刪單）
        /// </summary>
        public FUNCTION_STOCK funCode
        {
            set { mb400.FunctionCode = (char)value; }
            get { return (FUNCTION_STOCK)mb400.FunctionCode; }
        }

        /// <summary>
        /// 訂單委託書號，國內序號為8位委託書號，國外序號為15位委託書號
        /// </summary>
        public string orderNo {
            get => mb400.OrderNo;
            set => mb400.OrderNo = value;
        }

        /// <summary>
        /// '0'：一般盤後零股交易
        /// '1'：固定價盤後零股交易
        /// 'I'：一般盤中整股交易
        /// 'T'：開盤前交易
        /// 'S'：處置股票撮合
        /// </summary>
        public STOCK_TRADE_SEGMENT mktSegment
        {
            set => mb400.Section = (char)value;
            get => (STOCK_TRADE_SEGMENT)mb400.Section;
        }

        /// <summary>
        /// '0'：ROD（委託書）
        /// '1'：IOC（立即成交否則取消）
        /// '6'：FOK（立即全部成交否則取消）
        /// 'A'：even lot merger trade（零股合併交易）
        /// </summary>
        public STOCK_ORDER_TYPE orderType
        {
            set => mb400.OrderType = (char)value;
            get => (STOCK_ORDER_TYPE)mb400.OrderType;
        }

        /// <summary>
        /// 商品代號
        /// </summary>
        public string symbol
        {
            get => mb400.Symbol;
            set => mb400.Symbol = value;
        }

        /// <summary>
        /// '1'：Buy（買進）
        /// '2'：Sell（賣出）
        /// </summary>
        public SIDE side 
        { 
            set => mb400.BS = (char)value; 
            get => (SIDE)mb400.BS; 
        }

        /// <summary>
        /// 委託價（市價fill０）
        /// </summary>
        public decimal price 
        {
            // price goes through text in the current culture: 10.5 is stored as "10.5", and the
            // getter throws if Price does not hold a number.
            get => decimal.Parse(mb400.Price);
            set => mb400.Price = Convert.ToString(value);
        }

        /// <summary>
        /// '1'：LIMIT（限價）Fix price
        /// '2'：RANGE（範圍市價） Range （窄幅）
        /// '3'：BR1M（一分鐘集合競價）
        /// '5'：MKT（市價）Market
        /// </summary>
        public PRICEFLAG_STOCK priceFlag 
        {
            set => mb400.PriceType = (char)value;
            get => (PRICEFLAG_STOCK)mb400.PriceType;
        }

        /// <summary>
        /// '0'：ROD
        /// </summary>
        public TIME_IN_FORCE timeInFoce 
        {
            set => mb400.TimeInForce = (char)value;
            get => (TIME_IN_FORCE)mb400.TimeInForce;
        }

        /// <summary>
        /// 委託量
        /// </summary>
        public Int32 qty
        {
            // qty is an Int32, so it can exceed the UInt16 range of the futures order; the getter
            // parses mb400.Qty and throws if it is not a number.
            get => Int32.Parse(mb400.Qty);
            set => mb400.Qty = Convert.ToString(value);
        }

        /// <summary>
        /// 委託分行，when day trade need fill branch 4碼（當沖需填分公司4碼 -> 下到進貨表）
        /// </summary>
        public string salesNo 
        {
            get => mb400.SalesNo;
            set => mb400.SalesNo = value;
        }

        /// <summary>
        /// 自訂編號（例：價格）
        /// </summary>
        public string userDef 
        { 
            get => mb400.UserDef;
            set => mb400.UserDef = value; 
        }

        /// <summary>
        /// 刪改單時使用
        /// 填入新單回報的流水號
        /// </summary>
        public string SequenceNo
        {
            // SequenceNo and OrderDate are not set by Init, so they keep whatever mb400 starts
            // with until a caller fills them for a change or delete.
            get => mb400.SequenceNo;
            set => mb400.SequenceNo = value;
        }

        /// <summary>
        /// 刪改單時使用
        /// </summary>
        public string OrderDate
        {
            get => mb400.OrderDate;
            set => mb400.OrderDate = value;
        }

        private void Init()
        {
            // funCode, side, symbol, price, qty and salesNo are left for the caller; only the
            // values below get defaults.
            orderNo = "";
            market = STOCK_ORDER_GROUP.TSE_N;
            priceFlag = PRICEFLAG_STOCK.LIMIT;
            orderType = STOCK_ORDER_TYPE.ROD;
            mktSegment = STOCK_TRADE_SEGMENT.INTRA_DAY;
            timeInFoce = TIME_IN_FORCE.ROD;
        }

        /// <summary>
        /// Created before any constructor body runs, which Init needs. Replacing it later sends
        /// reads and writes to the new instance, so values set earlier are no longer seen.
        /// </summary>
        public MB400 mb400 { get; set; } = new MB400();

        public OrderObject_Stock()
        {
            Init();
        }

        public OrderObject_Stock(Account acc)
        {
            // A null account is skipped, leaving account null instead of throwing.
            if (!(acc is null)) account = acc;
            Init();
        }
        ~OrderObject_Stock()
        {
            mb400 = null;
        }
    }
}
