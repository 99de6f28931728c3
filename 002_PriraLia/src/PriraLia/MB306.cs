using System;

namespace PriraLia
{
    /// <summary>
    /// 歷史委託成交回報
    /// </summary>
    public class MB306
    {
        /// <summary>
        /// 委託書號
        /// </summary>
        public String OrdNo { get; set; }

        /// <summary>
        /// 委託贖回申請書號
        /// </summary>
        public String Ofmm { get; set; }

        /// <summary>
        /// 成交日期
        /// </summary>
        public String PoDate { get; set; }

        /// <summary>
        /// 成交數
        /// </summary>
        public Int32 PoQty { get; set; }

        /// <summary>
        /// 成交單價
        /// </summary>
        public decimal PoPrice { get; set; }

        /// <summary>
        /// 契約編號
        /// </summary>
        public String CoPrice { get; set; }

        /// <summary>
        /// 手續費
        /// </summary>
        public decimal PoFee { get; set; }

        /// <summary>
        /// 交易稅
        /// </summary>
        public decimal PoTax { get; set; }

        /// <summary>
        /// 流水號
        /// </summary>
        public String MatchSeqP { get; set; }

        /// <summary>
        /// 下單序號
        /// </summary>
        public String OrderNoSeqP { get; set; }
    }
}
