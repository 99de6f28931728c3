/*
 * Parses a received body tagged 606 from momBodyStart. The body holds a result code, 12 chars of
 * user data and an error message whose byte count comes from the 2-char length field read just
 * before it. toLog prints these as a pipe-separated line with no trailing pipe.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PriraLia;
using VelneNo;

namespace PriraLia
{
    /// <summary>
    /// 網路單跨公司帳號查詢OUT 60600
    /// </summary>
    public class MB606 : MomBase
    {
        //flat
        public ushort Code { get; private set; }
        public string UserDef { get; private set; }

        protected int MsgLen;
        public string ErrorMessage { get; private set; }

        readonly ushort DT = 606;

        #region construction
        public MB606(byte[] src)
        {
            dataType = DT;
            length = 0;

            int index = momBodyStart;

            Code = BitConverter.ToUInt16(src, index);
            index += 2;

            UserDef = ASCIIEncoder.GetString(src, index, 12).Trim();
            index += 12;

            // If the length text does not parse, MsgLen stays 0 and ErrorMessage becomes empty.
            // With "15", the next 15 bytes are decoded as UTF-8.
            int.TryParse(ASCIIEncoder.GetString(src, index, 2).Trim(), out MsgLen);

            index += 2;

            ErrorMessage = UTF8Encoder.GetString(src, index, MsgLen).Trim();
        }
        #endregion

        #region override methods
        public override string toLog()
        {
            StringBuilder log = new StringBuilder();
            log.Append(this.dataType).Append('|');
            log.Append(this.Code).Append('|');
            log.Append(UserDef).Append('|');
            log.Append(this.MsgLen).Append('|');
            log.Append(this.ErrorMessage).Append('|');
            // Drops the pipe appended after ErrorMessage, so the line ends on the message text.
            log.Remove(log.Length - 1, 1);
            return log.ToString();
        }

        public override string ToString()
        {
            return this.toLog();
        }
        #endregion


    }
}
