namespace VelneNo {
	/// <summary>
	/// 合約資訊
	/// </summary>
	public class PT01802 {
		/// <summary>
		/// Both level arrays start as 20 zeroed entries, as in PI20008. Hot and IsFrom1802PKG
		/// default to false, and PriceDecimal defaults to 0.
		/// </summary>
		public PT01802() { }

		/// <summary>
		/// 是否熱門
		/// </summary>
		public bool Hot { get; set; }

		/// <summary>
		/// 是否從1802PKG來
		/// </summary>
		public bool IsFrom1802PKG { get; set; }

		/// <summary>
		/// 價格小數點位數
		/// </summary>
		public int PriceDecimal { get; set; }

		/// <summary>
		/// 商品期權代號
		/// </summary>
		public string ComId { get; set; }

		/// <summary>
		/// 商品期權型態
		/// </summary>
		public char ComType { get; set; }

		/// <summary>
		/// 跌停價
		/// </summary>
		public decimal FallPrice { get; set; }

		/// <summary>
		/// 漲停價
		/// </summary>
		public decimal RisePrice { get; set; }

		/// <summary>
		/// 履約價格小數點位數
		/// </summary>
		public int StkPriceDecimal { get; set; }

		/// <summary>
		/// 最高委託價列表
		/// </summary>
		public decimal[] UpLimitLevels { get; set; } = new decimal[20];

		/// <summary>
		/// 最低委託價列表
		/// </summary>
		public decimal[] DownLimitLevels { get; set; } = new decimal[20];

	}
}
