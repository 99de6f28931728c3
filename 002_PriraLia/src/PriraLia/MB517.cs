/*
 * Decodes a paged reply of type 517: a 20-byte header of result code, row count, two page counts
 * and a caller tag, then Rows records of 187 bytes each. Each record holds account, contract,
 * date, order, price, quantity and amount fields. MB517item is a plain field bag, and the MB517
 * byte[] constructor fills one per row, turning one-byte flags into char, the quantity into int
 * and the other numeric text into decimal, with the three price fields divided by one million.
 * toLog emits header and rows as one pipe-delimited line in parse order.
 */
using System;
using System.Text;

namespace PriraLia
{
    public class MB517item
    {
        public string BrokerId;
        public string Account;
        public string Department;
        public string SubAccount;
        public string Exchange;
        public string Currency;

        //交割資訊 
        public string SeqNo;
        public string OrdNo;
        public string TradeDate;
        public string ComID;
        public string ComYM;

        public char BS;
        public char ComType;
        public char CP;

        /// <summary>
        /// StrikePrice, Price and OSPrice hold the parsed text divided by 1,000,000, while PRTLOS,
        /// Rate, FEE and OSPrtlos are stored as parsed.
        /// </summary>
        public decimal StrikePrice;
        public decimal Price;
        public int Qty;

        public string OSTradeDate;
        public string OSOrderNo;

        public decimal OSPrice;

        public decimal PRTLOS;
        public decimal Rate;
        public decimal FEE;

        public decimal OSPrtlos;
    }

    public class MB517 : VelneNo.MomBase
    {
        public ushort Code;
        public ushort Rows;
        public ushort TotalCount;
        public ushort nowCount;
        public string UserDef;
        public MB517item[] item;

        private readonly ushort LEN = 1;
        private readonly ushort DT = 517;

        /// <summary>
        /// Row i starts at momBodyStart + 20 + 187 × i. That is 32 bytes of account key, 35 of
        /// sequence, order, date and contract text, and 3 flag bytes. Then come 30 bytes of strike,
        /// price and quantity, 16 of the second date and order number, and 13 + 16 + 10 + 16 + 16
        /// bytes of amounts.
        /// </summary>
        public MB517(byte[] src)
        {
            this.dataType = DT;
            this.length = LEN;

            int index = momBodyStart;
            this.Code = BitConverter.ToUInt16(src, index); index += 2;
            this.Rows = BitConverter.ToUInt16(src, index); index += 2;
            this.TotalCount = BitConverter.ToUInt16(src, index); index += 2;
            this.nowCount = BitConverter.ToUInt16(src, index); index += 2;
            this.UserDef = ASCIIEncoder.GetString(src, index, 12).Trim(); index += 12;

            this.item = new MB517item[Rows];
            for (int i = 0; i < Rows; i++)
            {
                item[i] = new MB517item();
                item[i].BrokerId = ASCIIEncoder.GetString(src, index, 3).Trim(); index += 3;
                item[i].Account = ASCIIEncoder.GetString(src, index, 7).Trim(); index += 7;
                item[i].Department = ASCIIEncoder.GetString(src, index, 4).Trim(); index += 4;
                item[i].SubAccount = ASCIIEncoder.GetString(src, index, 7).Trim(); index += 7;
                item[i].Exchange = ASCIIEncoder.GetString(src, index, 8).Trim(); index += 8;
                item[i].Currency = ASCIIEncoder.GetString(src, index, 3).Trim(); index += 3;

                item[i].SeqNo = ASCIIEncoder.GetString(src, index, 6).Trim(); index += 6;
                item[i].OrdNo = ASCIIEncoder.GetString(src, index, 8).Trim(); index += 8;
                item[i].TradeDate = ASCIIEncoder.GetString(src, index, 8).Trim(); index += 8;
                item[i].ComID = ASCIIEncoder.GetString(src, index, 7).Trim(); index += 7;
                item[i].ComYM = ASCIIEncoder.GetString(src, index, 6).Trim(); index += 6;

                // BS is read before ComType, the reverse of MB515's order. Each flag is one raw
                // byte cast to char with no trimming.
                item[i].BS = (char)src[index]; index++;
                item[i].ComType = (char)src[index]; index++;
                item[i].CP = (char)src[index]; index++;

                item[i].StrikePrice = decimal.Parse(ASCIIEncoder.GetString(src, index, 13).Trim()) / 1000000m; index += 13;
                item[i].Price = decimal.Parse(ASCIIEncoder.GetString(src, index, 13).Trim()) / 1000000M; index += 13;
                // Four characters of text are parsed as an int, and a blank field throws
                // FormatException.
                item[i].Qty = int.Parse(ASCIIEncoder.GetString(src, index, 4).Trim()); index += 4;

                item[i].OSTradeDate = ASCIIEncoder.GetString(src, index, 8).Trim(); index += 8;
                item[i].OSOrderNo = ASCIIEncoder.GetString(src, index, 8).Trim(); index += 8;

                item[i].OSPrice = decimal.Parse(ASCIIEncoder.GetString(src, index, 13).Trim()) / 1000000M; index += 13;

                item[i].PRTLOS = decimal.Parse(ASCIIEncoder.GetString(src, index, 16).Trim()); index += 16;
                // Ten characters are parsed without scaling, so "      1.25" becomes 1.25. A
                // fractional value must carry its own decimal point in the text.
                item[i].Rate = decimal.Parse(ASCIIEncoder.GetString(src, index, 10).Trim()); index += 10;
                item[i].FEE = decimal.Parse(ASCIIEncoder.GetString(src, index, 16).Trim()); index += 16;

                item[i].OSPrtlos = decimal.Parse(ASCIIEncoder.GetString(src, index, 16).Trim()); index += 16;
            }
        }

        public override string toLog()
        {
            StringBuilder sbLog = new StringBuilder();

            sbLog.Append(dataType).Append('|').Append(Code).Append('|').Append(Rows).Append('|').Append(TotalCount).Append('|').Append(nowCount).Append('|').Append(UserDef).Append('|');

            for (int i = 0; i < Rows; i++)
            {
                sbLog.Append(item[i].BrokerId).Append('|').Append(item[i].Account).Append('|')
                    .Append(item[i].Department).Append('|').Append(item[i].SubAccount).Append('|')
                    .Append(item[i].Exchange).Append('|')
                    .Append(item[i].Currency).Append('|')
                    .Append(item[i].SeqNo).Append('|').Append(item[i].OrdNo).Append('|').Append(item[i].TradeDate).Append('|')
                    .Append(item[i].ComID).Append('|').Append(item[i].ComYM).Append('|')
                    .Append(item[i].BS).Append('|').Append(item[i].ComType).Append('|').Append(item[i].CP).Append('|')
                    .Append(item[i].StrikePrice).Append('|').Append(item[i].Price).Append('|').Append(item[i].Qty).Append('|')
                    .Append(item[i].OSTradeDate).Append('|').Append(item[i].OSOrderNo).Append('|')
                    .Append(item[i].OSPrice).Append('|')
                    .Append(item[i].PRTLOS).Append('|').Append(item[i].Rate).Append('|').Append(item[i].FEE).Append('|')
                    .Append(item[i].OSPrtlos).Append('|');
            }
            // The last row, or UserDef when Rows is 0, leaves a trailing '|' that this removes.
            sbLog.Remove(sbLog.Length - 1, 1);//去掉最後一個'|'

            return sbLog.ToString();
        }

        public override string ToString()
        {
            return toLog();
        }

    }
}
