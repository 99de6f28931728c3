/*
 * Parses a received body tagged 604 into header counters and a list of order detail records; it
 * has no toBytes. The header is 20 bytes from momBodyStart: code, row count, total count and
 * current count as 2-byte values, then 12 chars of user data. Rows records follow back to back.
 * Each holds 273 fixed bytes of text, flag bytes and numeric text, then a message whose byte count
 * comes from the record's own 3-char length field. Any failure while parsing is rethrown as an
 * IOException, and toLog flattens everything into one pipe-separated line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using VelneNo;

namespace PriraLia
{
    public class MB604 : MomBase
    {

        //flat
        public ushort Code { get; private set; }
        public ushort Rows { get; set; }
        public ushort TotalCnt { get; private set; }
        public ushort NowCnt { get; set; }
        public string UserDef { get; set; }

        /// <summary>
        /// Starts as an empty list, so a body with zero rows still leaves a usable collection; the
        /// constructor replaces it only when Rows is positive.
        /// </summary>
        public List<MB604Detail> DetailCollection { get; set; } = new List<MB604Detail>();
        

        readonly ushort DT = 604;

        public MB604(byte[] src)
        {
            try
            {
                dataType = DT;
                // length is left at 0 because the body read here has no fixed size: it depends on
                // Rows and on each record's message length.
                length = 0;

                int index = momBodyStart;

                Code = BitConverter.ToUInt16(src, index);
                index += 2;

                // Rows, not TotalCnt or NowCnt, decides how many records the loop reads and how
                // many toLog prints.
                Rows = BitConverter.ToUInt16(src, index);
                index += 2;

                TotalCnt = BitConverter.ToUInt16(src, index);
                index += 2;

                NowCnt = BitConverter.ToUInt16(src, index);
                index += 2;

                // This header field is whitespace-trimmed only; the detail fields below strip NULs
                // first and then whitespace.
                UserDef = ASCIIEncoder.GetString(src, index, 12).Trim();
                index += 12;

                if (Rows > 0)
                {
                    DetailCollection = new List<MB604Detail>();
                    for (int i = 0; i < Rows; i++)
                    {
                        MB604Detail detail = new MB604Detail();

                        // Each text field is NUL-trimmed and then whitespace-trimmed, so NUL
                        // padding and space padding give the same value.
                        detail.BrokerId = ASCIIEncoder.GetString(src, index, 3).Trim("\0".ToArray()).Trim();
                        index += 3;
                        detail.Account = ASCIIEncoder.GetString(src, index, 7).Trim("\0".ToArray()).Trim();
                        index += 7;
                        detail.Department = ASCIIEncoder.GetString(src, index, 4).Trim("\0".ToArray()).Trim();
                        index += 4;
                        detail.SubAccount = ASCIIEncoder.GetString(src, index, 7).Trim("\0".ToArray()).Trim();
                        index += 7;
                        detail.Exchange = ASCIIEncoder.GetString(src, index, 8).Trim("\0".ToArray()).Trim();
                        index += 8;
                        detail.FCM = ASCIIEncoder.GetString(src, index, 4).Trim("\0".ToArray()).Trim();
                        index += 4;
                        detail.Temp = (char)src[index];
                        index++;
                        detail.Operator = ASCIIEncoder.GetString(src, index, 5).Trim("\0".ToArray()).Trim();
                        index += 5;
                        detail.FcmAccount = ASCIIEncoder.GetString(src, index, 20).Trim("\0".ToArray()).Trim();
                        index += 20;
                        detail.OrgSysID = ASCIIEncoder.GetString(src, index, 3).Trim("\0".ToArray()).Trim();
                        index += 3;
                        detail.OrgReqID = ASCIIEncoder.GetString(src, index, 8).Trim("\0".ToArray()).Trim();
                        index += 8;
                        detail.FcmOrderNo = ASCIIEncoder.GetString(src, index, 20).Trim("\0".ToArray()).Trim();
                        index += 20;
                        detail.TradeDate = ASCIIEncoder.GetString(src, index, 8).Trim("\0".ToArray()).Trim();
                        index += 8;
                        detail.BS = (char)src[index];
                        index++;
                        detail.Commodity = ASCIIEncoder.GetString(src, index, 7).Trim("\0".ToArray()).Trim();
                        index += 7;
                        detail.ComYM = ASCIIEncoder.GetString(src, index, 6).Trim("\0".ToArray()).Trim();
                        index += 6;
                        // Prices arrive as 13 chars of digits scaled by one million. For example,
                        // "0000123450000" parses to 123450000 and divides to 123.45. Blank or
                        // non-numeric text makes decimal.Parse throw, and the catch below turns
                        // that into an IOException.
                        detail.StrikePri = decimal.Parse(ASCIIEncoder.GetString(src, index, 13).Trim("\0".ToArray()).Trim()) / 1000000;
                        index += 13;
                        detail.CP = (char)src[index];
                        index++;
                        // int.Parse accepts the 4 chars only if they hold a number after trimming;
                        // a blank quantity throws and aborts the whole parse, not just this
                        // record.
                        detail.Qty = int.Parse(ASCIIEncoder.GetString(src, index, 4).Trim("\0".ToArray()).Trim());
                        index += 4;
                        // Same one-million scaling as StrikePri, applied to the 13-char price and
                        // the stop price below.
                        detail.Price = decimal.Parse(ASCIIEncoder.GetString(src, index, 13).Trim("\0".ToArray()).Trim()) / 1000000;
                        index += 13;
                        detail.StopPri = decimal.Parse(ASCIIEncoder.GetString(src, index, 13).Trim("\0".ToArray()).Trim()) / 1000000;
                        index += 13;
                        detail.PriType = (char)src[index];
                        index++;
                        detail.TimeInForce = (char)src[index];
                        index++;
                        detail.OpenClose = (char)src[index];
                        index++;
                        detail.DayTrade = (char)src[index];
                        index++;
                        detail.Sales = ASCIIEncoder.GetString(src, index, 5).Trim("\0".ToArray()).Trim();
                        index += 5;
                        detail.OrderDate = ASCIIEncoder.GetString(src, index, 8).Trim("\0".ToArray()).Trim();
                        index += 8;
                        detail.OrderTime = ASCIIEncoder.GetString(src, index, 9).Trim("\0".ToArray()).Trim();
                        index += 9;
                        detail.CustData = ASCIIEncoder.GetString(src, index, 15).Trim("\0".ToArray()).Trim();
                        index += 15;
                        detail.OrderNo = ASCIIEncoder.GetString(src, index, 10).Trim("\0".ToArray()).Trim();
                        index += 10;
                        detail.SysCnt = ASCIIEncoder.GetString(src, index, 6).Trim("\0".ToArray()).Trim();
                        index += 6;
                        detail.UserDef = ASCIIEncoder.GetString(src, index, 12).Trim("\0".ToArray()).Trim();
                        index += 12;
                        detail.StartDate = ASCIIEncoder.GetString(src, index, 8).Trim("\0".ToArray()).Trim();
                        index += 8;
                        detail.EndDate = ASCIIEncoder.GetString(src, index, 8).Trim("\0".ToArray()).Trim();
                        index += 8;
                        // Same rule as Qty: a blank or non-numeric deal quantity aborts the whole
                        // constructor.
                        detail.DealQty = int.Parse(ASCIIEncoder.GetString(src, index, 4).Trim("\0".ToArray()).Trim());
                        index += 4;
                        detail.WorkAble = (char)src[index];
                        index++;
                        detail.SeqKey = ASCIIEncoder.GetString(src, index, 19).Trim("\0".ToArray()).Trim();
                        index += 19;
                        detail.ErrCode = ASCIIEncoder.GetString(src, index, 5).Trim("\0".ToArray()).Trim();
                        index += 5;
                        // Three chars of text give the message byte count; for example, "025"
                        // means the next 25 bytes are the message.
                        detail.MsgLen = ASCIIEncoder.GetString(src, index, 3).Trim("\0".ToArray()).Trim();
                        index += 3;

                        int msgLen;
                        // If the length text does not parse, TryParse leaves msgLen at 0. Msg then
                        // keeps its empty default and index does not move, so the next record
                        // starts right after the length field.
                        if (int.TryParse(detail.MsgLen, out msgLen))
                            detail.Msg = ASCIIEncoder.GetString(src, index, msgLen).Trim("\0".ToArray()).Trim();
                        index += msgLen;

                        DetailCollection.Add(detail);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including an out-of-range read from a short buffer, becomes an
                // IOException whose message holds the original message and stack trace. The
                // original exception type and inner exception are not kept.
                throw new IOException(ex.Message + ex.StackTrace);
            }
        }

        public override string toLog()
        {
            StringBuilder log = new StringBuilder();
            log.Append(this.dataType).Append('|');
            log.Append(this.Code).Append('|');
            log.Append(this.Rows).Append('|');
            log.Append(this.UserDef).Append('|');

            // The loop runs on Rows, so Rows must not exceed DetailCollection.Count. Rows has a
            // public setter, and raising it after parsing makes the indexer throw.
            for (ushort i = 0; i < Rows; i++)
            {
                MB604Detail detail = DetailCollection[i];
                log.Append(detail.BrokerId).Append('|');
                log.Append(detail.Account).Append('|');
                log.Append(detail.Department).Append('|');
                log.Append(detail.SubAccount).Append('|');
                log.Append(detail.Exchange).Append('|');
                log.Append(detail.FCM).Append('|');
                log.Append(detail.Temp).Append('|');
                log.Append(detail.Operator).Append('|');
                log.Append(detail.FcmAccount).Append('|');
                log.Append(detail.OrgSysID).Append('|');
                log.Append(detail.OrgReqID).Append('|');
                log.Append(detail.FcmOrderNo).Append('|');
                log.Append(detail.TradeDate).Append('|');
                log.Append(detail.BS).Append('|');
                log.Append(detail.Commodity).Append('|');
                log.Append(detail.ComYM).Append('|');
                log.Append(detail.StrikePri).Append('|');
                log.Append(detail.CP).Append('|');
                log.Append(detail.Qty).Append('|');
                log.Append(detail.Price).Append('|');
                log.Append(detail.StopPri).Append('|');
                log.Append(detail.PriType).Append('|');
                log.Append(detail.TimeInForce).Append('|');
                log.Append(detail.OpenClose).Append('|');
                log.Append(detail.DayTrade).Append('|');
                log.Append(detail.Sales).Append('|');
                log.Append(detail.OrderDate).Append('|');
                log.Append(detail.OrderTime).Append('|');
                log.Append(detail.CustData).Append('|');
                log.Append(detail.OrderNo).Append('|');
                log.Append(detail.SysCnt).Append('|');
                log.Append(detail.UserDef).Append('|');
                log.Append(detail.StartDate).Append('|');
                log.Append(detail.EndDate).Append('|');
                log.Append(detail.DealQty).Append('|');
                log.Append(detail.WorkAble).Append('|');
                log.Append(detail.SeqKey).Append('|');
                log.Append(detail.ErrCode).Append('|');
                log.Append(detail.MsgLen).Append('|');
                // Every field, including the last one of the last record, is followed by a pipe,
                // so the finished line always ends in '|'.
                log.Append(detail.Msg).Append('|');
            }
            return log.ToString();
        }

        public override string ToString()
        {
            return this.toLog();
        }
    }

    /// <summary>
    /// One order record of an MB604 body; the trailing comments give each field's width in bytes on
    /// the wire, and Msg has no fixed width.
    /// </summary>
    public class MB604Detail
    {
        public string BrokerId { get; set; } //3
        public string Account { get; set; } //7
        public string Department { get; set; }//4
        public string SubAccount { get; set; }//7
        public string Exchange { get; set; }//8
        public string FCM { get; set; }//4
        public char Temp { get; set; }//1
        public string Operator { get; set; }//5
        public string FcmAccount { get; set; }//20
        public string OrgSysID { get; set; }//3
        public string OrgReqID { get; set; }//8
        public string FcmOrderNo { get; set; }//20
        public string TradeDate { get; set; }//8
        public char BS { get; set; }//1
        public string Commodity { get; set; }//7
        public string ComYM { get; set; }//6
        public decimal StrikePri { get; set; }//13
        public char CP { get; set; }//1
        public int Qty { get; set; }//4
        public decimal Price { get; set; }//13
        public decimal StopPri { get; set; }//13
        public char PriType { get; set; }//1
        public char TimeInForce { get; set; }//1
        public char OpenClose { get; set; }//1
        public char DayTrade { get; set; }//1
        public string Sales { get; set; }//5
        public string OrderDate { get; set; }//8
        public string OrderTime { get; set; }//9
        public string CustData { get; set; }//15
        public string OrderNo { get; set; }//10
        public string SysCnt { get; set; }//6
        public string UserDef { get; set; }//12
        public string StartDate { get; set; }//8
        public string EndDate { get; set; }//8
        public int DealQty { get; set; }  //4
        public char WorkAble { get; set; }//1
        public string SeqKey { get; set; }//19
        public string ErrCode { get; set; }//5
        public string MsgLen { get; set; }//3
        /// <summary>
        /// Defaults to empty, so a record whose length text failed to parse still logs and reads
        /// without a null.
        /// </summary>
        public string Msg { get; set; } = string.Empty;
    }
}
