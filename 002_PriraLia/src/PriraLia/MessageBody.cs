/*
 * Decodes and encodes the bodies of three fixed-layout binary messages, each a MomBase subclass
 * tagged with dataType 519, 520 or 521. MB519 and MB521 are built from a received byte array.
 * Their constructors move one cursor from momBodyStart through a small binary header, then read
 * Rows records of fixed-width text fields, each ending with a byte count and a UTF-8 message of
 * that length. MB520 works the other way: the caller sets its properties and toBytes packs them
 * into space-padded fixed-width ASCII. Each class's toLog renders its fields as one pipe-separated
 * line, which ToString returns unchanged.
 */
using System;
using System.Text;
using System.Linq;
using System.IO;
using VelneNo;
using System.Collections.Generic;

namespace PriraLia {
    // 519 委託回報
    public class MB519 : MomBase {
        /// <summary>
        /// The constructor copies LEN and DT into the inherited length and dataType, and toLog
        /// prints that dataType first.
        /// </summary>
        private readonly ushort LEN = 1;
        private readonly ushort DT = 519;

        /// <summary>
        /// Code, Rows, TotalCount and NowCount are read as two-byte unsigned integers in the
        /// machine's byte order by BitConverter, so with the 12-byte UserDef the header takes 20
        /// bytes.
        /// </summary>
        public ushort Code { get; set; }
        public ushort Rows { get; set; }
        public ushort TotalCount { get; set; }
        public ushort NowCount { get; set; }
        public string UserDef { get; set; }

        /// <summary>
        /// Records are added in wire order, one per parsed record. toLog indexes this list up to
        /// Rows, so it must hold at least Rows entries.
        /// </summary>
        public List<MB519Detail> DetailList = new List<MB519Detail>();

