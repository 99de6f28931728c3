/*
 * Carries message type 325 on topic "FutFinaCN.Sv" in both directions. The parameterless
 * constructor plus property setters build a request that toBytes packs into 53 fixed-width bytes.
 * The byte[] constructor reads the same layout back out of a received buffer, and toLog prints the
 * values pipe-separated for logging.
 */
using VelneNo;
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace PriraLia
{
    /// <summary>
    /// 
    /// F_MarginRateEx_Request 保證金比率異動歷史查詢
    /// 查詢客戶保證金比率
    /// [LOGGER] 258|20:57:10|325
    ///Topic: FutFinaCN.Sv
    ///UINT16 User_no; Offset 19
    ///BYTE Branch_code[7]; Offset 21
    ///BYTE Account[7]; Offset 28
    ///BYTE CustGroup[3]; Offset 35
    ///BYTE TraderNo[6]; Offset 38
    ///BYTE DateStart[8]; Offset 44
    ///BYTE DateEnd[8]; Offset 52
    ///BYTE User_def[12]; Offset 60
    /// </summary>
    public class MB325 : MomBase
    {
        public string Topic { get; set; }
        public UInt16 UserNo { get; set; }
        public string BranchCode { get; set; }
        public string Account { get; set; }
        public string CustGroup { get; set; }
        public string TraderNo { get; set; }

        public string DateStart { get; set; }
        public string DateEnd { get; set; }
        public string UserDef { get; set; }

        private readonly ushort LEN = 13;
        private readonly ushort DT = 325;

        public MB325() : base()
        {
            Topic = "FutFinaCN.Sv";
            dataType = DT;
            length = LEN;
            // Empty defaults keep PadRight in toBytes from running on null.
            BranchCode = string.Empty;
            Account = string.Empty;
            CustGroup = string.Empty;
            TraderNo = string.Empty;
            DateStart = string.Empty;
            DateEnd = string.Empty;
            UserDef = string.Empty;
        }

        public MB325(byte[] src) : base()
        {
            // Topic is not assigned on this path, so a parsed message has a null Topic.
            dataType = DT;
            length = LEN;
            // A fixed offset of 0x13 (19) is used rather than momBodyStart. The body runs
            // 2+7+7+3+6+8+8+12 = 53 bytes, so src must hold at least 72 bytes.
            UInt16 offset = 0x13;

            UserNo = BitConverter.ToUInt16(src, offset);
            offset += 2;
            // Each text field is trimmed after decoding, so the padding spaces toBytes adds come
            // back off; a value that really ended in spaces loses them.
            BranchCode = ASCIIEncoder.GetString(src, offset, 7).Trim();
            offset += 7;
            Account = ASCIIEncoder.GetString(src, offset, 7).Trim();
            offset += 7;
            CustGroup = ASCIIEncoder.GetString(src, offset, 3).Trim();
            offset += 3;
            TraderNo = ASCIIEncoder.GetString(src, offset, 6).Trim();
            offset += 6;
            DateStart = ASCIIEncoder.GetString(src, offset, 8).Trim();
            offset += 8;
            DateEnd = ASCIIEncoder.GetString(src, offset, 8).Trim();
            offset += 8;
            // Last field, so offset is not advanced after it.
            UserDef = ASCIIEncoder.GetString(src, offset, 12).Trim();
        }

        override public string toLog()
        {
            StringBuilder sb = new StringBuilder();
            // Log order puts TraderNo before Account, unlike the wire order, and ends without a
            // trailing '|'.
            sb.Append(dataType).Append('|').
                Append(UserNo).Append('|').
                Append(BranchCode).Append('|').
                Append(TraderNo).Append('|').
                Append(Account).Append('|').
                Append(CustGroup).Append('|').
                Append(DateStart).Append('|').
                Append(DateEnd).Append('|').
                Append(UserDef);

            return sb.ToString();
        }

        override public string ToString()
        {
            return toLog();
        }

        override public byte[] toBytes()
        {
            MemoryStream buffer = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(buffer);
            byte[] retVal = null;
            try
            {
                writer.Write(BitConverter.GetBytes(UserNo), 0, 2);
                // PadRight only pads; a BranchCode longer than 7 characters is written whole and
                // pushes every later field along.
                writer.Write(ASCIIEncoder.GetBytes(BranchCode.PadRight(7, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(Account.PadRight(7, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(CustGroup.PadRight(3, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(TraderNo.PadRight(6, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(DateStart.PadRight(8, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(DateEnd.PadRight(8, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(UserDef.PadRight(12, ' ')));
                retVal = buffer.ToArray();
            }
            finally
            {
                // Closed on success and on failure; retVal is only returned when every write
                // succeeded.
                writer.Close();
                buffer.Close();
            }
            return retVal;
        }
    }
}
