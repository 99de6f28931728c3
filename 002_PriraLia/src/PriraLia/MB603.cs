/*
 * Builds an outgoing type 603 request from constructor values and renders it either as a
 * pipe-delimited log line or as a binary frame. toBytes writes a two-byte UserNo followed by
 * space-padded fixed-width fields. For an ASCII Type char these come to 2+3+7+4+7+1+8+8+12 = 52
 * bytes, which matches the LEN stored in length.
 */
using System;
using System.IO;
using System.Text;
using VelneNo;

namespace PriraLia {
    public class MB603: MomBase {
        private readonly UInt16 LEN = 52;
        private readonly UInt16 DT = 603;
        public string Topic { get; private set; }
        internal UInt16 UserNo { get; set; }
        public string BrokerId { get; private set; }
        public string Account { get; private set; }
        public string Department { get; private set; }
        public string SubAccount { get; private set; }
        public char Type { get; private set; }
        public string StartDate { get; private set; }
        public string EndDate { get; private set; }
        public string UserDef { get; private set; }
        internal MB603(UInt16 userNo, string brokerId, string account, string department, string subAccount, char type, string startDate, string endDate, string userDef) {
            Topic = "Gtd.Sv";
            dataType = DT;
            length = LEN;
            UserNo = userNo;
            BrokerId = brokerId;
            Account = account;
            Department = department;
            SubAccount = subAccount;
            Type = type;
            StartDate = startDate;
            EndDate = endDate;
            UserDef = userDef;
        }
        public override string toLog() {
            StringBuilder sb = new StringBuilder();
            // UserDef is logged both first and last, so anything reading these lines must allow
            // for the repeat.
            sb.Append(dataType).Append('|')
                .Append(UserDef).Append('|')
                .Append(UserNo).Append('|')
                .Append(BrokerId).Append('|')
                .Append(Account).Append('|')
                .Append(Department).Append('|')
                .Append(SubAccount).Append('|')
                .Append(Type).Append('|')
                .Append(StartDate).Append('|')
                .Append(EndDate).Append('|')
                .Append(UserDef);
            return sb.ToString();
        }
        public override string ToString() {
            return toLog();
        }
        /// <summary>
        /// Fields are padded with spaces on the right. A value longer than its width is written
        /// whole, so the frame grows past 52 bytes and every later field moves.
        /// </summary>
        public override byte[] toBytes() {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            byte[] buffer = null;
            try {
                // BitConverter gives the two bytes of UserNo in the machine's byte order.
                bw.Write(BitConverter.GetBytes(UserNo), 0, 2);
                bw.Write(ASCIIEncoder.GetBytes(BrokerId.PadRight(3, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Account.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Department.PadRight(4, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(SubAccount.PadRight(7, ' ')));
                // Type goes through BinaryWriter's UTF-8 encoding and takes one byte when it is an
                // ASCII char.
                bw.Write(Type);
                bw.Write(ASCIIEncoder.GetBytes(StartDate.PadRight(8, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(EndDate.PadRight(8, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(UserDef.PadRight(12, ' ')));
                buffer = ms.ToArray();
            }
            finally {
                bw.Close();
                ms.Close();
            }
            return buffer;
        }
    }
}
