/*
 * Parses an inbound type 602 reply from a byte array. It reads fixed-width ASCII fields from
 * momBodyStart onward, then a UTF-8 message whose byte length comes from a three-digit field.
 * toBytes throws, so this message is only read, never written.
 */
using System;
using System.Text;
using VelneNo;

namespace PriraLia {
    public class MB602: MomBase {
        private readonly UInt16 DT = 602;
        protected int MsgLen;
        public UInt16 Code { get; private set; }
        public string UserDef { get; private set; }
        public string BrokerId { get; private set; }
        public string Account { get; private set; }
        public string ErrorCode { get; private set; }
        public string ErrorMessage { get; private set; }
        public MB602(byte[] src) {
            dataType = DT;
            length = 0;
            /// = == parsing == ///
            int ptr = momBodyStart;
            Code = BitConverter.ToUInt16(src, ptr); ptr += 2;
            UserDef = ASCIIEncoder.GetString(src, ptr, 12).Trim(); ptr += 12;
            BrokerId = ASCIIEncoder.GetString(src, ptr, 3).Trim(); ptr += 3;
            Account = ASCIIEncoder.GetString(src, ptr, 7).Trim(); ptr += 7;
            ErrorCode = ASCIIEncoder.GetString(src, ptr, 5).Trim(); ptr += 5;
            // The length is three ASCII digits, so "025" means 25 bytes. If they fail to parse,
            // MsgLen stays 0 and the message comes out empty.
            int.TryParse(ASCIIEncoder.GetString(src, ptr, 3).Trim(), out MsgLen); ptr += 3;
            ErrorMessage = UTF8Encoder.GetString(src, ptr, MsgLen).Trim();
        }
        public override string toLog() {
            StringBuilder sb = new StringBuilder();
            sb.Append(dataType).Append('|')
                .Append(Code).Append('|')
                .Append(UserDef).Append('|')
                .Append(BrokerId).Append('|')
                .Append(Account).Append('|')
                .Append(ErrorCode).Append('|')
                .Append(MsgLen).Append('|')
                .Append(ErrorMessage).Append('|');
            // Drops the trailing '|' that was appended after the last field.
            sb.Remove(sb.Length - 1, 1);
            return sb.ToString();
        }
        public override string ToString() {
            return toLog();
        }
        public override byte[] toBytes() {
            throw new NotSupportedException();
        }
    }
}
