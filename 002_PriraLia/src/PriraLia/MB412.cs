/*
 * Holds a type-412 request whose fields are UserNo and four space-padded text fields of 4, 7, 5
 * and 12 bytes. The parameterless constructor sets topic, dataType and length for an outgoing
 * request, while the byte constructor reads the fields from momBodyStart. toBytes emits only those
 * 30 body bytes, without the STX, type, topic, length and ETX framing that MB411 and MB413 write.
 */
using System;
using System.IO;
using System.Text;
using VelneNo;

namespace PriraLia
{
    /// <summary> 請求交易量 </summary>
    public class MB412 : MomBase
    {
        private readonly ushort LEN = 13;
        private readonly ushort DT = 412;
        
        // Additional Name Field
        public String topic { get; set; }
        public UInt16 UserNo { get; set; }
        public String BranchCode { get; set; }
        public String Account { get; set; }
        public String SubAccount { get; set; }
        public String UserDef { get; set; }

        /// <summary>
        /// Leaves every string property null, so BranchCode, Account, SubAccount and UserDef must
        /// be assigned before toBytes, which calls PadRight on each.
        /// </summary>
        public MB412()
        {
            topic = "SFinancial.Sv";
            dataType = DT;     // 資料類別
            length = LEN;      // 設定此MOM封包內容長度
        }


        public MB412(byte[] src)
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
            SubAccount = ASCIIEncoder.GetString(src, index, 5).Trim();
            index += 5;
            // 用戶定義欄位
            UserDef = ASCIIEncoder.GetString(src, index, 12).Trim();
            index += 12;

        }

        /// <summary>
        /// Joins dataType and the fields with '|' and leaves no trailing separator.
        /// </summary>
        public override string toLog()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(dataType).Append('|')
                .Append(UserNo).Append('|')
                .Append(BranchCode).Append('|')
                .Append(Account).Append('|')
                .Append(SubAccount).Append('|')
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
                // Field order and widths here mirror the byte constructor exactly; a value longer
                // than its width pushes the later fields out of place.
                bw.Write(BitConverter.GetBytes(UserNo), 0, 2);
                bw.Write(ASCIIEncoder.GetBytes(BranchCode.PadRight(4, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Account.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(SubAccount.PadRight(5, ' ')));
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