        /// <summary>
        /// Parses src in a single pass with a running offset. A record has no fixed size because it
        /// ends with a message whose length is given inline, so record i can only be reached by
        /// reading every record before it. A short array or a non-numeric digit field throws
        /// partway through, and no object is returned.
        /// </summary>
        public MB519(byte[] src) {
            dataType = DT; 
            length = LEN;
            // pos starts at momBodyStart, so src must be the whole message including what precedes
            // the body, not the body alone.
            int pos = momBodyStart;
            Code = BitConverter.ToUInt16(src, pos); pos += 2;
            Rows = BitConverter.ToUInt16(src, pos); pos += 2;
            TotalCount = BitConverter.ToUInt16(src, pos); pos += 2;
            NowCount = BitConverter.ToUInt16(src, pos); pos += 2;
            // The header UserDef has only whitespace trimmed, while detail text fields also strip
            // NUL characters.
            UserDef = ASCIIEncoder.GetString(src, pos, 12).Trim(); pos += 12;
            // The header's Rows count drives the loop, and zero leaves DetailList empty. Each
            // record takes 252 fixed bytes plus MsgLen message bytes, so MsgLen 30 advances pos by
            // 282.
            for (int i = 0; i < Rows; i++) {
                MB519Detail detail = new MB519Detail();
                // Text fields strip NUL characters from both ends and then whitespace, so a field
                // padded with either comes back bare, and an all-padding field becomes an empty
                // string.
                detail.BrokerId = ASCIIEncoder.GetString(src, pos, 4).Trim("\0".ToArray()).Trim(); pos += 4;
                detail.Account = ASCIIEncoder.GetString(src, pos, 7).Trim("\0".ToArray()).Trim(); pos += 7;
                detail.Department = ASCIIEncoder.GetString(src, pos, 4).Trim("\0".ToArray()).Trim(); pos += 4;
                detail.SubAccount = ASCIIEncoder.GetString(src, pos, 7).Trim("\0".ToArray()).Trim(); pos += 7;
                // Single-byte flags are cast straight to char, so the byte value becomes the
                // character code with no decoding.
                detail.FCode = (char)src[pos]; pos += 1;
                detail.Exchange = ASCIIEncoder.GetString(src, pos, 8).Trim("\0".ToArray()).Trim(); pos += 8;
                detail.FCM = ASCIIEncoder.GetString(src, pos, 4).Trim("\0".ToArray()).Trim(); pos += 4;
                detail.FcmAcc = ASCIIEncoder.GetString(src, pos, 20).Trim("\0".ToArray()).Trim(); pos += 20;
                detail.OrgSysID = ASCIIEncoder.GetString(src, pos, 3).Trim("\0".ToArray()).Trim(); pos += 3;
                detail.OrgReqID = ASCIIEncoder.GetString(src, pos, 8).Trim("\0".ToArray()).Trim(); pos += 8;
                detail.FcmOrderNo = ASCIIEncoder.GetString(src, pos, 20).Trim("\0".ToArray()).Trim(); pos += 20;
                detail.TradeDate = ASCIIEncoder.GetString(src, pos, 8).Trim("\0".ToArray()).Trim(); pos += 8;
                detail.BS = (char)src[pos]; pos += 1;
                detail.Commodity = ASCIIEncoder.GetString(src, pos, 7).Trim("\0".ToArray()).Trim(); pos += 7;
                detail.ComYM = ASCIIEncoder.GetString(src, pos, 6).Trim("\0".ToArray()).Trim(); pos += 6;
                // Prices are 13 characters of digits with six implied decimal places:
                // "0000012345000" parses to 12345000, and dividing by 1000000 gives 12.345.
                // Decimal.Parse uses the current culture and throws FormatException on an
                // all-blank field.
                detail.StrikePrice = Decimal.Parse(ASCIIEncoder.GetString(src, pos, 13).Trim()) / 1000000; pos += 13;
                detail.CP = (char)src[pos]; pos += 1;
                // Quantities are four characters parsed with Int32.Parse, so they reach at most
                // 9999, and a blank field throws.
                detail.Qty = Int32.Parse(ASCIIEncoder.GetString(src, pos, 4).Trim()); pos += 4;
                detail.Price = Decimal.Parse(ASCIIEncoder.GetString(src, pos, 13).Trim()) / 1000000; pos += 13;
                detail.StopPri = Decimal.Parse(ASCIIEncoder.GetString(src, pos, 13).Trim()) / 1000000; pos += 13;
                detail.PriType = (char)src[pos]; pos += 1;
                detail.TimeInForce = (char)src[pos]; pos += 1;
                detail.OpenClose = (char)src[pos]; pos += 1;
                detail.DayTrade = (char)src[pos]; pos += 1;
                detail.Sales = ASCIIEncoder.GetString(src, pos, 5).Trim("\0".ToArray()).Trim(); pos += 5;
                detail.OrderDate = ASCIIEncoder.GetString(src, pos, 8).Trim("\0".ToArray()).Trim(); pos += 8;
                detail.OrderTime = ASCIIEncoder.GetString(src, pos, 9).Trim("\0".ToArray()).Trim(); pos += 9;
                detail.DealTime = ASCIIEncoder.GetString(src, pos, 9).Trim("\0".ToArray()).Trim(); pos += 9;
                detail.OrderNo = ASCIIEncoder.GetString(src, pos, 10).Trim("\0".ToArray()).Trim(); pos += 10;
                detail.SysCnt = ASCIIEncoder.GetString(src, pos, 6).Trim("\0".ToArray()).Trim(); pos += 6;
                detail.UserDef = ASCIIEncoder.GetString(src, pos, 12).Trim("\0".ToArray()).Trim(); pos += 12;
                // OrgQty, AvailQty, DelQty and SumDealQty follow the same four-character integer
                // rule as Qty.
                detail.OrgQty = Int32.Parse(ASCIIEncoder.GetString(src, pos, 4).Trim()); pos += 4;
                detail.AvailQty = Int32.Parse(ASCIIEncoder.GetString(src, pos, 4).Trim()); pos += 4;
                detail.DelQty = Int32.Parse(ASCIIEncoder.GetString(src, pos, 4).Trim()); pos += 4;
                detail.SumDealQty = Int32.Parse(ASCIIEncoder.GetString(src, pos, 4).Trim()); pos += 4;
                // AvgDealPrice uses the same 13-character, six-decimal scaling as the other
                // prices.
                detail.AvgDealPrice = Decimal.Parse(ASCIIEncoder.GetString(src, pos, 13).Trim()) / 1000000; pos += 13;
                detail.ErrCode = ASCIIEncoder.GetString(src, pos, 5).Trim(); pos += 5;
                // MsgLen is three digits, so a message is at most 999 bytes. It counts bytes, not
                // characters, because exactly that many bytes are decoded as UTF-8 and pos moves
                // by the same amount.
                detail.MsgLen = Int32.Parse(ASCIIEncoder.GetString(src, pos, 3).Trim()); pos += 3;
                int msgLen = Convert.ToInt32(detail.MsgLen);
                detail.Msg = UTF8Encoder.GetString(src, pos, msgLen).Trim(); pos += msgLen;
                DetailList.Add(detail);
            }
        }

