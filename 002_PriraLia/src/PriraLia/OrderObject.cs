/*
 * Presents one futures order as properties over two message objects, MB230 and MB200, so that both
 * carry the same order data. Most setters convert the value and write it into both messages, and
 * the getters read it back from mb230 only. sysID and markeyType live only in mb230, while
 * account, speedyAccount, OrgWebID and OrgReqID are plain properties stored in neither. Both
 * constructors run Init after the property initializers have created the messages, so the defaults
 * reach both.
 */
using VelneNo;
using System;

namespace PriraLia
{
    /// <summary>
    /// 期貨倉單資料結構
    /// </summary>
    public class OrderObject
    {
        /// <summary>
        /// 使用者帳號
        /// </summary>
        public Account account { get; set; }

        /// <summary>
        /// 需為'?'
        /// </summary>
        public string orderMode
        {
            get => mb230.OrderMod;
            set
            {
                mb230.OrderMod = "   ";
                mb200.order_mod = "   ";
            }
        }

        /// <summary>
        /// 南京固定為 'B'
        /// </summary>
        public MARKET market
        {
            set
            {
                // Each enum member's numeric value is stored as the character with that code, and
                // the getter casts the character back, so a round trip returns the same member.
                mb230.Omkt = (char)value;
                mb200.omkt = (char)value;
            }
            get => (MARKET)mb230.Omkt;
        }

        /// <summary>
        /// 商品代號：
        /// 複式單為Leg1Symbol-Leg1Symbol
        /// 若有使用客戶流水號，未填前4碼，且輸入6位PRODUCT_ID
        /// Market屬性為StringOptions(strike無掛0)使用8碼，另有使用客戶流水號，亦為10碼
        /// </summary>
        public string symbol
        {
            get => mb230.Symbol;
            set
            {
                mb230.Symbol = value;
                mb200.symbol = value;
            }
        }

        /// <summary>
        /// '1':NEW
        /// '2':CHANGE
        /// '3':DELETE
        /// </summary>
        public FUNCTION funCode
        {
            set
            {
                mb230.Fcode = (char)value;
                mb200.fcode = (char)value;
            }
            get => (FUNCTION)mb230.Fcode;
        }

        /// <summary>
        /// 委託書號：
        /// 國內（南期、香港...）序號為Main productType + 6位委託書號;
        /// 國外（國外期貨..）序號為Main productType + 15位委託書號
        /// </summary>
        public string seqNo
        {
            get => mb230.SeqNo;
            set
            {
                mb230.SeqNo = value;
                mb200.seq_no = value;
            }
        }

        public SIDE side
        {
            set
            {
                mb230.BScode = (char)value;
                mb200.bscode = (char)value;
            }
            get => (SIDE)mb230.BScode;
        }

        /// <summary>
        /// 委託量
        /// </summary>
        public UInt16 qty
        {
            // The getter parses mb230.Qty as text and throws if it holds no number; the setter
            // stores plain digits in both messages, so 15 becomes "15".
            get => UInt16.Parse(mb230.Qty);
            set
            {
                mb230.Qty = Convert.ToString(value);
                mb200.qty = Convert.ToString(value);
            }
        }

        /// <summary>
        /// 委託價（市價單必須為0）
        /// </summary>
        public decimal price
        {
            // price round-trips through text in the current culture: 23.5 is stored as "23.5" in
            // both messages and parsed back the same way, and the getter throws if mb230.Price
            // does not hold a number.
            get => decimal.Parse(mb230.Price);
            set
            {
                mb230.Price = Convert.ToString(value);
                mb200.price = Convert.ToString(value);
            }
        }

        /// <summary>
        /// '1'：限價
        /// '2'：市價
        /// '6'：範圍市價
        /// </summary>
        public PRICEFLAG priceFlag
        {
            set
            {
                mb230.PriceFlag = (char)value;
                mb200.price_flag = (char)value;
            }
            get => (PRICEFLAG)mb230.PriceFlag;
        }

        /// <summary>
        /// 'R'：當日有效單
        /// 'I'：立即成交否則取消單
        /// 'F'：立即全部成交否則取消單
        /// 'G'：立即成交剩餘轉FAK
        /// 'T'：立即成交剩餘轉限價簿單
        /// </summary>
        public TIME_IN_FORCE timeInForce
        {
            set
            {
                mb230.TimeInForce = (char)value;
                mb200.time_in_force = (char)value;
            }
            get => (TIME_IN_FORCE)mb230.TimeInForce;
        }

        /// <summary>
        /// '0'：新倉
        /// '1'：平倉
        /// '2'：先新倉後平倉
        /// '3'：先平倉後新倉
        /// </summary>
        public POSITION_EFFECT offSet
        {
            set
            {
                mb230.OffSet = (char)value;
                mb200.offset = (char)value;
            }
            get => (POSITION_EFFECT)mb230.OffSet;
        }

        /// <summary>
        /// 刪（改）單時，原委託書號：
        ///     國內（南期、香港...）序號為8位委託書號;
        ///     國外（國外期貨）序號為15位委託書號
        /// </summary>
        public string orderNo
        {
            get => mb230.OrderNo;
            set
            {
                mb230.OrderNo = value;
                mb200.order_no = value;
            }
        }

        /// <summary>
        /// 使用者自訂欄位
        /// </summary>
        public string userDef
        {
            get => mb230.UserDef;
            set
            {
                mb230.UserDef = value;
                mb200.user_def = value;
            }
        }

        /// <summary>
        /// 是否為極速交易
        /// </summary>
        public char speedyAccount { get; set; }

        /// <summary>
        /// 開關服務的系統別
        /// </summary>
        public SysID sysID
        {
            // Written only to mb230; mb200 never receives the system id or market type.
            set { mb230.SysID = (char)value; }
            get { return (SysID)mb230.SysID; }
        }

        /// <summary>
        /// '0'：outright order
        /// '1'：spread order
        /// </summary>
        public MarketType markeyType
        {
            set { mb230.MarketType = (char)value; }
            get { return (MarketType)mb230.MarketType; }
        }

        /// <summary>
        /// 原始交易目的地代碼
        /// </summary>
        public string OrgWebID { get; set; }

        /// <summary>
        /// 原始交易端交易通道之慣用代碼或通道代碼
        /// </summary>
        public string OrgReqID { get; set; }

        /// <summary>
        /// Sets defaults of an empty orderNo, a limit price, an opening position and ROD time in
        /// force, each written to both messages through the property setters.
        /// </summary>
        private void Init()
        {
            orderNo = "";
            priceFlag = PRICEFLAG.LIMIT;
            offSet = POSITION_EFFECT.OPEN;
            priceFlag = PRICEFLAG.LIMIT;
            timeInForce = TIME_IN_FORCE.ROD;
        }

        /// <summary>
        /// Both initializers run before any constructor body, which Init relies on. Assigning a new
        /// instance later sends subsequent writes to it, and values set earlier are not copied
        /// over.
        /// </summary>
        public MB230 mb230 { get; set; } = new MB230();
        public MB200 mb200 { get; set; } = new MB200();

        public OrderObject()
        {
            Init();
        }

        public OrderObject(Account acc)
        {
            // A null account is skipped, leaving account null instead of throwing.
            if (!(acc is null)) account = acc;
            Init();
        }
        ~OrderObject()
        {
            mb230 = null;
        }
    }
}
