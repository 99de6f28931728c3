using VelneNo;
using System.Text;

namespace PriraLia
{
    /// <summary>
    /// Plain holder for one order-detail record; setters are internal, so only this assembly fills
    /// it.
    /// </summary>
    public class MB330Detail
    {
        #region 資料結構
        /// <summary>
        /// 經手人代碼
        /// </summary>
        public string BrokerID { get; internal set; }

        /// <summary>
        /// 帳號
        /// </summary>
        public string Account { get; internal set; }

        /// <summary>
        /// 子帳號
        /// </summary>
        public string SubAccount { get; internal set; }

        /// <summary>
        /// 帳號類型 1:一般 2:信用 3:融資 4:融券 5.保證金  7.夜間期貨
        /// </summary>
        public char FCode { get; internal set; }

        /// <summary>
        /// 委託書號
        /// </summary>
        public string OrderNo { get; internal set; }

        /// <summary>
        /// 市場別  1:TAIFEX 2:SEHK 3:SGX 4:SET 5:SSE 6:SZSE "5" Specify the Exchanges (GSAP 1.0 World) 
        /// </summary>
        public char Market { get; internal set; }

        /// <summary>
        /// 交易日期
        /// </summary>
        public string TradeDate { get; internal set; }

        /// <summary>
        /// 買賣別  0:買 1:賣
        /// </summary>
        public char BS { get; internal set; }

        /// <summary>
        /// 股票代號
        /// </summary>
        public string Symbol { get; internal set; }

        /// <summary>
        /// 原始系統號碼
        /// </summary>
        public string OrgSysID { get; internal set; }

        /// <summary>
        /// 原始API代碼
        /// </summary>
        public string OrgReqID { get; internal set; }

        /// <summary>
        /// 委託價格
        /// </summary>
        public decimal Price { get; internal set; }

        /// <summary>
        /// 價格種類 1:限價,2:市價 3:停損限價 4:停損市價    “3” Stop Limit “4” Stop Market  “8” Limit on Close “9” Market on Close (GSAP 1.0 World) 
        /// </summary>
        public char PriType { get; internal set; }

        /// <summary>
        /// 當日-FOK 1:TAO GET 2:IOS 3:GFD 4:GTD 5:IOC 6:FOK
        /// </summary>
        public char TIF { get; internal set; }

        /// <summary>
        /// 新平倉 0:新倉 1:平倉 2:軋平 3:當沖
        /// </summary>
        public char OpenClose { get; internal set; }

        /// <summary>
        /// 營業員
        /// </summary>
        public string Sales { get; internal set; }

        /// <summary>
        /// 委託日期
        /// </summary>
        public string OrderDate { get; internal set; }

        /// <summary>
        /// 委託時間 
        /// </summary>
        public string OrderTime { get; internal set; }

        /// <summary>
        /// 委託數量
        /// </summary>
        public int OrgQty { get; internal set; }

        /// <summary>
        /// 可刪減量
        /// </summary>
        public int AvailQty { get; internal set; }

        /// <summary>
        /// 成交數量
        /// </summary>
        public int SumDealQty { get; internal set; }

        /// <summary>
        /// 成交價金
        /// </summary>
        public decimal SumDealAmt { get; internal set; }

        /// <summary>
        /// 委託錯誤代碼
        /// </summary>
        public string ErrorCode { get; internal set; }

        /// <summary>
        /// Msg Len
        /// </summary>
        internal int MsgLen { get; set; }

        /// <summary>
        /// 委託訊息
        /// </summary>
        public string Msg { get; internal set; }

        #endregion 資料結構

        #region Methods

        /// <summary>
        /// Comma-joined in declaration order, and every field, the last included, is followed by
        /// ',', so the text always ends with a comma. A null string appends nothing, which keeps
        /// every field in the same position.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(BrokerID).Append(',');
            sb.Append(Account).Append(',');
            sb.Append(SubAccount).Append(',');
            // Char fields append one character, and '\0' if never set.
            sb.Append(FCode).Append(',');
            sb.Append(OrderNo).Append(',');
            sb.Append(Market).Append(',');
            sb.Append(TradeDate).Append(',');
            sb.Append(BS).Append(',');
            sb.Append(Symbol).Append(',');
            sb.Append(OrgSysID).Append(',');
            sb.Append(OrgReqID).Append(',');
            // Decimals are written with the current culture's number format.
            sb.Append(Price).Append(',');
            sb.Append(PriType).Append(',');
            sb.Append(TIF).Append(',');
            sb.Append(OpenClose).Append(',');
            sb.Append(Sales).Append(',');
            sb.Append(OrderDate).Append(',');
            sb.Append(OrderTime).Append(',');
            sb.Append(OrgQty).Append(',');
            sb.Append(AvailQty).Append(',');
            sb.Append(SumDealQty).Append(',');
            sb.Append(SumDealAmt).Append(',');
            sb.Append(ErrorCode).Append(',');
            // MsgLen is internal but still appears in this output, between ErrorCode and Msg.
            sb.Append(MsgLen).Append(',');
            sb.Append(Msg).Append(',');

            return sb.ToString();
        }

        #endregion Methods
    }
}
