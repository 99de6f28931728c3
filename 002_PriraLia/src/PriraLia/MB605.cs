/*
 * Builds the outgoing body tagged 605 on topic Gtd.Sv from values passed to its internal
 * constructor; it parses nothing. toBytes writes a 2-byte user number, then space-padded ASCII
 * text for broker, account, department, sub-account, sequence key and date. It then writes one
 * Workable byte, followed by commodity and user-defined text. Nothing in the class assigns
 * Workable, so it is always written as 'N'. toLog gives a pipe-separated line, which ToString
 * returns.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using VelneNo;

namespace PriraLia
{
    /// <summary>
    /// 網路單跨公司帳號查詢IN 60500
    /// </summary>
    public class MB605 : MomBase
    {
        //flat
        public string Topic { get; private set; }
        public ushort UserNo { get; private set; }
        public string BrokerID { get; private set; }
        public string Account { get; private set; }
        public string Department { get; private set; }
        public string SubAccount { get; private set; }
        public string SequenceKey { get; private set; }
        public string Date { get; private set; }        
        public char Workable { get; private set; } = 'N';
        public string Commodity { get; private set; }
        public string UserDefine { get; set; }

        readonly ushort LEN = 71;
        readonly ushort DT = 605;

        #region construction
        /// <summary>
        /// The arguments are stored as given and none is checked. A null string here makes toBytes
        /// throw on PadRight, and a value longer than its width pushes every later field along.
        /// </summary>
        internal MB605(ushort userNo, string brokerId, string account, string department, string subAccount, string seqKey, string date, string commodity, string userDef)
        {
            Topic = "Gtd.Sv";
            dataType = DT;
            length = LEN;
            UserNo = userNo;
            BrokerID = brokerId;
            Account = account;
            Department = department;
            SubAccount = subAccount;
            SequenceKey = seqKey;
            Date = date;
            Commodity = commodity;
            UserDefine = userDef;
        }
        #endregion

        #region override methods
        public override string toLog()
        {
            StringBuilder log = new StringBuilder();
            log.Append(this.dataType).Append('|');
            log.Append(this.UserNo).Append('|');
            log.Append(this.BrokerID).Append('|');
            log.Append(this.Account).Append('|');
            log.Append(this.Department).Append('|');
            log.Append(this.SubAccount).Append('|');
            // The log puts Commodity before SequenceKey and Date, unlike the byte order in
            // toBytes, and leaves out Workable.
            log.Append(this.Commodity).Append('|');
            log.Append(this.SequenceKey).Append('|');
            log.Append(this.Date).Append('|');
            log.Append(this.UserDefine);
            return log.ToString();
        }

        public override string ToString()
        {
            return this.toLog();
        }

        public override byte[] toBytes()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);

            byte[] result = null;
            try
            {
                // Takes exactly the two bytes of the ushort, in machine byte order.
                bw.Write(BitConverter.GetBytes(UserNo), 0, 2);
                bw.Write(ASCIIEncoder.GetBytes(BrokerID.PadRight(3, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Account.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Department.PadRight(4, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(SubAccount.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(SequenceKey.PadRight(19, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Date.PadRight(8, ' ')));
                // Written as a char through the writer's UTF-8 encoding, so 'N' takes one byte.
                bw.Write(Workable);               
                bw.Write(ASCIIEncoder.GetBytes(Commodity.PadRight(7, ' ')));
                // UserDefine has a public setter, so it may change between construction and this
                // call; it must still be non-null here.
                bw.Write(ASCIIEncoder.GetBytes(UserDefine.PadRight(12, ' ')));               
                result = ms.ToArray();
            }
            finally
            {
                bw.Close();
                ms.Close();
            }
            return result;
        }
        #endregion
    }
}
