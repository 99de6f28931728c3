/*
 * Plain record of public fields describing a product kind, with no logic. Every field keeps its
 * default (null strings, '\0' chars, zero numbers) until a caller fills it. begin_date is stored
 * as a string, not as a date type.
 */
using System;

namespace VelneNo
{
    /// <summary>
    /// 產品類別種類名稱
    /// </summary>
    public class PRODUCT_KIND_DETAIL
    {
        public PRODUCT_KIND_DETAIL() { }
        public string kind_id;
        public string name;
        public string stock_id;
        public char subtype;
        public Int64 contract_size;
        public char status_code;
        public char currency_type;
        public char decimal_locate;
        public char strike_price_decimal_locate;
        public char accept_quote_flag;
        public string begin_date;
        public char block_trade_flag;
        public char expiry_type;
        public char underlying_type;
        public char market_close_group;

        public int industryGroup;

        public string industryName;

        public string stockName;
    }

}
