/*
 * Decodes the binary reply of data type 308 into a header (code, row count, echoed user string)
 * and a list of CoverSum rows. Each row holds account and contract fields, a quantity, a fee, a
 * tax and two profit-and-loss amounts. The constructor reads a 16-byte header and then 121-byte
 * rows with one running offset. It divides the strike by ten and converts the other numbers
 * strictly, so malformed text throws. toLog writes everything as one breakChar-separated line;
 * toBytes is not supported.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using VelneNo;

namespace PriraLia
{
    /*
     * 08.1 查詢部位類別計算保證金、可下量
     * 08.2 查詢當日所引發結算金額情形
     */

    public class CoverSum
    {
        //每筆回應項目
        public string broker_id; //char[4]	分公司
        public string account;// char[7]	帳號
        public string subaccount;// char[7]	子帳號
        public char bs;// char	買賣區分 ：B=買進 S=賣出
        public string com_id;// char[20]	商品代碼 ： f_i 商品類別 1=期貨 2=選擇權
        public char com_type;// char	％欄位
        public char cp;// char	Put Call：0=非選 1=買權 2=賣權
        /// <summary>
        /// Set to the wire integer divided by 10, so "25000" becomes 2500.0.
        /// </summary>
        public decimal strike_price;// double	履約價格 ： 小數 1 位
        public string com_ym;// char[6]	商品到期年月 ： yyyymm
        /// <summary>
        /// Parsed with Convert.ToUInt16, so the 5-byte text must lie in 0..65535 or the constructor
        /// throws.
        /// </summary>
        public ushort qty;// short	部位數量
        public decimal fee;// double	手續費
        public decimal tax;// short	交易稅
        public decimal prt_los;// double	當日沖銷損益
        public decimal osprt_los;// double	未沖銷損益
    }

    public class MB308 : MomBase
    {
        public ushort code { get; set; }     //回應碼：0 表示無資料	
        public ushort rows { get; set; }     //列數：n 為資料列數	
        public string user_def { get; set; }  //使用者自訂字串：12 個字、回傳時需與送出時一致	
       
        /// <summary>
        /// Null when rows is 0; otherwise it holds exactly rows items in wire order.
        /// </summary>
        public List<CoverSum> cover_sums;

        private readonly ushort DT = 308; //複寫MB的 DataType 參數
        public MB308(byte[] src)
        {
            base.dataType = DT;
            base.length = 0;

            // Header: a 2-byte code and a 2-byte rows count in host byte order, then a 12-byte
            // user string, 16 bytes after momBodyStart.
            int index = momBodyStart;
            code = BitConverter.ToUInt16(src, index);
            index += sizeof(ushort);
            rows = BitConverter.ToUInt16(src, index);
            index += sizeof(ushort);
            // Only whitespace is trimmed here, so any null padding in the user string is kept.
            user_def = ASCIIEncoder.GetString(src, index, 12).Trim();
            index += 12;
            if (rows > 0)
            {
                cover_sums = new List<CoverSum>();
                // Each row takes 4+7+7+1+20+1+1+13+6+5+14+14+14+14 = 121 bytes, so src must hold
                // 16 + 121 × rows bytes past momBodyStart.
                for (int i = 0; i < rows; i++)
                {
                    CoverSum item = new CoverSum();
                    item.broker_id = ASCIIEncoder.GetString(src, index, 4).Trim(Convert.ToChar("\0")).Trim(); ;
                    index += 4;
                    item.account = ASCIIEncoder.GetString(src, index, 7).Trim(Convert.ToChar("\0"));
                    index += 7;
                    item.subaccount = ASCIIEncoder.GetString(src, index, 7).Trim(Convert.ToChar("\0")).Trim();
                    index += 7;
                    // Here bs comes before com_id, and the row has no order number or trade date,
                    // so the offsets differ from the MB303 row layout.
                    item.bs = Convert.ToChar(src[index]);
                    index++;
                    item.com_id = ASCIIEncoder.GetString(src, index, 20).Trim(Convert.ToChar("\0")).Trim();
                    index += 20;
                    item.com_type = Convert.ToChar(src[index]);
                    index++;
                    item.cp = Convert.ToChar(src[index]);
                    index++;
                    string i1 = ASCIIEncoder.GetString(src, index, 13).Trim(Convert.ToChar("\0"));
                    index += 13;
                    // Convert.ToDecimal throws FormatException on an empty field, whereas MB303
                    // uses TryParse and falls back to zero.
                    item.strike_price = Convert.ToDecimal(i1.Trim()) / 10;
                    item.com_ym = ASCIIEncoder.GetString(src, index, 6).Trim(Convert.ToChar("\0"));
                    index += 6;
                    string i2 = ASCIIEncoder.GetString(src, index, 5).Trim(Convert.ToChar("\0"));
                    index += 5;
                    item.qty = Convert.ToUInt16(i2);
                    string i3 = ASCIIEncoder.GetString(src, index, 14).Trim(Convert.ToChar("\0"));
                    index += 14;
                    // The four 14-byte money fields are stored unscaled, exactly as parsed.
                    item.fee = Convert.ToDecimal(i3);
                    string i4 = ASCIIEncoder.GetString(src, index, 14).Trim(Convert.ToChar("\0"));
                    index += 14;
                    item.tax = Convert.ToDecimal(i4);
                    string i5 = ASCIIEncoder.GetString(src, index, 14).Trim(Convert.ToChar("\0"));
                    index += 14;
                    item.prt_los = Convert.ToDecimal(i5);
                    string i6 = ASCIIEncoder.GetString(src, index, 14).Trim(Convert.ToChar("\0"));
                    index += 14;
                    item.osprt_los = Convert.ToDecimal(i6);
                    cover_sums.Add(item);
                }
            }
        }

        /// <summary>
        /// The header values come first, then each CoverSum row's fields in parse order, each
        /// followed by breakChar.
        /// </summary>
        public override string toLog()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(dataType); sb.Append(breakChar);
            sb.Append(code); sb.Append(breakChar);
            sb.Append(rows); sb.Append(breakChar);
            sb.Append(user_def); sb.Append(breakChar);

            for (ushort x = 0; x < rows; x++)
            {
                sb.Append(cover_sums[x].broker_id); sb.Append(breakChar);
                sb.Append(cover_sums[x].account); sb.Append(breakChar);
                sb.Append(cover_sums[x].subaccount); sb.Append(breakChar);
                sb.Append(cover_sums[x].bs); sb.Append(breakChar);
                sb.Append(cover_sums[x].com_id); sb.Append(breakChar);
                sb.Append(cover_sums[x].com_type); sb.Append(breakChar);
                sb.Append(cover_sums[x].cp); sb.Append(breakChar);
                sb.Append(cover_sums[x].strike_price); sb.Append(breakChar);
                sb.Append(cover_sums[x].com_ym); sb.Append(breakChar);
                sb.Append(cover_sums[x].qty); sb.Append(breakChar);
                sb.Append(cover_sums[x].fee); sb.Append(breakChar);
                sb.Append(cover_sums[x].tax); sb.Append(breakChar);
                sb.Append(cover_sums[x].prt_los); sb.Append(breakChar);
                sb.Append(cover_sums[x].osprt_los); sb.Append(breakChar);
            }

            return sb.ToString();
        }
        public override string ToString()
        {
            return toLog();
        }

        public override byte[] toBytes()
        {
            throw new NotSupportedException();
        }
    }
}
