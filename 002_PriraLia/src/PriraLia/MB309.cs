/*
 * Builds the outgoing request of data type 309 for the "FutFinaCN.Sv" topic. toBytes serializes it
 * as a 2-byte User_no followed by ASCII fields padded with spaces to 7, 7, 3, 6 and 12 bytes, 37
 * bytes in all, which matches LEN. toLog returns the same fields separated by breakChar.
 */
using System;
using System.IO;
using System.Text;
using VelneNo;

namespace PriraLia
{
    /*
     * 未平倉合約市值查詢：依查詢條件帳號，回傳未平倉合約市值
    */
    public class MB309 : MomBase
    {
        public string Topic { get; set; }
        public ushort User_no { get; set; }  //保留欄
        public string Branch_code { get; set; } //分公司
        public string Account { get; set; } //帳號
        public string CustGroup { get; set; } //交易所客群代號
        public string TraderNo { get; set; } //交易代號
        public string User_def { get; set; } //使用者自訂欄位

        private readonly ushort LEN = 37;
        private readonly ushort DT = 309;

        /// <summary>
        /// Every string starts empty rather than null, so toBytes works even if the caller sets
        /// none of them; it then writes all-space fields and a zero User_no.
        /// </summary>
        public MB309()
        {
            Topic = "FutFinaCN.Sv";
            base.dataType = DT;
            base.length = LEN;
            Branch_code = string.Empty;
            Account = string.Empty;
            CustGroup = string.Empty;
            TraderNo = string.Empty;
            User_def = string.Empty;
        }

        public override string toLog()
        {
            StringBuilder outString = new StringBuilder();
            outString.Append(User_no); outString.Append(breakChar);
            outString.Append(Branch_code); outString.Append(breakChar);
            outString.Append(Account); outString.Append(breakChar);
            outString.Append(CustGroup); outString.Append(breakChar);
            outString.Append(TraderNo); outString.Append(breakChar);
            outString.Append(User_def);
            return outString.ToString();
        }
        public override string ToString()
        {
            return toLog();
        }
        public override byte[] toBytes()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            byte[] result = null;
            try
            {
                // User_no is written in host byte order. PadRight never truncates, so a value
                // longer than its width makes the message exceed LEN and shifts the fields after
                // it.
                bw.Write(BitConverter.GetBytes(User_no), 0, 2);
                bw.Write(ASCIIEncoder.GetBytes(Branch_code.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Account.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(CustGroup.PadRight(3, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(TraderNo.PadRight(6, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(User_def.PadRight(12, ' ')));
                result = ms.ToArray();
            }
            finally
            {
                bw.Close();
                ms.Close();
            }
            return result;
        }
    }
}
