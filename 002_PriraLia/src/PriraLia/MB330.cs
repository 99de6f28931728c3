/*
 * Decodes the data type 330 response. Starting at the base-class offset momBodyStart, it reads a
 * 20-byte summary (reply code, row count, total and current counts, and a 12-byte user field). It
 * then reads Rows order records into DetailList as MB330Detail objects. All records share one
 * running index, and each ends in a message whose length is stored inside the record, so every
 * record's start depends on the records before it. toLog and ToString render the summary, plus
 * each record's own ToString, as one pipe-separated line.
 */
using VelneNo;
using System;
using System.Collections.Generic;
using System.Text;

namespace PriraLia
{
    public class MB330 : MomBase
    {
        private readonly ushort DT = (ushort)330;

        #region 資料結構

        /// <summary>
        /// 回覆代碼
        /// </summary>
        public ushort Code { get; private set; }

        /// <summary>
        /// 回覆列數
        /// </summary>
        public ushort Rows { get; internal set; }

        /// <summary>
        /// 實際資料總筆數
        /// </summary>
        public ushort TotalCnt { get; internal set; }

        /// <summary>
        /// 當次回覆資料筆數
        /// </summary>
        public ushort NowCnt { get; internal set; }

        /// <summary>
        /// 客戶自訂
        /// </summary>
        public string UserDef { get; private set; }

        /// <summary>
        /// 委託資訊
        /// </summary>
        public List<MB330Detail> DetailList = new List<MB330Detail>();
        #endregion 資料結構

        /// <summary>
        /// Expects src to hold the whole message. Reading past its end throws from BitConverter or
        /// the indexer, and a malformed quantity throws FormatException, so the constructor
        /// completes only when every row parses.
        /// </summary>
        public MB330(byte[] src)
        {
            this.dataType = DT;
            this.length = (ushort)0; // 這是Response不需要此欄位

            int index = momBodyStart;
            // Two-byte values are read in the machine's byte order, the same way the request types
            // write them with BitConverter.GetBytes.
            Code = BitConverter.ToUInt16(src, index);
            index += 2;
            Rows = BitConverter.ToUInt16(src, index);
            index += 2;
            // TotalCnt and NowCnt are only stored; the loop below is driven by Rows alone.
            TotalCnt = BitConverter.ToUInt16(src, index);
            index += 2;
            NowCnt = BitConverter.ToUInt16(src, index);
            index += 2;
            UserDef = ASCIIEncoder.GetString(src, index, 12).Trim(); index += 12;
            // Each record is 138 fixed bytes plus MsgLen message bytes. For example, a MsgLen
            // field of "012" makes the record 150 bytes long, so the next record starts 150 bytes
            // later.
            for (int i = 0; i < Rows; i++)
            {
                MB330Detail detail = new MB330Detail();

                // Most text fields drop NUL padding and then surrounding spaces. Account,
                // TradeDate, Sales, OrderDate, OrderTime, ErrorCode and the numeric texts drop
                // only NULs, so their spaces remain.
                detail.BrokerID = ASCIIEncoder.GetString(src, index, 4).Trim(new char[] { '\0' }).Trim(); index += 4;
                detail.Account = ASCIIEncoder.GetString(src, index, 7).Trim(new char[] { '\0' }); index += 7;
                detail.SubAccount = ASCIIEncoder.GetString(src, index, 7).Trim(new char[] { '\0' }).Trim(); index += 7;
                detail.FCode = (char)src[index]; index++;
                detail.OrderNo = ASCIIEncoder.GetString(src, index, 5).Trim(new char[] { '\0' }).Trim(); index += 5;
                detail.Market = (char)src[index]; index++;
                detail.TradeDate = ASCIIEncoder.GetString(src, index, 8).Trim(new char[] { '\0' }); index += 8;
                detail.BS = (char)src[index]; index++;
                detail.Symbol = ASCIIEncoder.GetString(src, index, 20).Trim(new char[] { '\0' }).Trim(); index += 20;
                detail.OrgSysID = ASCIIEncoder.GetString(src, index, 5).Trim(new char[] { '\0' }).Trim(); index += 5;
                detail.OrgReqID = ASCIIEncoder.GetString(src, index, 8).Trim(new char[] { '\0' }).Trim(); index += 8;

                string price = ASCIIEncoder.GetString(src, index, 13).Trim(new char[] { '\0' }); index += 13;
                detail.Price = VelneNoLib.StrToDecimal(price, 6);

                detail.PriType = (char)src[index]; index++;
                detail.TIF = (char)src[index]; index++;
                detail.OpenClose = (char)src[index]; index++;
                detail.Sales = ASCIIEncoder.GetString(src, index, 5).Trim(new char[] { '\0' }); index += 5;
                detail.OrderDate = ASCIIEncoder.GetString(src, index, 8).Trim(new char[] { '\0' }); index += 8;
                detail.OrderTime = ASCIIEncoder.GetString(src, index, 9).Trim(new char[] { '\0' }); index += 9;

                string temp = ASCIIEncoder.GetString(src, index, 4).Trim(new char[] { '\0' }); index += 4;
                // int.Parse accepts surrounding spaces but throws on an empty or blank field.
                // SumDealAmt below differs: a blank value there becomes zero.
                detail.OrgQty = int.Parse(temp);

                temp = ASCIIEncoder.GetString(src, index, 4).Trim(new char[] { '\0' }); index += 4;
                detail.AvailQty = int.Parse(temp);

                temp = ASCIIEncoder.GetString(src, index, 4).Trim(new char[] { '\0' }); index += 4;
                detail.SumDealQty = int.Parse(temp);

                temp = ASCIIEncoder.GetString(src, index, 13).Trim(new char[] { '\0' }); index += 13;
                // decimal.Parse follows the current culture's number format.
                detail.SumDealAmt = string.IsNullOrWhiteSpace(temp) ? decimal.Zero : decimal.Parse(temp);

                detail.ErrorCode = ASCIIEncoder.GetString(src, index, 5).Trim(new char[] { '\0' }); index += 5;

                temp = ASCIIEncoder.GetString(src, index, 3).Trim(new char[] { '\0' }); index += 3;
                // The three-digit length decides how many bytes Msg takes. The index advances by
                // that full count even though Msg is trimmed afterwards.
                detail.MsgLen = int.Parse(temp);
                detail.Msg = ASCIIEncoder.GetString(src, index, detail.MsgLen).Trim(new char[] { '\0' }); index += detail.MsgLen;

                DetailList.Add(detail);
            }
        }

        public override string toLog()
        {
            StringBuilder log = new StringBuilder();
            // The summary part always ends with '|', and each record's own text ends with a comma.
            // The final Remove therefore drops either the summary's bar (when there are no rows)
            // or the bar after the last record.
            log.Append(this.dataType).Append('|').Append(Code).Append('|').Append(Rows).Append('|').Append(UserDef).Append('|');
            // Rows equals DetailList.Count because the constructor adds one detail per row. Adding
            // or removing list entries later would make this indexing go wrong.
            for (ushort i = 0; i < Rows; i++)
            {
                log.Append(DetailList[i].ToString()).Append('|');
            }
            log.Remove(log.Length - 1, 1);
            return log.ToString();
        }
        public override string ToString()
        {
            return toLog();
        }
    }
}
