// Stand-in for the broker's trading server, used for development and tests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace TradeServer
{
    /// <summary>A contract read from an order: commodity, year-month, strike and call/put.</summary>
    public sealed class Contract
    {
        public string ComId, ComYM;
        public decimal Strike;
        public char CP = ' ';               // 'C' / 'P', ' ' for futures
        public bool IsOption;

        public char ComType { get { return IsOption ? '1' : '0'; } }

        /// <summary>Value of one point of one contract: 200 for TXF, 50 for options, MXF and foreign contracts.</summary>
        public int Multiplier = 200;

        /// <summary>
        /// Domestic symbols: futures "TXFF5" (commodity, month letter A-L, last digit of the year),
        /// options "TXO18000F5" (strike, month letter A-L call / M-X put); foreign futures orders
        /// carry their month, strike and call/put beside the commodity.
        /// </summary>
        public static Contract Of(Store.OrderRec o)
        {
            string s = o.Symbol ?? "";
            bool cp = o.CallPut == 'C' || o.CallPut == 'P';
            if (o.Account.Foreign == 'Y')
                return new Contract { ComId = s, ComYM = o.Month, Strike = o.Strike, CP = cp ? o.CallPut : ' ', IsOption = cp, Multiplier = 50 };
            if (s.Length == 5 && char.IsLetter(s[3]) && char.IsDigit(s[4]))
                return new Contract { ComId = s.Substring(0, 3), ComYM = YearMonth(s[4], s[3] - 'A'), Multiplier = s.StartsWith("MXF") ? 50 : 200 };
            decimal strike;
            if (s.Length == 10 && decimal.TryParse(s.Substring(3, 5), out strike) && char.IsLetter(s[8]) && char.IsDigit(s[9]))
            {
                bool call = s[8] < 'M';
                return new Contract { ComId = s.Substring(0, 3), ComYM = YearMonth(s[9], (s[8] - 'A') % 12), Strike = strike, CP = call ? 'C' : 'P', IsOption = true, Multiplier = 50 };
            }
            return new Contract { ComId = s, ComYM = DateTime.Now.ToString("yyyyMM") };
        }

        private static string YearMonth(char yearDigit, int monthIndex)
        {
            int year = DateTime.Now.Year / 10 * 10 + (yearDigit - '0');
            if (year < DateTime.Now.Year - 1) year += 10;
            return year.ToString("0000") + (monthIndex + 1).ToString("00");
        }
    }

    /// <summary>
    /// One account's book, computed from the orders and deals in the store: open lots (deals not yet
    /// offset, first in first out per symbol), covers (offsetting deals), and the money figures.
    /// </summary>
    public sealed class FuturesBook
    {
        /// <summary>Opening balance of each account: the stand-in holds no deposits.</summary>
        public const decimal Deposit = 1000000m;
        public const decimal FeePerLot = 50m;

        public sealed class Lot
        {
            public Store.DealRec Deal;
            public Contract Contract;
            public int Qty;
            public decimal MarketPrice;

            public Store.OrderRec Order { get { return Deal.Order; } }
            public int Sign { get { return Order.Side == 'S' ? -1 : 1; } }
            public decimal FloatProfit { get { return (MarketPrice - Deal.Price) * Qty * Contract.Multiplier * Sign; } }
            /// <summary>Futures margin: a tenth of the value; option buyers pay the premium, sellers a tenth.</summary>
            public decimal InitialMargin
            {
                get { return Contract.IsOption && Sign > 0 ? 0 : Math.Round(Deal.Price * Qty * Contract.Multiplier / 10); }
            }
            public decimal MaintenanceMargin { get { return Math.Round(InitialMargin * 3 / 4); } }
        }

        public sealed class Cover
        {
            public Store.DealRec Open, Close;
            public Contract Contract;
            public int Qty;

            public decimal Profit { get { return (Close.Price - Open.Price) * Qty * Contract.Multiplier * (Open.Order.Side == 'S' ? -1 : 1); } }
        }

        public readonly Store.AccountInfo Account;
        public readonly string Currency;
        public readonly List<Store.OrderRec> Orders;
        public readonly List<Store.DealRec> Deals;
        public readonly List<Lot> Open = new List<Lot>();
        public readonly List<Cover> Covers = new List<Cover>();

        public FuturesBook(Store store, Store.AccountInfo account)
        {
            Account = account;
            Currency = account.Foreign == 'Y' ? "USD" : "TWD";
            Dictionary<string, decimal> last = new Dictionary<string, decimal>();
            lock (store)
            {
                Orders = store.Orders.Where(o => o.Account == account).ToList();
                List<Store.DealRec> all = store.Deals.OrderBy(d => d.Time).ToList();
                Deals = all.Where(d => d.Order.Account == account).ToList();
                foreach (Store.DealRec d in all) last[Key(d.Order)] = d.Price;
            }
            foreach (Store.DealRec d in Deals)
            {
                int qty = d.Qty;
                foreach (Lot lot in Open.Where(l => Key(l.Order) == Key(d.Order) && l.Order.Side != d.Order.Side && l.Qty > 0))
                {
                    int n = Math.Min(qty, lot.Qty);
                    Covers.Add(new Cover { Open = lot.Deal, Close = d, Contract = lot.Contract, Qty = n });
                    lot.Qty -= n;
                    qty -= n;
                    if (qty == 0) break;
                }
                Open.RemoveAll(l => l.Qty == 0);
                if (qty > 0) Open.Add(new Lot { Deal = d, Contract = Contract.Of(d.Order), Qty = qty });
            }
            foreach (Lot lot in Open) lot.MarketPrice = last[Key(lot.Order)];
        }

        public decimal Realized { get { return Covers.Sum(c => c.Profit); } }
        public decimal Fee { get { return Deals.Sum(d => d.Qty) * FeePerLot; } }
        public decimal FloatProfit { get { return Open.Sum(l => l.FloatProfit); } }
        public decimal InitialMargin { get { return Open.Sum(l => l.InitialMargin); } }
        public decimal MaintenanceMargin { get { return Open.Sum(l => l.MaintenanceMargin); } }
        /// <summary>Market value of the long and the short lots.</summary>
        public decimal LongValue { get { return Open.Where(l => l.Sign > 0).Sum(l => l.MarketPrice * l.Qty * l.Contract.Multiplier); } }
        public decimal ShortValue { get { return Open.Where(l => l.Sign < 0).Sum(l => l.MarketPrice * l.Qty * l.Contract.Multiplier); } }
        public decimal Balance { get { return Deposit + Realized - Fee; } }
        public decimal Equity { get { return Balance + FloatProfit; } }
        /// <summary>Market value of the options held (bought positive, sold negative).</summary>
        public decimal OptionValue
        {
            get { return Open.Where(l => l.Contract.IsOption).Sum(l => l.MarketPrice * l.Qty * l.Contract.Multiplier * l.Sign); }
        }
        public decimal Available { get { return Equity - InitialMargin; } }
        public decimal RiskIndex { get { return MaintenanceMargin == 0 ? 0 : Math.Round(Equity / MaintenanceMargin * 100, 2); } }

        /// <summary>Orders and deals of a date range (yyyyMMdd, blank for any).</summary>
        public static bool InRange(DateTime time, string start, string end)
        {
            string day = time.ToString("yyyyMMdd");
            return (string.IsNullOrWhiteSpace(start) || string.CompareOrdinal(day, start.Trim()) >= 0)
                && (string.IsNullOrWhiteSpace(end) || string.CompareOrdinal(day, end.Trim()) <= 0);
        }

        internal static string Key(Store.OrderRec o)
        {
            return o.Symbol + "|" + o.Month + "|" + o.Strike + "|" + o.CallPut;
        }
    }

    /// <summary>Text forms of the numbers in the replies, and the packets of a reply.</summary>
    internal static class Fields
    {
        /// <summary>Plain decimal text ("1234.5").</summary>
        public static string Num(decimal v)
        {
            return v.ToString("0.######", CultureInfo.InvariantCulture);
        }

        /// <summary>Digits with an implied decimal point, zero-filled to the width ("00012345" = 123.45).</summary>
        public static string Implied(decimal v, int decimals, int width)
        {
            long n = (long)Math.Round(v * (decimal)Math.Pow(10, decimals));
            string digits = Math.Abs(n).ToString(CultureInfo.InvariantCulture);
            return n < 0 ? "-" + digits.PadLeft(width - 1, '0') : digits.PadLeft(width, '0');
        }

        public static string Zero(long v, int width)
        {
            return v.ToString(CultureInfo.InvariantCulture).PadLeft(width, '0');
        }

        /// <summary>Code 0 is success; any other code is followed by its message.</summary>
        public static void Error(Session session, ushort dataType, ushort code, string msg)
        {
            session.Send(LoginService.UserTopic(session.UserNo), dataType,
                new BodyWriter().U16(code).Raw(Encoding.UTF8.GetBytes(msg)).ToArray());
        }

        public static void Send(Session session, ushort dataType, BodyWriter body)
        {
            session.Send(LoginService.UserTopic(session.UserNo), dataType, body.ToArray());
        }

        /// <summary>
        /// A reply the client gathers (TotalCount/NowCount): one row per packet, head(rows, total, now)
        /// writes the head of each packet; no rows give one packet of 0 rows.
        /// </summary>
        public static void Packets(Session session, ushort dataType, List<byte[]> rows, Func<int, int, int, BodyWriter> head)
        {
            if (rows.Count == 0)
                Send(session, dataType, head(0, 0, 0));
            for (int i = 0; i < rows.Count; i++)
                Send(session, dataType, head(1, rows.Count, i + 1).Raw(rows[i]));
        }

        /// <summary>A reply in one packet: head, then every row.</summary>
        public static BodyWriter All(BodyWriter head, List<byte[]> rows)
        {
            foreach (byte[] row in rows) head.Raw(row);
            return head;
        }
    }
}
