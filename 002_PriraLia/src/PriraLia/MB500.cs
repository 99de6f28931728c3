/*
 * Builds an order request of type 500 and serializes it three ways. toBytes and
 * ToBytesWithSignature write a 57-byte header (UserNo, 4-byte IP, Source, ID, CertNo, type,
 * plaintext length) followed by the 153-byte fixed-width order body. PlaintextToString returns
 * only that body as an ASCII string. Callers set the public properties first. Every output method,
 * toLog included, stamps OrderDate and OrderTime from the clock at the moment of the call, so
 * separate calls can carry different times. Price fields go through getPrice, which turns decimal
 * text into a 13-character digit field with no decimal point.
 */
using VelneNo;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace PriraLia
{
    public class MB500 : MomBase
    {
        public ushort UserNo { get; set; }
        /// <summary>
        /// The serializers write it byte for byte, and toLog prints indices 0 to 3 as a dotted
        /// quad, so it needs at least four bytes.
        /// </summary>
        public byte[] IP { get; set; } = new byte[4];
        public string Source { get; set; }
        public string ID { get; set; }
        public string CertNo { get; set; }
        public char Fcode { get; set; }
        public string BranchID { get; set; }
        public string AccountNo { get; set; }
        public string Department { get; set; }
        public string SubAccountNo { get; set; }
        public string Exchange { get; set; }
        public string SequenceNo { get; set; }
        public char BS { get; set; }
        public string Commodity { get; set; }
        public string CommodityYM { get; set; }
        /// <summary>
        /// Defaults to empty so the 6-byte field is written as spaces when no second month is set.
        /// </summary>
        public string CommodityYM2 { get; set; } = "";
        public string StrikePrice { get; set; }
        public char CP { get; set; }
        public string Qty { get; set; }
        public string Price { get; set; }
        public string StopPrice { get; set; }
        public char PriceType { get; set; }
        public char TimeInForce { get; set; }
        public char OpenClose { get; set; }
        public char DayTrade { get; set; }
        /// <summary>
        /// Set only by the output methods, which overwrite both with the time of each call.
        /// </summary>
        public string OrderDate { get; private set; }
        public string OrderTime { get; private set; }
        public string OrderNo { get; set; }
        public string UserDefine { get; set; }

        readonly ushort LEN = 196;
        readonly ushort DT = 500;
        /// <summary>
        /// Matches the body written from Fcode through UserDefine:
        /// 1+3+7+4+7+8+8+1+7+6+6+13+1+4+13+13+4+8+9+10+8+12 = 153, where the 4 after the second 13
        /// is the four one-byte order codes.
        /// </summary>
        public readonly ushort PlaintextLen = 153;
        public readonly string topic = "FFOrder.Sv";
        /// <summary>
        /// Always written as eight spaces in the slot just before UserDefine.
        /// </summary>
        readonly string _temp = string.Empty;

        public MB500()
        {
            dataType = DT;
            length = LEN;
            // Needs a non-null default because every serializer calls PadRight on it.
            Department = string.Empty;
            // SequenceNo starts null, and += on a null string yields only the time text. For
            // example, 14:05:09.37 gives "14050937", which fills the 8-byte field exactly.
            SequenceNo += DateTime.Now.ToString("HHmmssff");
        }

        public override string toLog()
        {

            // Restamps the time here, so the logged OrderDate and OrderTime belong to this call,
            // not to any byte message built before or after it.
            DateTime dt = DateTime.Now;
            OrderDate = dt.ToString(@"yyyyMMdd");
            OrderTime = dt.ToString(@"HHmmssfff");
            StringBuilder sb = new StringBuilder();
            sb.Append(dataType).Append('|')
                .Append(UserDefine).Append('|');
            // Field order roughly follows the wire layout with IP printed as text. OrderNo and
            // UserDefine each appear twice, and the line has no trailing '|'.
            sb.Append(UserNo).Append('|')
                .Append(IP[0]).Append('.').Append(IP[1]).Append('.').Append(IP[2]).Append('.').Append(IP[3]).Append('|')
                .Append(Source).Append('|')
                .Append(ID).Append('|')
                .Append(CertNo).Append('|')
                .Append(PlaintextLen).Append('|')
                .Append(Fcode).Append('|')
                .Append(OrderNo).Append('|')
                .Append(BranchID).Append('|')
                .Append(AccountNo).Append('|')
                .Append(Department).Append('|')
                .Append(SubAccountNo).Append('|')
                .Append(Exchange).Append('|')
                .Append(SequenceNo).Append('|')
                .Append(BS).Append('|')
                .Append(Commodity).Append('|')
                .Append(CommodityYM).Append('|')
                .Append(CommodityYM2).Append('|')
                .Append(StrikePrice).Append('|')
                .Append(CP).Append('|')
                .Append(Qty).Append('|')
                .Append(Price).Append('|')
                .Append(StopPrice).Append('|')
                .Append(PriceType).Append('|')
                .Append(TimeInForce).Append('|')
                .Append(OpenClose).Append('|')
                .Append(DayTrade).Append('|')
                .Append(OrderDate).Append('|')
                .Append(OrderTime).Append('|')
                .Append(OrderNo).Append('|')
                .Append(UserDefine);
            return sb.ToString();
        }

        public override string ToString()
        {
            return toLog();
        }

        /// <summary>
        /// Builds an integerLength + decimalLength character field (13 by default) with the integer
        /// part left-padded and the fraction right-padded. For example, "123.45" gives "0000123" +
        /// "450000". Null or unparsable text, an integer part longer than integerLength, or a
        /// fraction longer than decimalLength all give all zeros.
        /// </summary>
        static string getPrice(string oldPrice, int integerLength = 7, int decimalLength = 6)
        {
            decimal value;
            if (!decimal.TryParse(oldPrice, NumberStyles.Number, CultureInfo.InvariantCulture, out value))
            {
                return "0".PadLeft(integerLength + decimalLength, '0');
            }
            // Re-rendering with the invariant culture makes '.' the separator. decimal keeps the
            // parsed scale, so "12.50" stays "12.50" and its fraction becomes "500000".
            oldPrice = value.ToString(CultureInfo.InvariantCulture);
            string[] priceSplit = (string.IsNullOrWhiteSpace(oldPrice) ? String.Empty : oldPrice).Split('.');
            if (priceSplit.Length == 0)
            {
                return "0".PadLeft(integerLength + decimalLength, '0');
            }
            // The length check counts the minus sign, so "-1234567" (8 characters) falls back to
            // zeros.
            if (priceSplit[0].Length > integerLength)
            {
                return "0".PadLeft(integerLength + decimalLength, '0');
            }
            // A whole number gets an all-zero fraction, so "42" becomes "0000042000000".
            if (priceSplit.Length == 1)
            {
                if (value< 0)
                    return $"{priceSplit[0].PadLeft(integerLength, ' ')}{String.Empty.PadRight(decimalLength, '0')}";
                return $"{priceSplit[0].PadLeft(integerLength, '0')}{String.Empty.PadRight(decimalLength, '0')}";
            }

            // "1.1234567" has seven fraction digits and becomes all zeros rather than being
            // rounded.
            if (priceSplit[1].Length > decimalLength)
            {
                return "0".PadLeft(integerLength + decimalLength, '0');
            }
            // Negatives pad with spaces so the sign stays in front of the digits: "-12.5" becomes
            // "    -12" + "500000".
            if (value < 0)
                return $"{priceSplit[0].PadLeft(integerLength, ' ')}{priceSplit[1].PadRight(decimalLength, '0')}";
            return $"{priceSplit[0].PadLeft(integerLength, '0')}{priceSplit[1].PadRight(decimalLength, '0')}";
        }

        /// <summary>
        /// Overwrites CertNo with "NoCert" on the object itself before writing, so any caller-set
        /// value is lost after this call.
        /// </summary>
        public override byte[] toBytes()
        {
            DateTime dt = DateTime.Now;
            OrderDate = dt.ToString(@"yyyyMMdd");
            OrderTime = dt.ToString(@"HHmmssfff");
            MemoryStream memoryStream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(memoryStream);
            byte[] bytes = null;
            try
            {
                // Writes only the first two bytes, which for a ushort is the whole value in
                // machine byte order.
                writer.Write(BitConverter.GetBytes(UserNo), 0, 2);
                // IP is written as it is, so its length sets the header size and every later
                // offset.
                writer.Write(IP);
                // PadRight only widens, so a longer value is written whole and shifts every later
                // field, and a null value throws. OrderNo is the only field here with a null
                // fallback.
                writer.Write(ASCIIEncoder.GetBytes(Source.PadRight(3, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(ID.PadRight(12, ' ')));
                CertNo = "NoCert";
                writer.Write(ASCIIEncoder.GetBytes(CertNo.PadRight(32, ' ')));
                writer.Write(BitConverter.GetBytes(dataType), 0, 2);
                writer.Write(BitConverter.GetBytes(PlaintextLen), 0, 2);
                // BinaryWriter writes a char in its UTF-8 form, so this one-byte slot takes one
                // byte only for ASCII characters.
                writer.Write(Fcode);
                writer.Write(ASCIIEncoder.GetBytes(BranchID.PadRight(3, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(AccountNo.PadRight(7, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(Department.PadRight(4, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(SubAccountNo.PadRight(7, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(Exchange.PadRight(8, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(SequenceNo.PadRight(8, ' ')));
                writer.Write(BS);
                writer.Write(ASCIIEncoder.GetBytes(Commodity.PadRight(7, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(CommodityYM.PadRight(6, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(CommodityYM2.PadRight(6, ' ')));
                // Strike price, price and stop price each take 13 bytes from getPrice.
                writer.Write(ASCIIEncoder.GetBytes(getPrice(StrikePrice, 7, 6)));
                writer.Write(CP);
                // Qty is zero-padded on the left, so "5" becomes "0005".
                writer.Write(ASCIIEncoder.GetBytes(Qty.PadLeft(4, '0')));
                writer.Write(ASCIIEncoder.GetBytes(getPrice(Price, 7, 6)));
                writer.Write(ASCIIEncoder.GetBytes(getPrice(StopPrice, 7, 6)));
                writer.Write(PriceType);
                writer.Write(TimeInForce);
                writer.Write(OpenClose);
                writer.Write(DayTrade);
                // Uses the timestamps set at the top of this same call.
                writer.Write(ASCIIEncoder.GetBytes(OrderDate.PadRight(8, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(OrderTime.PadRight(9, ' ')));
                // A null OrderNo is sent as ten spaces so the later fields keep their offsets.
                if (OrderNo != null)
                    writer.Write(ASCIIEncoder.GetBytes(OrderNo.PadRight(10, ' ')));
                else
                    writer.Write(ASCIIEncoder.GetBytes(new string(' ', 10)));
                writer.Write(ASCIIEncoder.GetBytes(_temp.PadRight(8, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(UserDefine.PadRight(12, ' ')));
                // The array is copied out before the finally block closes the writer and the
                // stream.
                bytes = memoryStream.ToArray();
            }
            finally
            {
                writer.Close();
                memoryStream.Close();
            }
            return bytes;
        }

        /// <summary>
        /// Same layout as toBytes, but keeps the caller's CertNo and writes 32 spaces when it is
        /// null.
        /// </summary>
        public byte[] ToBytesWithSignature()
        {
            DateTime dt = DateTime.Now;
            OrderDate = dt.ToString(@"yyyyMMdd");
            OrderTime = dt.ToString(@"HHmmssfff");
            MemoryStream memoryStream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(memoryStream);
            byte[] bytes = null;
            try
            {
                writer.Write(BitConverter.GetBytes(UserNo), 0, 2);
                writer.Write(IP);
                writer.Write(ASCIIEncoder.GetBytes(Source.PadRight(3, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(ID.PadRight(12, ' ')));
                if (CertNo != null)
                    writer.Write(ASCIIEncoder.GetBytes(CertNo.PadRight(32, ' ')));
                else
                    writer.Write(ASCIIEncoder.GetBytes(new string(' ', 32)));
                writer.Write(BitConverter.GetBytes(dataType), 0, 2);
                writer.Write(BitConverter.GetBytes(PlaintextLen), 0, 2);
                writer.Write(Fcode);
                writer.Write(ASCIIEncoder.GetBytes(BranchID.PadRight(3, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(AccountNo.PadRight(7, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(Department.PadRight(4, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(SubAccountNo.PadRight(7, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(Exchange.PadRight(8, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(SequenceNo.PadRight(8, ' ')));
                writer.Write(BS);
                writer.Write(ASCIIEncoder.GetBytes(Commodity.PadRight(7, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(CommodityYM.PadRight(6, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(CommodityYM2.PadRight(6, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(getPrice(StrikePrice, 7, 6)));
                writer.Write(CP);
                writer.Write(ASCIIEncoder.GetBytes(Qty.PadLeft(4, '0')));
                writer.Write(ASCIIEncoder.GetBytes(getPrice(Price, 7, 6)));
                writer.Write(ASCIIEncoder.GetBytes(getPrice(StopPrice, 7, 6)));
                writer.Write(PriceType);
                writer.Write(TimeInForce);
                writer.Write(OpenClose);
                writer.Write(DayTrade);
                writer.Write(ASCIIEncoder.GetBytes(OrderDate.PadRight(8, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(OrderTime.PadRight(9, ' ')));
                if (OrderNo != null)
                    writer.Write(ASCIIEncoder.GetBytes(OrderNo.PadRight(10, ' ')));
                else
                    writer.Write(ASCIIEncoder.GetBytes(new string(' ', 10)));
                writer.Write(ASCIIEncoder.GetBytes(_temp.PadRight(8, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(UserDefine.PadRight(12, ' ')));
                bytes = memoryStream.ToArray();
            }
            finally
            {
                writer.Close();
                memoryStream.Close();
            }
            return bytes;
        }

        /// <summary>
        /// Writes only the 153-byte body from Fcode onward, with no header, and decodes it as
        /// ASCII. It restamps OrderDate and OrderTime like the other methods, so a byte message
        /// built afterwards carries its own, possibly different, time.
        /// </summary>
        public string PlaintextToString()
        {
            DateTime dt = DateTime.Now;
            OrderDate = dt.ToString(@"yyyyMMdd");
            OrderTime = dt.ToString(@"HHmmssfff");
            MemoryStream memoryStream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(memoryStream);
            string str;
            try
            {
                writer.Write(Fcode);
                writer.Write(ASCIIEncoder.GetBytes(BranchID.PadRight(3, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(AccountNo.PadRight(7, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(Department.PadRight(4, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(SubAccountNo.PadRight(7, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(Exchange.PadRight(8, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(SequenceNo.PadRight(8, ' ')));
                writer.Write(BS);
                writer.Write(ASCIIEncoder.GetBytes(Commodity.PadRight(7, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(CommodityYM.PadRight(6, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(CommodityYM2.PadRight(6, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(getPrice(StrikePrice, 7, 6)));
                writer.Write(CP);
                writer.Write(ASCIIEncoder.GetBytes(Qty.PadLeft(4, '0')));
                writer.Write(ASCIIEncoder.GetBytes(getPrice(Price, 7, 6)));
                writer.Write(ASCIIEncoder.GetBytes(getPrice(StopPrice, 7, 6)));
                writer.Write(PriceType);
                writer.Write(TimeInForce);
                writer.Write(OpenClose);
                writer.Write(DayTrade);
                writer.Write(ASCIIEncoder.GetBytes(OrderDate.PadRight(8, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(OrderTime.PadRight(9, ' ')));
                if (OrderNo != null)
                    writer.Write(ASCIIEncoder.GetBytes(OrderNo.PadRight(10, ' ')));
                else
                    writer.Write(ASCIIEncoder.GetBytes(new string(' ', 10)));
                writer.Write(ASCIIEncoder.GetBytes(_temp.PadRight(8, ' ')));
                writer.Write(ASCIIEncoder.GetBytes(UserDefine.PadRight(12, ' ')));
                // Read from the stream inside the try block, before the finally block closes it.
                str = ASCIIEncoder.GetString(memoryStream.ToArray());
            }
            finally
            {
                writer.Close();
                memoryStream.Close();
            }
            return str;
        }
    }
}
