/*
 * Builds exchange symbol strings for futures spreads, single options and two-leg option
 * combinations from a 3-character product code, integer year-month strings, strikes and C/P or B/S
 * flags. Every builder checks its inputs first and returns a Chinese error message instead of a
 * symbol when a check fails, so callers must tell the two apart. Lookups read the futures and
 * options product tables held in fut_products and opt_products to list products of a kind, search
 * stock-linked kinds, and report price or strike decimal places. Subscription wrappers check
 * SubscribeCount against Qnum before handing topics to the MomClient base class. Two helpers turn
 * numeric status codes into messages and read the four-digit code from a "[Txxxx]" message prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using VelneNo;

namespace PriraLia
{
    /// <summary>
    /// CSAPI交易物件
    /// </summary>
    public partial class TradeAPI : MomClient
    {
        /// <summary>
        /// 產生期貨價差商品名稱
        /// </summary>
        /// <param name="symbol">3碼期貨產品代號</param>
        /// <param name="comym1">2碼接近的交割年月</param>
        /// <param name="comym2">2碼遠月的交割年月</param>
        /// <returns>期貨價差商品名稱, 若失敗則為錯誤訊息</returns>
        public string GenFutSymbol(string symbol, string comym1, string comym2 = "")
        {
            string symname = "";

            // Both year-months are checked before anything else; a non-empty result from checkYM
            // is an error message and is returned to the caller unchanged in place of a symbol.
            symname = checkYM(comym1);
            if (symname != "")
                return symname;

            symname = checkYM(comym2);
            if (symname != "")
                return symname;

            if (symbol.Length != 3)
                return "請輸入3碼商品如 TXF! (" + symbol + ")";

            // Each year-month is parsed as an integer whose last two digits are the month and
            // whose remaining digits are the year, e.g. "202406" gives year 2024 and month 6.
            int ym2Prod1 = Convert.ToInt32(comym1);
            int yearProd1 = ym2Prod1 / 100;
            byte monProd1 = (byte)(ym2Prod1 % 100);
            int ym2Prod2 = Convert.ToInt32(comym2);
            int yearProd2 = ym2Prod2 / 100;
            byte monProd2 = (byte)(ym2Prod2 % 100);

            // A spread needs two different months, so identical values are rejected before any
            // letters are built.
            if (ym2Prod1 == ym2Prod2)
                return "期貨價差商品限用於不同月份! (" + comym1 + "," + comym2 + ")";
            // The earlier month always comes first whatever the argument order. Months become
            // letters by adding 0x40 (1 gives 'A', 12 gives 'L') and years become their last
            // digit, e.g. TXF with 202406 and 202403 gives "TXFC4/F4".
            if (ym2Prod1 > ym2Prod2)
                symname = string.Format("{0}{1}{2}/{3}{4}", symbol, Convert.ToChar(monProd2 + 0x40), yearProd2 % 10, Convert.ToChar(monProd1 + 0x40), yearProd1 % 10);
            else
                symname = string.Format("{0}{1}{2}/{3}{4}", symbol, Convert.ToChar(monProd1 + 0x40), yearProd1 % 10, Convert.ToChar(monProd2 + 0x40), yearProd2 % 10);
            return symname;
        }

        /// <summary>
        /// Checks one option leg in a fixed order: year-month, 3-character product code, strike via
        /// checkStrikePrice, then the C/P flag. Returns an empty string when all pass, otherwise
        /// only the first failure's message.
        /// </summary>
        string checkOption(string symbol, string comym, string stkprc, string cp)
        {
            string symname = "";
            symname = checkYM(comym);
            if (symname != "")
                return symname;
            if (symbol.Length != 3)
                return "請輸入3碼商品如 TXO! (" + symbol + ")";
            symname = checkStrikePrice(stkprc);
            if (symname != "")
                return symname;
            if (cp != "C" && cp != "P")
                return "請輸入 C/P";
            return "";
        }

        /// <summary>
        /// 產期權商品名稱
        /// </summary>
        /// <param name="symbol">3碼選擇權產品代號</param>
        /// <param name="comym">2碼交割年月</param>
        /// <param name="stkprc">5碼履約價格</param>
        /// <param name="cp">Call/Put, 請填C/P</param>
        /// <returns>選擇權商品名稱, 若失敗則為錯誤訊息</returns>
        public string GenOptSymbol(string symbol, string comym, string stkprc, string cp)
        {
            // The name is built only when checkOption returns empty; otherwise its error message
            // becomes the return value.
            string symname = checkOption(symbol, comym, stkprc, cp);
            if (symname == "")
            {
                // Short strikes are padded with leading zeros to five characters, so "9500"
                // becomes "09500"; PadLeft leaves longer strings unchanged.
                stkprc = stkprc.PadLeft(5, '0');
                byte mon;
                int ym = Convert.ToInt32(comym);
                int year = ym / 100;
                mon = (byte)(ym % 100);
                // Puts use month letters M to X (month + 0x4C) and calls use A to L (month +
                // 0x40), e.g. TXO, 202405, 18000 gives call "TXO18000E4" and put "TXO18000Q4".
                if (cp == "P")
                    symname = string.Format("{0}{1}{2}{3}", symbol, stkprc, Convert.ToChar(mon + 0x4c), year % 10);
                else
                    symname = string.Format("{0}{1}{2}{3}", symbol, stkprc, Convert.ToChar(mon + 0x40), year % 10);
            }
            return symname;
        }

        /// <summary>
        /// 產生雙邊選擇權組合商品名稱 (需先訂閱後才可下單)
        /// </summary>
        /// <param name="symbol">3碼選擇權產品代號</param>
        /// <param name="comym">1st 2碼交割年月</param>
        /// <param name="stkprc">1st 5碼履約價格</param>
        /// <param name="cp">1st Call/Put, 請填C/P</param>
        /// <param name="side">1st Buy/Sell, 請填B/S</param>
        /// <param name="comym2">2nd 2碼交割年月</param>
        /// <param name="stkprc2">2nd 5碼履約價格</param>
        /// <param name="cp2">2nd Call/Put, 請填C/P</param>
        /// <param name="side2">2nd Buy/Sell, 請填B/S</param>
        /// <returns>雙邊選擇權組合商品名稱 (第1腳在前, 下單買賣別同第1腳), 若失敗則為錯誤訊息</returns>
        public string GenOptDoubleSymbol(string symbol, string comym, string stkprc, string cp, string side, string comym2, string stkprc2, string cp2, string side2)
        {
            // The second leg is checked only if the first passed, so the message returned always
            // belongs to the first failing leg.
            string symname = checkOption(symbol, comym, stkprc, cp);
            if (symname == "")
                symname = checkOption(symbol, comym2, stkprc2, cp2);
            if (symname != "")
                return symname;
            // Both sides must be exactly "B" or "S"; the sides decide the combination type below
            // but never appear in the built symbol.
            if ((side != "B" && side != "S") || (side2 != "B" && side2 != "S"))
                return "請輸入 B/S";

            // Padding happens before the strike comparisons below, so "9500" and "09500" count as
            // the same strike.
            stkprc = stkprc.PadLeft(5, '0');
            stkprc2 = stkprc2.PadLeft(5, '0');
            // Each leg's month code already carries its own call or put letter range, so a call
            // and a put in the same month get different codes.
            string ym1 = optYMCode(comym, cp);
            string ym2 = optYMCode(comym2, cp2);
            // Two calls or two puts form a spread, which must be one buy and one sell; only the
            // month and strike differences then pick the format.
            if (cp == cp2)
            {
                if (side == side2)
                    return "同買權(賣權)組合限一買一賣! (" + side + "," + side2 + ")";
                // Price spread: same month, different strikes, using only the first leg's month
                // code, e.g. strikes 17000 and 17500 in 202405 calls give "TXO17000/17500E4".
                if (comym == comym2 && stkprc != stkprc2)               // 價格價差
                    return string.Format("{0}{1}/{2}{3}", symbol, stkprc, stkprc2, ym1);
                // Time spread: same strike, different months, e.g. 17000 calls in 202405 and
                // 202406 give "TXO17000E4/F4". Differing in both month and strike falls through to
                // the error.
                if (comym != comym2 && stkprc == stkprc2)               // 時間價差
                    return string.Format("{0}{1}{2}/{3}", symbol, stkprc, ym1, ym2);
                return "價差組合限同月份不同履約價或同履約價不同月份! (" + comym + "," + stkprc + "," + comym2 + "," + stkprc2 + ")";
            }
            // From here the legs are one call and one put, and every such combination needs both
            // legs in the same month.
            if (comym != comym2)
                return "買權賣權組合限用於相同月份! (" + comym + "," + comym2 + ")";
            // Same side on a call and a put: equal strikes make a straddle such as
            // "TXO17000E4:Q4", unequal strikes a strangle such as "TXO17000E4:17500Q4" with the
            // second strike before the second month code.
            if (side == side2)
            {
                if (stkprc == stkprc2)                                  // 跨式
                    return string.Format("{0}{1}{2}:{3}", symbol, stkprc, ym1, ym2);
                return string.Format("{0}{1}{2}:{3}{4}", symbol, stkprc, ym1, stkprc2, ym2);   // 勒式
            }
            // Opposite sides on a call and a put form a conversion or reversal, which needs one
            // shared strike, e.g. "TXO17000E4-Q4".
            if (stkprc != stkprc2)
                return "轉換/逆轉組合限相同履約價! (" + stkprc + "," + stkprc2 + ")";
            return string.Format("{0}{1}{2}-{3}", symbol, stkprc, ym1, ym2);    // 轉換/逆轉
        }

        /// <summary>
        /// 選擇權月份代碼: 買權 A-L, 賣權 M-X, 加年份末碼
        /// </summary>
        private string optYMCode(string comym, string cp)
        {
            // Same month-letter rule as GenOptSymbol: 202411 with "P" gives 11 + 0x4C = 'W' and
            // year digit 4, so "W4"; any cp other than "P" is treated as a call.
            int ym = Convert.ToInt32(comym);
            return string.Format("{0}{1}", Convert.ToChar(ym % 100 + (cp == "P" ? 0x4c : 0x40)), ym / 100 % 10);
        }

        /// <summary>
        /// Looks the kind name up in the futures table first and searches options only when it is
        /// not found there, so a name known to both yields futures products only. Returns null when
        /// neither table knows the kind or the kind has no products.
        /// </summary>
        public List<PT01802> GetProductDetailList(string comidname)
        {
            List<PT01802> list = null;
            int kindIndex = fut_products.FindKind(comidname);
            if (kindIndex >= 0)
            {
                for (int i = 0; i < fut_products.Count; i++)
                {
                    PRODUCT_DETAIL pData = fut_products.ProductDetail(i);
                    if (pData.KindIdx == kindIndex)
                    {
                        // The list is created lazily on the first match, so a known kind with no
                        // matching products still returns null rather than an empty list.
                        if (list == null) list = new List<PT01802>();
                        PT01802 pt1802 = new PT01802();
                        pt1802.ComId = pData.ProdID;
                        pt1802.ComType = 'F';
                        // Raw integer prices become decimals by using DecimalLocate as the decimal
                        // scale, e.g. 1234500 with DecimalLocate 2 becomes 12345.00.
                        pt1802.FallPrice = new decimal(pData.DownLimitPriceMax, 0, 0, false, (byte)pData.DecimalLocate);
                        pt1802.Hot = pData.IsHot;
                        pt1802.IsFrom1802PKG = true;                     
                        pt1802.PriceDecimal = pData.DecimalLocate;
                        pt1802.RisePrice = new decimal(pData.UpLimitPriceMax, 0, 0, false, (byte)pData.DecimalLocate);
                        pt1802.StkPriceDecimal = pData.StrikePriceDecimalLocate;

                        // Limit levels are copied index by index into arrays already held by
                        // pt1802, which must exist and be at least as long as the source arrays or
                        // the assignment throws.
                        for (int di = 0; di < pData.DownLimitLevels.Length; di++)
                        {
                            pt1802.DownLimitLevels[di] = new decimal(pData.DownLimitLevels[di], 0, 0, false, (byte)pData.DecimalLocate);
                        }
                        for (int ui = 0; ui < pData.UpLimitLevels.Length; ui++)
                        {
                            pt1802.UpLimitLevels[ui] = new decimal(pData.UpLimitLevels[ui], 0, 0, false, (byte)pData.DecimalLocate);
                        }

                        list.Add(pt1802);
                    }
                }
                return list;
            }
            else
            {
                // The options branch mirrors the futures branch, differing only in the table read
                // and ComType 'O'.
                kindIndex = opt_products.FindKind(comidname);
                if (kindIndex >= 0)
                {
                    for (int i = 0; i < opt_products.Count; i++)
                    {
                        PRODUCT_DETAIL pData = opt_products.ProductDetail(i);
                        if (pData.KindIdx == kindIndex)
                        {
                            if (list == null) list = new List<PT01802>();
                            PT01802 pt1802 = new PT01802();
                            pt1802.ComId = pData.ProdID;
                            pt1802.ComType = 'O';
                            pt1802.FallPrice = new decimal(pData.DownLimitPriceMax, 0, 0, false, (byte)pData.DecimalLocate);
                            pt1802.Hot = pData.IsHot;
                            pt1802.IsFrom1802PKG = true;                         
                            pt1802.PriceDecimal = pData.DecimalLocate;
                            pt1802.RisePrice = new decimal(pData.UpLimitPriceMax, 0, 0, false, (byte)pData.DecimalLocate);
                            pt1802.StkPriceDecimal = pData.StrikePriceDecimalLocate;

                            for (int di = 0; di < pData.DownLimitLevels.Length; di++)
                            {
                                pt1802.DownLimitLevels[di] = new decimal(pData.DownLimitLevels[di], 0, 0, false, (byte)pData.DecimalLocate);
                            }
                            for (int ui = 0; ui < pData.UpLimitLevels.Length; ui++)
                            {
                                pt1802.UpLimitLevels[ui] = new decimal(pData.UpLimitLevels[ui], 0, 0, false, (byte)pData.DecimalLocate);
                            }

                            list.Add(pt1802);
                        }
                    }
                    return list;
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// 依查詢類別取得股票商品清單
        /// </summary>
        /// <param name="field">查詢類別</param>
        /// <param name="qryStr">查詢字串</param>
        /// <returns>股票商品清單, 若無資料則為NULL</returns>
        public List<PIProList> GetProListByStockKind(STOCK_QUERY_FIELD field, string qryStr)
        {
            // Every case scans only the futures kind table and skips kinds whose industry name,
            // stock id or stock name is empty. A case that finds nothing sets the result to null,
            // while a field value matched by no case returns the empty list.
            List<PIProList> pProList = new List<PIProList>();
            switch (field)
            {
                case STOCK_QUERY_FIELD.NO_ARGUMENT:
                    for (int ia = 0; ia < fut_products.KindCount; ia++)
                    {
                        PRODUCT_KIND_DETAIL pKindDetail = fut_products.ProductKindDetail(ia);

                        if (pKindDetail.industryName.Equals(""))
                            continue;

                        if (pKindDetail.stock_id.Equals(""))
                            continue;

                        if (pKindDetail.stockName.Equals(""))
                            continue;

                        PIProList pProT01801CK = new PIProList();
                        // StockCode is the first two characters of kind_id, so every kind reaching
                        // this point must have a kind_id of at least two characters or Substring
                        // throws.
                        pProT01801CK.StockCode = pKindDetail.kind_id.Substring(0, 2);
                        pProT01801CK.StockKind = pKindDetail.industryName;
                        pProT01801CK.StockNo = pKindDetail.stock_id;
                        pProT01801CK.StockName = pKindDetail.stockName;
                        pProList.Add(pProT01801CK);                       
                    }

                    if (pProList.Count == 0)
                        pProList = null;
                    break;
                case STOCK_QUERY_FIELD.STOCK_CODE:
                    for (int i = 0; i < fut_products.KindCount; i++)
                    {
                        PRODUCT_KIND_DETAIL pKindDetail = fut_products.ProductKindDetail(i);
                        // The query is compared exactly with the two-character code, so it must be
                        // exactly two characters to match anything.
                        if (pKindDetail.kind_id.Substring(0, 2).Equals(qryStr))
                        {
                            if (pKindDetail.industryName.Equals(""))
                                continue;

                            if (pKindDetail.stock_id.Equals(""))
                                continue;

                            if (pKindDetail.stockName.Equals(""))
                                continue;

                            PIProList pProT01801CK = new PIProList();
                            pProT01801CK.StockCode = pKindDetail.kind_id.Substring(0, 2);
                            pProT01801CK.StockKind = pKindDetail.industryName;
                            pProT01801CK.StockNo = pKindDetail.stock_id;
                            pProT01801CK.StockName = pKindDetail.stockName;
                            pProList.Add(pProT01801CK);
                        }
                    }

                    if (pProList.Count == 0)
                        pProList = null;
                    break;
                case STOCK_QUERY_FIELD.INDUSTRY_NAME:
                    for (int i = 0; i < fut_products.KindCount; i++)
                    {
                        PRODUCT_KIND_DETAIL pKindDetail = fut_products.ProductKindDetail(i);
                        // With an empty query, only kinds with an empty industry name match, and
                        // the empty-name check below then skips them, so an empty query returns
                        // null.
                        if (pKindDetail.industryName.Equals(qryStr))
                        {
                            if (pKindDetail.industryName.Equals(""))
                                continue;

                            if (pKindDetail.stock_id.Equals(""))
                                continue;

                            if (pKindDetail.stockName.Equals(""))
                                continue;

                            PIProList pProT01801CK = new PIProList();
                            pProT01801CK.StockCode = pKindDetail.kind_id.Substring(0, 2);
                            pProT01801CK.StockKind = pKindDetail.industryName;
                            pProT01801CK.StockNo = pKindDetail.stock_id;
                            pProT01801CK.StockName = pKindDetail.stockName;
                            pProList.Add(pProT01801CK);
                        }
                    }

                    if (pProList.Count == 0)
                        pProList = null;
                    break;
                case STOCK_QUERY_FIELD.STOCK_NAME:
                    for (int i = 0; i < fut_products.KindCount; i++)
                    {
                        PRODUCT_KIND_DETAIL pKindDetail = fut_products.ProductKindDetail(i);
                        // Contains would match every name for an empty query, so the length test
                        // makes an empty query return null instead of every kind.
                        if (qryStr.Length > 0 && pKindDetail.stockName.Contains(qryStr))
                        {
                            if (pKindDetail.industryName.Equals(""))
                                continue;

                            if (pKindDetail.stock_id.Equals(""))
                                continue;

                            if (pKindDetail.stockName.Equals(""))
                                continue;

                            PIProList pProT01801CK = new PIProList();
                            pProT01801CK.StockCode = pKindDetail.kind_id.Substring(0, 2);
                            pProT01801CK.StockKind = pKindDetail.industryName;
                            pProT01801CK.StockNo = pKindDetail.stock_id;
                            pProT01801CK.StockName = pKindDetail.stockName;
                            pProList.Add(pProT01801CK);
                        }
                    }

                    if (pProList.Count == 0)
                        pProList = null;
                    break;
                case STOCK_QUERY_FIELD.STOCK_NUMBER:
                    for (int i = 0; i < fut_products.KindCount; i++)
                    {
                        PRODUCT_KIND_DETAIL pKindDetail = fut_products.ProductKindDetail(i);
                        // An empty query matches only kinds with an empty stock_id, which are
                        // skipped just below, so it returns null.
                        if (pKindDetail.stock_id.Equals(qryStr))
                        {
                            if (pKindDetail.industryName.Equals(""))
                                continue;

                            if (pKindDetail.stock_id.Equals(""))
                                continue;

                            if (pKindDetail.stockName.Equals(""))
                                continue;

                            PIProList pProT01801CK = new PIProList();
                            pProT01801CK.StockCode = pKindDetail.kind_id.Substring(0, 2);
                            pProT01801CK.StockKind = pKindDetail.industryName;
                            pProT01801CK.StockNo = pKindDetail.stock_id;
                            pProT01801CK.StockName = pKindDetail.stockName;
                            pProList.Add(pProT01801CK);
                        }
                    }

                    if (pProList.Count == 0)
                        pProList = null;
                    break;
            }
            return pProList;
        }

        /// <summary>
        /// Strips an optional "TW." prefix, then returns the strike decimal places from the futures
        /// table, or from the options table if futures lacks the code, or -1 if neither has it. The
        /// symbol needs at least three characters, since IndexOf is given a count of 3.
        /// </summary>
        public int GetStrikePriceDecimal(string symbol)
        {
            string sym = "";

            if (symbol.IndexOf("TW.", 0, 3) == 0)
                sym = symbol.Substring(3);
            else
                sym = symbol;

            // Options are searched only when the futures table is non-empty, so with no futures
            // loaded the result is -1 even for a listed option.
            if (fut_products.Count > 0)
            {
                PRODUCT_DETAIL pData1 = fut_products.ProductDetail(sym);

                if (pData1 == null)
                {
                    PRODUCT_DETAIL pData2 = opt_products.ProductDetail(sym);
                    if (pData2 != null)
                        return (byte)(pData2.StrikePriceDecimalLocate);
                }
                else
                {
                    return (byte)(pData1.StrikePriceDecimalLocate);
                }
            }

            return -1;
        }

        /// <summary>
        /// Same lookup path as GetStrikePriceDecimal, returning DecimalLocate, the price decimal
        /// places, instead of the strike decimal places; -1 means not found.
        /// </summary>
        public int GetPriceDecimal(string symbol)
        {
            string sym = "";

            if (symbol.IndexOf("TW.", 0, 3) == 0)
                sym = symbol.Substring(3);
            else
                sym = symbol;

            // As above, an empty futures table skips the options lookup and yields -1.
            if (fut_products.Count > 0)
            {
                PRODUCT_DETAIL pData = fut_products.ProductDetail(sym);

                if (pData == null)
                {
                    PRODUCT_DETAIL pData2 = opt_products.ProductDetail(sym);
                    if (pData2 != null)
                        return (byte)(pData2.DecimalLocate);
                }
                else
                {
                    return (byte)(pData.DecimalLocate);
                }
            }

            return -1;
        }

        /// <summary>
        /// 依指定索引取得商品詳細資料
        /// </summary>
        /// <param name="idx">商品索引</param>
        /// <returns>商品細項, 若無資料則為NULL</returns>
        public PRODUCT_DETAIL ProductDetail(MARKET mkt, int idx)
        {
            PRODUCT_DETAIL pData = null;

            // Only FUT and OPT are served; STK, PSK and PFT return null without any message. An
            // empty table logs and shows a dialog through LogAndPrompt before returning null.
            switch (mkt)
            {
                case MARKET.STK:
                    break;
                case MARKET.FUT:
                    if (fut_products.Count <= 0)
                    {
                        LogAndPrompt("[T2002]無期貨商品資料!!", MESSAGE_TYPE.NORMAL_DLG);
                        pData = null;
                    }
                    else
                        pData = fut_products.ProductDetail(idx);
                    break;
                case MARKET.OPT:
                    if (opt_products.Count <= 0)
                    {
                        LogAndPrompt("[T2003]無選擇權商品資料!!", MESSAGE_TYPE.NORMAL_DLG);
                        pData = null;
                    }
                    else
                        pData = opt_products.ProductDetail(idx);
                    break;
                case MARKET.PSK:
                    break;
                case MARKET.PFT:
                    break;
            }

            return pData;
        }

        /// <summary>
        /// 依指定商品代碼取得商品詳細資料
        /// </summary>
        /// <param name="prodId">商品代碼</param>
        /// <returns>商品細項, 若無資料則為NULL</returns>
        public PRODUCT_DETAIL ProductDetail(MARKET mkt, string prodId)
        {
            PRODUCT_DETAIL pData = null;

            // Same market dispatch as the index overload above, but the product is found by its
            // code instead of its position.
            switch (mkt)
            {
                case MARKET.STK:
                    break;
                case MARKET.FUT:
                    if (fut_products.Count <= 0)
                    {
                        LogAndPrompt("[T2002]無期貨商品資料!!", MESSAGE_TYPE.NORMAL_DLG);
                        pData = null;
                    }
                    else
                        pData = fut_products.ProductDetail(prodId);
                    break;
                case MARKET.OPT:
                    if (opt_products.Count <= 0)
                    {
                        LogAndPrompt("[T2003]無選擇權商品資料!!", MESSAGE_TYPE.NORMAL_DLG);
                        pData = null;
                    }
                    else
                        pData = opt_products.ProductDetail(prodId);
                    break;
                case MARKET.PSK:
                    break;
                case MARKET.PFT:
                    break;
            }

            return pData;
        }

        //取消訂閱
        public new int Unsubscribe(string topic)
        {
            // Declared with new, so it hides the base method rather than overriding it; it only
            // forwards the topic and returns the base result.
            return base.Unsubscribe(topic);
        }

        /// <summary>
        /// 訂閱帳號異動回報
        /// </summary>
        /// <param name="topic">帳號異動訂閱主題</param>
        /// <returns>訂閱狀態; 0:成功, -1:網路不通或登入失敗, -3:訂閱數量超過255組</returns>
        public int SubAccount(string topic)
        {
            // Account topics go through the same quote path, so they count against the same Qnum
            // limit as quote subscriptions.
            return SubQuote(topic);
        }

        /// <summary>
        /// 訂閱行情
        /// </summary>
        /// <param name="topic">商品訂閱主題, 格式: "[交易所代號].[商品代碼]"; 若為序列商品, 最後必須再加上"M"則為序列商品</param>
        /// <returns>訂閱狀態; 0:成功, -1:網路不通或登入失敗, -3:訂閱數量超過255組</returns>
        private int SubQuote(string topic)
        {
            // Capacity is checked before subscribing; once SubscribeCount reaches Qnum, -3 is
            // returned and nothing is logged or sent.
            if (SubscribeCount >= Qnum)
            {
                return (-3);
            }

            Log("SubQuote:[" + topic + "]");
            return (base.Subscribe(topic, true));
        }

        /// <summary>
        /// 訂閱多組行情
        /// </summary>
        /// <param name="ts">待訂閱商品代碼; 若為多檔訂閱, 則每個代碼中間必須以"|"隔開;
        /// 若為序列商品結尾必須再加上"M"則為序列商品; 若為股票結尾必須再加上"S"則為股票商品</param>
        /// <returns>訂閱狀態; 0:成功, -1:網路不通或登入失敗, -2:無帳戶登入資料無權訂閱, -3:訂閱數量超過255組</returns>
        private int SubQuotes(string ts)
        {
            int status = 0;

            // A caller with neither a futures nor a stock account gets -2 before any topic is
            // touched.
            if ((!_hasFutureAccount) && (!_hasStockAccount))
            {
                return (-2);
            }

            // Each topic is checked against Qnum just before its own subscription, so a list can
            // be partly subscribed when -3 or a failure status stops the loop; earlier
            // subscriptions in the list stay in place.
            string[] tss = ts.Split('|');
            for (int i = 0; i < tss.Count(); i++)
            {
                if ((SubscribeCount) >= Qnum)
                {
                    return (-3);
                }

                status = base.Subscribe(tss[i], true);
                // The first non-zero status from the base ends the loop and is returned, so
                // remaining topics are not attempted.
                if (status != 0)
                {
                    break;
                }
            }

            return (status);
        }

        /// <summary>
        /// 依訂閱編號取得指定訂閱項目
        /// </summary>
        /// <param name="idx">項目編號; 由0開始, 若超過範圍則為空白</param>
        /// <returns>訂閱項目</returns>
        public string GetSubscribeItem(int idx)
        {
            // The index is bounded by SubscribeCount and counts through _channels in its
            // enumeration order, returning the Value of that entry; out-of-range indexes return an
            // empty string.
            if ((idx >= 0) && (idx < SubscribeCount))
            {
                return _channels.ElementAt(idx).Value;
            }
            else
                return "";
        }

        /// <summary>
        /// 依錯誤代碼回傳錯誤訊息
        /// 
        /// 訊息格式為: [Txxx]訊息
        /// </summary>
        /// <param name="codeNo">錯誤代碼, 0代表成功, 負值代表用戶端的訊息</param>
        /// <returns>錯誤訊息</returns>
        public string GetAPIAlertMsg(int codeNo)
        {
            // Maps the codes 0 to -4 used by the subscription methods to "[T900x]" messages; any
            // other value, positive or negative, returns an empty string.
            switch (codeNo)
            {
                case 0:
                    return ("[T9000]作業成功!");
                case -1:
                    return ("[T9001]網路已斷線或結束");
                case -2:
                    return ("[T9002]尚未登入或無帳戶資料您無權訂閱行情資訊!");
                case -3:
                    return ("[T9003]訂閱數量超出範圍!");
                case -4:
                    return ("[T9004]訂閱Topic長度過長(16)!");
                default:
                    return ("");
            }
        }


        /// <summary>
        /// 取得API回傳訊息內的錯誤代碼
        /// </summary>
        /// <param name="mStr">F訊息</param>
        /// <returns>訊息的錯誤代碼; 若沒有則為0</returns>
        public int GetMessageCode(ref string mStr)
        {
            // Reads the four digits at positions 2 to 5 of a message shaped like "[T1105]...".
            // Failures return negative values: -1 for null, -2 for fewer than 7 characters, -3 for
            // a non-digit, -9 for an exception. The ref string is read but not changed.
            try
            {
                int errorCode = 0;

                //有課能mStr=null的情況發生
                if (mStr == null)
                    return (-1);

                //長度不夠, 沒有代碼存在, 回傳錯誤
                if (mStr.Length < 7)
                {
                    return (-2);
                }

                //逐位數分析, 出現非數字離開迴圈
                //[T1105]有訊息代碼: T, 1, 1, 0, 5
                for (int i = 2; i < 6; i++)
                {
                    // Masking with 0x0F turns an ASCII digit into its value ('5' is 0x35, giving
                    // 5), so "[T1105]" builds 1, 11, 110, then 1105.
                    if (Char.IsDigit(mStr[i]))
                        errorCode = errorCode * 10 + (mStr[i] & 0x0F);
                    else
                        return (-3);            //數字出錯
                }
                return (errorCode);
            }
            catch
            {
                // Any exception is turned into -9 instead of reaching the caller.
                return (-9);                //系統錯誤?
            }
        }
    }                                           //class TradeAPI
}
