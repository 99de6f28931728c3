/*
 * Decodes a reply of type 419: a 20-byte header of result code, row count, two page counts and a
 * 12-byte caller tag. It is followed by Rows records, each a 6-byte ASCII symbol and a 30-byte
 * UTF-8 name. The fields are public and filled by the byte[] constructor, and toLog renders header
 * and rows as one pipe-delimited line.
 */
using System;
using System.Text;

namespace PriraLia
{
    #region 回覆MB418
    public class MB419 : VelneNo.MomBase
    {

        private readonly ushort LEN = 20 + 100;
        private readonly ushort DT = 419;

        public class MB419Item
        {
            public string Symbol;//-6
            public string SymbolName;//-30
        }

        public ushort Code;
        public ushort Rows;//- 筆數
        public ushort TotalCount;//- 總筆數
        public ushort NowCount;//-當頁筆數
        public string UserDef;//-12
        public MB419Item[] Items;

        /// <summary>
        /// Row i begins at momBodyStart + 20 + 36 × i, so Rows = 3 needs data up to momBodyStart +
        /// 128. The name span is counted in bytes, not characters.
        /// </summary>
        public MB419(byte[] src)
        {
            this.dataType = DT;
            this.length = LEN;

            int index = momBodyStart;
            this.Code = BitConverter.ToUInt16(src, index); index += 2;
            this.Rows = BitConverter.ToUInt16(src, index); index += 2;
            this.TotalCount = BitConverter.ToUInt16(src, index); index += 2;
            this.NowCount = BitConverter.ToUInt16(src, index); index += 2;
            this.UserDef = ASCIIEncoder.GetString(src, index, 12).Trim(); index += 12;

            this.Items = new MB419Item[Rows];
            for (int i = 0; i < Rows; i++)
            {
                this.Items[i] = new MB419Item();

                this.Items[i].Symbol = ASCIIEncoder.GetString(src, index, 6).Trim(); index += 6;
                this.Items[i].SymbolName = Encoding.UTF8.GetString(src, index, 30).Trim(); index += 30;
            }

        }
        public override string toLog()
        {
            StringBuilder sbLog = new StringBuilder();

            sbLog.Append(dataType).Append('|').Append(Code).Append('|').Append(Rows).Append('|').Append(TotalCount).Append('|').Append(NowCount).Append('|').Append(UserDef).Append('|');

            for (int i = 0; i < Rows; i++)
            {
                sbLog.Append(Items[i].Symbol).Append('|').Append(Items[i].SymbolName).Append('|');
            }
            // When Rows is 0, this strips the separator after UserDef instead of one after a row.
            sbLog.Remove(sbLog.Length - 1, 1);//去掉最後一個'|'

            return sbLog.ToString();
        }

        public override string ToString()
        {
            return toLog();
        }

    }
    #endregion

}
