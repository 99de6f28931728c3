namespace VelneNo {
	/// <summary>
	/// 傳送契約檔的市場別、商品代號對照
	/// </summary>
	public class PT01801 {
		/// <summary>
		/// Same shape as PT01800 plus StockId. isFrom1801PKG defaults to false, so a record reads
		/// as not from that package unless set.
		/// </summary>
		public PT01801() { }

		/// <summary>
		/// 是否從1801PKG來
		/// </summary>
		public bool isFrom1801PKG { get; set; }

		/// <summary>
		/// 商品期權名稱
		/// </summary>
		public string ComCName { get; set; }

		/// <summary>
		/// 商品期權代號
		/// </summary>
		public string ComId { get; set; }

		/// <summary>
		/// 商品期權型態
		/// </summary>
		public char ComType { get; set; }

		/// <summary>
		/// 契約類型
		/// </summary>
		public char ContractType { get; set; }

		/// <summary>
		/// 契約價值
		/// </summary>
		public decimal ContractValue { get; set; }

		/// <summary>
		/// 標的代號
		/// </summary>
		public string StockId { get; set; }

		/// <summary>
		/// 履約價格小數點位數
		/// </summary>
		public int StkPriceDecimal { get; set; }

		/// <summary>
		/// 證期稅率
		/// </summary>
		public decimal TaxRate { get; set; }

		/// <summary>
		/// Tick值
		/// </summary>
		public decimal Tick { get; set; }

		/// <summary>
		/// Tick檔位
		/// </summary>
		public byte TickType { get; set; }

	}
}
