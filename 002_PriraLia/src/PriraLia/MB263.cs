/*
 * Holds the login number, broker, account and operator fields of a data-type-263 request addressed
 * to the "Money.Sv" topic. toBytes serializes only the fixed-width body; the header framing is not
 * written here.
 */
using VelneNo;
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace PriraLia
{
    class MB263 : MomBase
    {
        public string Topic { get; private set; }
        /// <summary>
        /// 登入代號
        /// </summary>
        internal ushort UserNo { get; set; }
        /// <summary>
        /// 期貨公司代號
        /// </summary>
        public string BrokerId { get; private set; }
        /// <summary>
        /// 帳號
        /// </summary>
        public string Account { get; private set; }
        /// <summary>
        /// 操作人代號
        /// </summary>
        public string UserDef { get; private set; }

        private readonly ushort LEN = 30;
        private readonly ushort DT = 263;

        /// <summary>
        /// All three strings must be non-null, since toBytes calls PadRight on each.
        /// </summary>
        internal MB263(ushort userNo, string brokerId, string account, string userDef)
        {
            this.Topic = "Money.Sv";
            this.dataType = DT;
            this.length = LEN;
            this.UserNo = userNo;
            this.BrokerId = brokerId;
            this.Account = account;
            this.UserDef = userDef;
        }

        public override string toLog()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(this.dataType).Append('|').Append(UserDef).Append('|').Append(UserNo).Append('|').Append(BrokerId).Append('|').Append(Account);
            return sb.ToString();
        }

        public override string ToString()
        {
            return toLog();
        }

        public override byte[] toBytes()
        {
            MemoryStream MS = new MemoryStream();
            BinaryWriter BW = new BinaryWriter(MS);
            byte[] rByte = null;

            try
            {
                // The body is the 2-byte UserNo in machine byte order, followed by space-padded
                // text of 7, 7 and 12 bytes, 28 bytes in all when each value fits; PadRight never
                // truncates, so a longer value shifts every later field.
                BW.Write(BitConverter.GetBytes(UserNo), 0, 2);
                BW.Write(ASCIIEncoder.GetBytes(BrokerId.PadRight(7, ' ')));
                BW.Write(ASCIIEncoder.GetBytes(Account.PadRight(7, ' ')));
                BW.Write(ASCIIEncoder.GetBytes(UserDef.PadRight(12, ' ')));

                // ToArray is taken inside try so the bytes are captured before finally closes the
                // writer, which also closes the stream.
                rByte = MS.ToArray();
            }
            finally
            {
                BW.Close();
                MS.Close();
            }

            return rByte;
        }
    }
}
