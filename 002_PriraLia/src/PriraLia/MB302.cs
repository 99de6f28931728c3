/*
 * Builds a type 302 request for the "Financial.Sv" topic from fields the caller sets; it has no
 * parsing constructor. toBytes writes only the 37-byte body, 2+4+5+7+7+12, with user_no in machine
 * byte order and text fields space-padded.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace PriraLia
{
    public class MB302 : VelneNo.MomBase
    {
        #region properties
        public UInt16 user_no;

        public string branch_code;

        public string comp_code;

        public string account;

        public string subaccount;

        public string user_def;

        public string topic { get; set; }
        #endregion

        private readonly UInt16 LEN = 37;
        private readonly UInt16 DT = 302;

        public MB302()
        {
            this.topic = "Financial.Sv";
            this.dataType = DT;
            this.length = LEN;
        }

        /// <summary>
        /// Unlike the other records, this log line does not start with the data type.
        /// </summary>
        public override string toLog()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(this.user_no).Append('|')
            .Append(this.branch_code).Append('|')
            .Append(this.comp_code).Append('|')
            .Append(this.account).Append('|')
            .Append(this.subaccount).Append('|')
            .Append(this.user_def);
            return sb.ToString();
        }

        public override string ToString()
        {
            return toLog();
        }

        public override byte[] toBytes()
        {
            var ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            byte[] bytes = null;
            try
            {
                // Every text field must be set before this call, because PadRight on null throws.
                // A value longer than its width is written whole and shifts the later fields.
                bw.Write(BitConverter.GetBytes(user_no), 0, 2);
                bw.Write(ASCIIEncoder.GetBytes((branch_code).PadRight(4, ' ')));
                bw.Write(ASCIIEncoder.GetBytes((comp_code).PadRight(5, ' ')));
                bw.Write(ASCIIEncoder.GetBytes((account).PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes((subaccount).PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes((user_def).PadRight(12, ' ')));
                bytes = ms.ToArray();
            }
            finally
            {
                bw.Close();
                ms.Close();
                bw = null;
                ms = null;
            }
            return bytes;
        }
        
    }
}
