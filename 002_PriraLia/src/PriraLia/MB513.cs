/*
 * Parses a type-513 reply made of a header and a variable number of fixed-width position rows, and
 * prints it pipe-joined. The header holds four 2-byte counters and a 12-byte UserDef, 20 bytes in
 * all. It is followed by Rows rows of 107 bytes each, so three rows make a 341-byte body. Each row
 * turns its price fields into scaled decimals and its quantity into an int, and any blank or
 * non-numeric number field throws FormatException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PriraLia
{
    /// <summary>
    /// One row: text fields are trimmed, single-byte flags are chars, and numbers are already
    /// converted.
    /// </summary>
    public class MB513item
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
        public decimal StrikePrice;
        public int Qty;
        public decimal DealPrice;
        public decimal PRTLOS;
        public decimal MKPrice;
    }
    public class MB513:VelneNo.MomBase
    {
        private readonly ushort LEN = 1;
        private readonly ushort DT = 513;
        public MB513(byte[] src) 
        {
            this.dataType = DT;
            // The constructor never changes length, so it stays at LEN.
            this.length = LEN;
            int pt = momBodyStart;
            // All four header counters are read in BitConverter's machine byte order.
            this.Code = BitConverter.ToUInt16(src, pt); pt += 2;
            this.Rows = BitConverter.ToUInt16(src, pt); pt += 2;
            // TotalCount and nowCount are read as-is and carried into toLog; only Rows controls
            // the loop.
            this.TotalCount = BitConverter.ToUInt16(src, pt); pt += 2;
            this.nowCount = BitConverter.ToUInt16(src, pt); pt += 2;
            this.UserDef = ASCIIEncoder.GetString(src, pt, 12).Trim(); pt += 12;
            // Rows sizes the array, so 0 gives an empty array and no row reads.
            item = new MB513item[Rows];
            for (int ix = 0; ix < this.Rows; ix++)
            {
                item[ix] = new MB513item();
                item[ix].BrokerId = ASCIIEncoder.GetString(src, pt, 3).Trim(); pt += 3;
                item[ix].Account = ASCIIEncoder.GetString(src, pt, 7).Trim(); pt += 7;
                item[ix].Department = ASCIIEncoder.GetString(src, pt, 4).Trim(); pt += 4;
                item[ix].SubAccount = ASCIIEncoder.GetString(src, pt, 7).Trim(); pt += 7;
                item[ix].Exchange = ASCIIEncoder.GetString(src, pt, 8).Trim(); pt += 8;
                item[ix].Currency = ASCIIEncoder.GetString(src, pt, 3).Trim(); pt += 3;
                item[ix].ComType = (char)src[pt]; pt += 1;
                item[ix].BS = (char)src[pt]; pt += 1;
                item[ix].ComID = ASCIIEncoder.GetString(src, pt, 7).Trim(); pt += 7;
                item[ix].ComYM = ASCIIEncoder.GetString(src, pt, 6).Trim(); pt += 6;
                item[ix].CP = (char)src[pt]; pt += 1;
                // StrikePrice, DealPrice and MKPrice carry six implied decimals: "0000100000000"
                // parses to 100000000, and dividing by 1,000,000 gives 100.
                item[ix].StrikePrice = Decimal.Parse(ASCIIEncoder.GetString(src, pt, 13).Trim()) / 1000000M; pt += 13;
                item[ix].Qty = int.Parse(ASCIIEncoder.GetString(src, pt, 4).Trim()); pt += 4;
                item[ix].DealPrice = Decimal.Parse(ASCIIEncoder.GetString(src, pt, 13).Trim()) / 1000000M; pt += 13;
                // PRTLOS is a 16-character field parsed without scaling, so "-250.5" stays -250.5.
                item[ix].PRTLOS =  Decimal.Parse(ASCIIEncoder.GetString(src, pt, 16).Trim()); pt += 16;
                item[ix].MKPrice = Decimal.Parse(ASCIIEncoder.GetString(src, pt, 13).Trim()) / 1000000M; pt += 13;
            }
        }
        public ushort Code;
        public ushort Rows;
        public ushort TotalCount;
        public ushort nowCount;
        public string UserDef;
        public MB513item[] item;

        public override string toLog()
        {
            // Writes the five header values, then the 16 fields of each row, each followed by '|'.
            StringBuilder sb = new StringBuilder();

            sb.Append(dataType).Append('|');
            sb.Append(Code).Append('|');
            sb.Append(Rows).Append('|');
            sb.Append(TotalCount).Append('|');
            sb.Append(nowCount).Append('|');
            sb.Append(UserDef).Append('|');

            for (int ix = 0; ix < this.Rows; ix++)
            {
                sb.Append(item[ix].BrokerId).Append('|');
                sb.Append(item[ix].Account).Append('|');
                sb.Append(item[ix].Department).Append('|');
                sb.Append(item[ix].SubAccount).Append('|');
                sb.Append(item[ix].Exchange).Append('|');
                sb.Append(item[ix].Currency).Append('|');
                sb.Append(item[ix].ComType).Append('|');
                sb.Append(item[ix].BS).Append('|');
                sb.Append(item[ix].ComID).Append('|');
                sb.Append(item[ix].ComYM).Append('|');
                sb.Append(item[ix].CP).Append('|');
                sb.Append(item[ix].StrikePrice).Append('|');
                sb.Append(item[ix].Qty).Append('|');
                sb.Append(item[ix].DealPrice).Append('|');
                sb.Append(item[ix].PRTLOS).Append('|');
                sb.Append(item[ix].MKPrice).Append('|');
            }
            //移除LAST DELIMITER
            sb.Remove(sb.Length - 1, 1);
            // The '|' after UserDef is always present, so the removal before this line is always
            // in range, including when Rows is 0.
            return sb.ToString();
        }

        public override string ToString()
        {
            return (this.toLog());
        }
    }
}
