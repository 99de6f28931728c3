/*
 * Builds the outgoing group cover-detail query (COVER_DETAIL_GROUP_Q_EX) and serialises its body
 * as a fixed block: a 2-byte user number in host byte order, then space-padded text of 7, 7, 3, 6
 * and 12 characters. The constructor sets Topic, dataType and length; callers must set every
 * string property before calling toBytes.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using VelneNo;


namespace PriraLia
{
    public class MB315 : MomBase
    {
        /// <summary>
        /// 37 = 2 + 7 + 7 + 3 + 6 + 12, matching the widths toBytes writes.
        /// </summary>
        private readonly ushort LEN = 37;
        private readonly ushort DT = (ushort)MsgDataType.COVER_DETAIL_GROUP_Q_EX;
        public string Topic { get; set; }
        public ushort User_no { get; set; }
        public String Branch_code { get; set; }
        public String Account { get; set; }
        public String CustGroup { get; set; }
        public String TraderNo { get; set; }
        public String User_def { get; set; }

        public MB315()
        {
            Topic = "FutFinaCN.Sv";
            dataType = DT;
            length = LEN;
        }

        public override string toLog()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(User_no).Append('|').Append(Branch_code).Append('|').Append(Account).Append('|').Append(CustGroup).Append('|').
                Append(TraderNo).Append('|').Append(User_def);

            return sb.ToString();
        }

        public override string ToString()
        {
            return toLog();
        }

        public override byte[] toBytes()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(ms);

            byte[] message = null;
            try
            {
                writer.Write(BitConverter.GetBytes(User_no), 0, 2);
                // PadRight only adds spaces and never shortens, so each value must already fit its
                // width for the body to stay 37 bytes. A null property throws
                // NullReferenceException here.
                writer.Write(ASCIIEncoder.GetBytes(Branch_code.PadRight(7, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(Account.PadRight(7, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(CustGroup.PadRight(3, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(TraderNo.PadRight(6, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(User_def.PadRight(12, ' ')));

                message = ms.ToArray();
            }
            finally
            {
                //关闭当前流并释放所有与之关联的资源  
                writer.Close();
                ms.Close();
            }
            return message;
        }
    }
}
