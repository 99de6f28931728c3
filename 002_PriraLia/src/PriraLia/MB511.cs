/*
 * Parses a type-511 reply made of a header and a variable number of fixed-width balance rows, and
 * prints it pipe-joined. The constructor reads Code, Rows and UserDef (16 bytes), then Rows rows
 * of 233 bytes each, so the body spans 16 + 233 × Rows bytes; two rows take 482. Every row value
 * is kept as trimmed text. The sixteen fields from CURRENCY to Rate are then each passed by
 * reference to TradeAPI.TryParse with the format "0.00######".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PriraLia
{
    /// <summary>
    /// One row: the first four fields are 3, 7, 4 and 7 bytes, CURRENCY is 3, BALANCE through
    /// RiskIdx are fourteen 14-byte fields, and Rate is 13.
    /// </summary>
    public class MB511item
    {
        public string BrokerId;
        public string Account;
        public string Department;
        public string SubAccount;
        public string CURRENCY;
        public string BALANCE;
        public string LCTDAB ;
        public string FEETAX ;
        public string DWAMT ;
        public string EQUITY ;
        public string ActMarketValue ;
        public string OPREMIUMAMT ;
        public string IAMT ;
        public string MAMT ;
        public string ORDEXCESS;
        public string FloatProfit ;
        public string OSPRTLOS;
        public string MarginCall ;
        public string RiskIdx ;
        public string Rate ;


    }
    public class MB511:VelneNo.MomBase
    {
        /// <summary>
        /// The constructor never changes length, so it stays at LEN.
        /// </summary>
        private readonly ushort LEN = 1; 	
        private readonly ushort DT = 511;
        public MB511(byte[] src)
        {
            this.dataType = DT;
            this.length = LEN;

            int pt = momBodyStart;
            // Code and Rows are 2-byte values in BitConverter's machine byte order.
            this.Code = BitConverter.ToUInt16(src, pt); pt += 2;
            this.Rows = BitConverter.ToUInt16(src, pt); pt += 2;

            this.UserDef = ASCIIEncoder.GetString(src, pt, 12).Trim(); pt += 12;
            // Rows sizes the array: 0 gives an empty array and reads no row bytes.
            item = new MB511item[Rows];
            for (int ix = 0; ix < Rows; ix++)
            {
                item[ix] = new MB511item();
                // Each row's cursor steps must add up to 233, or every later row is read from the
                // wrong offset.
                item[ix].BrokerId = ASCIIEncoder.GetString(src, pt, 3).Trim(); pt += 3;
                item[ix].Account = ASCIIEncoder.GetString(src, pt, 7).Trim() ; pt += 7 ;
                item[ix].Department = ASCIIEncoder.GetString(src, pt, 4).Trim() ; pt += 4;
                item[ix].SubAccount = ASCIIEncoder.GetString(src, pt, 7).Trim() ;  pt += 7;
                item[ix].CURRENCY = ASCIIEncoder.GetString(src, pt, 3).Trim(); pt += 3;
                item[ix].BALANCE = ASCIIEncoder.GetString(src, pt, 14).Trim(); pt += 14;
                item[ix].LCTDAB = ASCIIEncoder.GetString(src, pt, 14).Trim();  pt += 14;
                item[ix].FEETAX = ASCIIEncoder.GetString(src, pt, 14).Trim();  pt += 14;
                item[ix].DWAMT = ASCIIEncoder.GetString(src, pt, 14).Trim();  pt += 14;
                item[ix].EQUITY = ASCIIEncoder.GetString(src, pt, 14).Trim();  pt += 14;
                item[ix].ActMarketValue = ASCIIEncoder.GetString(src, pt, 14).Trim();  pt += 14;
                item[ix].OPREMIUMAMT = ASCIIEncoder.GetString(src, pt, 14).Trim();  pt += 14;
                item[ix].IAMT = ASCIIEncoder.GetString(src, pt, 14).Trim();  pt += 14;
                item[ix].MAMT = ASCIIEncoder.GetString(src, pt, 14).Trim();  pt += 14;
                item[ix].ORDEXCESS = ASCIIEncoder.GetString(src, pt, 14).Trim();  pt += 14;
                item[ix].FloatProfit = ASCIIEncoder.GetString(src, pt, 14).Trim();  pt += 14;
                item[ix].OSPRTLOS = ASCIIEncoder.GetString(src, pt, 14).Trim();  pt += 14;
                item[ix].MarginCall = ASCIIEncoder.GetString(src, pt, 14).Trim();  pt += 14;
                item[ix].RiskIdx = ASCIIEncoder.GetString(src, pt, 14).Trim();  pt += 14;
                item[ix].Rate = ASCIIEncoder.GetString(src, pt, 13).Trim(); pt += 13;

                // Each string is passed by ref, so TryParse can replace the stored text in place.
                // BrokerId through SubAccount are not passed.
                TradeAPI.TryParse(ref item[ix].CURRENCY, "0.00######");
                TradeAPI.TryParse(ref item[ix].BALANCE, "0.00######");
                TradeAPI.TryParse(ref item[ix].LCTDAB, "0.00######");
                TradeAPI.TryParse(ref item[ix].FEETAX, "0.00######");
                TradeAPI.TryParse(ref item[ix].DWAMT, "0.00######");
                TradeAPI.TryParse(ref item[ix].EQUITY, "0.00######");
                TradeAPI.TryParse(ref item[ix].ActMarketValue, "0.00######");
                TradeAPI.TryParse(ref item[ix].OPREMIUMAMT, "0.00######");
                TradeAPI.TryParse(ref item[ix].IAMT, "0.00######");
                TradeAPI.TryParse(ref item[ix].MAMT, "0.00######");
                TradeAPI.TryParse(ref item[ix].ORDEXCESS, "0.00######");
                TradeAPI.TryParse(ref item[ix].FloatProfit, "0.00######");
                TradeAPI.TryParse(ref item[ix].OSPRTLOS, "0.00######");
                TradeAPI.TryParse(ref item[ix].MarginCall, "0.00######");
                TradeAPI.TryParse(ref item[ix].RiskIdx, "0.00######");
                TradeAPI.TryParse(ref item[ix].Rate, "0.00######");
            }
        }

        /// <summary>
        /// Header values as read; Rows also bounds the loops in the constructor and toLog, which
        /// both rely on item having exactly Rows entries.
        /// </summary>
        public ushort Code;
        public ushort Rows;
        public string UserDef;
        public MB511item[] item;


        public override string toLog()
        {
            // Writes dataType, Code, Rows and UserDef, then the 20 fields of each row, each value
            // followed by '|'.
            StringBuilder sb = new StringBuilder();

            sb.Append(dataType).Append('|');
            sb.Append(Code).Append('|');
            sb.Append(Rows).Append('|');
            sb.Append(UserDef).Append('|');
            for (int ix = 0; ix < this.Rows; ix++)
            {
                sb.Append(item[ix].BrokerId).Append('|');
                sb.Append(item[ix].Account).Append('|');
                sb.Append(item[ix].Department).Append('|');
                sb.Append(item[ix].SubAccount).Append('|');
                sb.Append(item[ix].CURRENCY).Append('|');
                sb.Append(item[ix].BALANCE).Append('|');
                sb.Append(item[ix].LCTDAB).Append('|');
                sb.Append(item[ix].FEETAX).Append('|');
                sb.Append(item[ix].DWAMT).Append('|');
                sb.Append(item[ix].EQUITY).Append('|');
                sb.Append(item[ix].ActMarketValue).Append('|');
                sb.Append(item[ix].OPREMIUMAMT).Append('|');
                sb.Append(item[ix].IAMT).Append('|');
                sb.Append(item[ix].MAMT).Append('|');
                sb.Append(item[ix].ORDEXCESS).Append('|');
                sb.Append(item[ix].FloatProfit).Append('|');
                sb.Append(item[ix].OSPRTLOS).Append('|');
                sb.Append(item[ix].MarginCall).Append('|');
                sb.Append(item[ix].RiskIdx).Append('|');
                sb.Append(item[ix].Rate).Append('|');
            }
            //移除LAST DELIMITER
            sb.Remove(sb.Length - 1, 1);
            // The '|' after UserDef is always appended, so the removal always has a character to
            // drop. With Rows 0 the result ends at UserDef.
            return sb.ToString();

        }


        public override string ToString()
        {
            return (this.toLog());
        }
    }
}
