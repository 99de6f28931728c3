using System;

namespace VelneNo {
    /// <summary>
    /// Prices and level entries are whole Int32 values, unlike the decimal prices in PI20008 and
    /// PT01802. Both level arrays start as 20 zeroed entries. Nothing here ties UpLimitLevel or
    /// DownLimitLevel to that array length.
    /// </summary>
    public class PRODUCT_DETAIL {
        /// <summary>
        /// 期権商品資料
        /// </summary>
        public PRODUCT_DETAIL() { }

        /// <summary>
        /// 市場別
        /// </summary>
        public char MarketType { get; set; }

        /// <summary>
        /// 商品代碼
        /// </summary>
        public String ProdID { get; set; }

        /// <summary>
        /// 參考價
        /// </summary>
        public Int32 ReferencePrice { get; set; }

        /// <summary>
        /// 最高漲停價
        /// </summary>
        public Int32 UpLimitPriceMax { get; set; }

        /// <summary>
        /// 最低跌停價
        /// </summary>
        public Int32 DownLimitPriceMax { get; set; }

        /// <summary>
        /// 最高委託價檔數
        /// </summary>
        public Int32 UpLimitLevel { get; set; }

        /// <summary>
        /// 最低委託價檔數
        /// </summary>
        public Int32 DownLimitLevel { get; set; }

        /// <summary>
        /// 最高委託價列表
        /// </summary>
        public Int32[] UpLimitLevels { get; set; } = new Int32[20];

        /// <summary>
        /// 最低委託價列表
        /// </summary>
        public Int32[] DownLimitLevels { get; set; } = new Int32[20];

        /// <summary>
        /// 到期日
        /// </summary>
        public Int32 DeviveryDate { get; set; }

        /// <summary>
        /// 是否熱門
        /// </summary>
        public Boolean IsHot { get; set; }

        public String KindID { get; set; }

        public String Name { get; set; }

        public String StockID { get; set; }

        public Char SubType { get; set; }

        /// <summary>
        /// Int64, so a contract size above the Int32 range still fits.
        /// </summary>
        public Int64 ContractSize { get; set; }

        public Char StatusCode { get; set; }

        public Char Currency { get; set; }

        /// <summary>
        /// Decimal positions are stored as char here, while PI20008 uses Byte for its counts.
        /// </summary>
        public Char DecimalLocate { get; set; }

        public Char StrikePriceDecimalLocate { get; set; }

        public Char UnderlyingType { get; set; }

        /// <summary>
        /// 到期年月
        /// </summary>
        public Int32 EndDate { get; set; }

        public Int32 KindIdx { get; set; }


    }
}
