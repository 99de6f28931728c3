/*
 * Decodes the data type 429 response: an account summary followed by per-symbol position rows.
 * From momBodyStart it reads a 95-byte header: four two-byte counts, broker, account and
 * subaccount, five 10-byte amount texts, a 7-byte ratio and a 12-byte user field. It then reads
 * Rows items of 157 bytes each into Items. Every value is kept as trimmed text, so a malformed
 * number does not make the constructor throw. toLog and ToString write the header and every item
 * field as one pipe-separated line.
 */
using VelneNo;
using System;
using System.Collections.Generic;
using System.Text;

namespace PriraLia
{
    public class MB429 : MomBase
    {
        #region 回覆資料內容
        /// <summary>
        /// 回覆代碼  A3.回覆代碼 ( 001: 成功 )
        /// </summary>
        public ushort Code;

        /// <summary>
        /// 回覆列數
        /// </summary>
        public ushort Rows;

        /// <summary>
        /// 實際資料總筆數
        /// </summary>
        public ushort TotalCount;

        /// <summary>
        /// 當次回覆資料筆數
        /// </summary>
        public ushort NowCount;

        /// <summary>
        /// 經理人代碼/營業員代碼
        /// </summary>
        public string BrokerId;

        /// <summary>
        /// 帳號
        /// </summary>
        public string Account;

        /// <summary>
        /// 子帳號
        /// </summary>
        public string SubAccount;

        /// <summary>
        /// 市價價值 
        /// </summary>
        public string AllValue;

        /// <summary>
        /// 成本價值 
        /// </summary>
        public string AllAmt;

        /// <summary>
        /// 均價/市價損益 
        /// </summary>
        public string AllPROLOS;

        /// <summary>
        /// 成本損益  
        /// </summary>
        public string AllCdAmt;

        /// <summary>
        /// 利息支出  
        /// </summary>
        public string AllIin;

        /// <summary>
        /// 實際負債比 
        /// </summary>
        public string AllRatio;

        /// <summary>
        /// 使用者自訂欄位
        /// </summary>
        public string UserDef;

        /// <summary>
        /// 商品部位明細資料內容
        /// </summary>
        public MB429Item[] Items;
        #endregion 回覆資料內容

        private readonly ushort LEN = (ushort)120; //資料長度(不含 80 Byte 的 Header)
        private readonly ushort DT = (ushort)429; //業務類別

        public MB429(byte[] src)
        {
            this.dataType = DT;
            this.length = LEN;

            int index = momBodyStart;

            // The two-byte counts are read in the machine's byte order through BitConverter.
            // TotalCount and NowCount are stored and logged but do not affect parsing.
            Code = BitConverter.ToUInt16(src, index); index += 2;
            Rows = BitConverter.ToUInt16(src, index); index += 2;
            TotalCount = BitConverter.ToUInt16(src, index); index += 2;
            NowCount = BitConverter.ToUInt16(src, index); index += 2;
            // The text fields are trimmed of whitespace only, so any NUL padding stays in the
            // strings.
            BrokerId = ASCIIEncoder.GetString(src, index, 4).Trim(); index += 4;
            Account = ASCIIEncoder.GetString(src, index, 7).Trim(); index += 7;
            SubAccount = ASCIIEncoder.GetString(src, index, 7).Trim(); index += 7;
            AllValue = ASCIIEncoder.GetString(src, index, 10).Trim(); index += 10;
            AllAmt = ASCIIEncoder.GetString(src, index, 10).Trim(); index += 10;
            AllPROLOS = ASCIIEncoder.GetString(src, index, 10).Trim(); index += 10;
            AllCdAmt = ASCIIEncoder.GetString(src, index, 10).Trim(); index += 10;
            AllIin = ASCIIEncoder.GetString(src, index, 10).Trim(); index += 10;
            AllRatio = ASCIIEncoder.GetString(src, index, 7).Trim(); index += 7;
            UserDef = ASCIIEncoder.GetString(src, index, 12).Trim(); index += 12;
            // Sized by Rows, so Rows = 0 gives an empty array rather than null, and the loop in
            // toLog then does nothing.
            Items = new MB429Item[Rows];

            // Items are 157 bytes apart. For example, with Rows = 3 they start at momBodyStart +
            // 95, momBodyStart + 252 and momBodyStart + 409.
            for (int i = 0; i < Rows; i++)
            {
                Items[i] = new MB429Item();
                Items[i].Symbol = ASCIIEncoder.GetString(src, index, 6).Trim(); index += 6;
                // SymbolName and SelfAmt are decoded as UTF-8, while the rest use ASCIIEncoder.
                // The index still moves by the fixed byte count, so a multi-byte character cut at
                // the field edge garbles only that field, not the alignment of the next one.
                Items[i].SymbolName = UTF8Encoding.UTF8.GetString(src, index, 30).Trim(); index += 30;
                Items[i].OrderType = ASCIIEncoder.GetString(src, index, 2).Trim(); index += 2;
                Items[i].DealPrice = ASCIIEncoder.GetString(src, index, 10).Trim(); index += 10;
                Items[i].YQty = ASCIIEncoder.GetString(src, index, 10).Trim(); index += 10;
                Items[i].TQty = ASCIIEncoder.GetString(src, index, 10).Trim(); index += 10;
                Items[i].AQTY = ASCIIEncoder.GetString(src, index, 10).Trim(); index += 10;
                Items[i].MKTPrice = ASCIIEncoder.GetString(src, index, 10).Trim(); index += 10;
                Items[i].Value = ASCIIEncoder.GetString(src, index, 10).Trim(); index += 10;
                // Cost and CdInt take six bytes and PRatio seven, unlike the 10-byte amounts
                // around them.
                Items[i].Cost = ASCIIEncoder.GetString(src, index, 6).Trim(); index += 6;
                Items[i].PROLOS = ASCIIEncoder.GetString(src, index, 10).Trim(); index += 10;
                Items[i].PRatio = ASCIIEncoder.GetString(src, index, 7).Trim(); index += 7;
                Items[i].SelfAmt = UTF8Encoding.UTF8.GetString(src, index, 10).Trim(); index += 10;
                Items[i].CdAmt = ASCIIEncoder.GetString(src, index, 10).Trim(); index += 10;
                Items[i].CdInt = ASCIIEncoder.GetString(src, index, 6).Trim(); index += 6;
                Items[i].DnAmt = ASCIIEncoder.GetString(src, index, 10).Trim(); index += 10;
            }
        }

