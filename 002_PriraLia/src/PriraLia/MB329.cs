/*
 * Builds the fixed-layout request body with data type 329 for the topic "QueryCN.Sv". Callers fill
 * the public fields, and toBytes packs them in declaration order: a two-byte user number, then
 * ASCII text fields space-padded to fixed widths, with the function char in the middle. toLog and
 * ToString render the same fields as one pipe-separated line.
 */
using VelneNo;
using System;
using System.IO;
using System.Text;

namespace PriraLia
{
    class MB329 : MomBase
    {
        public ushort user_no;   //使用者代碼
        public string branch_code; //分公司代號
        public string comp_code; //交易所代號
        public string account; //客戶帳號
        public string subaccount;
        /// <summary>
        /// The function char is written by BinaryWriter in its default UTF-8 form: an ASCII
        /// character takes one byte, and a non-ASCII one would take several.
        /// </summary>
        public char function;   //功能別 0: 匯出到ＴＸＴ檔
        /// <summary>
        /// The dates default to empty, so toBytes can pad them to eight spaces when no date is
        /// given. The other string fields (branch_code, comp_code, account, subaccount, user_def)
        /// have no default, so toBytes throws if any of them is left null.
        /// </summary>
        public string startdate = "";  //起始日期   20141220
        public string enddate = "";    //結束日期   20161120
        public string user_def;  //User define

        public string topic { get; internal set; }
        private readonly ushort LEN = (ushort)53;
        private readonly ushort DT = (ushort)329;
        private readonly string Topic = "QueryCN.Sv";

        public MB329()
        {
            topic = Topic;
            this.dataType = DT;
            this.length = LEN;
        }

        public override string toLog()
        {
            
            StringBuilder sb = new StringBuilder();
            // A null field appends nothing and leaves an empty slot between two pipes.
            sb.Append(user_no).Append('|')
                .Append(branch_code).Append('|')
                .Append(comp_code).Append('|')
            .Append(account).Append('|')
            .Append(subaccount).Append('|')
            .Append(function).Append('|')
                .Append(startdate).Append('|')
                .Append(enddate).Append('|')
                .Append(user_def);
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
                // Writes exactly two bytes of user_no in the machine's byte order, which is
                // little-endian on common hardware.
                writer.Write(BitConverter.GetBytes(user_no), 0, 2);
                // PadRight and PadLeft only pad and never cut. A value longer than its width is
                // written whole and moves every later field; for example, a five-character
                // branch_code pushes comp_code one byte to the right.
                writer.Write(ASCIIEncoder.GetBytes(branch_code.PadRight(4, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(comp_code.PadRight(5, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(account.PadRight(7, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(subaccount.PadRight(7, ' ')));
                writer.Write(function);
                // The dates are right-aligned. An empty startdate becomes eight spaces, and an
                // eight-digit value such as 20141220 is written unchanged.
                writer.Write(ASCIIEncoder.GetBytes(startdate.PadLeft(8, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(enddate.PadLeft(8, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(user_def.PadRight(12, ' ')));

                // data is assigned only after every write succeeds. If a write throws, the
                // exception leaves the method once the finally block has closed both streams.
                data = stream.ToArray();
            }
            finally
            {
                writer.Close();
                stream.Close();
                writer = null;
                stream = null;
            }
            return data;
        }



    }
}
