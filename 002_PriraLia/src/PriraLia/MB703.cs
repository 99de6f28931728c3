/*
 * Decodes the reply to a transfer-target query, which can span several packets. Each packet
 * carries Rows records along with the overall TotalCount and the NowCount reached so far. The
 * constructor parses the header and the records into a private list. AddItems appends records from
 * other replies to that same list, and Items exposes it for reading. The type is receive-only:
 * toBytes throws, and toLog prints the header followed by every record held.
 */
using VelneNo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PriraLia
{
    /// <summary>
    /// 轉撥對象查詢通知回應
    /// </summary>
    public class MB703 : MomBase
    {
        /// <summary>
        /// Filled by the constructor and extended only through AddItems; Items hands out this same
        /// list typed as an IEnumerable.
        /// </summary>
        private readonly List<MB703Item> _items;

        /// <summary>
        /// 查詢結果
        /// </summary>
        public UInt16 Code { get; }

        /// <summary>
        /// 回應的明細筆數
        /// </summary>
        public UInt16 Rows { get; set; }

        /// <summary>
        /// 符合查詢條件的總筆數
        /// </summary>
        public UInt16 TotalCount { get; }

        /// <summary>
        /// 目前傳送到第幾筆
        /// </summary>
        public UInt16 NowCount { get; set; }

        /// <summary>
        /// 原值傳回這個欄位
        /// </summary>
        public string UserDef { get; }

        private MB703()
        {
            dataType = 703;
            length = 0;
        }

        /// <summary>
        /// src must hold a 15-byte header after momBodyStart (four 2-byte numbers and a 7-byte
        /// UserDef) plus 55 bytes per record; with Rows = 2 that is 110 bytes of records.
        /// </summary>
        public MB703(byte[] src) : this()
        {
            int index = momBodyStart;

            Code = BitConverter.ToUInt16(src, index); index = index + 2;
            Rows = BitConverter.ToUInt16(src, index); index = index + 2;
            TotalCount = BitConverter.ToUInt16(src, index); index = index + 2;
            NowCount = BitConverter.ToUInt16(src, index); index = index + 2;
            UserDef = UTF8Encoder.GetString(src, index, 7).Trim(); index = index + 7;

            _items = new List<MB703Item>();

            // Record layout in bytes: Symbol 6, SymbolName 30, Market 1, TradeType 1,
            // AvailableInventory 10, SharesPerLot 4, Info 2, N3Date 1. Quantities stay as trimmed
            // text and are not parsed.
            foreach (var i in Enumerable.Range(0, Rows))
            {
                var item = new MB703Item();

                item.Symbol = UTF8Encoder.GetString(src, index, 6).Trim(); index = index + 6;
                // SymbolName is decoded as UTF-8 from 30 bytes, so a non-ASCII name holds fewer
                // than 30 characters.
                item.SymbolName = UTF8Encoder.GetString(src, index, 30).Trim(); index = index + 30;
                item.Market = (char)src[index++];
                item.TradeType = (char)src[index++];
                item.AvailableInventory = UTF8Encoder.GetString(src, index, 10).Trim(); index = index + 10;
                item.SharesPerLot = UTF8Encoder.GetString(src, index, 4).Trim(); index = index + 4;
                item.Info = UTF8Encoder.GetString(src, index, 2).Trim(); index = index + 2;
                item.N3Date = (char)src[index++];

                _items.Add(item);
            }
        }

        public IEnumerable<MB703Item> Items => _items;

        /// <summary>
        /// Appends without checking for duplicates and without touching Rows, TotalCount or
        /// NowCount. After merging, those header values still describe the packet this object was
        /// built from unless a caller updates the settable Rows and NowCount.
        /// </summary>
        public void AddItems(IEnumerable<MB703Item> items) => _items.AddRange(items);

        public override byte[] toBytes()
            => throw new NotSupportedException();

        /// <summary>
        /// Rows in the log is the header value, while the printed records come from Items and can
        /// outnumber it after AddItems.
        /// </summary>
        public override string toLog()
        {
            var builder = new StringBuilder()
                .Append(dataType)
                .Append('|').Append(Code)
                .Append('|').Append(Rows)
                .Append('|').Append(TotalCount)
                .Append('|').Append(NowCount)
                .Append('|').Append(UserDef)
                ;

            foreach (var d in Items)
            {
                builder.Append('|').Append(d.Symbol)
                .Append('|').Append(d.SymbolName)
                .Append('|').Append(d.Market)
                .Append('|').Append(d.TradeType)
                .Append('|').Append(d.AvailableInventory)
                .Append('|').Append(d.SharesPerLot)
                .Append('|').Append(d.Info)
                .Append('|').Append(d.N3Date)
                ;
            }

            return builder.ToString();
        }

        public class MB703Item
        {
            /// <summary>
            /// 證券代號
            /// </summary>
            public string Symbol { get; set; }

            /// <summary>
            /// 證券中文代號
            /// </summary>
            public string SymbolName { get; set; }

            /// <summary>
            /// 市場別 'T'('T'map常規 'D'map鉅額)
            /// </summary>
            public char Market { get; set; }

            /// <summary>
            /// 交易類別 0=現股 1=融資 2=融券 (DB 範圍 0~2)
            /// </summary>
            public char TradeType { get; set; }

            /// <summary>
            /// 可交收 Long Position 數量(DR map 這個欄位)
            /// 也就是庫存的剩餘數量
            /// </summary>
            public string AvailableInventory { get; set; }

            /// <summary>
            /// 1 張股數
            /// </summary>
            public string SharesPerLot { get; set; }

            /// <summary>
            /// 'DR' 代表 集保轉DR
            /// </summary>
            public string Info { get; set; }

            /// <summary>
            /// 'Y' 填 Y 日查詢轉入
            /// ‘N’填 D1 或 D2 日查詢轉入
            /// </summary>
            public char N3Date { get; set; }

        }
    }
}
