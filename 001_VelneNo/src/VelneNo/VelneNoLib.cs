/*
 * Static helpers that find the executable's folder and turn fixed-point numeric strings into
 * prices, strike text and quantities. The three converters never throw: bad input yields 0 or an
 * empty string, so a caller cannot tell a parse failure from a real zero.
 */
using System;
using System.Reflection;
using System.IO;

namespace VelneNo
{
    public class VelneNoLib
    {
        /// <summary>
        /// 執行檔路徑
        /// </summary>
        /// <returns></returns>
        public static String GetApplicationPath()
        {
            string path = Assembly.GetExecutingAssembly().GetName().CodeBase;
            path = path.Replace("file:///", "");
            path = Path.GetDirectoryName(path);
            return path;
        }

        /// <summary>
        /// 轉換為可計算之價格
        /// </summary>
        /// <param name="source"></param>
        /// <param name="number"></param>
        /// <returns></returns>
        public static decimal StrToDecimal(string source, int number)
        {
            decimal value = 0;
            try
            {
                source = source.Trim();
                // The last number digits become the fraction: "12345" with 2 gives "123.45", that
                // is 123.45. A number longer than the string, or a null source, throws here and
                // returns 0.
                string tmpstring = string.Format("{0}.{1}", source.Substring(0, source.Length - number), source.Substring(source.Length - number, number));
                decimal.TryParse(tmpstring, out value);
            }
            catch (Exception) { }
            return value;
        }

        /// <summary>
        /// 轉換為可用價格格式
        /// </summary>
        /// <param name="strikeprice"></param>
        /// <param name="number"></param>
        /// <returns></returns>
        public static string StrikePriceToStr(string strikeprice, int number)
        {
            try
            {
                if (strikeprice == null)
                    return "";
                else if (string.IsNullOrWhiteSpace(strikeprice))
                    return "";
                else if (strikeprice.Replace("0", "").Trim() == "")
                    return "";

                // Drops the last number digits and reparses to shed leading zeros: "0012500" with
                // 3 gives "0012", then "12".
                string symstring = strikeprice.Trim().Substring(0, strikeprice.Trim().Length - number);

                return Convert.ToInt32(symstring).ToString();
            }
            catch (Exception) { return ""; }
        }

        /// <summary>
        /// 轉換為可用成交量
        /// </summary>
        /// <param name="qty"></param>
        /// <returns></returns>
        public static int StrQtyToInt(string qty)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(qty))
                    return 0;
                else if (qty.Replace("0", "").Trim() == "")
                    return 0;

                // "00150" gives 150; text such as "1.5" throws FormatException and returns 0.
                return Convert.ToInt32(qty);
            }
            catch (Exception)
            {
                return 0;
            }
        }

    }

}
