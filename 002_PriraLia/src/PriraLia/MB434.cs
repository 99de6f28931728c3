/*
 * Holds a type-434 message whose fields are UserNo and seven space-padded text fields. The
 * parameterless constructor sets Topic, dataType and length for an outgoing message, and the byte
 * constructor reads the fields from momBodyStart. toBytes writes the same 40 bytes
 * (2+4+7+7+6+1+1+12) back with no frame around them, and toLog joins them with '|'.
 */
using System;
using System.IO;
using System.Text;
using VelneNo;

namespace PriraLia
{
    /// <summary> 交易量 </summary>
    public class MB434 : MomBase
    {
        private readonly ushort LEN = 13 ;
        private readonly ushort DT = 434;
        
        // Additional Name Field
        public String Topic { get; set; }
        public UInt16 UserNo { get; set; }
        public String BranchCode { get; set; }
        public String Account { get; set; }
        public String SubAccount { get; set; }
        public String Commodity { get; set; }
        public String TradeType { get; set; }
        /// <summary>
        /// A text field decoded from the body; it is separate from the inherited dataType, which
        /// stays 434.
        /// </summary>
        public String DataType { get; set; }
        public String UserDef { get; set; }

        /// <summary>
        /// Leaves every string property null; each must be set before toBytes, which calls PadRight
        /// on it.
        /// </summary>
        public MB434()
        {
            Topic = "SFinancial.Sv";
            dataType = DT;     // 資料類別
            length = LEN;      // 設定此MOM封包內容長度
        }

        public MB434(byte[] src)
        {
            dataType = DT;     // 資料類別
            length = LEN;      // 設定此MOM封包內容長度

            int index = momBodyStart; // 從Content開始
            
            // BitConverter reads in machine byte order, matching GetBytes in toBytes.
            UserNo = BitConverter.ToUInt16(src, index);
            index += 2;
            // 證券商代號
            BranchCode = ASCIIEncoder.GetString(src, index, 4).Trim();
            index += 4;
            // 客戶帳號
            Account = ASCIIEncoder.GetString(src, index, 7).Trim();
            index += 7;
            // 子帳號
            SubAccount = ASCIIEncoder.GetString(src, index, 7).Trim();
            index += 7;
            // 商品
            Commodity = ASCIIEncoder.GetString(src, index, 6).Trim();
            index += 6;
            // 交易種類(“B”：現貨，“S”：零股)
            TradeType = ASCIIEncoder.GetString(src, index, 1).Trim();
            index += 1;
            // 資料種類
            DataType = ASCIIEncoder.GetString(src, index, 1).Trim();
            index += 1;
            // 用戶定義欄位
            UserDef = ASCIIEncoder.GetString(src, index, 12).Trim();
            index += 12;

        }

        /// <summary>
        /// No trailing separator: UserDef is the last value appended.
        /// </summary>
        public override string toLog()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(dataType).Append('|')
                .Append(UserNo).Append('|')
                .Append(BranchCode).Append('|')
                .Append(Account).Append('|')
                .Append(SubAccount).Append('|')
                .Append(Commodity).Append('|')
                .Append(TradeType).Append('|')
                .Append(DataType).Append('|')
                .Append(UserDef);
            return sb.ToString();
        }

        public override string ToString()
        {
            return toLog();
        }
        public override byte[] toBytes()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            byte[] raw = null;
            try
            {
                bw.Write(BitConverter.GetBytes(UserNo), 0, 2);
                bw.Write(ASCIIEncoder.GetBytes(BranchCode.PadRight(4, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Account.PadRight(7, ' ')));
                // SubAccount is 7 bytes in this layout, not 5 as in MB412, so the two formats
                // cannot share code here.
                bw.Write(ASCIIEncoder.GetBytes(SubAccount.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Commodity.PadRight(6, ' ')));
                // A one-character field that was blank on input is trimmed to an empty string,
                // then written back here as a single space, so the width stays 1.
                bw.Write(ASCIIEncoder.GetBytes(TradeType.PadRight(1, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(DataType.PadRight(1, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(UserDef.PadRight(12, ' ')));
                raw = ms.ToArray();
            }
            finally
            {
                bw.Close();
                ms.Close();
                bw = null;
                ms = null;
            }
            return raw;
        }
    }
}
