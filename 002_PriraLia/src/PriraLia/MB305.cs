/*
 * Decodes the binary reply of data type 305. It holds an account header with four money totals and
 * a row count, followed by that many CoverDetail rows, each with paired _O and _P order numbers,
 * quantities, prices, fees, taxes and flags plus revenue figures. The constructor moves one
 * running offset through a 90-byte header and 289-byte rows, so each field's position depends on
 * all the widths before it. Unlike the TryParse decoding in MB303, numbers here go through
 * Convert.ToDecimal, ToInt32 and ToUInt16, so an empty or malformed numeric field throws and no
 * object is produced. toLog flattens the reply to one breakChar-separated line; toBytes is not
 * supported.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using VelneNo;

namespace PriraLia
{
    /*
     * 05.1	平倉結果
     * 05.2	結算單 (原:帳戶權益)
     * 05.3	部位結算查詢
     * 5.4	期貨保證金明細
     * */


    public class CoverDetail
    {
        //每筆可平倉回應項目
        public string FilledDate_O { get; set; }     //Lenght:8 char  7  F_Date.原始成交日
        public string TradeDate_O { get; set; }      //Lenght:8 char  15  R_Date.原始成交營業日 非開盤時間為 空白
        public string OrderNo_O { get; set; }        //Lenght:6 char  23  Order_No.原始委託書號
        public string MatchSeq_O { get; set; }       //Lenght:10 char  29  M_Seq.原始成交序號
        public string OrderNoSeq_O { get; set; }     //Lenght:3 char  39  O_Seq.原始委託序號
        public string TradeDate_P { get; set; }      //Lenght:8 char  42  R_Date.平倉營業日
        public string OrderNo_P { get; set; }        //Lenght:6 char  50  Order_No.平倉委託書號
        public string MatchSeq_P { get; set; }       //Lenght:10 char  56  M_Seq.平倉成交序號
        public string OrderNoSeq_P { get; set; }     //Lenght:3 char  66  O_Seq.平倉委託序號
        public char AssignFilledOrder { get; set; }//Lenght:1 char  69  Flag.權利金部位重建註記：L 表示重建部位所造成的平倉，S 表示lvar_Flag=’L’重建時，被指派的空單(已合併回報B部位)。被該筆指派的多單以lvar_Flag=’I’(InTheMoeny)回傳。
        public char Offset { get; set; }           //Lenght:1 char  70  C_i.平倉式別：0 表示一般交易、1 表示遠近月額度
        public char BSType_O { get; set; }         //Lenght:1 char  71  B_S_i.原始成交交易別：1停損單，2限價單，3碰觸限價單，4分批進場
        public string Commodity_O { get; set; }     //Lenght:7 char  72  Com_i.原始成交商品代碼
        public string ComYM_O { get; set; }         //Lenght:6 char  79  ComYM_i.原始成交商品內容
        /// <summary>
        /// Kept as text, not a number: the parser reads a 13-byte field for it and stores whatever
        /// string VelneNoLib.StrikePriceToStr returns.
        /// </summary>
        public string StrikePrice_O { get; set; }   //Lenght:6 decimal  85  Price_i.原始成交履約價
        public char CPType_O { get; set; }         //Lenght:1 char  100  C_P_i.原始成交BuyCall SellPut 買賣權
        public string Commodity_P { get; set; }     //Lenght:7 char  101  Com_o.平倉商品代碼
        /// <summary>
        /// Declared int but filled through Convert.ToUInt16, so only values 0..65535 can be
        /// produced; the same holds for OffsetQty_P.
        /// </summary>
        public int OffsetQty_O { get; set; }    //Lenght:5 char  108  Offset_Qty_o.原始成交數量
        public int OffsetQty_P { get; set; }    //Lenght:5 char  113  Offset_Qty_p.平倉數量
        public decimal FilledPrice_O { get; set; }   //Lenght:14 double  118  F_Price_o.原始成交價格
        public decimal FilledPrice_P { get; set; }   //Lenght:14 double  132  F_Price_o.平倉成交價格
        public decimal Revenue { get; set; }         //Lenght:14 double  146  Revenue.平倉損益
        public string CurrencyType { get; set; }       //Lenght:3 char  160  C_Type.貨幣別
        public decimal Fee_O { get; set; }          //Lenght:9 double  163  Fee_o.原始成交手續費
        public decimal Tax_O { get; set; }         //Lenght:9 double  172  Tax_o.原始成交交易稅
        public char Source_O { get; set; }         //Lenght:1 char  181  S_o.原始成交來源：T 表示手動、Y 表示IVR下單、X 表示WEB 下單、U 表示API下單、R 表示權利金本金重建
        public char Source_P { get; set; }         //Lenght:1 char  182  S_p.平倉來源：T 表示手動、Y 表示IVR 下單、X 表示WEB 下單、U 表示API下單、O 表示系統強迫平倉
        public char ComType_O { get; set; }        //Lenght:1 char  183  ComType_o.原始成交商品別：0期貨，1選擇權
        public char ComType_P { get; set; }        //Lenght:1 char  184  ComType_p.平倉商品別：0期貨，1選擇權
        public char ExpireType { get; set; }       //Lenght:1 char  185  Flag：T收到交割通知單
        public decimal NetRevenue { get; set; }     //Lenght:14 double  186  N_Revenue.平倉淨損益
        public decimal Fee_P { get; set; }          //Lenght:9 double  200  Fee_p.平倉手續費
        public decimal Tax_P { get; set; }         //Lenght:9 double  209  Tax_p.平倉交易稅
        public string ComName_O { get; set; }       //Lenght:40 char  218  ComName_o.原始成交商品名稱
        public string ComName_P { get; set; }       //Lenght:40 char  258  ComName_p.平倉商品名稱
    }

    public class MB305 : MomBase
    {
        public ushort Code { get; set; }         //Lenght:2 short  19   保留欄
        public string Branch_code { get; set; }  //Lenght:7 char   21   分公司
        public string Account { get; set; }       //Lenght:7 char       28 帳戶
        public decimal TotalIncome { get; set; } //Lenght:14 double     35 TotalInCome   帳戶餘額
        public decimal RTotalIncome { get; set; } //Lenght:14 double     49 R_TotalInCome   上次結算餘額
        public decimal UTotalIncome { get; set; } //Lenght:14 double     63 U_TotalInCome   未實現餘額
        public decimal YTotalIncome { get; set; } //Lenght:14 double     77 YTotalIncome   賣權總值
        /// <summary>
        /// Unlike the 2-byte binary counts in MB303 and MB308, this count arrives as 6 ASCII digits
        /// and is parsed with Convert.ToInt32.
        /// </summary>
        public int Rows { get; set; }             //Lenght:6 ASCII  91   平倉回應列數
        public string User_def { get; set; }     //Lenght:12 char   97    使用者自訂欄位

        /// <summary>
        /// Null when Rows is zero or negative, since the list is created only inside the Rows &gt;
        /// 0 branch.
        /// </summary>
        public List<CoverDetail> cover_details; //執行可平倉回應內容

        private readonly ushort DT = 305;
        public MB305(byte[] src)
        {
            base.dataType = DT;
            base.length = 0;

            // Header after momBodyStart: 2-byte binary Code, 7-byte branch, 7-byte account, four
            // 14-byte numeric texts, 6-byte row count and 12-byte user string, 2+7+7+56+6+12 = 90
            // bytes.
            int index = momBodyStart;
            Code = BitConverter.ToUInt16(src, index);
            index += sizeof(ushort);
            // Branch_code, Account and User_def get only a whitespace Trim. A null byte is not
            // whitespace, so any null padding stays in these three.
            Branch_code = ASCIIEncoder.GetString(src, index, 7).Trim();
            index += 7;
            Account = ASCIIEncoder.GetString(src, index, 7).Trim(); 
            index += 7;
            // Null padding is removed before conversion. Convert.ToDecimal uses the current
            // culture and throws FormatException on empty text, so a 14-byte field of nulls
            // becomes "" and aborts the constructor.
            string i1 = ASCIIEncoder.GetString(src, index, 14).Trim(Convert.ToChar("\0"));
            index += 14;
            TotalIncome = Convert.ToDecimal(i1);
            string i2 = ASCIIEncoder.GetString(src, index, 14).Trim(Convert.ToChar("\0"));
            index += 14;
            RTotalIncome = Convert.ToDecimal(i2);
            string i3 = ASCIIEncoder.GetString(src, index, 14).Trim(Convert.ToChar("\0"));
            index += 14;
            UTotalIncome = Convert.ToDecimal(i3);
            string i4 = ASCIIEncoder.GetString(src, index, 14).Trim(Convert.ToChar("\0"));
            index += 14;
            YTotalIncome = Convert.ToDecimal(i4);
            string i5 = ASCIIEncoder.GetString(src, index, 6).Trim(Convert.ToChar("\0"));
            index += 6;
            // Surrounding spaces are accepted, so "     3" gives 3 rows; any non-digit content
            // throws FormatException.
            Rows = Convert.ToInt32(i5);
            User_def = ASCIIEncoder.GetString(src, index, 12).Trim();
            index += 12;

            // Each row takes
            // 8+8+6+10+3+8+6+10+3+1+1+1+7+6+13+1+7+5+5+14+14+14+3+9+9+1+1+1+1+1+14+9+9+40+40 = 289
            // bytes, so src needs 90 + 289 × Rows bytes past momBodyStart.
            if (Rows > 0)
            {
                cover_details = new List<CoverDetail>();
                for (int i = 0; i < Rows; i++)
                {
                    CoverDetail item = new CoverDetail();
                    // FilledDate_O, the order numbers and the sequence fields get both the null
                    // and whitespace trims. The trade dates, commodity, currency and name fields
                    // get only the null trim and keep their spaces.
                    item.FilledDate_O = ASCIIEncoder.GetString(src, index, 8).Trim(Convert.ToChar("\0")).Trim(); ;
                    index += 8;
                    item.TradeDate_O = ASCIIEncoder.GetString(src, index, 8).Trim(Convert.ToChar("\0"));
                    index += 8;
                    item.OrderNo_O = ASCIIEncoder.GetString(src, index, 6).Trim(Convert.ToChar("\0")).Trim();
                    index += 6;
                    item.MatchSeq_O = ASCIIEncoder.GetString(src, index, 10).Trim(Convert.ToChar("\0")).Trim();
                    index += 10;
                    item.OrderNoSeq_O = ASCIIEncoder.GetString(src, index, 3).Trim(Convert.ToChar("\0")).Trim();
                    index += 3;
                    item.TradeDate_P = ASCIIEncoder.GetString(src, index, 8).Trim(Convert.ToChar("\0"));
                    index += 8;
                    item.OrderNo_P = ASCIIEncoder.GetString(src, index, 6).Trim(Convert.ToChar("\0")).Trim();
                    index += 6;
                    item.MatchSeq_P = ASCIIEncoder.GetString(src, index, 10).Trim(Convert.ToChar("\0")).Trim();
                    index += 10;
                    item.OrderNoSeq_P = ASCIIEncoder.GetString(src, index, 3).Trim(Convert.ToChar("\0")).Trim();
                    index += 3;
                    // Three consecutive flag bytes are converted byte-for-char, so 0x4C becomes
                    // 'L'.
                    item.AssignFilledOrder = Convert.ToChar(src[index]);
                    index++;
                    item.Offset = Convert.ToChar(src[index]);
                    index++;
                    item.BSType_O = Convert.ToChar(src[index]);
                    index++;
                    item.Commodity_O = ASCIIEncoder.GetString(src, index, 7).Trim(Convert.ToChar("\0"));
                    index += 7;
                    item.ComYM_O = ASCIIEncoder.GetString(src, index, 6).Trim(Convert.ToChar("\0"));
                    index += 6;
                    // The 13-byte strike text is not parsed here. It goes to
                    // VelneNoLib.StrikePriceToStr with the argument 6, and the returned string is
                    // stored.
                    string i6 = ASCIIEncoder.GetString(src, index, 13).Trim(Convert.ToChar("\0"));
                    index += 13;
                    item.StrikePrice_O = VelneNoLib.StrikePriceToStr(i6, 6);
                    // CPType_O comes after the strike field, apart from the earlier group of flag
                    // bytes.
                    item.CPType_O = Convert.ToChar(src[index]);
                    index++;
                    item.Commodity_P = ASCIIEncoder.GetString(src, index, 7).Trim(Convert.ToChar("\0"));
                    index += 7;
                    string i7 = ASCIIEncoder.GetString(src, index, 5).Trim(Convert.ToChar("\0"));
                    index += 5;
                    // Convert.ToUInt16 throws OverflowException above 65535 or below zero, even
                    // though a 5-byte field can hold up to 99999; the result widens into the int
                    // property.
                    item.OffsetQty_O = Convert.ToUInt16(i7);
                    string i8 = ASCIIEncoder.GetString(src, index, 5).Trim(Convert.ToChar("\0"));
                    index += 5; 
                    item.OffsetQty_P = Convert.ToUInt16(i8);
                    // Prices and revenue are stored exactly as parsed, with no decimal scaling,
                    // unlike the divide-by-10 strike handling in MB303 and MB308.
                    string i9 = ASCIIEncoder.GetString(src, index, 14).Trim(Convert.ToChar("\0"));
                    index += 14;
                    item.FilledPrice_O = Convert.ToDecimal(i9);
                    string i10 = ASCIIEncoder.GetString(src, index, 14).Trim(Convert.ToChar("\0"));
                    index += 14;
                    item.FilledPrice_P = Convert.ToDecimal(i10);
                    string i11 = ASCIIEncoder.GetString(src, index, 14).Trim(Convert.ToChar("\0"));
                    index += 14;
                    item.Revenue = Convert.ToDecimal(i11);
                    item.CurrencyType = ASCIIEncoder.GetString(src, index, 3).Trim(Convert.ToChar("\0"));
                    index += 3;
                    string i12 = ASCIIEncoder.GetString(src, index, 9).Trim(Convert.ToChar("\0"));
                    index += 9;
                    item.Fee_O = Convert.ToDecimal(i12);
                    string i13 = ASCIIEncoder.GetString(src, index, 9).Trim(Convert.ToChar("\0"));
                    index += 9;        
                    item.Tax_O = Convert.ToDecimal(i13);
                    // Five consecutive flag bytes: two sources, two commodity types, then
                    // ExpireType.
                    item.Source_O = Convert.ToChar(src[index]);
                    index++;
                    item.Source_P = Convert.ToChar(src[index]);
                    index++;
                    item.ComType_O = Convert.ToChar(src[index]);
                    index++;
                    item.ComType_P = Convert.ToChar(src[index]);
                    index++;
                    item.ExpireType = Convert.ToChar(src[index]);
                    index++;
                    string i14 = ASCIIEncoder.GetString(src, index, 14).Trim(Convert.ToChar("\0"));
                    index += 14;
                    item.NetRevenue = Convert.ToDecimal(i14);
                    string i15 = ASCIIEncoder.GetString(src, index, 9).Trim(Convert.ToChar("\0"));
                    index += 9;
                    item.Fee_P = Convert.ToDecimal(i15);
                    string i16 = ASCIIEncoder.GetString(src, index, 9).Trim(Convert.ToChar("\0"));
                    index += 9;
                    item.Tax_P = Convert.ToDecimal(i16);

                    // Both 40-byte names have only null padding removed, so trailing spaces stay.
                    item.ComName_O = ASCIIEncoder.GetString(src, index, 40).Trim(Convert.ToChar("\0"));
                    index += 40;
                    item.ComName_P = ASCIIEncoder.GetString(src, index, 40).Trim(Convert.ToChar("\0"));
                    index += 40;
                    cover_details.Add(item);
                }
            }
        }

        /// <summary>
        /// The header part logs dataType, Code, Rows and User_def; Branch_code, Account and the
        /// four totals are not included. After that come all 35 CoverDetail values of each row in
        /// parse order, each followed by breakChar.
        /// </summary>
        public override string toLog()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(dataType); sb.Append(breakChar);
            sb.Append(Code); sb.Append(breakChar);
            sb.Append(Rows); sb.Append(breakChar);
            sb.Append(User_def); sb.Append(breakChar);

            // The bound is Rows rather than cover_details.Count. The two agree because the
            // constructor adds exactly Rows items whenever Rows > 0.
            for (ushort x = 0; x < Rows; x++)
            {
                sb.Append(cover_details[x].FilledDate_O); sb.Append(breakChar);
                sb.Append(cover_details[x].TradeDate_O); sb.Append(breakChar);
                sb.Append(cover_details[x].OrderNo_O); sb.Append(breakChar);
                sb.Append(cover_details[x].MatchSeq_O); sb.Append(breakChar);
                sb.Append(cover_details[x].OrderNoSeq_O); sb.Append(breakChar);
                sb.Append(cover_details[x].TradeDate_P); sb.Append(breakChar);
                sb.Append(cover_details[x].OrderNo_P); sb.Append(breakChar);
                sb.Append(cover_details[x].MatchSeq_P); sb.Append(breakChar);
                sb.Append(cover_details[x].OrderNoSeq_P); sb.Append(breakChar);
                sb.Append(cover_details[x].AssignFilledOrder); sb.Append(breakChar);
                sb.Append(cover_details[x].Offset); sb.Append(breakChar);
                sb.Append(cover_details[x].BSType_O); sb.Append(breakChar);
                sb.Append(cover_details[x].Commodity_O); sb.Append(breakChar);
                sb.Append(cover_details[x].ComYM_O); sb.Append(breakChar);
                sb.Append(cover_details[x].StrikePrice_O); sb.Append(breakChar);
                sb.Append(cover_details[x].CPType_O); sb.Append(breakChar);
                sb.Append(cover_details[x].Commodity_P); sb.Append(breakChar);
                sb.Append(cover_details[x].OffsetQty_O); sb.Append(breakChar);
                sb.Append(cover_details[x].OffsetQty_P); sb.Append(breakChar);
                sb.Append(cover_details[x].FilledPrice_O); sb.Append(breakChar);
                sb.Append(cover_details[x].FilledPrice_P); sb.Append(breakChar);
                sb.Append(cover_details[x].Revenue); sb.Append(breakChar);
                sb.Append(cover_details[x].CurrencyType); sb.Append(breakChar);
                sb.Append(cover_details[x].Fee_O); sb.Append(breakChar);
                sb.Append(cover_details[x].Tax_O); sb.Append(breakChar);
                sb.Append(cover_details[x].Source_O); sb.Append(breakChar);
                sb.Append(cover_details[x].Source_P); sb.Append(breakChar);
                sb.Append(cover_details[x].ComType_O); sb.Append(breakChar);
                sb.Append(cover_details[x].ComType_P); sb.Append(breakChar);
                sb.Append(cover_details[x].ExpireType); sb.Append(breakChar);
                sb.Append(cover_details[x].NetRevenue); sb.Append(breakChar);
                sb.Append(cover_details[x].Fee_P); sb.Append(breakChar);
                sb.Append(cover_details[x].Tax_P); sb.Append(breakChar);
                sb.Append(cover_details[x].ComName_O); sb.Append(breakChar);
                sb.Append(cover_details[x].ComName_P); sb.Append(breakChar);
            }

            return sb.ToString();
        }
        public override string ToString()
        {
            return toLog();
        }

        /// <summary>
        /// Throws NotSupportedException because this reply is only decoded, never encoded.
        /// </summary>
        public override byte[] toBytes()
        {
            throw new NotSupportedException();
        }
    }
}
