using System.Collections.Generic;
using VelneNo;

namespace PriraLia
{
    /// <summary>
    /// Holds one record's order and deal fields plus its offsetting entries. Offsetting_rows is set
    /// on its own, and nothing in this class ties it to offsetting_details.Count.
    /// offsetting_details is a plain field rather than a property, so it stays null until something
    /// assigns it. Qty is a ushort, which caps quantities at 65535. BS and CP take the
    /// single-letter codes listed on them, where A means both sides.
    /// </summary>
    public class CoverDetailEx
    {
        /// <summary>
        /// 期貨商代碼
        /// </summary>
        public string Broker_id { get; set; }
        /// <summary>
        /// 帳號
        /// </summary>
        public string Account { get; set; }
        /// <summary>
        /// 群組代號
        /// </summary>
        public string CusGroup { get; set; }
        /// <summary>
        /// 交易人代號
        /// </summary>
        public string TraderNo { get; set; }
        /// <summary>
        /// 序號
        /// </summary>
        public string SeqNo { get; set; }
        /// <summary>
        /// 委託書號
        /// </summary>
        public string OrdNo { get; set; }
        /// <summary>
        /// 交易日期
        /// </summary>
        public string Trade_Date { get; set; }
        /// <summary>
        /// 商品代號
        /// </summary>
        public string ComID { get; set; }
        /// <summary>
        /// 買賣別 A:All, B:Buy, S:Sell
        /// </summary>
        public char BS { get; set; }
        /// <summary>
        /// 一般/選擇權
        /// </summary>
        public char Com_Type { get; set; }
        /// <summary>
        /// 買權賣權 A:All, C:Call, P:Put
        /// </summary>
        public char CP { get; set; }
        /// <summary>
        /// 履約價格
        /// </summary>
        public string StrikePrice { get; set; }
        /// <summary>
        /// 年月
        /// </summary>
        public string ComYM { get; set; }
        /// <summary>
        /// 數量
        /// </summary>
        public ushort Qty { get; set; }
        /// <summary>
        /// 幣別
        /// </summary>
        public string Currency { get; set; }
        /// <summary>
        /// 成交價格
        /// </summary>
        public decimal Deal_Price { get; set; }
        /// <summary>
        /// 手續費
        /// </summary>
        public decimal Fee { get; set; }
        /// <summary>
        /// 交易稅
        /// </summary>
        public decimal Tax { get; set; }
        /// <summary>
        /// 當沖浮動損益
        /// </summary>
        public decimal PRTLOS { get; set; }
        /// <summary>
        /// 留倉浮動損益
        /// </summary>
        public decimal OSPRTLOS { get; set; }
        /// <summary>
        /// 保留欄位
        /// </summary>
        public string Inse { get; set; }
        /// <summary>
        /// 夜盤委託 N:日盤委託  ,Y:夜盤委託 
        /// </summary>
        public char Omkt { get; set; }
        /// <summary>
        /// 成交序號
        /// </summary>
        public string MatchSeqP { get; set; }
        /// <summary>
        /// 單別
        /// </summary>
        public string OrderNoSeqP { get; set; }

        /// <summary>
        /// 沖銷明細回報筆數
        /// </summary>
        public ushort Offsetting_rows { get; set; }

        /// <summary>
        /// 沖銷明細
        /// </summary>
        public List<MB306> offsetting_details;
    }
}
