/*
 * Builds or parses a 35-byte type-510 body: a 2-byte user number, then five text fields
 * space-padded to 3, 7, 4, 7 and 12 bytes. The parameterless constructor prepares an outgoing
 * message, setting topic to "FFinancial.Sv" and Department to empty. The byte[] constructor reads
 * the same layout from momBodyStart. toBytes writes only these body bytes, with none of the STX,
 * header or ETX that MB501 adds.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace PriraLia
{
    public class MB510 : VelneNo.MomBase
    {
        private readonly ushort LEN = 13;
        private readonly ushort DT = 510;
        public string topic { get; set; }
        /// <summary>
        /// Only Department is given a value here. BranchCode, account, SubAcc and UserDef stay null
        /// and must be set before toBytes, because PadRight on null throws.
        /// </summary>
        public MB510()
        {
            topic = "FFinancial.Sv";
            this.dataType = DT;
            this.length = LEN;
            Department = string.Empty;
        }
        public MB510(byte[] src) 
        {
            this.dataType = DT;
            this.length = LEN;
            int pt = momBodyStart;
            // BitConverter reads user_no in machine byte order, the same order toBytes uses to
            // write it.
            this.user_no = BitConverter.ToUInt16(src, pt); pt += 2;    
            this.BranchCode  = ASCIIEncoder.GetString(src, pt, 3).Trim(); pt += 3;
            this.account = ASCIIEncoder.GetString(src, pt, 7).Trim() ; pt += 7 ;
            this.Department = ASCIIEncoder.GetString(src, pt, 4).Trim() ; pt += 4 ;
            this.SubAcc = ASCIIEncoder.GetString(src, pt, 7).Trim() ; pt += 7;
            this.UserDef = ASCIIEncoder.GetString(src, pt, 12).Trim() ; pt += 12;        
             
        }

        public string Department;

        public ushort user_no { get; set; }
        public string BranchCode{ get; set; }
        public string account{ get; set; }
        public string SubAcc{ get; set; }
        public string UserDef{ get; set; }
        public override string toLog()
        {
            // Joins dataType and the six fields with '|' in wire order, with no trailing
            // delimiter.
            StringBuilder sb = new StringBuilder();
            sb.Append(dataType).Append('|');
            sb.Append(user_no).Append('|');
            sb.Append(BranchCode).Append('|');
            sb.Append(account).Append('|');
            sb.Append(Department).Append('|');
            sb.Append(SubAcc).Append('|');
            sb.Append(UserDef);
            return sb.ToString();
        }

        public override string ToString()
        {
            return (this.toLog());
        }

        public override byte[] toBytes()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            byte[] buf = null;
            
            try
            {
                // Writes in the order and at the widths the byte[] constructor reads. Output
                // placed at momBodyStart therefore parses back to the same trimmed values.
                bw.Write(BitConverter.GetBytes(user_no), 0, 2);
                //BROKER ID	String	3	期貨商代號
                bw.Write(ASCIIEncoder.GetBytes(BranchCode.PadRight(3, ' ')));
                //ACCOUNT	String	7	客戶帳號
                bw.Write(ASCIIEncoder.GetBytes(account.PadRight(7, ' ')));
                //DEPARTMENT	String	4	客戶資料
                bw.Write(ASCIIEncoder.GetBytes(Department.PadRight(4, ' ')));
                //SUB_ACCOUNT	String	7	客戶帳號
                bw.Write(ASCIIEncoder.GetBytes(SubAcc.PadRight(7, ' ')));
                //USERDEF	String	12	User Define
                bw.Write(ASCIIEncoder.GetBytes(UserDef.PadRight(12, ' ')));

                buf = ms.ToArray();
            }
            finally
            {
                bw.Close();
                ms.Close();
                bw = null;
                ms = null;
            }
            return buf;
        }


    }
}