        public override string toLog()
        {
            StringBuilder sb = new StringBuilder();
            // Every header field is followed by '|', so the Remove at the end drops exactly one
            // trailing bar, whether or not items follow.
            sb.Append(this.dataType).Append('|')
                .Append(Code).Append('|')
                .Append(Rows).Append('|')
                .Append(TotalCount).Append('|')
                .Append(NowCount).Append('|')
                .Append(BrokerId).Append('|')
                .Append(Account).Append('|')
                .Append(SubAccount).Append('|')
                .Append(AllValue).Append('|')
                .Append(AllAmt).Append('|')
                .Append(AllPROLOS).Append('|')
                .Append(AllCdAmt).Append('|')
                .Append(AllIin).Append('|')
                .Append(AllRatio).Append('|')
                .Append(UserDef).Append('|');
            // Loops to Rows, which equals Items.Length as set by the constructor.
            for (int i = 0; i < Rows; i++)
            {
                sb.Append(Items[i].Symbol).Append('|')
                .Append(Items[i].SymbolName).Append('|')
                .Append(Items[i].OrderType).Append('|')
                .Append(Items[i].DealPrice).Append('|')
                .Append(Items[i].YQty).Append('|')
                .Append(Items[i].TQty).Append('|')
                .Append(Items[i].AQTY).Append('|')
                .Append(Items[i].MKTPrice).Append('|')
                .Append(Items[i].Value).Append('|')
                .Append(Items[i].Cost).Append('|')
                .Append(Items[i].PROLOS).Append('|')
                .Append(Items[i].PRatio).Append('|')
                .Append(Items[i].SelfAmt).Append('|')
                .Append(Items[i].CdAmt).Append('|')
                .Append(Items[i].CdInt).Append('|')
                .Append(Items[i].DnAmt).Append('|');
            }
            sb.Remove(sb.Length - 1, 1);
            return sb.ToString();
        }

        public override string ToString()
        {
            return toLog();
        }

        /// <summary>
        /// A plain holder for one 157-byte position row. The outer constructor fills every field
        /// with trimmed text, and nothing converts the fields to numbers.
        /// </summary>
        public class MB429Item
        {

            /// <summary>
            /// 商品代號
            /// </summary>
            public string Symbol;

            /// <summary>
            /// 商品名稱
            /// </summary>
            public string SymbolName;

            /// <summary>
            /// 買賣別
            /// </summary>
            public string OrderType;

            /// <summary>
            /// 成交均價
            /// </summary>
            public string DealPrice;

            /// <summary>
            /// 部位
            /// </summary>
            public string YQty;

            /// <summary>
            /// 可用部位
            /// </summary>
            public string TQty;

            /// <summary>
            /// 可下部位
            /// </summary>
            public string AQTY;

            /// <summary>
            /// 現價
            /// </summary>
            public string MKTPrice;

            /// <summary>
            /// 市價價值
            /// </summary>
            public string Value;

            /// <summary>
            /// 成本
            /// </summary>
            public string Cost;

            /// <summary>
            /// 市價損益
            /// </summary>
            public string PROLOS;

            /// <summary>
            /// 損益比
            /// </summary>
            public string PRatio;

            /// <summary>
            /// 自備金額
            /// </summary>
            public string SelfAmt;

            /// <summary>
            /// 成本損益
            /// </summary>
            public string CdAmt;

            /// <summary>
            /// 利息
            /// </summary>
            public string CdInt;

            /// <summary>
            /// 市價di成本
            /// </summary>
            public string DnAmt;

        }
    }
}
