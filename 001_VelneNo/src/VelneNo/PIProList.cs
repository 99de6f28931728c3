/*
 * Plain holder of four string fields for one product entry: code, kind, name and number.
 */
namespace VelneNo
{
    /// <summary>
    /// 商品資料查詢
    /// </summary>
    public class PIProList
    {
        public PIProList() { }

        public string StockCode { get; set; }

        public string StockKind { get; set; }

        public string StockName { get; set; }

        public string StockNo { get; set; }

    }
}
