/*
 * Builds an outgoing request with a user number, broker id, account, one-character kind and a
 * caller-defined tag. It turns these into a fixed-position byte body for sending, or into a
 * pipe-separated line for logging. The constructor sets the topic, the type code 261 and the
 * length.
 */
using System;
using System.IO;
using System.Text;

using VelneNo;

namespace PriraLia
{
    internal class MB261 : MomBase
    {
        private readonly ushort LEN = 30;

        private readonly ushort DT = 261;

        public string Topic { get; private set; }

        internal ushort UserNo { get; set; }

        public string BrokerId { get; private set; }

        public string Account { get; private set; }

        public char Kind { get; private set; }

        public string UserDef { get; private set; }

        internal MB261(ushort userNo, string brokerId, string account, string userDef, char kind)
        {
            Topic = "Money.Sv";
            this.dataType = DT;
            this.length = LEN;

            UserNo = userNo;
            BrokerId = brokerId;
            Account = account;
            UserDef = userDef;
            Kind = kind;
        }

        public override string toLog()
        {
            var sb = new StringBuilder();
            sb.Append(this.dataType).Append('|').Append(UserDef).Append('|')
              .Append(UserNo).Append('|').Append(BrokerId).Append('|').Append(Account).Append('|').Append(Kind);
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
                // The body order is UserNo (2 bytes), Kind, then BrokerId, Account and UserDef
                // right-padded with spaces to 7, 7 and 12 characters. PadRight never shortens, so
                // a longer value widens its field and shifts every field after it. A null string
                // throws here.
                bw.Write(BitConverter.GetBytes(UserNo), 0, 2);
                // Kind goes through BinaryWriter's default UTF-8 encoding, so an ASCII character
                // takes exactly one byte.
                bw.Write(Kind);
                bw.Write(ASCIIEncoder.GetBytes(BrokerId.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Account.PadRight(7, ' ')));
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
