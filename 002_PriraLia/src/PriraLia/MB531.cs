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
            var br = new BinaryWriter(ms);
            byte[] bData = null;

            try
            {
                br.Write(BitConverter.GetBytes(UserNo), 0, 2);
                br.Write(ASCIIEncoder.GetBytes(BrokerId.PadRight(3, ' ')));
                br.Write(ASCIIEncoder.GetBytes(Account.PadRight(7, ' ')));
                br.Write(ASCIIEncoder.GetBytes(Department.PadRight(4, ' ')));
                br.Write(ASCIIEncoder.GetBytes(SubAccount.PadRight(7, ' ')));
                br.Write(Type);
                br.Write(ASCIIEncoder.GetBytes(StartDate.PadRight(8, ' ')));
                br.Write(ASCIIEncoder.GetBytes(EndDate.PadRight(8, ' ')));
                br.Write(ASCIIEncoder.GetBytes(UserDef.PadRight(12, ' ')));

                bData = ms.ToArray();
            }
            finally
            {
                br.Close();
                ms.Close();
            }

            return bData;
        }
    }
}
