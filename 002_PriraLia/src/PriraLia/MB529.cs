/*
 * Builds a signed order request in three steps. The caller sets the order properties, calls
 * PlaintextToString to lay the order fields out as fixed-width text stored in Plaintext, sets
 * Signature, and then calls toBytes for the full body. toBytes writes a header of user number, IP,
 * source, ID, certificate number, type code and plaintext length, then rebuilds the same order
 * fields from the properties, and ends with the signature length and the signature. OrderDate and
 * OrderTime are shared state. PlaintextToString and toLog stamp them from the clock every time,
 * and toBytes does so only when no plaintext exists yet, so the order of calls decides which
 * timestamp is sent.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

using VelneNo;

namespace PriraLia
{
    public class MB529 : MomBase
    {
        private readonly ushort LEN = 233;

        private readonly ushort DT = 529;

        public readonly string topic = "Smart.Sv";

        /// <summary>
        /// Written raw as its bytes in toBytes and logged in dotted form. An array of another
        /// length changes the body width, and one shorter than 4 makes toLog throw
        /// IndexOutOfRangeException.
        /// </summary>
        public byte[] IP { get; set; } = new byte[4];

        public ushort UserNo { get; set; }

        public string Source { get; set; }

        public string ID { get; set; }

        public string CertNo { get; set; }

        /// <summary>
        /// Starts at 2, but toBytes overwrites it with the byte count of Plaintext, so toLog shows
        /// 2 until toBytes has run once.
        /// </summary>
        public ushort PlaintextLen = 2;

        public string Plaintext { get; set; }

        public char Fcode { get; set; }

        public string BranchID { get; set; }

        public string AccountNo { get; set; }

        /// <summary>
        /// 使用專版時才需放入
        /// </summary>
        public string Department { get; set; }

        public string SubAccountNo { get; set; }

        public string Exchange { get; set; }

        public char BS { get; set; }

        public char BS2 { get; set; }

        public string Commodity { get; set; }

        public string CommodityYM { get; set; }

        public string CommodityYM2 { get; set; } = "";

        public string StrikePrice { get; set; }

        public char CP { get; set; }

        public string Qty { get; set; }

        public string StrategyPrice { get; set; }

        public string Qty2 { get; set; }

        public string StrategyPrice2 { get; set; }

        public char PriceType { get; set; }

        public char PriceType2 { get; set; }

        public char TimeInForce { get; set; }

        public char OpenClose { get; set; }

        public char DayTrade { get; set; }

        public string OrderDate { get; private set; }

        public string OrderTime { get; private set; }

        public string SeriesNo { get; set; }

        public char TriggerType { get; set; }

        public char TriggerType2 { get; set; }

        public char TriggerKind { get; set; }

        /// <summary>
        /// 單位=跳
        /// </summary>
        public string TriggerTicks { get; set; }

        /// <summary>
        /// Always empty, so its PadRight(8) writes eight spaces as a fixed block in both the
        /// plaintext and the body.
        /// </summary>
        private readonly string _temp = string.Empty;

        public string UserDefine { get; set; }

        /// <summary>
        /// Overwritten by toBytes with the byte count of Signature, so any value set beforehand is
        /// lost.
        /// </summary>
        public ushort SignatureLen { get; set; }

        public string Signature { get; set; }

        public MB529()
        {
            this.dataType = DT;
            this.length = LEN;
            // Defaults to empty so the PadRight(4) in both serializers works when no department is
            // used; a null assigned later would throw there.
            this.Department = string.Empty;
            // The default serial is an 8-character clock value such as 09301512, padded to 10 in
            // the output.
            this.SeriesNo = DateTime.Now.ToString("HHmmssff");
        }

        public override string toLog()
        {
            // Each call stamps a new date and time. Logging between PlaintextToString and toBytes
            // therefore leaves Plaintext with the earlier time while the body gets the later one,
            // so log before building the plaintext when both must match.
            DateTime time = DateTime.Now;
            OrderDate = time.ToString("yyyyMMdd");
            OrderTime = time.ToString("HHmmssfff");

            var sb = new StringBuilder();
            // UserDefine is logged twice, second and near the end, and PlaintextLen shows whatever
            // toBytes last set.
            sb.Append(this.dataType).Append('|').Append(UserDefine).Append('|')
            .Append(UserNo).Append('|')
            .Append(IP[0]).Append('.').Append(IP[1]).Append('.').Append(IP[2]).Append('.').Append(IP[3])
            .Append('|').Append(Source).Append('|').Append(ID).Append('|')
            .Append(CertNo).Append('|').Append(PlaintextLen).Append('|')
            .Append(Fcode).Append('|')
            .Append(BranchID).Append('|').Append(AccountNo).Append('|').Append(Department).Append('|').Append(SubAccountNo).Append('|')
            .Append(Exchange).Append('|')
            .Append(BS).Append('|').Append(BS2).Append('|').Append(Commodity).Append('|').Append(CommodityYM).Append('|').Append(CommodityYM2).Append('|')
            .Append(StrikePrice).Append('|').Append(CP).Append('|').Append(Qty).Append('|').Append(StrategyPrice).Append('|').Append(Qty2).Append('|').Append(StrategyPrice2).Append('|')
            .Append(PriceType).Append('|').Append(PriceType2).Append('|')
            .Append(TimeInForce).Append('|').Append(OpenClose).Append('|').Append(DayTrade).Append('|').Append(OrderDate).Append('|').Append(OrderTime).Append('|')
            .Append(SeriesNo).Append('|')
            .Append(TriggerType).Append('|').Append(TriggerType2).Append('|').Append(TriggerKind).Append('|')
            .Append(TriggerTicks).Append('|')
            .Append(UserDefine).Append('|')
            .Append(SignatureLen).Append('|').Append(Signature);

            return sb.ToString();
        }

        public override string ToString()
        {
            return toLog();
        }

        /// <param name="integerLength">整數部位預設長度</param>
        /// <param name="decimalLength">小數部位預設長度</param>
        static private string GetPrice(string oldPrice, int integerLength = 7, int decimalLength = 6)
        {
            decimal newPrice;
            // Null, empty or non-numeric text such as "abc" yields 13 zeros with the defaults.
            // NumberStyles.Number accepts a sign, a decimal point and thousands separators, so
            // "1,234.5" becomes 1234.5.
            if (!decimal.TryParse(oldPrice, NumberStyles.Number, CultureInfo.InvariantCulture, out newPrice))
                return "0".PadLeft(integerLength + decimalLength, '0');
            // Re-rendering through decimal normalizes the text but keeps the scale as typed:
            // "12.50" stays "12.50", and "1.0000000" keeps seven decimals and so falls into the
            // too-many-decimals branch below.
            oldPrice = newPrice.ToString(CultureInfo.InvariantCulture);

            string[] returnPrice = string.IsNullOrWhiteSpace(oldPrice) ? string.Empty.Split('.') : oldPrice.Split('.');

            if (returnPrice.Length == 0)
            {
                return "0".PadLeft(integerLength + decimalLength, '0');
            }
            else if (returnPrice[0].Length > integerLength)
            {
                // The integer part counts its minus sign. "12345678" (8 digits) exceeds the
                // default 7 and gives 13 zeros instead of being cut.
                return "0".PadLeft(integerLength + decimalLength, '0');
            }
            else if (returnPrice.Length == 1)
            {
                // Whole numbers get six zero decimals: "100" becomes "0000100000000". Negatives
                // are padded with spaces, not zeros, so "-5" becomes "     -5000000".
                if (newPrice < 0)
                    return string.Format("{0}{1}", returnPrice[0].PadLeft(integerLength, ' '), string.Empty.PadRight(decimalLength, '0'));
                else
                    return string.Format("{0}{1}", returnPrice[0].PadLeft(integerLength, '0'), string.Empty.PadRight(decimalLength, '0'));
            }
            else if (returnPrice[1].Length > decimalLength)
            {
                // More than six decimals is rejected as zeros rather than rounded.
                return "0".PadLeft(integerLength + decimalLength, '0');
            }
            else
            {
                // For "123.45" the integer part becomes "0000123" and the decimals become
                // "450000", giving "0000123450000". "-1.5" gives "     -1500000".
                if (newPrice < 0)
                    return string.Format("{0}{1}", returnPrice[0].PadLeft(integerLength, ' '), returnPrice[1].PadRight(decimalLength, '0'));
                else
                    return string.Format("{0}{1}", returnPrice[0].PadLeft(integerLength, '0'), returnPrice[1].PadRight(decimalLength, '0'));
            }
        }

        public override byte[] toBytes()
        {
            // 已產生明文(供簽章)時沿用明文的委託日期時間
            if (string.IsNullOrEmpty(Plaintext) || OrderDate == null)
            {
                DateTime time = DateTime.Now;
                OrderDate = time.ToString("yyyyMMdd");
                OrderTime = time.ToString("HHmmssfff");
            }

            var ms = new MemoryStream();
            var bw = new BinaryWriter(ms);
            byte[] bData = null;

            try
            {
                byte[] plaintextArray = ASCIIEncoder.GetBytes(this.Plaintext);
                // Both lengths are byte counts from the ASCII encoder, and the ushort cast keeps
                // only the low 16 bits of a count above 65535.
                PlaintextLen = (ushort)plaintextArray.Length;
                byte[] signatureArray = ASCIIEncoder.GetBytes(this.Signature);
                SignatureLen = (ushort)signatureArray.Length;

                // The header is UserNo 2, IP 4, Source 3, ID 12, CertNo 32, type code 2 and
                // PlaintextLen 2, which is 57 bytes when every value fits.
                bw.Write(BitConverter.GetBytes(UserNo), 0, 2);
                bw.Write(IP);
                bw.Write(ASCIIEncoder.GetBytes(Source.PadRight(3, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(ID.PadRight(12, ' ')));
                // A blank certificate number is replaced by "NoCert" on the property itself, so
                // later logs show it too.
                if (string.IsNullOrWhiteSpace(CertNo))
                    CertNo = "NoCert";
                bw.Write(ASCIIEncoder.GetBytes(CertNo.PadRight(32, ' ')));
                // Only the first two bytes of the type code are written.
                bw.Write(BitConverter.GetBytes(this.dataType), 0, 2);
                bw.Write(BitConverter.GetBytes(PlaintextLen), 0, 2);
                // From here to UserDefine the body repeats PlaintextToString's layout field for
                // field, but built from the current properties, not from Plaintext. A property
                // changed after the plaintext was made leaves body and plaintext different, and a
                // layout change must be made in both methods.
                bw.Write(Fcode);
                bw.Write(ASCIIEncoder.GetBytes(BranchID.PadRight(3, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(AccountNo.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Department.PadRight(4, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(SubAccountNo.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Exchange.PadRight(8, ' ')));
                bw.Write(BS);

                // Only BS2, PriceType2, TriggerType2 and TriggerKind turn a default '\0' into a
                // space. Fcode, BS, CP, PriceType, TimeInForce, OpenClose, DayTrade and
                // TriggerType are written as given, and a default one becomes a zero byte.
                if (BS2 == default(char))
                    bw.Write(ASCIIEncoder.GetBytes(new string(' ', 1)));
                else
                    bw.Write(BS2);
                bw.Write(ASCIIEncoder.GetBytes(Commodity.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(CommodityYM.PadRight(6, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(CommodityYM2.PadRight(6, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(GetPrice(StrikePrice, 7, 6)));
                bw.Write(CP);
                // Quantities are zero-filled on the left: "5" becomes "0005". A longer value is
                // not cut, and a null Qty throws.
                bw.Write(ASCIIEncoder.GetBytes(Qty.PadLeft(4, '0')));
                bw.Write(ASCIIEncoder.GetBytes(GetPrice(StrategyPrice, 7, 6)));

                // A blank second quantity is sent as four spaces, not zeros.
                if (!string.IsNullOrWhiteSpace(Qty2))
                    bw.Write(ASCIIEncoder.GetBytes(Qty2.PadLeft(4, '0')));
                else
                    bw.Write(ASCIIEncoder.GetBytes(new string(' ', 4)));

                bw.Write(ASCIIEncoder.GetBytes(GetPrice(StrategyPrice2, 7, 6)));
                bw.Write(PriceType);

                if (PriceType2 == default(char))
                    bw.Write(ASCIIEncoder.GetBytes(new string(' ', 1)));
                else
                    bw.Write(PriceType2);
                bw.Write(TimeInForce);
                bw.Write(OpenClose);
                bw.Write(DayTrade);
                // The stamped formats are exactly 8 and 9 characters, so these fields carry no
                // padding.
                bw.Write(ASCIIEncoder.GetBytes(OrderDate.PadRight(8, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(OrderTime.PadRight(9, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(SeriesNo.PadRight(10, ' ')));
                bw.Write(TriggerType);

                if (TriggerType2 == default(char))
                    bw.Write(ASCIIEncoder.GetBytes(new string(' ', 1)));
                else
                    bw.Write(TriggerType2);

                if (TriggerKind == default(char))
                    bw.Write(ASCIIEncoder.GetBytes(new string(' ', 1)));
                else
                    bw.Write(TriggerKind);

                // Ticks are right-aligned with spaces: "3" becomes "   3".
                if (!string.IsNullOrWhiteSpace(TriggerTicks))
                    bw.Write(ASCIIEncoder.GetBytes(TriggerTicks.PadLeft(4, ' ')));
                else
                    bw.Write(ASCIIEncoder.GetBytes(new string(' ', 4)));
                bw.Write(ASCIIEncoder.GetBytes(_temp.PadRight(8, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(UserDefine.PadRight(12, ' ')));

                bw.Write(BitConverter.GetBytes(SignatureLen), 0, 2);
                // SignatureLen equals the encoded length, so this padding adds nothing when every
                // character encodes to one byte.
                bw.Write(ASCIIEncoder.GetBytes(Signature.PadRight(Convert.ToInt32(SignatureLen), ' ')));

                bData = ms.ToArray();
            }
            finally
            {
                bw.Close();
                ms.Close();
            }

            return bData;
        }

        /// <summary>
        /// Always stamps a fresh date and time, then builds 158 bytes when every value fits its
        /// width and is ASCII. It stores the result in Plaintext, so the next toBytes keeps these
        /// timestamps.
        /// </summary>
        public string PlaintextToString()
        {
            DateTime time = DateTime.Now;
            OrderDate = time.ToString("yyyyMMdd");
            OrderTime = time.ToString("HHmmssfff");

            var ms = new MemoryStream();
            var bw = new BinaryWriter(ms);
            string returnPlaintext;

            try
            {
                bw.Write(Fcode);
                bw.Write(ASCIIEncoder.GetBytes(BranchID.PadRight(3, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(AccountNo.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Department.PadRight(4, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(SubAccountNo.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(Exchange.PadRight(8, ' ')));
                bw.Write(BS);

                if (BS2 == default(char))
                    bw.Write(ASCIIEncoder.GetBytes(new string(' ', 1)));
                else
                    bw.Write(BS2);
                bw.Write(ASCIIEncoder.GetBytes(Commodity.PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(CommodityYM.PadRight(6, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(CommodityYM2.PadRight(6, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(GetPrice(StrikePrice, 7, 6)));
                bw.Write(CP);
                bw.Write(ASCIIEncoder.GetBytes(Qty.PadLeft(4, '0')));
                bw.Write(ASCIIEncoder.GetBytes(GetPrice(StrategyPrice, 7, 6)));

                if (!string.IsNullOrWhiteSpace(Qty2))
                    bw.Write(ASCIIEncoder.GetBytes(Qty2.PadLeft(4, '0')));
                else
                    bw.Write(ASCIIEncoder.GetBytes(new string(' ', 4)));

                bw.Write(ASCIIEncoder.GetBytes(GetPrice(StrategyPrice2, 7, 6)));
                bw.Write(PriceType);

                if (PriceType2 == default(char))
                    bw.Write(ASCIIEncoder.GetBytes(new string(' ', 1)));
                else
                    bw.Write(PriceType2);
                bw.Write(TimeInForce);
                bw.Write(OpenClose);
                bw.Write(DayTrade);
                bw.Write(ASCIIEncoder.GetBytes(OrderDate.PadRight(8, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(OrderTime.PadRight(9, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(SeriesNo.PadRight(10, ' ')));
                bw.Write(TriggerType);

                if (TriggerType2 == default(char))
                    bw.Write(ASCIIEncoder.GetBytes(new string(' ', 1)));
                else
                    bw.Write(TriggerType2);

                if (TriggerKind == default(char))
                    bw.Write(ASCIIEncoder.GetBytes(new string(' ', 1)));
                else
                    bw.Write(TriggerKind);

                if (!string.IsNullOrWhiteSpace(TriggerTicks))
                    bw.Write(ASCIIEncoder.GetBytes(TriggerTicks.PadLeft(4, ' ')));
                else
                    bw.Write(ASCIIEncoder.GetBytes(new string(' ', 4)));
                bw.Write(ASCIIEncoder.GetBytes(_temp.PadRight(8, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(UserDefine.PadRight(12, ' ')));

                // The text is the byte layout read back through the ASCII encoder; toBytes later
                // takes PlaintextLen from this string.
                returnPlaintext = ASCIIEncoder.GetString(ms.ToArray());
                this.Plaintext = returnPlaintext;
            }
            finally
            {
                bw.Close();
                ms.Close();
            }

            return returnPlaintext;
        }
    }
}
