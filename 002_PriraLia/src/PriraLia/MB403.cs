/*
 * Builds a recovery request of data type 403 and writes it as a 14-byte message. The message holds
 * a two-byte user number, a one-char recovery type, and the broker and account strings
 * space-padded to 4 and 7 bytes. The constructor presets topic to a fixed report topic, which
 * callers may change.
 */
using System;
using System.Text;
using System.IO;
using VelneNo;

namespace PriraLia
{
    /// <summary>
    /// Request MesgQ Packet 恢復回報
    /// </summary>
    public class MB403 : MomBase
    {
        public string topic { get; set; }
        public ushort user_no { get; set; }
        public char recover_type { get; set; }
        public string broker_id { get; set; }
        public string account { get; set; }

        #region private變數
        /// <summary>
        /// Equals what toBytes writes when every value fits: 2+1+4+7 = 14.
        /// </summary>
        private readonly ushort LEN = 14;
        private readonly ushort DT = 403;
        #endregion
        public MB403()
            : base()
        {
            topic = "SReport.Sv";
            base.dataType = DT;      //通訊協定的代碼
            base.length = LEN;   //本身資料格式長度
        }

        public override string toLog()
        {
            StringBuilder sLog = new StringBuilder();

            sLog.Append(dataType).Append('|')
                .Append(user_no).Append('|')
                .Append(recover_type).Append('|')
                .Append(broker_id).Append('|')
                .Append(account);
            return sLog.ToString();
        }
        public override string ToString()
        {
            return toLog();
        }

        public override byte[] toBytes()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter sw = new BinaryWriter(ms);

            byte[] rs = null;
            try
            {
                sw.Write(BitConverter.GetBytes(user_no), 0, 2);
                // BinaryWriter writes the char in UTF-8 by default, so only an ASCII value keeps
                // it to one byte. Longer broker_id or account strings are not cut and lengthen the
                // message; null ones throw.
                sw.Write(recover_type);
                sw.Write(ASCIIEncoder.GetBytes(broker_id.PadRight(4, ' ')));
                sw.Write(ASCIIEncoder.GetBytes(account.PadRight(7, ' ')));

                rs = ms.ToArray();
            }
            finally
            {
                sw.Close();
                ms.Close();
                sw = null;
                ms = null;
            }
            return rs;
        }
    }
}