        /// <summary>
        /// Writes dataType and the header fields joined by '|', then each record's fields joined by
        /// '|' and closed with '_'. MsgLen is not written.
        /// </summary>
        public override string toLog() {
            StringBuilder log = new StringBuilder();
            log.Append(dataType).Append('|').Append(Code).Append('|').Append(Rows).Append('|')
                .Append(TotalCount).Append('|').Append(NowCount).Append('|').Append(UserDef).Append('|');
            for (int i = 0; i < Rows; i++) {
                log.Append(DetailList[i].BrokerId).Append('|').Append(DetailList[i].Account).Append('|')
                    .Append(DetailList[i].Department).Append('|').Append(DetailList[i].SubAccount).Append('|').Append(DetailList[i].FCode).Append('|')
                    .Append(DetailList[i].Exchange).Append('|').Append(DetailList[i].FCM).Append('|')
                    .Append(DetailList[i].FcmAcc).Append('|').Append(DetailList[i].OrgSysID).Append('|')
                    .Append(DetailList[i].OrgReqID).Append('|').Append(DetailList[i].FcmOrderNo).Append('|')
                    .Append(DetailList[i].TradeDate).Append('|').Append(DetailList[i].BS).Append('|')
                    .Append(DetailList[i].Commodity).Append('|').Append(DetailList[i].ComYM).Append('|')
                    .Append(DetailList[i].StrikePrice).Append('|').Append(DetailList[i].CP).Append('|')
                    .Append(DetailList[i].Qty).Append('|').Append(DetailList[i].Price).Append('|')
                    .Append(DetailList[i].StopPri).Append('|').Append(DetailList[i].PriType).Append('|')
                    .Append(DetailList[i].TimeInForce).Append('|').Append(DetailList[i].OpenClose).Append('|')
                    .Append(DetailList[i].DayTrade).Append('|').Append(DetailList[i].Sales).Append('|')
                    .Append(DetailList[i].OrderDate).Append('|').Append(DetailList[i].OrderTime).Append('|')
                    .Append(DetailList[i].DealTime).Append('|').Append(DetailList[i].OrderNo).Append('|')
                    .Append(DetailList[i].SysCnt).Append('|').Append(DetailList[i].UserDef).Append('|')
                    .Append(DetailList[i].OrgQty).Append('|').Append(DetailList[i].AvailQty).Append('|')
                    .Append(DetailList[i].DelQty).Append('|').Append(DetailList[i].SumDealQty).Append('|')
                    .Append(DetailList[i].AvgDealPrice).Append('|').Append(DetailList[i].ErrCode).Append('|').Append(DetailList[i].Msg).Append('_');
            }
            // With records, this drops the final '_'. With Rows zero it drops the '|' after
            // UserDef, so Code 0, counts 0 and UserDef "X" give "519|0|0|0|0|X".
            log.Remove(log.Length - 1, 1);
            return log.ToString();
        }

        public override string ToString() {
            return toLog();
        }

        /// <summary>
        /// MB519 is only ever decoded, so asking for its bytes throws NotSupportedException.
        /// </summary>
        public override byte[] toBytes() { throw new NotSupportedException(); }
    }

    // 520 委託查詢
    public class MB520 : MomBase {
        private readonly ushort LEN = 62;
        private readonly ushort DT = 520;

        public string Topic { get; set; }
        public ushort UserNo { get; set; }
        public string BranchCode { get; set; }
        public string Account { get; set; }
        public string Dep { get; set; }
        public string SubAccount { get; set; }
        public string TradeDate { get; set; }
        public string OrderNo { get; set; }
        public string SeqNo { get; set; }
        public string UserDef { get; set; }

        /// <summary>
        /// Sets only Topic and the type and length tags. Every other property starts null or zero
        /// and must be filled before toBytes.
        /// </summary>
        public MB520() {
            Topic = "FQuery.Sv";

            base.dataType = DT;
            base.length = LEN;
        }

