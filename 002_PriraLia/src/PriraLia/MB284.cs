/*
 * Parses a received type-284 message into an on/off flag, a broker id and an account, and renders
 * them as pipe-separated text. toBytes throws, so instances cannot be sent. The body is read as 1
 * + 3 + 7 = 11 bytes starting at momBodyStart.
 */
using System;
using System.Linq;
using System.Text;

namespace PriraLia
{
    /// <summary>
    /// 栏位：
    ///  • userno - 柜台帐号
    ///  • reply_type - 资料类型
    ///  • broker_id - 分公司
    ///  • account - 账号
    ///  out : Session To SignalR
    /// 返回：
    ///  • MB312/MB313
    /// </summary>
    public class MB284 : VelneNo.MomBase
    {
        public char On_off { get; set; }
        public string Broker_id { get; set; }
        public string Account { get; set; }
        private readonly ushort LEN = 1;
        private readonly ushort DT = 284;

        #region Constructors
        public MB284(Byte[] src)
        {
            base.dataType = DT;
            base.length = LEN;

            Int32 index = momBodyStart;

            // Any non-zero byte counts as on: 0x00 gives '0', while 0x01 and 0xFF both give '1'.
            if (src[index] == 0x00)
            {
                On_off = '0';
            }
            else
            {
                On_off = '1';
            }
            index += 1;
            Broker_id = ASCIIEncoder.GetString(src, index, 3).Trim();index += 3;
            Account = ASCIIEncoder.GetString(src, index, 7).Trim();index += 7;
        }
        #endregion

        #region toString
        /// <summary>
        /// Unlike MB283, this line ends with a separator after Account.
        /// </summary>
        public override string toLog()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(dataType).Append('|');
            sb.Append(On_off).Append('|');
            sb.Append(Broker_id).Append('|');
            sb.Append(Account).Append('|');

            return sb.ToString();
        }

        public override string ToString()
        {
            return this.toLog();
        }
        #endregion

        #region toBytes
        public override byte[] toBytes()
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
