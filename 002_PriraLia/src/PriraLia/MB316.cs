/*
 * Decodes a received extended position-summary message into header fields and a list of
 * PositionSumEx records, builds a display symbol for each record, and renders everything as a
 * pipe-separated log line. PositionSumEx holds one record: account identifiers, two legs of
 * contract data and a combination type. The constructor reads records back to back at a fixed 216
 * bytes each. It calls ConvertToSymbol on every record before adding it, so Com_id in the list
 * already holds the composed symbol rather than the raw field. toLog indexes the list by Rows,
 * relying on the constructor having added one record per row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VelneNo;

namespace PriraLia
{
    /// <summary>
    /// Properties suffixed 1 and 2 describe the two legs of one position. Leg 2's quantity and
    /// decimal fields may be blank in the message, in which case the parser stores 0 for them.
    /// </summary>
    public class PositionSumEx
    {
        /// <summary>
        /// 营业部代号
        /// </summary>
        public String Branch { get; set; }
        /// <summary>
        /// 分公司代号
        /// </summary>
        public String Account { get; set; }
        /// <summary>
        /// 客户类别
        /// </summary>
        public String CustGroup { get; set; }
        /// <summary>
        /// 交易员代码
        /// </summary>
        public String TraderNo { get; set; }
        /// <summary>
        /// 合约
        /// </summary>
        public String Com_id { get; set; }
        /// <summary>
        /// 合约1
        /// </summary>
        public String Com_id1 { get; set; }
        /// <summary>
        /// 买卖别1 = c;//1是买，2是卖
        /// </summary>
        public Char BS1 { get; set; }
        /// <summary>
        /// 合约类型1，1 :是普通期货期权(Future)
        /// 2: 是普通Spread (Spread)
        /// 3: 是任意Spread (Any Spread)
        /// </summary>
        public Char Com_type1 { get; set; }
        /// <summary>
        /// c:List，为Call或Put的listing code，为期货时为空白
        /// </summary>
        public Char CP1 { get; set; }
        /// <summary>
        /// 买权/卖权价
        /// </summary>
        public String StrikePrice1 { get; set; }
        /// <summary>
        /// 合约年月
        /// </summary>
        public String ComYM1 { get; set; }
        /// <summary>
        /// 委托股数
        /// </summary>
        public int Qty1 { get; set; }
        /// <summary>
        /// 币别
        /// </summary>
        public String Currency1 { get; set; }
        /// <summary>
        /// 成交价
        /// </summary>
        public decimal DealPrice1 { get; set; }
        /// <summary>
        /// 参考利润损失
        /// </summary>
        public decimal PRTLOS1 { get; set; }
        /// <summary>
        /// 开仓成本
        /// </summary>
        public decimal Mprice1 { get; set; }
        /// <summary>
        /// 合约2
        /// </summary>
        public String Com_id2 { get; set; }
        /// <summary>
        /// 买卖别2 = c;//1是买，2是卖
        /// </summary>
        public Char BS2 { get; set; }
        /// <summary>
        /// 合约类型2，1 :是普通期货期权(Future)
        /// 2: 是普通Spread (Spread)
        /// 3: 是任意Spread (Any Spread)
        /// </summary>
        public Char Com_type2 { get; set; }
        /// <summary>
        /// c:List，为Call或Put的listing code，为期货时为空白
        /// </summary>
        public Char CP2 { get; set; }
        /// <summary>
        /// 买权/卖权价
        /// </summary>
        public String StrikePrice2 { get; set; }
        /// <summary>
        /// 合约年月
        /// </summary>
        public String ComYM2 { get; set; }
        /// <summary>
        /// 委托股数
        /// </summary>
        public int Qty2 { get; set; }
        /// <summary>
        /// 币别
        /// </summary>
        public String Currency2 { get; set; }
        /// <summary>
        /// 成交价
        /// </summary>
        public decimal DealPrice2 { get; set; }
        /// <summary>
        /// 参考利润损失
        /// </summary>
        public decimal PRTLOS2 { get; set; }
        /// <summary>
        /// 开仓成本
        /// </summary>
        public decimal Mprice2 { get; set; }
        /// <summary>
        /// 部位价差交易类型
        /// </summary>
        public Char CombineType { get; set; }
        /// <summary>
        /// 保留使用
        /// </summary>
        public String Temp { get; set; }
    }
    /// <summary>
    /// This message is only parsed and logged, with type POSITION_SUM_EX_R. Its 20-byte header
    /// matches MB314's, but every record here has the same fixed length.
    /// </summary>
    public class MB316 : MomBase
    {
        private readonly ushort DT = (ushort)MsgDataType.POSITION_SUM_EX_R;
        /// <summary>
        /// 别机代码，0：所有
        /// </summary>
        public ushort Code { get; set; }
        /// <summary>
        /// 本次取到的 回报明细条数
        /// </summary>
        public ushort Rows { get; set; }
        /// <summary>
        /// 群组合约指定<costom_id>，<branch_code>，<acc>，//<cust_grp>，<TraderNo>期货强平总记录条数
        /// </summary>
        public ushort Total_cnt { get; set; }
        /// <summary>
        /// 该条数据内的记录序号
        /// </summary>
        public ushort Now_cnt { get; set; }
        /// <summary>
        /// 用户自定义区，原值返回
        /// </summary>
        public string User_def { get; set; }
        public List<PositionSumEx> position_sums;
        /// <summary>
        /// After the 20-byte header at momBodyStart, record i starts at momBodyStart + 20 + 216 ×
        /// i. For example, the third record (i = 2) starts 452 bytes past momBodyStart.
        /// </summary>
        public MB316(byte[] src)
        {
            dataType = DT;
            length = 0;
            int offset = momBodyStart;
            //内层解取
            Code = BitConverter.ToUInt16(src, offset);
            offset += 2;
            Rows = BitConverter.ToUInt16(src, offset);
            offset += 2;
            Total_cnt = BitConverter.ToUInt16(src, offset);
            offset += 2;
            Now_cnt = BitConverter.ToUInt16(src, offset);
            offset += 2;
            User_def = ASCIIEncoder.GetString(src, offset, 12).Trim();
            offset += 12;
            // When Rows is 0, position_sums stays null rather than empty, so callers must check
            // for null before enumerating it.
            if (Rows > 0)
            {
                position_sums = new List<PositionSumEx>();
                for (int i = 0; i < Rows; i++)
                {
                    PositionSumEx position_sum = new PositionSumEx();

                    // Record layout: 30 bytes of identifiers, 78 bytes for each of the two legs, 1
                    // combination-type byte and 29 bytes of Temp, giving 30 + 78 + 78 + 1 + 29 =
                    // 216.
                    position_sum.Branch = ASCIIEncoder.GetString(src, offset, 7).Trim(new char[] { '\0' }).Trim();
                    offset += 7;
                    // Account and TraderNo strip only NULs and keep any space padding; Branch,
                    // CustGroup and the contract ids also drop whitespace.
                    position_sum.Account = ASCIIEncoder.GetString(src, offset, 7).Trim(new char[] { '\0' });
                    offset += 7;
                    position_sum.CustGroup = ASCIIEncoder.GetString(src, offset, 3).Trim(new char[] { '\0' }).Trim();
                    offset += 3;
                    position_sum.TraderNo = ASCIIEncoder.GetString(src, offset, 6).Trim(new char[] { '\0' });
                    offset += 6;
                    position_sum.Com_id = ASCIIEncoder.GetString(src, offset, 7).Trim(new char[] { '\0' }).Trim();
                    offset += 7;
                    position_sum.Com_id1 = ASCIIEncoder.GetString(src, offset, 7).Trim(new char[] { '\0' }).Trim();
                    offset += 7;
                    // BS, Com_type and CP are single raw bytes cast to char with no trimming, so a
                    // blank field arrives as a space or NUL character.
                    position_sum.BS1 = (char)src[offset];
                    offset += 1;
                    position_sum.Com_type1 = (char)src[offset];
                    offset += 1;
                    position_sum.CP1 = (char)src[offset];
                    offset += 1;
                    string strStrikePrice1 = ASCIIEncoder.GetString(src, offset, 13).Trim(new char[] { '\0' });
                    offset += 13;
                    position_sum.StrikePrice1 = VelneNoLib.StrikePriceToStr(strStrikePrice1, 6);
                    position_sum.ComYM1 = ASCIIEncoder.GetString(src, offset, 6).Trim(new char[] { '\0' });
                    offset += 6;
                    String strQty1 = ASCIIEncoder.GetString(src, offset, 5).Trim(new char[] { '\0' });
                    offset += 5;
                    // Unlike Qty2, Qty1 goes straight to Convert.ToInt32, which tolerates
                    // surrounding spaces but throws FormatException if the field is blank,
                    // aborting the whole message.
                    position_sum.Qty1 = Convert.ToInt32(strQty1);
                    position_sum.Currency1 = ASCIIEncoder.GetString(src, offset, 3).Trim(new char[] { '\0' });
                    offset += 3;
                    string strDealPrice1 = ASCIIEncoder.GetString(src, offset, 14).Trim(new char[] { '\0' });
                    offset += 14;
                    position_sum.DealPrice1 = VelneNoLib.StrToDecimal(strDealPrice1, 6);
                    string strPRTLOS1 = ASCIIEncoder.GetString(src, offset, 14).Trim(new char[] { '\0' });
                    offset += 14;
                    position_sum.PRTLOS1 = VelneNoLib.StrToDecimal(strPRTLOS1, 2);
                    // Mprice1 is 13 characters wide, one less than the deal price field. A blank
                    // value becomes 0 instead of being passed to StrToDecimal.
                    String strMprice1 = ASCIIEncoder.GetString(src, offset, 13).Trim(new char[] { '\0' });
                    offset += 13;
                    if (strMprice1.Trim().Equals(""))
                        position_sum.Mprice1 = decimal.Zero;
                    else
                        position_sum.Mprice1 = VelneNoLib.StrToDecimal(strMprice1, 6);

                    // Leg 2 repeats leg 1's 78-byte layout field for field, starting with its own
                    // 7-byte contract id.
                    position_sum.Com_id2 = ASCIIEncoder.GetString(src, offset, 7).Trim(new char[] { '\0' }).Trim();
                    offset += 7;
                    position_sum.BS2 = (char)src[offset];
                    offset += 1;
                    position_sum.Com_type2 = (char)src[offset];
                    offset += 1;
                    position_sum.CP2 = (char)src[offset];
                    offset += 1;
                    // A blank leg-2 strike is still passed to StrikePriceToStr; ConvertToSymbol
                    // later compares the result with StrikePrice1 as a string.
                    string strStrikePrice2 = ASCIIEncoder.GetString(src, offset, 13).Trim(new char[] { '\0' });
                    offset += 13;
                    position_sum.StrikePrice2 = VelneNoLib.StrikePriceToStr(strStrikePrice2, 6);
                    position_sum.ComYM2 = ASCIIEncoder.GetString(src, offset, 6).Trim(new char[] { '\0' });
                    offset += 6;
                    String strQty2 = ASCIIEncoder.GetString(src, offset, 5).Trim(new char[] { '\0' });
                    offset += 5;
                    // Every numeric leg-2 field is checked for blank text first and set to 0 in
                    // that case, so a record without a second leg does not feed empty text to the
                    // converters.
                    if (strQty2.Trim().Equals(""))
                        position_sum.Qty2 = 0;
                    else
                        position_sum.Qty2 = Convert.ToInt32(strQty2);
                    position_sum.Currency2 = ASCIIEncoder.GetString(src, offset, 3).Trim(new char[] { '\0' });
                    offset += 3;
                    string strDealPrice2 = ASCIIEncoder.GetString(src, offset, 14).Trim(new char[] { '\0' });
                    offset += 14;
                    if (strDealPrice2.Trim().Equals(""))
                        position_sum.DealPrice2 = decimal.Zero;
                    else
                        position_sum.DealPrice2 = VelneNoLib.StrToDecimal(strDealPrice2, 6);
                    String strPRTLOS2 = ASCIIEncoder.GetString(src, offset, 14).Trim(new char[] { '\0' });
                    offset += 14;
                    if (strPRTLOS2.Trim().Equals(""))
                        position_sum.PRTLOS2 = decimal.Zero;
                    else
                        position_sum.PRTLOS2 = VelneNoLib.StrToDecimal(strPRTLOS2, 2);
                    String strMprice2 = ASCIIEncoder.GetString(src, offset, 13).Trim(new char[] { '\0' });
                    offset += 13;
                    if (strMprice2.Trim().Equals(""))
                        position_sum.Mprice2 = decimal.Zero;
                    else
                        position_sum.Mprice2 = VelneNoLib.StrToDecimal(strMprice2, 6);
                    // CombineType selects how ConvertToSymbol joins the two legs; only '1', '2'
                    // and '3' change Com_id.
                    position_sum.CombineType = (char)src[offset];
                    offset += 1;
                    // Temp closes the record at 29 bytes, leaving offset at the next record's
                    // start.
                    position_sum.Temp = ASCIIEncoder.GetString(src, offset, 29).Trim(new char[] { '\0' });
                    offset += 29;
                    // Must run after both legs are read, because the symbol uses ComYM1, ComYM2,
                    // CP1, CP2 and both strike prices. It overwrites Com_id in place, so the raw
                    // 7-byte id is no longer kept.
                    ConvertToSymbol(position_sum);
                    position_sums.Add(position_sum);
                }
            }
        }
        /// <summary>
        /// Builds the display symbol from Com_id, the strike price or prices, and for each leg a
        /// month letter plus the character at index 3 of that leg's ComYM. Example: Com_id XYZ,
        /// both strikes 100, CP1 'C' with ComYM1 202403, CP2 'P' with ComYM2 202406, CombineType
        /// '1'. Then exp1 = A_L[2] = 'C', wk1 = "4", exp2 = M_X[5] = 'R', giving XYZ100C4/R4.
        /// </summary>
        private void ConvertToSymbol(PositionSumEx positionSum)
        {
            Char[] A_L = { 'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J', 'K', 'L' };
            Char[] M_X = { 'M', 'N', 'O', 'P', 'Q', 'R', 'S', 'T', 'U', 'V', 'W', 'X' };
            String showcom_id = positionSum.Com_id;
            // Leg 1 is decoded for every record, whatever its CombineType. ComYM1 must therefore
            // have at least 6 characters, with a month 01–12 at index 4; otherwise Substring or
            // the array index throws.
            String month1 = positionSum.ComYM1.Substring(4, 2);
            // CP 'C' picks from A–L and any other character picks from M–X. Month 1 maps to index
            // 0, so month 12 gives 'L' or 'X'.
            String exp1 = positionSum.CP1 == 'C' ? A_L[Convert.ToInt32(month1) - 1].ToString() : M_X[Convert.ToInt32(month1) - 1].ToString(); ;
            String wk1 = positionSum.ComYM1.Substring(3, 1);
            switch (positionSum.CombineType)
            {
                // Type '1' joins with '/'. Equal strikes give one strike and both legs' codes;
                // different strikes give both strikes and only leg 1's code, for example
                // XYZ100/110C4.
                case '1':
                    if (positionSum.StrikePrice1 == positionSum.StrikePrice2)
                    {
                        String month2 = positionSum.ComYM2.Substring(4, 2);
                        String exp2 = positionSum.CP2 == 'C' ? A_L[Convert.ToInt32(month2) - 1].ToString() : M_X[Convert.ToInt32(month2) - 1].ToString(); ;
                        String wk2 = positionSum.ComYM2.Substring(3, 1);
                        showcom_id = showcom_id + positionSum.StrikePrice1 + exp1 + wk1
                        + "/" + exp2 + wk2;
                    }
                    else
                    {
                        showcom_id = showcom_id + positionSum.StrikePrice1 + "/" + positionSum.StrikePrice2 + exp1 + wk1;
                    }

                    break;
                // Type '2' joins with ':' and repeats leg 2's strike only when it differs, for
                // example XYZ100C4:110R4 instead of XYZ100C4:R4.
                case '2':
                    String month3 = positionSum.ComYM2.Substring(4, 2);
                    String exp3 = positionSum.CP2 == 'C' ? A_L[Convert.ToInt32(month3) - 1].ToString() : M_X[Convert.ToInt32(month3) - 1].ToString(); ;
                    String wk3 = positionSum.ComYM2.Substring(3, 1);
                    if (positionSum.StrikePrice1 == positionSum.StrikePrice2)
                    {
                        showcom_id = showcom_id + positionSum.StrikePrice1 + exp1 + wk1 + ":" + exp3 + wk3;
                    }
                    else
                    {
                        showcom_id = showcom_id + positionSum.StrikePrice1 + exp1 + wk1 + ":" + positionSum.StrikePrice2 + exp3 + wk3;
                    }
                    break;
                // Type '3' joins with '-' and always shows only StrikePrice1, for example
                // XYZ100C4-R4.
                case '3':
                    String month4 = positionSum.ComYM2.Substring(4, 2);
                    String exp4 = positionSum.CP2 == 'C' ? A_L[Convert.ToInt32(month4) - 1].ToString() : M_X[Convert.ToInt32(month4) - 1].ToString(); ;
                    String wk4 = positionSum.ComYM2.Substring(3, 1);
                    showcom_id = showcom_id + positionSum.StrikePrice1 + exp1 + wk1 + "-" + exp4 + wk4;
                    break;
            }

            // For any other CombineType no case matches, and Com_id is reassigned its own value
            // unchanged.
            positionSum.Com_id = showcom_id;
        }
        /// <summary>
        /// Writes dataType, Code, Rows and User_def, then all 29 PositionSumEx fields of each
        /// record in declaration order, each followed by '|'. Com_id here is the composed symbol,
        /// not the raw field.
        /// </summary>
        public override string toLog()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(dataType).Append('|').Append(Code).Append('|').Append(Rows).Append('|').Append(User_def).Append('|');
            // Relies on the constructor having added exactly Rows records. With Rows 0 the loop
            // body never runs, so the null list is not read.
            for (ushort i = 0; i < Rows; i++)
            {
                sb.Append(position_sums[i].Branch).Append('|').Append(position_sums[i].Account).Append('|').
                    Append(position_sums[i].CustGroup).Append('|').Append(position_sums[i].TraderNo).Append('|').
                    Append(position_sums[i].Com_id).Append('|').Append(position_sums[i].Com_id1).Append('|').
                    Append(position_sums[i].BS1).Append('|').Append(position_sums[i].Com_type1).Append('|').
                    Append(position_sums[i].CP1).Append('|').Append(position_sums[i].StrikePrice1).Append('|').
                    Append(position_sums[i].ComYM1).Append('|').Append(position_sums[i].Qty1).Append('|').
                    Append(position_sums[i].Currency1).Append('|').Append(position_sums[i].DealPrice1).Append('|').
                    Append(position_sums[i].PRTLOS1).Append('|').Append(position_sums[i].Mprice1).Append('|').
                    Append(position_sums[i].Com_id2).Append('|').Append(position_sums[i].BS2).Append('|').
                    Append(position_sums[i].Com_type2).Append('|').Append(position_sums[i].CP2).Append('|').
                    Append(position_sums[i].StrikePrice2).Append('|').Append(position_sums[i].ComYM2).Append('|').
                    Append(position_sums[i].Qty2).Append('|').Append(position_sums[i].Currency2).Append('|').
                    Append(position_sums[i].DealPrice2).Append('|').Append(position_sums[i].PRTLOS2).Append('|').
                    Append(position_sums[i].Mprice2).Append('|').Append(position_sums[i].CombineType).Append('|').
                    Append(position_sums[i].Temp).Append('|');
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns the same pipe-separated text as toLog.
        /// </summary>
        public override string ToString()
        {
            return this.toLog();
        }
        public override byte[] toBytes()
        {
            throw new NotImplementedException();
        }
    }
}
