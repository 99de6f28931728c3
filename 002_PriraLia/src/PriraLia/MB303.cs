/*
 * Decodes a fixed-layout binary reply of data type 303 into a header (reply code, row count,
 * echoed user string) and a list of PositionDetail rows, and renders it as one breakChar-separated
 * log line. The constructor moves a single running offset from momBodyStart through the header and
 * then through each row, so every field's position is just the sum of the widths read before it.
 * Numeric text is parsed with TryParse, so unreadable numbers become zero instead of stopping the
 * decode. The object is only decoded, never encoded: toBytes throws. SetLastPkgTime and IsOverTime
 * form a separate ten-second timer over the last recorded packet.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using VelneNo;

namespace PriraLia
{
    /*
     * 03.1 部位報價 (原:查詢成交單、交易紀錄、部位資料)
     * 03.2 平倉查詢
     * 03.3 買權及賣權可執行未平倉合約、歷史
     * 03.5 近遠月價差
     * 03.7 可平倉數量查詢  
     * 03.9 期貨保證金明細
     * */
    public class MB303 : MomBase
    {
        public ushort code { get; set; }  //回應碼：0 表示無交易紀錄	
        public ushort rows { get; set; }  //列數：n 為成交資料列數	
        public string user_def { get; set; } //使用者自訂字串：12 個字、回傳時需與送出時一致

        /// <summary>
        /// Stays null when rows is zero; toLog uses rows as its bound, so it never touches the list
        /// in that case.
        /// </summary>
        public List<PositionDetail> position_details;

        private readonly ushort DT = 303; //複寫MB的 DataType 參數
        /// <summary>
        /// Holds DateTime.MinValue until SetLastPkgTime is first called, so IsOverTime returns true
        /// before any packet has been recorded.
        /// </summary>
        private DateTime lastPkgTime; //最後封包時間
        public MB303(byte[] src)
        {
            base.dataType = DT;
            base.length = 0;

            // Header after momBodyStart is a 2-byte code, a 2-byte rows count and a 12-byte user
            // string, 16 bytes in all; BitConverter reads both numbers in the host's byte order.
            int index = momBodyStart;
            code = BitConverter.ToUInt16(src, index);
            index += sizeof(ushort);
            rows = BitConverter.ToUInt16(src, index);
            index += sizeof(ushort);
            user_def = ASCIIEncoder.GetString(src, index, 12).Trim();
            index += 12;

            if (rows > 0)
            {
                position_details = new List<PositionDetail>();

                // Each row takes 4+7+7+6+8+20+1+1+1+13+6+5+3+10+14+13+13+13 = 145 bytes, so src
                // must hold 16 + 145 × rows bytes past momBodyStart for every field to be read.
                for (int i = 0; i < rows; i++)
                {
                    PositionDetail item = new PositionDetail();
                    // Null padding is stripped from both ends first and then whitespace. account,
                    // trade_date, com_ym, currency and the numeric strings get only the null trim,
                    // so any spaces in them stay.
                    item.broker_id = ASCIIEncoder.GetString(src, index, 4).Trim(Convert.ToChar("\0")).Trim();
                    index += 4;
                    item.account = ASCIIEncoder.GetString(src, index, 7).Trim(Convert.ToChar("\0"));
                    index += 7;
                    item.subaccount = ASCIIEncoder.GetString(src, index, 7).Trim(Convert.ToChar("\0")).Trim();
                    index += 7;
                    item.ord_no = ASCIIEncoder.GetString(src, index, 6).Trim(Convert.ToChar("\0")).Trim();
                    index += 6;
                    item.trade_date = ASCIIEncoder.GetString(src, index, 8).Trim(Convert.ToChar("\0"));
                    index += 8;
                    item.com_id = ASCIIEncoder.GetString(src, index, 20).Trim(Convert.ToChar("\0")).Trim();
                    index += 20;
                    // Single flag bytes are converted byte-for-char, so byte 0x42 becomes 'B'.
                    item.bs = Convert.ToChar(src[index]);
                    index++;
                    item.com_type = Convert.ToChar(src[index]);
                    index++;
                    item.cp = Convert.ToChar(src[index]);
                    index++;
                    string i1 = ASCIIEncoder.GetString(src, index, 13).Trim(Convert.ToChar("\0"));
                    index += 13;
                    // Because out cannot take a property, strike_price must be a field. On bad or
                    // empty text TryParse leaves 0. The value is then scaled down one decimal
                    // place, so the text "12345" becomes 1234.5.
                    decimal.TryParse(i1, out item.strike_price);
                    item.strike_price /= 10;
                    item.com_ym = ASCIIEncoder.GetString(src, index, 6).Trim(Convert.ToChar("\0"));
                    index += 6;
                    string i2 = ASCIIEncoder.GetString(src, index, 5).Trim(Convert.ToChar("\0"));
                    index += 5;
                    // qty, deal_price, prt_los and the three margins keep the value as written,
                    // without the strike scaling, and fall back to 0 when parsing fails.
                    int.TryParse(i2, out item.qty);
                    item.currency = ASCIIEncoder.GetString(src, index, 3).Trim(Convert.ToChar("\0"));
                    index += 3;
                    string i3 = ASCIIEncoder.GetString(src, index, 10).Trim(Convert.ToChar("\0"));
                    index += 10;
                    decimal.TryParse(i3, out item.deal_price);
                    string i4 = ASCIIEncoder.GetString(src, index, 14).Trim(Convert.ToChar("\0"));
                    index += 14;
                    decimal.TryParse(i4, out item.prt_los);
                    string i5 = ASCIIEncoder.GetString(src, index, 13).Trim(Convert.ToChar("\0"));
                    index += 13;
                    decimal.TryParse(i5, out item.initial_margin);
                    string i6 = ASCIIEncoder.GetString(src, index, 13).Trim(Convert.ToChar("\0"));
                    index += 13;
                    decimal.TryParse(i6, out item.mt_margin);
                    string i7 = ASCIIEncoder.GetString(src, index, 13).Trim(Convert.ToChar("\0"));
                    index += 13;
                    decimal.TryParse(i7, out item.clearing_margin);
                    position_details.Add(item);
                }
            }
        }

        /// <summary>
        /// Writes dataType, code, rows and user_def, then every row field in wire order, each
        /// followed by breakChar, so the line always ends with a separator.
        /// </summary>
        public override string toLog()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(base.dataType); sb.Append(breakChar); 
            sb.Append(code); sb.Append(breakChar);
            sb.Append(rows); sb.Append(breakChar);
            sb.Append(user_def); sb.Append(breakChar);

            for (ushort x = 0; x < rows; x++)
            {
                sb.Append(position_details[x].broker_id); sb.Append(breakChar);
                sb.Append(position_details[x].account); sb.Append(breakChar);
                sb.Append(position_details[x].subaccount); sb.Append(breakChar);
                sb.Append(position_details[x].ord_no); sb.Append(breakChar);
                sb.Append(position_details[x].trade_date); sb.Append(breakChar);
                sb.Append(position_details[x].com_id); sb.Append(breakChar);
                sb.Append(position_details[x].bs); sb.Append(breakChar);
                sb.Append(position_details[x].com_type); sb.Append(breakChar);
                sb.Append(position_details[x].cp); sb.Append(breakChar);
                sb.Append(position_details[x].strike_price); sb.Append(breakChar);
                sb.Append(position_details[x].com_ym); sb.Append(breakChar);
                sb.Append(position_details[x].qty); sb.Append(breakChar);
                sb.Append(position_details[x].currency); sb.Append(breakChar);
                sb.Append(position_details[x].deal_price); sb.Append(breakChar);
                sb.Append(position_details[x].prt_los); sb.Append(breakChar);
                sb.Append(position_details[x].initial_margin); sb.Append(breakChar);
                sb.Append(position_details[x].mt_margin); sb.Append(breakChar);
                sb.Append(position_details[x].clearing_margin); sb.Append(breakChar);
            }

            return sb.ToString();
        }
        public override string ToString()
        {
            return toLog();
        }
        public override byte[] toBytes()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Call this whenever a packet arrives; IsOverTime measures elapsed time from this local
        /// wall-clock stamp.
        /// </summary>
        public void SetLastPkgTime()
        {
            this.lastPkgTime = DateTime.Now;
        }
        /// <summary>
        /// True only when strictly more than 10 seconds have passed, for example 10.5 s after the
        /// stamp; exactly 10 s is still in time. It uses DateTime.Now, so changing the local clock
        /// shifts the result.
        /// </summary>
        public bool IsOverTime()
        {
            return (DateTime.Now - lastPkgTime).TotalSeconds > 10;
        }
    }
}
