/*
 * Builds the outgoing request of data type 307 for the "Financial.Sv" topic from six public
 * fields. toBytes writes a fixed layout: a 2-byte user_no, then ASCII fields padded with spaces to
 * 4, 5, 7, 7 and 12 bytes. toLog lists the same fields separated by breakChar.
 */
using System;
using System.IO;
using System.Text;
using VelneNo;

namespace PriraLia
{
    public class MB307 : MomBase
    {
        /*
        * 07.2 期貨保證金詢價
        */
        public string topic { get; set; }

        public ushort user_no; //Length:2  short  19   保留欄	
        public string branch_code; //Length:4 char[4]  21 分公司	
        public string comp_code; //Length:5 char[5] 25 期貨商代號	
        public string account;//  Length:7 char[7] 30   帳號	
        public string subaccount;//  Length:7 char[7]  37  子帳號	
        public string user_def; //Length:12 char[12]  44   使用者自訂欄位	

        /// <summary>
        /// Equals 2+4+5+7+7+12, the number of bytes toBytes writes when no string is longer than
        /// its width.
        /// </summary>
        private readonly ushort LEN = 37;
        private readonly ushort DT = 307;
        /// <summary>
        /// The string fields start null, so all five must be assigned before toBytes, since
        /// PadRight on null throws NullReferenceException.
        /// </summary>
        public MB307()
        {
            topic = "Financial.Sv";
            base.dataType = DT;
            base.length = LEN;
        }

        public override string toLog()
        {
            StringBuilder outString = new StringBuilder();
            outString.Append(user_no); outString.Append(breakChar);
            outString.Append(branch_code); outString.Append(breakChar);
            outString.Append(comp_code); outString.Append(breakChar);
            outString.Append(account); outString.Append(breakChar);
            outString.Append(subaccount); outString.Append(breakChar);
            outString.Append(user_def); 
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
                // BitConverter uses host byte order. PadRight never truncates, so an over-long
                // value makes the message longer and moves the fields after it.
                bw.Write(BitConverter.GetBytes(user_no), 0, 2);
                bw.Write(ASCIIEncoder.GetBytes(branch_code.PadRight(4, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(comp_code.PadRight(5, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(account.PadRight(7, ' '))); 
                bw.Write(ASCIIEncoder.GetBytes(subaccount.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(user_def.PadRight(12, ' ')));
                result = ms.ToArray();
            }
            finally
            {
                bw.Close(); bw = null;
                ms.Close(); ms = null;
            }
            return result;
        }
    }
}
