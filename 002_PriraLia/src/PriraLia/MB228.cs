/*
 * Builds a request for temporary futures account data. The caller sets the five identifying fields
 * and the user field, and toBytes writes them as one 37-byte fixed-width block that matches LEN.
 * Topic defaults to a fixed service name but can be reassigned. toLog and ToString list the fields
 * separated by pipes.
 */
using System;
using System.Data;
using System.IO;
using System.Text;

namespace PriraLia
{

    /// <summary>
    /// 期貨帳務臨時資料查詢(含結算檔)
    /// </summary>
    public class MB228 : VelneNo.MomBase
    {
        public string Topic
        {
            get;
            set;
        }
        public UInt16 User_no { get; set; }
        public string Branch_code { get; set; }
        public string Account { get; set; }
        public string CustGroup { get; set; }
        public string TraderNo { get; set; }
        public string User_def { get; set; }

        private readonly UInt16 LEN = 37;

        readonly UInt16 DT = 228;

        public MB228()
        {
            // The constructor sets Topic, but since Topic has a public setter the caller can
            // replace it.
            Topic = "FutFinaCN.Sv";
            this.dataType = DT;
            this.length = LEN;
        }

        /// <summary>
        /// 記錄Log所用的字串
        /// </summary>
        /// <returns>記錄用的字串</returns>
        public override string toLog()
        {

            StringBuilder sb = new StringBuilder();
            // Unlike the other messages, this log line starts without dataType and ends without a
            // trailing separator.
            sb.Append(this.User_no).Append('|');
            sb.Append(this.Branch_code).Append('|');
            sb.Append(this.Account).Append('|'); 
            sb.Append(this.CustGroup).Append('|');
            sb.Append(this.TraderNo).Append('|');
            sb.Append(this.User_def);
            return sb.ToString();
        }

        public override string ToString()
        {
            return toLog();
        }

        /// <summary>
        /// Convert this Object to Array byte
        /// </summary>
        public override byte[] toBytes()
        {
            MemoryStream memoryStream = new MemoryStream();
            BinaryWriter streamWriter = new BinaryWriter(memoryStream);
            byte[] commBytes = null;
            try
            {
                // The fields are 2 + 7 + 7 + 3 + 6 + 12 = 37 bytes, which matches LEN when no
                // value exceeds its width. Every string must be non-null, or PadRight throws.
                streamWriter.Write(BitConverter.GetBytes(User_no), 0, 2);
                streamWriter.Write(ASCIIEncoder.GetBytes(Branch_code.PadRight(7,' ')));
                streamWriter.Write(ASCIIEncoder.GetBytes(Account.PadRight(7,' ')));
                streamWriter.Write(ASCIIEncoder.GetBytes(CustGroup.PadRight(3,' ')));
                streamWriter.Write(ASCIIEncoder.GetBytes(TraderNo.PadRight(6, ' ')));
                streamWriter.Write(ASCIIEncoder.GetBytes(User_def.PadRight(12,' ')));
                commBytes = memoryStream.ToArray();
            }
            finally
            {
                streamWriter.Close();
                memoryStream.Close();
            }
            return commBytes;
        }
    }
}
