/*
 * Builds the request body with data type 333 for the topic "FutFinaCN.Sv". The caller sets the
 * properties, and toBytes packs them into 37 bytes: a two-byte user number followed by ASCII
 * fields space-padded to 7, 7, 3, 6 and 12 characters. That total of 37 is the value stored as
 * length. toLog and ToString give the same fields separated by pipes.
 */
using VelneNo;
using System;
using System.IO;
using System.Text;

namespace PriraLia
{
    public class MB333 : MomBase
    {
        public string Topic { get; set; }
        public ushort User_no { get; set; }  //使用着代码
        public string Branch_code { get; set; }  //分公司代码
        public string Account { get; set; }  //客户账号
        public string CustGroup { get; set; } //客户群
        public string TraderNo { get; set; } //交易员代码
        public string User_def { get; set; }  //user_define
        private readonly ushort LEN = (ushort)37;
        private readonly ushort DT = (ushort)333;

        public MB333()
        {
            this.Topic = "FutFinaCN.Sv";
            this.dataType = DT;
            this.length = LEN;
        }

        public override string toLog()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(User_no).Append('|')
                .Append(Branch_code).Append('|')
                .Append(Account).Append('|')
                .Append(CustGroup).Append('|')
                .Append(TraderNo).Append('|')
                .Append(User_def);
            return sb.ToString();
        }

        public override string ToString()
        {
            return toLog();
        }

        public override byte[] toBytes()
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);

            byte[] data = null;
            try
            {
                // Every string property starts null, so each must be set before toBytes is called.
                // Otherwise toBytes throws at the first null PadRight.
                writer.Write(BitConverter.GetBytes(User_no), 0, 2);
                // Branch_code is padded to seven characters here. Padding never truncates, so a
                // longer value shifts the following fields and makes the body longer than 37
                // bytes.
                writer.Write(ASCIIEncoder.GetBytes(Branch_code.PadRight(7, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(Account.PadRight(7, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(CustGroup.PadRight(3, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(TraderNo.PadRight(6, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(User_def.PadRight(12, ' ')));

                // The array is taken before the finally block closes the stream. If a write
                // throws, the exception leaves the method after both the writer and the stream are
                // closed.
                data = stream.ToArray();
            }
            finally
            {
                writer.Close();
                stream.Close();
            }
            return data;
        }
    }
}
