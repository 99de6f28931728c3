namespace VelneNo
{
    /// <summary>
    /// 股票代號資料檔
    /// </summary>
    public class PRODUCT_STOCK_DETAIL
    {
        /// <summary>
        /// Prices are decimal and default to 0, so an unset price cannot be told apart from a zero
        /// one.
        /// </summary>
        public PRODUCT_STOCK_DETAIL() { }
        /// <summary>
        /// 漲停價
        /// </summary>
        public decimal up_limit_price;
        /// <summary>
        /// 參考價
        /// </summary>
        public decimal reference_price;
        /// <summary>
        /// 跌停價
        /// </summary>
        public decimal down_limit_price;
        /// <summary>
        /// 標購種類
        /// </summary>
        public STOCK_GROUP group;
        public string prod_id;
        public string prod_name;
        /// <summary>
        /// 地區別
        /// </summary>
        public char CTGCD;
        public string industry_id;
    }
}
