namespace VelneNo
{
    /// <summary>
    /// 權證標的股票代號資料檔
    /// </summary>
    public class PRODUCT_WARRANT_DETAIL
    {
        /// <summary>
        /// Prices are decimal and quantities long. Unset numeric fields read 0, so a zero price
        /// looks the same as a missing one.
        /// </summary>
        public PRODUCT_WARRANT_DETAIL() { }
        /// <summary>
        /// 股票類別
        /// </summary>
        public STOCK_GROUP group;
        /// <summary>
        /// 權證編號
        /// </summary>
        public string warrant_id;
        /// <summary>
        /// 權證名稱
        /// </summary>
        public string warrant_name;
        /// <summary>
        /// 地區別
        /// </summary>
        public char CTGCD;
        /// <summary>
        /// 標的
        /// </summary>
        public string target_stock_id;
        /// <summary>
        /// Nothing here keeps this name in step with target_stock_id.
        /// </summary>
        public string target_stock_name;
        /// <summary>
        /// 履約價
        /// </summary>
        public decimal strike_price;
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
        /// 最後可執行股數
        /// </summary>
        public long last_execute_qty;
        /// <summary>
        /// 最後可銷銷股數
        /// </summary>
        public long last_cancel_qty;
        /// <summary>
        /// 到期日
        /// </summary>
        public int expire_date;
        /// <summary>
        /// 約轉換流通在外餘額
        /// </summary>
        public long balance_of_bond;
        /// <summary>
        /// 約股比
        /// </summary>
        public int execute_rate;
        /// <summary>
        /// 產品代號編號
        /// </summary>
        public string target_id;
    }


}
