/*
 * Decodes a paged reply of type 515: a 20-byte header of result code, row count, two page counts
 * and a caller tag, then Rows records of 159 bytes each. Each record holds account, contract,
 * price, quantity and margin fields. MB515item is a plain field bag, and the MB515 byte[]
 * constructor fills one per row, turning single-byte flags into char, the quantity into int and
 * amount text into decimal, with three price fields rescaled. toLog flattens header and rows into
 * one pipe-delimited line.
 */
using System;
using System.Text;

namespace PriraLia
{
    public class MB515item
    {
        public string BrokerId;
        public string Account;
        public string Department;
        public string SubAccount;
        public string Exchange;
        public string Currency;
        public char ComType;
        public char BS;
        public string ComID;
        public string ComYM;
        public char CP;
        /// <summary>
        /// Stored after dividing the parsed text by 1,000,000, as are DealPrice and MKPrice.
        /// </summary>
        public decimal StrikePrice;
        public int Qty;
        public decimal DealPrice;
        /// <summary>
        /// Kept as the parsed decimal with no rescaling, like InitialMargin and MTMargin.
        /// </summary>
        public decimal PRTLOS;
        public string TradeDate;
        public string OrderNo;


        public decimal InitialMargin;
        public decimal MTMargin;
        public decimal MKPrice;
        public string SeqNo;
    }

    public class MB515 : VelneNo.MomBase
    {
        public ushort Code;
        public ushort Rows;
        public ushort TotalCount;
        public ushort nowCount;
        public string UserDef;
        public MB515item[] item;

        private readonly ushort LEN = 1;
        private readonly ushort DT = 515;

        /// <summary>
        /// Row i starts at momBodyStart + 20 + 159 × i, since the field widths in the loop add up
        /// to 159. Each decimal or int field throws FormatException from Parse if it is blank.
        /// </summary>
        public MB515(byte[] src)
        {
            this.dataType = DT;
            this.length = LEN;

            int index = momBodyStart;
            this.Code = BitConverter.ToUInt16(src, index); index += 2;
            this.Rows = BitConverter.ToUInt16(src, index); index += 2;
            this.TotalCount = BitConverter.ToUInt16(src, index); index += 2;
            this.nowCount = BitConverter.ToUInt16(src, index); index += 2;
            this.UserDef = ASCIIEncoder.GetString(src, index, 12).Trim(); index += 12;

            this.item = new MB515item[Rows];
            for (int i = 0; i < Rows; i++)
            {
                item[i] = new MB515item();
                item[i].BrokerId = ASCIIEncoder.GetString(src, index, 3).Trim(); index += 3;
                item[i].Account = ASCIIEncoder.GetString(src, index, 7).Trim(); index += 7;
                item[i].Department = ASCIIEncoder.GetString(src, index, 4).Trim(); index += 4;
                item[i].SubAccount = ASCIIEncoder.GetString(src, index, 7).Trim(); index += 7;
                item[i].Exchange = ASCIIEncoder.GetString(src, index, 8).Trim(); index += 8;
                item[i].Currency = ASCIIEncoder.GetString(src, index, 3).Trim(); index += 3;
                // One raw byte is cast straight to char with no trimming, so a space stays a
                // space.
                item[i].ComType = (char)src[index]; index += 1;
                item[i].BS = (char)src[index]; index += 1;
                item[i].ComID = ASCIIEncoder.GetString(src, index, 7).Trim(); index += 7;
                item[i].ComYM = ASCIIEncoder.GetString(src, index, 6).Trim(); index += 6;
                item[i].CP = (char)src[index]; index += 1;
                // Thirteen characters of text are scaled by one million: "   1500000000" parses to
                // 1500000000 and divides to 1500.
                item[i].StrikePrice = decimal.Parse(ASCIIEncoder.GetString(src, index, 13).Trim()) / 1000000m; index += 13;
                item[i].Qty = int.Parse(ASCIIEncoder.GetString(src, index, 4).Trim()); index += 4;
                item[i].DealPrice = decimal.Parse(ASCIIEncoder.GetString(src, index, 13).Trim()) / 1000000m; index += 13;
                // Sixteen characters are parsed as they are, so a sign or decimal point in the
                // text carries straight into the value.
                item[i].PRTLOS = decimal.Parse(ASCIIEncoder.GetString(src, index, 16).Trim()); index += 16;
                item[i].TradeDate = ASCIIEncoder.GetString(src, index, 8).Trim(); index += 8;
                item[i].OrderNo = ASCIIEncoder.GetString(src, index, 8).Trim(); index += 8;
                item[i].InitialMargin = decimal.Parse(ASCIIEncoder.GetString(src, index, 15).Trim()); index += 15;
                item[i].MTMargin = decimal.Parse(ASCIIEncoder.GetString(src, index, 15).Trim()); index += 15;
                item[i].MKPrice = decimal.Parse(ASCIIEncoder.GetString(src, index, 13).Trim()) / 1000000m; index += 13;
                item[i].SeqNo = ASCIIEncoder.GetString(src, index, 6).Trim(); index += 6;
            }
        }

        public override string toLog()
        {
            StringBuilder sbLog = new StringBuilder();

            sbLog.Append(dataType).Append('|').Append(Code).Append('|').Append(Rows).Append('|').Append(TotalCount).Append('|').Append(nowCount).Append('|').Append(UserDef).Append('|');

            // Rows drives this loop too, and item has exactly Rows entries, so the indexes stay in
            // range.
            for (int i = 0; i < Rows; i++)
            {
                sbLog.Append(item[i].BrokerId).Append('|').Append(item[i].Account).Append('|').Append(item[i].Department).Append('|').Append(item[i].SubAccount).Append('|').Append(item[i].Exchange).Append('|').Append(item[i].Currency).Append('|').Append(item[i].ComType).Append('|').Append(item[i].BS).Append('|').Append(item[i].ComID).Append('|').Append(item[i].ComYM).Append('|').Append(item[i].CP).Append('|').Append(item[i].StrikePrice).Append('|').Append(item[i].Qty).Append('|').Append(item[i].DealPrice).Append('|').Append(item[i].PRTLOS).Append('|').Append(item[i].TradeDate).Append('|').Append(item[i].OrderNo).Append('|').Append(item[i].InitialMargin).Append('|').Append(item[i].MTMargin).Append('|').Append(item[i].MKPrice).Append('|').Append(item[i].SeqNo).Append('|');
            }
            sbLog.Remove(sbLog.Length - 1, 1);//去掉最後一個'|'

            return sbLog.ToString();
        }

        public override string ToString()
        {
            return this.toLog();
        }

    }
}
