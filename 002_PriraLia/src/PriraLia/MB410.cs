/*
 * Represents a financial data request of data type 410, built either by setting properties for
 * sending or by parsing received bytes. Both directions use the same 30-byte layout: a two-byte
 * user number followed by branch code, account, sub-account and user-defined text of 4, 7, 5 and
 * 12 bytes. Bytes from toBytes, read back through the byte constructor, give the same values once
 * padding is trimmed, provided each value fits its width. Only the parameterless constructor sets
 * topic; a parsed instance leaves it null.
 */
using System;
using System.Text;
using System.IO;
using VelneNo;

namespace PriraLia
{
    /// <summary>
    /// Request Get Financial Data
    /// </summary>
    public class MB410 : MomBase
    {
        public string topic { get; set; }
        public ushort UserNo { get; set; }
        public string BranchCode { get; set; }
        public string Account { get; set; }
        public string SubAccount { get; set; }
        public string UserDef { get; set; }

        #region private變數
        private readonly ushort LEN = 30;
        private readonly ushort DT = 410;
        #endregion
        public MB410()
            : base()
        {
            topic = "SFinancial.Sv";
            base.dataType = DT;      //通訊協定的代碼
            base.length = LEN;   //本身資料格式長度   
        }

        public MB410(byte[] src) : base()
        {
            base.dataType = DT;      //通訊協定的代碼
            base.length = LEN;   //本身資料格式長度

            int pos = momBodyStart;

            // Reads the user number in the platform byte order, which matches
            // BitConverter.GetBytes in toBytes on the same kind of machine.
            UserNo = BitConverter.ToUInt16(src, pos);
            pos += 2;
            BranchCode = ASCIIEncoder.GetString(src, pos, 4).Trim();
            pos += 4;
            Account = ASCIIEncoder.GetString(src, pos, 7).Trim();
            pos += 7;
            SubAccount = ASCIIEncoder.GetString(src, pos, 5).Trim();
            pos += 5;
            UserDef = ASCIIEncoder.GetString(src, pos, 12).Trim();
            pos += 12;
        }

        public override string toLog()
        {
            StringBuilder sLog = new StringBuilder();

            sLog.Append(dataType).Append('|')
                .Append(UserNo).Append('|')
                .Append(BranchCode).Append('|')
                .Append(Account).Append('|')
                .Append(SubAccount).Append('|')
                .Append(UserDef);
            return sLog.ToString();
        }
        public override string ToString()
        {
            return toLog();
        }

        public override byte[] toBytes()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter sw = new BinaryWriter(ms);

            byte[] rs = null;
            try
            {
                // A string longer than its width is written in full and shifts later fields. A
                // null one throws NullReferenceException, so all four strings must be set before
                // calling.
                sw.Write(BitConverter.GetBytes(UserNo), 0, 2);
                sw.Write(ASCIIEncoder.GetBytes(BranchCode.PadRight(4, ' ')));
                sw.Write(ASCIIEncoder.GetBytes(Account.PadRight(7, ' ')));
                sw.Write(ASCIIEncoder.GetBytes(SubAccount.PadRight(5, ' ')));
                sw.Write(ASCIIEncoder.GetBytes(UserDef.PadRight(12, ' ')));

                rs = ms.ToArray();
            }
            finally
            {
                sw.Close();
                ms.Close();
                sw = null;
                ms = null;
            }
            return rs;
        }
    }
}