        /// <summary>
        /// Values are joined with no trailing separator, so nothing is removed. A null string
        /// property appends nothing and leaves an empty slot between the pipes.
        /// </summary>
        public override string toLog() {
            StringBuilder log = new StringBuilder();
            log.Append(base.dataType).Append('|').Append(UserNo).Append('|').Append(BranchCode).Append('|')
                .Append(Account).Append('|').Append(Dep).Append('|').Append(SubAccount).Append('|')
                .Append(TradeDate).Append('|').Append(OrderNo).Append('|').Append(SeqNo).Append('|')
                .Append(UserDef);
            return log.ToString();
        }

        public override string ToString() {
            return toLog();
        }

        /// <summary>
        /// Writes UserNo as two bytes, then BranchCode 4, Account 7, Dep 4, SubAccount 7, TradeDate
        /// 8, OrderNo 10, SeqNo 6 and UserDef 12, each right-padded with spaces. PadRight never
        /// shortens a string, so each value must already fit its width or every later field shifts.
        /// </summary>
        public override byte[] toBytes() {

            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            byte[] ret = null;
            try {
                // BitConverter.GetBytes on a ushort gives exactly two bytes in machine order, the
                // same order the replies are read back with ToUInt16.
                bw.Write(BitConverter.GetBytes(UserNo), 0, 2);
                bw.Write(ASCIIEncoder.GetBytes(BranchCode.PadRight(4, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Account.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Dep.PadRight(4, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(SubAccount.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(TradeDate.PadRight(8, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(OrderNo.PadRight(10, ' ')));
                // Only SeqNo accepts null, which becomes six spaces. A null in any other string
                // property throws NullReferenceException at its PadRight.
                bw.Write(ASCIIEncoder.GetBytes((SeqNo ?? string.Empty).PadRight(6, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(UserDef.PadRight(12, ' ')));
                // The array is taken before finally closes the writer and stream. If a write
                // throws, both still close and the exception propagates instead of returning null.
                ret = ms.ToArray();
            } finally {
                bw.Close();
                ms.Close();
            }
            return ret;
        }
    }

    /// <summary>
    /// One row of a 521 reply, filled field by field by the MB521 constructor. Compared with the
    /// record MB519 fills, it carries DealPrice and DealCnt in place of DealTime, SumDealQty and
    /// AvgDealPrice.
    /// </summary>
    public class Mb521Item {
        public string BrokerId { get; set; }
        public string Account { get; set; }
        public string Department { get; set; }
        public string SubAccount { get; set; }
        public char FCode { get; set; }
        public string Exchange { get; set; }
        public string FCM { get; set; }
        public string FcmAcc { get; set; }
        public string OrgSysID { get; set; }
        public string OrgReqID { get; set; }
        public string FcmOrderNo { get; set; }
        public string TradeDate { get; set; }
        public char BS { get; set; }
        public string Commodity { get; set; }
        public string ComYM { get; set; }
        public decimal StrikePrice { get; set; }
        public char CP { get; set; }
        public int Qty { get; set; }
        public decimal Price { get; set; }
        public decimal StopPri { get; set; }
        public char PriType { get; set; }
        public char TimeInForce { get; set; }
        public char OpenClose { get; set; }
        public char DayTrade { get; set; }
        public string Sales { get; set; }
        public string OrderDate { get; set; }
        public string OrderTime { get; set; }
        public string OrderNo { get; set; }
        public string SysCnt { get; set; }
        public string UserDef { get; set; }
        public int OrgQty { get; set; }
        public int AvailQty { get; set; }
        public int DelQty { get; set; }
        /// <summary>
        /// DealPrice is scaled down by 1000000 like the other prices, while DealCnt stays raw text.
        /// </summary>
        public decimal DealPrice { get; set; }
        public string DealCnt { get; set; }
        public string ErrCode { get; set; }
        /// <summary>
        /// Holds the byte count read from the wire, which is exactly how many bytes Msg was decoded
        /// from.
        /// </summary>
        public int MsgLen { get; set; }
        public string Msg { get; set; }        
    }
    // 521 委託回報查詢回應
    public class MB521 : MomBase {
        private readonly ushort LEN = 1;
        private readonly ushort DT = 521;

        /// <summary>
        /// The header is 16 bytes: Code and Rows as two-byte machine-order integers, then the
        /// 12-byte UserDef, with no TotalCount or NowCount.
        /// </summary>
        public ushort Code { get; set; }
        public ushort Rows { get; set; }
        public string UserDef { get; set; }
        /// <summary>
        /// Sized to Rows before any record is read, so after a successful constructor its length
        /// equals Rows, which toLog relies on.
        /// </summary>
        public Mb521Item[] Item {get; set;}

        /// <summary>
        /// Uses the same cursor walk as MB519, but each record is 249 fixed bytes plus MsgLen
        /// message bytes.
        /// </summary>
        public MB521(byte[] src) {
            base.dataType = DT;
            base.length = LEN;
            int pos = momBodyStart;
            Code = BitConverter.ToUInt16(src, pos); pos += 2;
            Rows = BitConverter.ToUInt16(src, pos); pos += 2;
            UserDef = ASCIIEncoder.GetString(src, pos, 12).Trim(); pos += 12;
            Item = new Mb521Item[Rows];
            for (int i = 0; i < Rows; i++) {
                Item[i] = new Mb521Item();
                // Unlike MB519, these text fields trim only whitespace, so NUL bytes inside a
                // field remain part of the string.
                Item[i].BrokerId = ASCIIEncoder.GetString(src, pos, 4).Trim(); pos += 4;
                Item[i].Account = ASCIIEncoder.GetString(src, pos, 7).Trim(); pos += 7;
                Item[i].Department = ASCIIEncoder.GetString(src, pos, 4).Trim(); pos += 4;
                Item[i].SubAccount = ASCIIEncoder.GetString(src, pos, 7).Trim(); pos += 7;
                Item[i].FCode = (char)src[pos]; pos += 1;
                Item[i].Exchange = ASCIIEncoder.GetString(src, pos, 8).Trim(); pos += 8;
                Item[i].FCM = ASCIIEncoder.GetString(src, pos, 4).Trim(); pos += 4;
                Item[i].FcmAcc = ASCIIEncoder.GetString(src, pos, 20).Trim(); pos += 20;
                Item[i].OrgSysID = ASCIIEncoder.GetString(src, pos, 3).Trim(); pos += 3;
                Item[i].OrgReqID = ASCIIEncoder.GetString(src, pos, 8).Trim(); pos += 8;
                Item[i].FcmOrderNo = ASCIIEncoder.GetString(src, pos, 20).Trim(); pos += 20;
                Item[i].TradeDate = ASCIIEncoder.GetString(src, pos, 8).Trim(); pos += 8;
                Item[i].BS = (char)src[pos]; pos += 1;
                Item[i].Commodity = ASCIIEncoder.GetString(src, pos, 7).Trim(); pos += 7;
                Item[i].ComYM = ASCIIEncoder.GetString(src, pos, 6).Trim(); pos += 6;
                // Uses the same six-decimal scaling: "0000000500000" parses to 500000, which
                // becomes 0.5.
                Item[i].StrikePrice = Decimal.Parse(ASCIIEncoder.GetString(src, pos, 13).Trim()) / 1000000; pos += 13;
                Item[i].CP = (char)src[pos]; pos += 1;
                Item[i].Qty = Int32.Parse(ASCIIEncoder.GetString(src, pos, 4).Trim()); pos += 4;
                Item[i].Price = Decimal.Parse(ASCIIEncoder.GetString(src, pos, 13).Trim()) / 1000000; pos += 13;
                Item[i].StopPri = Decimal.Parse(ASCIIEncoder.GetString(src, pos, 13).Trim()) / 1000000; pos += 13;
                Item[i].PriType = (char)src[pos]; pos += 1;
                Item[i].TimeInForce = (char)src[pos]; pos += 1;
                Item[i].OpenClose = (char)src[pos]; pos += 1;
                Item[i].DayTrade = (char)src[pos]; pos += 1;
                Item[i].Sales = ASCIIEncoder.GetString(src, pos, 5).Trim(); pos += 5;
                Item[i].OrderDate = ASCIIEncoder.GetString(src, pos, 8).Trim(); pos += 8;
                Item[i].OrderTime = ASCIIEncoder.GetString(src, pos, 9).Trim(); pos += 9;
                Item[i].OrderNo = ASCIIEncoder.GetString(src, pos, 10).Trim(); pos += 10;
                Item[i].SysCnt = ASCIIEncoder.GetString(src, pos, 6).Trim(); pos += 6;
                Item[i].UserDef = ASCIIEncoder.GetString(src, pos, 12).Trim(); pos += 12;
                Item[i].OrgQty = Int32.Parse(ASCIIEncoder.GetString(src, pos, 4).Trim()); pos += 4;
                Item[i].AvailQty = Int32.Parse(ASCIIEncoder.GetString(src, pos, 4).Trim()); pos += 4;
                Item[i].DelQty = Int32.Parse(ASCIIEncoder.GetString(src, pos, 4).Trim()); pos += 4;
                Item[i].DealPrice = Decimal.Parse(ASCIIEncoder.GetString(src, pos, 13).Trim()) / 1000000; pos += 13;
                // DealCnt is kept as ten characters of text and not parsed, so a blank value does
                // not throw here.
                Item[i].DealCnt = ASCIIEncoder.GetString(src, pos, 10).Trim(); pos += 10;
                Item[i].ErrCode = ASCIIEncoder.GetString(src, pos, 5).Trim(); pos += 5;
                // Three-digit byte count for the UTF-8 Msg that follows. pos advances by it, so a
                // wrong count misaligns every later record.
                Item[i].MsgLen = Int32.Parse(ASCIIEncoder.GetString(src, pos, 3).Trim()); pos += 3;
                int msgLen = Convert.ToInt32(Item[i].MsgLen);
                Item[i].Msg = UTF8Encoder.GetString(src, pos, msgLen).Trim(); pos += msgLen;
            }
        }

        /// <summary>
        /// Uses the same layout as MB519's log: header values, then records joined by '|' and
        /// closed with '_', with MsgLen left out.
        /// </summary>
        public override string toLog() {
            StringBuilder log = new StringBuilder();
            log.Append(base.dataType).Append('|').Append(Code).Append('|').Append(Rows).Append('|')
                .Append(UserDef).Append('|');
            for (int i = 0; i < Rows; i++) {
                log.Append(Item[i].BrokerId).Append('|').Append(Item[i].Account).Append('|')
                    .Append(Item[i].Department).Append('|').Append(Item[i].SubAccount).Append('|').Append(Item[i].FCode).Append('|')
                    .Append(Item[i].Exchange).Append('|').Append(Item[i].FCM).Append('|')
                    .Append(Item[i].FcmAcc).Append('|').Append(Item[i].OrgSysID).Append('|')
                    .Append(Item[i].OrgReqID).Append('|').Append(Item[i].FcmOrderNo).Append('|')
                    .Append(Item[i].TradeDate).Append('|').Append(Item[i].BS).Append('|')
                    .Append(Item[i].Commodity).Append('|').Append(Item[i].ComYM).Append('|')
                    .Append(Item[i].StrikePrice).Append('|').Append(Item[i].CP).Append('|')
                    .Append(Item[i].Qty).Append('|').Append(Item[i].Price).Append('|')
                    .Append(Item[i].StopPri).Append('|').Append(Item[i].PriType).Append('|')
                    .Append(Item[i].TimeInForce).Append('|').Append(Item[i].OpenClose).Append('|')
                    .Append(Item[i].DayTrade).Append('|').Append(Item[i].Sales).Append('|')
                    .Append(Item[i].OrderDate).Append('|').Append(Item[i].OrderTime).Append('|')
                    .Append(Item[i].OrderNo).Append('|')
                    .Append(Item[i].SysCnt).Append('|').Append(Item[i].UserDef).Append('|')
                    .Append(Item[i].OrgQty).Append('|').Append(Item[i].AvailQty).Append('|')
                    .Append(Item[i].DelQty).Append('|').Append(Item[i].DealPrice).Append('|')
                    .Append(Item[i].DealCnt).Append('|')
                    .Append(Item[i].ErrCode).Append('|').Append(Item[i].Msg).Append('_');
            }
            // Drops the final '_', or with Rows zero the '|' after UserDef.
            log.Remove(log.Length - 1, 1);
            return log.ToString();
        }

        public override string ToString() {
            return toLog();
        }

        /// <summary>
        /// A 521 reply is only decoded, so this throws NotSupportedException.
        /// </summary>
        public override byte[] toBytes() { throw new NotSupportedException(); }
    }
}
