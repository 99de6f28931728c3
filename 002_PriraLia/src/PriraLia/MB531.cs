/*
 * Builds a query for one account's records over a date range, sent on the same topic as MB529. The
 * constructor takes every value, with no defaults. toBytes writes the values as a fixed-width
 * body, and toLog writes them as a pipe-separated line.
 */
using System;
using System.IO;
using System.Text;

using VelneNo;

namespace PriraLia
{
    public class MB531 : MomBase
    {
        private readonly ushort LEN = 52;

        private readonly ushort DT = 531;

        public string Topic { get; private set; }

        internal ushort UserNo { get; set; }

        public string BrokerId { get; private set; }

        public string Account { get; private set; }

        /// <summary> 專版時才需放入
        /// </summary>
        public string Department { get; private set; }

        public string SubAccount { get; private set; }

        public char Type { get; private set; }

        /// <summary> yyyyMMdd
        /// </summary>
        public string StartDate { get; private set; }

        /// <summary> yyyyMMdd
        /// </summary>
        public string EndDate { get; private set; }

        public string UserDef { get; private set; }

        /// <summary>
        /// Every string must be non-null, with Department empty when unused, because toBytes pads
        /// each of them.
        /// </summary>
        internal MB531(ushort userNo, string brokerId, string account, string department, string subAccount, char type, string startDate, string endDate, string userDef)
        {
            Topic = "Smart.Sv";
            this.dataType = DT;
            this.length = LEN;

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

        public override string toLog()
        {
            var sb = new StringBuilder();
            // UserDef is logged both second and last.
            sb.Append(this.dataType).Append('|').Append(UserDef).Append('|')
              .Append(UserNo).Append('|')
              .Append(BrokerId).Append('|').Append(Account).Append('|').Append(Department).Append('|').Append(SubAccount).Append('|').Append(Type).Append('|')
              .Append(StartDate).Append('|').Append(EndDate).Append('|').Append(UserDef);
            return sb.ToString();
        }

        public override string ToString()
        {
            return toLog();
        }

        public override byte[] toBytes()
        {
            var ms = new MemoryStream();
            var bw = new BinaryWriter(ms);
            byte[] bData = null;

            try
            {
                // The layout is UserNo 2, BrokerId 3, Account 7, Department 4, SubAccount 7, Type
                // 1, StartDate 8, EndDate 8 and UserDef 12. That totals 52 bytes, the LEN value,
                // when each value fits and is ASCII. PadRight never cuts, so a longer value widens
                // the body.
                bw.Write(BitConverter.GetBytes(UserNo), 0, 2);
                bw.Write(ASCIIEncoder.GetBytes(BrokerId.PadRight(3, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Account.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Department.PadRight(4, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(SubAccount.PadRight(7, ' ')));
                bw.Write(Type);
                bw.Write(ASCIIEncoder.GetBytes(StartDate.PadRight(8, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(EndDate.PadRight(8, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(UserDef.PadRight(12, ' ')));

                bData = ms.ToArray();
            }
            finally
            {
                bw.Close();
                ms.Close();
            }

            return bData;
        }
    }
}
