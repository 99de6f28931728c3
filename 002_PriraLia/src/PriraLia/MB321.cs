/*
 * Builds the outbound request of type 321 on topic "Financial.Sv", with exactly the same fields
 * and 37-byte layout as MB319. Callers set the fields after construction, toBytes packs them as
 * fixed-width blocks and toLog prints them pipe-separated.
 */
using VelneNo;
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace PriraLia
{
    /// <summary>
    /// F_Account_Position  查詢交易人近端部位
    ///[LOGGER] 260|10:10:06|321
    ///Topic: Financial.Sv
    ///UINT16 User_no; Offset 19
    ///BYTE Branch_code[4]; Offset 21
    ///BYTE Comp_code[5]; Offset 25
    ///BYTE Account[7]; Offset 30
    ///BYTE SubAccount[7]; Offset 37
    ///BYTE User_def[12]; Offset 44
    /// </summary>
    public class MB321 : MomBase
    {
        public string topic { get; set; }
        public UInt16 user_no;
        public string branch_code;
        public string comp_code;
        public string account;
        public string subaccount;
        public string user_def;

        /// <summary>
        /// 2 (user_no) + 4 + 5 + 7 + 7 + 12 = 37, the size toBytes produces.
        /// </summary>
        private readonly ushort LEN = 37;
        private readonly ushort DT = 321;

        public MB321() : base()
        {
            topic = "Financial.Sv";
            dataType = DT;
            length = LEN;
            // Empty defaults keep PadRight in toBytes from running on null.
            this.branch_code = string.Empty;
            this.comp_code = string.Empty;
            this.account = string.Empty;
            this.subaccount = string.Empty;
            this.user_def = string.Empty;
        }

        override public string toLog()
        {
            StringBuilder sb = new StringBuilder();
            // Wire order, no dataType and no trailing '|'; user_no 7 with account "1234567" gives
            // "7|||1234567||".
            sb.Append(user_no).Append('|').
                Append(branch_code).Append('|').
                Append(comp_code).Append('|').
                Append(account).Append('|').
                Append(subaccount).Append('|').
                Append(user_def);
            return sb.ToString();
        }

        override public string ToString()
        {
            return toLog();
        }

        override public byte[] toBytes()
        {
            MemoryStream buffer = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(buffer);
            byte[] retVal = null;
            try
            {
                //boCode
                writer.Write(BitConverter.GetBytes(user_no), 0, 2);
                // A value longer than its width is not cut, so it pushes every later field out of
                // its offset.
                writer.Write(ASCIIEncoder.GetBytes(branch_code.PadRight(4, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(comp_code.PadRight(5, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(account.PadRight(7, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(subaccount.PadRight(7, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(user_def.PadRight(12, ' ')));

                // Captured inside try; if any write throws, the finally block still closes both
                // streams and the exception propagates instead of a result.
                retVal = buffer.ToArray();
            }
            finally
            {
                writer.Close();
                buffer.Close();
                writer = null;
                buffer = null;
            }
            return retVal;
        }
    }
}
