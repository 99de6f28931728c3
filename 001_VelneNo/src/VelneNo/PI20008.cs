using System;

namespace VelneNo {
	/// <summary>
	/// 商品漲跌停價格
	/// </summary>
	public class PI20008 {
		/// <summary>
		/// Both level arrays start as 20 zeroed entries, never null unless a setter replaces them,
		/// so unused slots read as 0. Prices here are decimal, while PRODUCT_DETAIL holds the same
		/// kinds of prices as Int32.
		/// </summary>
		public PI20008() { }

		/// <summary>
		/// 跌停價
		/// </summary>
		public Decimal FallLimitPrice { get; set; }

		/// <summary>
		/// 跌停價列表
		/// </summary>
		public Decimal[] FallLimitLevels { get; set; } = new Decimal[20];
		
		/// <summary>
		/// 商品市場
		/// </summary>
		public Char Market { get; set; }
		
		/// <summary>
		/// 小數點位數
		/// </summary>
		public Byte PriceDecimal { get; set; }

		/// <summary>
		/// 商品型態
		/// </summary>
		public Char ProdKind { get; set; }
		
		/// <summary>
		/// 參考價
		/// </summary>
		public Decimal ReferencePrice { get; set; }
		
		/// <summary>
		/// 漲停價
		/// </summary>
		public Decimal RiseLimitPrice { get; set; }

		/// <summary>
		/// 漲停價列表
		/// </summary>
		public Decimal[] RiseLimitLevels { get; set; } = new Decimal[20];

		/// <summary>
		/// 履約價格小數點位數
		/// </summary>
		public Byte StrikePriceDecimal { get; set; }
		
		/// <summary>
		/// 商品期權
		/// </summary>
		public string Symbol { get; set; }
		
		/// <summary>
		/// 商品期權編號
		/// </summary>
		public UInt16 SymbolIdx { get; set; }

		/// <summary>
		/// 商品名稱
		/// </summary>
		public String ProdName { get; set; }
	}
}
