/*
 * Builds an error record from a reply whose code is nonzero: the code always comes from
 * Utils.get_code, while the message is parsed by MB530 or MB606 for those data types and read as
 * raw text otherwise.
 */
using System;
using System.Text;
using VelneNo;

namespace PriraLia
{
    /// <summary>回覆代碼非 0 時的錯誤訊息</summary>
    public class MBError
    {
        public ushort dataType { get; private set; }

        public ushort code { get; private set; }

        public string msg { get; private set; }

        public MBError(ushort dataType, byte[] src)
        {
            this.dataType = dataType;
            code = Utils.get_code(src);
            switch (dataType)
            {
                case 530:
                    msg = new MB530(src).ErrMsg;
                    break;
                case 606:
                    msg = new MB606(src).ErrorMessage;
                    break;
                // Bytes from offset 21 onward are decoded as UTF-8, and Trim drops NUL padding and
                // spaces at both ends, so a buffer of exactly 21 bytes gives an empty message.
                default:
                    // 代碼之後為錯誤訊息
                    msg = Encoding.UTF8.GetString(src, 21, Math.Max(0, src.Length - 21)).Trim('\0', ' ');
                    break;
            }
        }
    }
}
