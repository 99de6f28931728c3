/*
 * Builds a type-340 query, holding a Topic string set in the constructor, and serialises its
 * account and contract fields into a 76-byte block that matches the LEN stored as length. Callers
 * set every string property before toBytes, which pads each one to its field width. toLog lists
 * the same fields, without Topic, separated by '|'.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace PriraLia
{
    public class MB340 : VelneNo.MomBase
    {
        /// <summary>
        /// VWap.Sv
        /// </summary>
        public String Topic { get; set; }

        /// <summary>
        /// 使用者代號      
        /// </summary>
        public ushort User_no { get; set; }

        /// <summary>
        /// 受託分公司
        /// </summary>
        public String BrokerID { get; set; }

        /// <summary>
        /// 委託帳號
        /// </summary>
        public String Account { get; set; }

        /// <summary>
        /// 部門代號
        /// </summary>
        public String Dep { get; set; }
    
        /// <summary>
        /// 子帳戶
        /// </summary>
        public String SubAccount { get; set; }
        
        /// <summary>
        /// 營業員代碼
        /// </summary>
        public String Sales { get; set; }

        /// <summary>
        /// NULL
        /// </summary>
        public String Limit { get; set; }

        /// <summary>
        /// 交易契約	
        /// 期貨/選擇權:買賣代號NULL
        /// </summary>
        public String Contract { get; set; }

        public String user_def { get; set; }

        private readonly ushort LEN = 76;
        private readonly ushort DT = 340;

        public MB340()
        {
            Topic = "VWap.Sv";
            dataType = DT;
            length = LEN;           
        }

        public override string toLog()
        {
            StringBuilder buf = new StringBuilder();
            buf.Append(User_no).Append('|')
               .Append(BrokerID).Append('|')
               .Append(Account).Append('|')
               .Append(Dep).Append('|')
               .Append(SubAccount).Append('|')
               .Append(Sales).Append('|')
               .Append(Limit).Append('|')
               .Append(Contract).Append('|')
               .Append(user_def);
            return buf.ToString();
        }

        public override string ToString()
        {
            return this.toLog();
        }

        public override byte[] toBytes()
        {
            MemoryStream datastream = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(datastream);
            byte[] datas = null;
            try
            {
                // Layout: User_no 2, BrokerID 3, Account 7, Dep 4, SubAccount 7, Sales 5, dataType
                // 2, Limit 4, Contract 30 and user_def 12, giving 2+3+7+4+7+5+2+4+30+12 = 76 bytes
                // when no value exceeds its width. Both ushorts are written in machine byte order.
                bw.Write(BitConverter.GetBytes(User_no), 0, 2);
                // Only BrokerID is trimmed before padding, and the other strings are padded as
                // given. PadRight never truncates, so an overlong value shifts every later field,
                // and a null property throws NullReferenceException.
                bw.Write(ASCIIEncoder.GetBytes(BrokerID.Trim().PadRight(3, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Account.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Dep.PadRight(4, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(SubAccount.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Sales.PadRight(5, ' ')));
                // dataType is embedded in the body between Sales and Limit, which the type-335
                // request does not do.
                bw.Write(BitConverter.GetBytes(dataType), 0, 2);
                bw.Write(ASCIIEncoder.GetBytes(Limit.PadRight(4, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Contract.PadRight(30, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(user_def.PadRight(12, ' ')));

                datas = datastream.ToArray();
            }
            finally
            {
                bw.Close();
                datastream.Close();
                bw = null;
                datastream = null;
            }

            return datas;
        }
    }

}
