/*
 * Parses a recovery-done message of data type 404 from received bytes into public fields and logs
 * them pipe-separated, ending with a trailing '|'. It cannot be serialized back to bytes.
 */
using System;
using System.Text;
using VelneNo;

namespace PriraLia
{
    /// <summary>
    /// Recovery Done Packet 恢復回報結束封包
    /// </summary>
    public class MB404 : MomBase
    {
        public char on_off;
        public string broker_id;
        public string account;

        #region private變數
        private readonly ushort LEN = 1;
        private readonly ushort DT = 404;
        #endregion
        public MB404(byte[] src)
            : base()
        {
            base.dataType = DT;      //通訊協定的代碼
            base.length = LEN;   //本身資料格式長度

            int pos = momBodyStart;
            // Only a 0 byte gives '0'; any other value, such as 0x01 or 0x31, gives '1'.
            if (src[pos] == 0)
            {
                on_off = '0';
            }
            else
            {
                on_off = '1';
            }
            pos += 1;
            // Broker ID and account follow as 4 and 7 trimmed ASCII bytes, so src needs at least
            // momBodyStart + 12 bytes.
            broker_id = ASCIIEncoder.GetString(src, pos, 4).Trim();
            pos += 4;
            account = ASCIIEncoder.GetString(src, pos, 7).Trim();
            pos += 7;
        }

        public override string toLog()
        {
            StringBuilder sLog = new StringBuilder();

            sLog.Append(dataType).Append('|')
                .Append(on_off).Append('|')
                .Append(broker_id).Append('|')
                .Append(account).Append('|');
            return sLog.ToString();
        }
        public override string ToString()
        {
            return toLog();
        }

        public override byte[] toBytes()
        {
            throw new NotSupportedException();
        }
    }
}
