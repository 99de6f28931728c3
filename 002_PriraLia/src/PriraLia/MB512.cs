/*
 * Builds or parses a 43-byte type-512 body: a 2-byte user number, then branch code, account,
 * department, sub-account, exchange and user-defined text space-padded to 3, 7, 4, 7, 8 and 12
 * bytes. The parameterless constructor prepares an outgoing message, with topic set to
 * "FFinancial.Sv" and Department empty. The byte[] constructor reads the same layout from
 * momBodyStart. toBytes writes only the body, with no STX, header or ETX. toLog and ToString give
 * a pipe-joined line.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace PriraLia
{
    public class MB512:VelneNo.MomBase
    {
        private readonly ushort LEN = 13;
        private readonly ushort DT = 512;
        public string topic { get; set; }
        /// <summary>
        /// Only Department is set here. BranchCode, Account, SubAccount, Exchange and UserDef stay
        /// null and must be filled before toBytes, because PadRight on null throws.
        /// </summary>
        public MB512()
        {
            topic = "FFinancial.Sv";
            this.dataType = DT;
            this.length = LEN;
            Department = string.Empty;
        }

        public MB512(byte[] src) 
        {
            this.dataType = DT;
            this.length = LEN;
            int pt = momBodyStart;
            // UserNo is read in BitConverter's machine byte order, the same order toBytes writes.
            this.UserNo = BitConverter.ToUInt16(src, pt); pt += 2;
            this.BranchCode = ASCIIEncoder.GetString(src, pt, 3).Trim(); pt += 3;
            this.Account = ASCIIEncoder.GetString(src, pt, 7).Trim(); pt += 7;
            this.Department = ASCIIEncoder.GetString(src, pt, 4).Trim(); pt += 4;
            this.SubAccount = ASCIIEncoder.GetString(src, pt, 7).Trim(); pt += 7;
            this.Exchange = ASCIIEncoder.GetString(src, pt, 8).Trim(); pt += 8;
            this.UserDef = ASCIIEncoder.GetString(src, pt, 12).Trim(); pt += 12;        
             
        }


        public ushort UserNo;
        public string BranchCode;
        public string Account;
        public string Department;
        public string SubAccount;
        public string Exchange;
        public string UserDef;

        public override string toLog()
        {
            // Joins dataType and the seven fields in wire order with '|', with no trailing
            // delimiter.
            StringBuilder sb = new StringBuilder();
            sb.Append(dataType).Append('|');
            sb.Append(UserNo).Append('|');
            sb.Append(BranchCode).Append('|');
            sb.Append(Account).Append('|');
            sb.Append(Department).Append('|');
            sb.Append(SubAccount).Append('|');
            sb.Append(Exchange).Append('|');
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
                // Writes in the order and at the widths the byte[] constructor reads. A value
                // wider than its width is not cut and shifts every later field.
                bw.Write(BitConverter.GetBytes(UserNo), 0, 2);
                //BROKER ID	String	3	期貨商代號
                bw.Write(ASCIIEncoder.GetBytes(BranchCode.PadRight(3, ' ')));
                //ACCOUNT	String	7	客戶帳號
                bw.Write(ASCIIEncoder.GetBytes(Account.PadRight(7, ' ')));
                //DEPARTMENT	String	4	客戶資料
                bw.Write(ASCIIEncoder.GetBytes(Department.PadRight(4, ' ')));
                //SUB_ACCOUNT	String	7	客戶帳號
                bw.Write(ASCIIEncoder.GetBytes(SubAccount.PadRight(7, ' ')));
                //EXCH	String	8	交易所
                bw.Write(ASCIIEncoder.GetBytes(Exchange.PadRight(8, ' ')));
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
