/*
 * Carries the data type 428 message for the topic "SFinancial.Sv" in both directions. The
 * parameterless constructor prepares a request, which the caller fills and serialises with
 * toBytes. The byte-array constructor reads the same layout back, starting at momBodyStart. The
 * body is a two-byte user number, four ASCII fields padded to 4, 7, 7 and 6 characters, one
 * OrderType byte and a 12-character user field. toLog and ToString give the data type and all
 * fields separated by pipes.
 */
using VelneNo;
using System;
using System.Text;

namespace PriraLia
{
    public class MB428 : MomBase
    {

        #region 資料結構

        /// <summary>
        /// 主題
        /// </summary>
        public string topic { get; set; }

        /// <summary>
        /// 使用者代碼
        /// </summary>
        public ushort UserNo { get; set; }

        /// <summary>
        /// 營業員分公司代碼
        /// </summary>
        public string BranchCode { get; set; }

        /// <summary>
        /// 帳號
        /// </summary>
        public string Account { get; set; }

        /// <summary>
        /// 子帳號
        /// </summary>
        public string SubAccount { get; set; }

        /// <summary>
        /// 交易商品
        /// </summary>
        public string Commodity { get; set; }

        /// <summary>
        /// 委託原因 0：All / 1：新倉即時單 / 2：新倉非即時單 / 7：新倉當日有效單 / A：新倉當周有效單 / B：新倉當月有效單 / C：新倉長效單 / 3：平倉即時單 / 4：平倉非即時單
        /// </summary>
        public char OrderType { get; set; }

        /// <summary>
        /// 客戶自訂
        /// </summary>
        public string UserDef { get; set; }

        #endregion 資料結構


        private readonly ushort LEN = (ushort)13; //資料長度(不含 80 Byte 的 Header)
        private readonly ushort DT = (ushort)428; //業務類別

        public MB428()
        {
            topic = "SFinancial.Sv";
            this.dataType = DT;
            this.length = LEN;
        }

        /// <summary>
        /// Reads the layout toBytes writes and trims the space padding, so an Account written as
        /// "A12" plus four spaces comes back as "A12". The topic is not set here and stays null.
        /// </summary>
        public MB428(byte[] src)
        {
            this.dataType = DT;
            this.length = LEN;

            int index = momBodyStart;

            // The user number is read in the machine's byte order, matching the
            // BitConverter.GetBytes call in toBytes.
            UserNo = BitConverter.ToUInt16(src, index); index += 2;
            BranchCode = ASCIIEncoder.GetString(src, index, 4).Trim(); index += 4;
            Account = ASCIIEncoder.GetString(src, index, 7).Trim(); index += 7;
            SubAccount = ASCIIEncoder.GetString(src, index, 7).Trim(); index += 7;
            Commodity = ASCIIEncoder.GetString(src, index, 6).Trim(); index += 6;
            // OrderType is a single byte cast straight to char.
            OrderType = (char)src[index]; index += 1;
            UserDef = ASCIIEncoder.GetString(src, index, 12).Trim(); index += 12;
        }

        public override string toLog()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(this.dataType).Append('|')
                .Append(UserNo).Append('|')
                .Append(BranchCode).Append('|')
                .Append(Account).Append('|')
                .Append(SubAccount).Append('|')
                .Append(Commodity).Append('|')
                .Append(OrderType).Append('|')
                .Append(UserDef);
            return sb.ToString();
        }

        public override string ToString()
        {
            return toLog();
        }

        public override byte[] toBytes()
        {
            System.IO.MemoryStream stream = new System.IO.MemoryStream();
            System.IO.BinaryWriter writer = new System.IO.BinaryWriter(stream);

            byte[] data = null;
            try
            {
                // Every string property must be set first. They start null, and PadRight on null
                // throws before data is assigned.
                writer.Write(BitConverter.GetBytes(UserNo), 0, 2);
                writer.Write(ASCIIEncoder.GetBytes(BranchCode.PadRight(4, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(Account.PadRight(7, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(SubAccount.PadRight(7, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(Commodity.PadRight(6, ' ')));
                // BinaryWriter writes the char in its default UTF-8 form: one byte for an ASCII
                // code such as '0' or 'A'. An unset OrderType writes a zero byte.
                writer.Write(OrderType);
                writer.Write(ASCIIEncoder.GetBytes(UserDef.PadRight(12, ' ')));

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
