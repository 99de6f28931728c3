/*
 * Builds request type 327 on topic "FutFinaCN.Sv", with the same fields as MB325 minus the date
 * range. toBytes packs them into 37 fixed-width bytes and toLog prints them. Only the
 * parameterless constructor exists, so instances are built field by field, never parsed from
 * bytes.
 */
using VelneNo;
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace PriraLia
{
    /// <summary>
    /// F_MarginRateEx_Request 查詢客戶保證金比率
    /// Topic: FutFinaCN.Sv
    ///UINT16 User_no; Offset 19
    ///BYTE Branch_code[7]; Offset 21
    ///BYTE Account[7]; Offset 28
    ///BYTE CustGroup[3]; Offset 35
    ///BYTE TraderNo[6]; Offset 38
    ///BYTE User_def[12]; Offset 44
    /// </summary>
    public class MB327 : MomBase
    {
        public string Topic { get; set; }
        public UInt16 User_no { get; set; }
        public string Branch_code { get; set; }
        public string Account { get; set; }
        public string CustGroup { get; set; }
        public string TraderNo { get; set; }
        public string User_def { get; set; }

        /// <summary>
        /// 2 + 7 + 7 + 3 + 6 + 12 = 37, the size toBytes produces.
        /// </summary>
        private readonly ushort LEN = 37;
        private readonly ushort DT = 327;

        public MB327() : base()
        {
            Topic = "FutFinaCN.Sv";
            dataType = DT;
            length = LEN;
            // Empty defaults so PadRight in toBytes never meets null.
            this.Branch_code = string.Empty;
            this.Account = string.Empty;
            this.CustGroup = string.Empty;
            this.TraderNo = string.Empty;
            this.User_def = string.Empty;
        }

        override public string toLog()
        {
            StringBuilder sb = new StringBuilder();
            // Wire order, no dataType prefix and no trailing '|'; User_no 3 with only TraderNo
            // "T1" gives "3||||T1|".
            sb.Append(User_no).Append('|').
                Append(Branch_code).Append('|').
                Append(Account).Append('|').
                Append(CustGroup).Append('|').
                Append(TraderNo).Append('|').
                Append(User_def);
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
                writer.Write(BitConverter.GetBytes(User_no), 0, 2);
                // A value longer than its width is not cut; it shifts every later field.
                writer.Write(ASCIIEncoder.GetBytes(Branch_code.PadRight(7, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(Account.PadRight(7, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(CustGroup.PadRight(3, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(TraderNo.PadRight(6, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(User_def.PadRight(12, ' ')));

                retVal = buffer.ToArray();
            }
            finally
            {
                writer.Close();
                buffer.Close();
            }
            return retVal;
        }
    }
}
