/*
 * Builds or parses a 13-byte type-283 request: a 2-byte user number, one recovery-type character,
 * a 3-character broker id and a 7-character account. The parameterless constructor sets Topic to
 * "FReport.Sv" for sending. toBytes writes only these body bytes, and toLog lists them
 * pipe-separated after the type code.
 */
using System;
using System.IO;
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
    /// 返回：
    ///  • MB312/MB313
    /// </summary>
    public class MB283 : VelneNo.MomBase
    {
        #region Public Members
        public string Topic { get; set; }
        public ushort User_no { get; set; }
        public char Recover_type { get; set; }
        public string Broker_id { get; set; }
        public string Account { get; set; }
        #endregion
        #region Private Members
        /// <summary>
        /// The body is 2 + 1 + 3 + 7 = 13 bytes.
        /// </summary>
        private readonly ushort LEN = 13;
        private readonly ushort DT = 283;
        #endregion
        #region Constructors
        public MB283()
        {
            Topic = "FReport.Sv";
            base.dataType = DT;
            base.length = LEN;
        }

        /// <summary>
        /// This path never sets Topic, so a parsed instance reports a null Topic. src must hold
        /// momBodyStart + 13 bytes.
        /// </summary>
        public MB283(Byte[] src)
        {
            base.dataType = DT;
            base.length = LEN;

            Int32 index = momBodyStart;

            User_no = BitConverter.ToUInt16(src, index);
            index += 2;
            Recover_type = (Char)src[index]; index += 1;
            Broker_id = ASCIIEncoder.GetString(src, index, 3).Trim();index += 3;
            Account = ASCIIEncoder.GetString(src, index, 7).Trim();index += 7;
        }
        #endregion

        #region toString
        public override string toLog()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(dataType).Append('|');
            sb.Append(User_no).Append('|');
            sb.Append(Recover_type).Append('|');
            sb.Append(Broker_id).Append('|');
            sb.Append(Account);
            
            return sb.ToString();
        }

        public override string ToString()
        {
            return this.toLog();
        }
        #endregion

        #region toBytes
        /// <summary>
        /// Broker_id and Account must be non-null. Longer values are not cut, so an 8-character
        /// account would make the body 14 bytes. User_no is written in native byte order, matching
        /// the read in the byte constructor.
        /// </summary>
        public override byte[] toBytes()
        {
            //===Variables===
            System.IO.MemoryStream _ms = new System.IO.MemoryStream();
            System.IO.BinaryWriter _bw = new System.IO.BinaryWriter(_ms);

            Byte[] _result_array = null;
            try
            {
                //===MomHeader===
                #region Header

                _bw.Write(BitConverter.GetBytes(User_no), 0, 2);
                _bw.Write(Recover_type);
                _bw.Write(ASCIIEncoder.GetBytes(Broker_id.PadRight(3, ' ')));
                _bw.Write(ASCIIEncoder.GetBytes(Account.PadRight(7, ' ')));

                #endregion
                _result_array = _ms.ToArray();
            }
            finally
            {
                _bw.Close();
                _ms.Close();
            }

            return _result_array;
        }
        #endregion
    }
}
