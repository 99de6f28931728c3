/*
 * Builds an outgoing type 601 order message from an MB500 and renders it three ways: a
 * pipe-delimited log line, a binary frame, and the plaintext body alone as a string. The
 * constructor copies the MB500 fields once, and the public setters on quantity, prices and similar
 * fields let callers change them before rendering. Every renderer restamps OrderDate and OrderTime
 * from the local clock, so two renderings of one object can carry different times. toBytes and
 * PlaintextToString write the same body field by field, and GetPrice turns each price string into
 * a fixed 13-digit field.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using VelneNo;

namespace PriraLia {
    class MB601: MomBase {
        private readonly UInt16 LEN = 209;
        private readonly UInt16 DT = 601;
        /// <summary>
        /// Byte count of the body that toBytes and PlaintextToString share. Its fixed widths add up
        /// to 148, for example 3 for broker, 7 for account, three 13-digit prices and 12 for the
        /// user-defined field, so changing any width means changing this value too.
        /// </summary>
        public readonly UInt16 PlaintextLen = 148;
        public string Topic { get; private set; }
        public UInt16 UserNo { get; private set; }
        /// <summary>
        /// Raw address bytes. toLog reads indexes 0 to 3, so the array needs at least four bytes,
        /// and toBytes writes the whole array as it is.
        /// </summary>
        public byte[] IP { get; private set; }
        public string Source { get; private set; }
        public string ID { get; private set; }
        public string CertNo { get; private set; }
        public char FuncCode { get; private set; }
        public string BrokerID { get; private set; }
        public string Account { get; private set; }
        public string Department { get; private set; }
        public string SubAccount { get; private set; }
        public string Exchange { get; private set; }
        public char Temp { get; private set; }
        public char BS { get; private set; }
        public string Commodity { get; private set; }
        public string ComYM { get; private set; }
        public string StrikePrice { get; private set; }
        public char CP { get; private set; }
        public string Qty { get; set; }
        public string Price { get; set; }
        public string StopPrice { get; set; }
        public char PriceType { get; set; }
        public char TimeInForce { get; set; }
        public char OpenClose { get; set; }
        public char DayTrade { get; set; }
        public string OrderDate { get; private set; }
        public string OrderTime { get; private set; }
        public string OrderNo { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public string UserDefine { get; set; }
        /// <summary>
        /// Copies the order fields from the MB500 and sets the rest itself: function code 'O', a
        /// blank Temp, an empty order number and the date range passed in.
        /// </summary>
        internal MB601(MB500 mb500, string startDate, string endDate) {
            Topic = @"Gtd.Sv";
            dataType = DT;
            length = LEN;
            UserNo = mb500.UserNo;
            IP = mb500.IP;
            Source = mb500.Source;
            ID = mb500.ID;
            CertNo = mb500.CertNo;
            FuncCode = 'O';
            BrokerID = mb500.BranchID;
            Account = mb500.AccountNo;
            Department = mb500.Department;
            SubAccount = mb500.SubAccountNo;
            Exchange = mb500.Exchange;
            Temp = ' ';
            BS = mb500.BS;
            Commodity = mb500.Commodity;
            ComYM = mb500.CommodityYM;
            StrikePrice = mb500.StrikePrice;
            CP = mb500.CP;
            Qty = mb500.Qty;
            Price = mb500.Price;
            StopPrice = mb500.StopPrice;
            PriceType = mb500.PriceType;
            TimeInForce = mb500.TimeInForce;
            // Only 'O' is kept; any other value from the MB500, such as 'C', is sent as a blank.
            OpenClose = mb500.OpenClose == 'O' ? 'O' : ' ';
            DayTrade = mb500.DayTrade;
            OrderNo = string.Empty;
            StartDate = startDate;
            EndDate = endDate;
            UserDefine = mb500.UserDefine;
        }
        /// <summary>
        /// Stamps OrderDate and OrderTime with the current local time before formatting, so calling
        /// it changes those properties.
        /// </summary>
        public override string toLog() {
            DateTime now = DateTime.Now;
            OrderDate = now.ToString("yyyyMMdd");
            OrderTime = now.ToString("HHmmssfff");
            StringBuilder sb = new StringBuilder();
            // Fields are joined by '|' in a different order from the binary layout, with
            // UserDefine first and last and OrderNo twice, so anything reading these lines must
            // count positions with that in mind.
            sb.Append(Topic).Append('|')
                .Append(dataType).Append('|')
                .Append(UserDefine).Append('|')
                .Append(UserNo).Append('|')
                .Append(IP[0]).Append('.').Append(IP[1]).Append('.')
                .Append(IP[2]).Append('.').Append(IP[3]).Append('|')
                .Append(Source).Append('|')
                .Append(ID).Append('|')
                .Append(CertNo).Append('|')
                .Append(PlaintextLen).Append('|')
                .Append(FuncCode).Append('|')
                .Append(OrderNo).Append('|')
                .Append(BrokerID).Append('|')
                .Append(Account).Append('|')
                .Append(Department).Append('|')
                .Append(SubAccount).Append('|')
                .Append(Exchange).Append('|')
                .Append(BS).Append('|')
                .Append(Commodity).Append('|')
                .Append(ComYM).Append('|')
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
                .Append(StartDate).Append('|')
                .Append(EndDate).Append('|')
                .Append(UserDefine);
            return sb.ToString();
        }
        public override string ToString() {
            return toLog();
        }
        /// <summary>
        /// Turns a price string into integerLength digits followed by decimalLength digits with no
        /// point, by parsing it as an invariant-culture decimal and zero-padding each side. With
        /// the defaults, "123.45" gives "0000123" plus "450000", that is "0000123450000". Input
        /// that fails to parse, or has too many integer or decimal digits, yields all zeros instead
        /// of being truncated or rounded.
        /// </summary>
        private static string GetPrice(string oldPrice, int integerLength = 7, int decimalLength = 6) {
            decimal priceDecimal;
            // NumberStyles.Number accepts a thousands separator, so "1,234.5" parses to 1234.5.
            if (!decimal.TryParse(oldPrice, NumberStyles.Number, CultureInfo.InvariantCulture, out priceDecimal)) {
                return "0".PadLeft(integerLength + decimalLength, '0');
            }
            // Reformatting drops separators but keeps the input's scale, so "1,234.50" becomes
            // "1234.50" and its fraction stays two digits.
            oldPrice = priceDecimal.ToString(CultureInfo.InvariantCulture);
            string[] priceSplit = string.IsNullOrWhiteSpace(oldPrice) ? string.Empty.Split('.') : oldPrice.Split('.');
            if (priceSplit.Length == 0) {
                return "0".PadLeft(integerLength + decimalLength, '0');
            }
            else if (priceSplit[0].Length > integerLength) {
                // An integer part wider than integerLength, such as 12345678, gives all zeros.
                return "0".PadLeft(integerLength + decimalLength, '0');
            }
            else if (priceSplit.Length == 1) {
                // A whole number such as "42" becomes "0000042" followed by six zeros.
                return string.Format("{0}{1}", priceSplit[0].PadLeft(integerLength, '0'), string.Empty.PadRight(decimalLength, '0'));
            }
            else if (priceSplit[1].Length > decimalLength) {
                // "1.1234567" has seven decimals, so the whole field becomes zeros rather than a
                // rounded value.
                return "0".PadLeft(integerLength + decimalLength, '0');
            }
            else {
                return string.Format("{0}{1}", priceSplit[0].PadLeft(integerLength, '0'), priceSplit[1].PadRight(decimalLength, '0'));
            }
        }
        /// <summary>
        /// Writes the header (UserNo, IP, Source, ID, certificate text, data type and body length)
        /// and then the 148-byte body, and returns the buffer. It also restamps OrderDate and
        /// OrderTime.
        /// </summary>
        public override byte[] toBytes() {
            DateTime now = DateTime.Now;
            OrderDate = now.ToString("yyyyMMdd");
            OrderTime = now.ToString("HHmmssfff");
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            byte[] result = null;
            try {
                // BitConverter gives the two bytes in the machine's byte order.
                bw.Write(BitConverter.GetBytes(UserNo), 0, 2);
                bw.Write(IP);
                // PadRight only widens. A shorter value is filled with spaces, while a longer one
                // is written whole and shifts every field after it.
                bw.Write(ASCIIEncoder.GetBytes(Source.PadRight(3, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(ID.PadRight(12, ' ')));
                // CertNo is overwritten here, so the MB500's value is replaced by this text in the
                // frame and in any later toLog call.
                CertNo = "NoCert";
                bw.Write(ASCIIEncoder.GetBytes(CertNo.PadRight(32, ' ')));
                bw.Write(BitConverter.GetBytes(dataType), 0, 2);
                bw.Write(BitConverter.GetBytes(PlaintextLen), 0, 2);
                // Char fields go through BinaryWriter's default UTF-8 encoding, which takes one
                // byte for an ASCII char.
                bw.Write(FuncCode);
                bw.Write(ASCIIEncoder.GetBytes(BrokerID.PadRight(3, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Account.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Department.PadRight(4, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(SubAccount.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Exchange.PadRight(8, ' ')));
                bw.Write(Temp);
                bw.Write(BS);
                bw.Write(ASCIIEncoder.GetBytes(Commodity.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(ComYM.PadRight(6, ' ')));
                // Each price becomes 13 digits through GetPrice: seven for the integer part and
                // six for the decimals.
                bw.Write(ASCIIEncoder.GetBytes(GetPrice(StrikePrice, 7, 6)));
                bw.Write(CP);
                // Quantity is zero-filled on the left, so "5" becomes "0005".
                bw.Write(ASCIIEncoder.GetBytes(Qty.PadLeft(4, '0')));
                bw.Write(ASCIIEncoder.GetBytes(GetPrice(Price, 7, 6)));
                bw.Write(ASCIIEncoder.GetBytes(GetPrice(StopPrice, 7, 6)));
                bw.Write(PriceType);
                bw.Write(TimeInForce);
                bw.Write(OpenClose);
                bw.Write(DayTrade);
                bw.Write(ASCIIEncoder.GetBytes(OrderDate.PadRight(8, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(OrderTime.PadRight(9, ' ')));
                // A null order number, which the public setter allows, is sent as ten spaces.
                if (OrderNo != null) { bw.Write(ASCIIEncoder.GetBytes(OrderNo.PadRight(10, ' '))); }
                else { bw.Write(ASCIIEncoder.GetBytes(new string(' ', 10))); }
                bw.Write(ASCIIEncoder.GetBytes(StartDate.PadRight(8, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(EndDate.PadRight(8, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(UserDefine.PadRight(12, ' ')));
                // The bytes are copied out before the finally block closes the writer and the
                // stream.
                result = ms.ToArray();
            }
            finally {
                bw.Close();
                ms.Close();
            }
            return result;
        }
        /// <summary>
        /// Renders the same body as toBytes, field for field and without the header, and decodes it
        /// with ASCIIEncoder into a string, so the two layouts must be changed together. It
        /// restamps the date and time again, so its text may differ from an earlier toBytes result.
        /// </summary>
        public string PlaintextToString() {
            DateTime now = DateTime.Now;
            OrderDate = now.ToString("yyyyMMdd");
            OrderTime = now.ToString("HHmmssfff");
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            string result;
            try {
                bw.Write(FuncCode);
                bw.Write(ASCIIEncoder.GetBytes(BrokerID.PadRight(3, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Account.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Department.PadRight(4, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(SubAccount.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Exchange.PadRight(8, ' ')));
                bw.Write(Temp);
                bw.Write(BS);
                bw.Write(ASCIIEncoder.GetBytes(Commodity.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(ComYM.PadRight(6, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(GetPrice(StrikePrice, 7, 6)));
                bw.Write(CP);
                bw.Write(ASCIIEncoder.GetBytes(Qty.PadLeft(4, '0')));
                bw.Write(ASCIIEncoder.GetBytes(GetPrice(Price, 7, 6)));
                bw.Write(ASCIIEncoder.GetBytes(GetPrice(StopPrice, 7, 6)));
                bw.Write(PriceType);
                bw.Write(TimeInForce);
                bw.Write(OpenClose);
                bw.Write(DayTrade);
                bw.Write(ASCIIEncoder.GetBytes(OrderDate.PadRight(8, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(OrderTime.PadRight(9, ' ')));
                if (OrderNo != null) { bw.Write(ASCIIEncoder.GetBytes(OrderNo.PadRight(10, ' '))); }
                else { bw.Write(ASCIIEncoder.GetBytes(new string(' ', 10))); }
                bw.Write(ASCIIEncoder.GetBytes(StartDate.PadRight(8, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(EndDate.PadRight(8, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(UserDefine.PadRight(12, ' ')));
                result = ASCIIEncoder.GetString(ms.ToArray());
            }
            finally {
                bw.Close();
                ms.Close();
            }
            return result;
        }
    }
}
