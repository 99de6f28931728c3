/*
 * Parses the response to the risk-control master query into settable string properties and formats
 * them for logging. The constructor walks one offset from momBodyStart through 115 bytes of
 * fixed-width fields. These are a 2-byte result code, identifiers, the CrQty, DbQty, CrRatio and
 * DbRatio values, four date ranges' ends, single-character flags and DTQty, ending with the user
 * field. The four quantity and ratio fields are decoded with UTF8Encoder and the rest with
 * ASCIIEncoder, each trimmed. toLog and ToString return the same pipe-delimited text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VelneNo;

namespace PriraLia
{
    /// <summary>
    /// 33 高張風險控管SERVER功能
    /// 客戶風險控管主檔查詢回應 ( 取最大天期 ) 
    /// </summary>
    public class MB433 : MomBase
    {
        /// <summary>
        /// Stored in the inherited length field; not recomputed from the bytes read.
        /// </summary>
        private readonly UInt16 LEN = 120;
        private readonly UInt16 DT = 433;
        public MB433(byte[] src)
        {
            dataType = DT;
            length = LEN;
            int p = momBodyStart;
            // Result code in platform byte order from BitConverter.
            Code = BitConverter.ToUInt16(src, p);
            p += 2;
            BrokerId = ASCIIEncoder.GetString(src, p, 4).Trim();
            p += 4;
            Account = ASCIIEncoder.GetString(src, p, 7).Trim();
            p += 7;
            Symbol = ASCIIEncoder.GetString(src, p, 6).Trim();
            p += 6;
            // The four quantity and ratio fields use UTF-8 decoding, with widths 8, 8, 3 and 3.
            CrQty = UTF8Encoder.GetString(src, p, 8).Trim();
            p += 8;
            DbQty = UTF8Encoder.GetString(src, p, 8).Trim();
            p += 8;
            CrRatio = UTF8Encoder.GetString(src, p, 3).Trim();
            p += 3;
            DbRatio = UTF8Encoder.GetString(src, p, 3).Trim();
            p += 3;
            // Start and end dates for the Cr and Db sides, 8 bytes each.
            CrDate_S = ASCIIEncoder.GetString(src, p, 8).Trim();
            p += 8;
            CrDate_E = ASCIIEncoder.GetString(src, p, 8).Trim();
            p += 8;
            DbDate_S = ASCIIEncoder.GetString(src, p, 8).Trim();
            p += 8;
            DbDate_E = ASCIIEncoder.GetString(src, p, 8).Trim();
            p += 8;
            // One-character flag fields are read as strings, so a space in the slot trims to an
            // empty string.
            DayBS = ASCIIEncoder.GetString(src, p, 1).Trim();
            p += 1;
            LrDate = ASCIIEncoder.GetString(src, p, 8).Trim();
            p += 8;
            U_Date = ASCIIEncoder.GetString(src, p, 8).Trim();
            p += 8;
            IType = ASCIIEncoder.GetString(src, p, 1).Trim();
            p += 1;
            CrBuy = ASCIIEncoder.GetString(src, p, 1).Trim();
            p += 1;
            DbSell = ASCIIEncoder.GetString(src, p, 1).Trim();
            p += 1;
            DTFlagBuy = ASCIIEncoder.GetString(src, p, 1).Trim();
            p += 1;
            DTFlagSell = ASCIIEncoder.GetString(src, p, 1).Trim();
            p += 1;
            // DTQty takes 8 bytes and is followed by the 12-byte user field, which ends the body
            // at offset 115.
            DTQty = ASCIIEncoder.GetString(src, p, 8).Trim();
            p += 8;
            UserDef = ASCIIEncoder.GetString(src, p, 12).Trim();
            p += 12;
        }
        public UInt16 Code { get; set; }

        public string BrokerId { get; set; }

        public string Account { get; set; }

        public string Symbol { get; set; }

        public string CrQty { get; set; }

        public string DbQty { get; set; }

        public string CrRatio { get; set; }

        public string DbRatio { get; set; }

        public string CrDate_S { get; set; }

        public string CrDate_E { get; set; }

        public string DbDate_S { get; set; }

        public string DbDate_E { get; set; }

        public string DayBS { get; set; }

        public string LrDate { get; set; }

        public string U_Date { get; set; }

        public string IType { get; set; }

        public string CrBuy { get; set; }

        public string DbSell { get; set; }

        public string DTFlagBuy { get; set; }

        public string DTFlagSell { get; set; }

        public string DTQty { get; set; }

        public string UserDef { get; set; }

        /// <summary>
        /// Appends each value followed by '|' and then removes the final separator, so the line
        /// ends with UserDef.
        /// </summary>
        public override string toLog()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(this.dataType).Append('|')
                .Append(this.Code).Append('|')
                .Append(this.BrokerId).Append('|')
                .Append(this.Account).Append('|')
                .Append(this.Symbol).Append('|')
                .Append(this.CrQty).Append('|')
                .Append(this.DbQty).Append('|')
                .Append(this.CrRatio).Append('|')
                .Append(this.DbRatio).Append('|')
                .Append(this.CrDate_S).Append('|')
                .Append(this.CrDate_E).Append('|')
                .Append(this.DbDate_S).Append('|')
                .Append(this.DbDate_E).Append('|')
                .Append(this.DayBS).Append('|')
                .Append(this.LrDate).Append('|')
                .Append(this.U_Date).Append('|')
                .Append(this.CrDate_E).Append('|')
                .Append(this.IType).Append('|')
                .Append(this.CrBuy).Append('|')
                .Append(this.DbSell).Append('|')
                .Append(this.DTFlagBuy).Append('|')
                .Append(this.DTFlagSell).Append('|')
                .Append(this.DTQty).Append('|')
                .Append(this.UserDef).Append('|');
            // Drops the trailing '|' added after UserDef.
            sb.Remove(sb.Length - 1, 1);
            return sb.ToString();
        }

        public override string ToString()
        {
            return toLog();
        }
    }
}
