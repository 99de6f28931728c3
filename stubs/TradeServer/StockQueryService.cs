// Stand-in for the broker's trading server, used for development and tests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using static TradeServer.Lookup;

namespace TradeServer
{
    /// <summary>
    /// SFinancial.Sv (410-438) and SQuery.Sv (450, 452): stock inventory, balance, credit, history,
    /// statements and P&amp;L, computed from the stock orders (dataType 400) and deals the store holds
    /// for the account; 418 and 436 answer from data/reference.txt. One packet per reply, as the
    /// client's dispatch takes them; an unknown account gets code 1 and a message.
    /// Quantities in shares, amounts price x shares; fee 0.1425%, tax 0.3% on sells (rounded down);
    /// order types '0' cash, '3' margin purchase (credit 60%), '4' short sale (margin 90%).
    /// </summary>
    public sealed class StockQueryService
    {
        private readonly Store _store;
        private readonly Reference _ref;

        public StockQueryService(Store store, Reference reference)
        {
            _store = store;
            _ref = reference;
        }

        public void Register(Server server)
        {
            server.Register("SFinancial.Sv", Handle);
            server.Register("SQuery.Sv", Handle);
        }

        /// <summary>An open buy lot (FIFO) or a sell matched against one.</summary>
        private sealed class Lot
        {
            public Store.DealRec Buy, Sell;
            public int Qty;
        }

        private sealed class Book
        {
            public List<Store.OrderRec> Orders;
            public List<Store.DealRec> Deals;
            public readonly List<Lot> Open = new List<Lot>();
            public readonly List<Lot> Closed = new List<Lot>();
        }

        private void Handle(Session session, ushort dataType, byte[] body)
        {
            BodyReader r = new BodyReader(body);
            r.U16();
            if (dataType == 418 || dataType == 436)
            {
                string ud = r.Ascii(12);
                Send(session, dataType == 418 ? 419 : 437, dataType == 418 ? FullDelivery(ud) : Warnings(ud));
                return;
            }
            string branch = r.Ascii(4), account = r.Ascii(7);
            // 410/412 carry a 5-char subaccount; a longer one is written whole, so take what the other fields leave
            string sub = dataType == 432 ? null : r.Ascii(dataType == 410 || dataType == 412 ? body.Length - 25 : 7);
            Store.AccountInfo acct = Find(_store, branch, account, sub);
            if (acct == null || acct.Type != 'S')
            {
                Error(session, (ushort)(dataType + 1), "查無此帳號");
                return;
            }
            Book book = BookOf(acct);
            string today = DateTime.Now.ToString("yyyyMMdd");
            byte[] reply;
            switch (dataType)
            {
                case 410: reply = Inventory(book, acct, r.Ascii(12)); break;
                case 412: reply = Balance(book, acct, r.Ascii(12)); break;
                case 416: reply = Position(book, acct, r.Ascii(12)); break;
                case 420: reply = NetHistory(book, r.Ascii(8), r.Ascii(8), r.Ascii(12)); break;
                case 422: reply = Statement(book, acct, r.Ascii(8), r.Ascii(8), r.Ascii(6), r.Char(), r.Ascii(12)); break;
                case 424: reply = Realised(book, acct, r.Ascii(8), r.Ascii(8), r.Ascii(6), r.Char(), r.Ascii(12)); break;
                case 426: reply = Unrealised(book, acct, r.Ascii(6), r.Char(), r.Ascii(12), false); break;
                case 428: reply = Unrealised(book, acct, r.Ascii(6), r.Char(), r.Ascii(12), true); break;
                case 430:
                    {
                        string date = r.Ascii(8), orderNo = r.Ascii(10), symbol = r.Ascii(6);
                        r.Ascii(10);
                        string ud = r.Ascii(12);
                        if (!book.Orders.Any(o => o.OrderNo == orderNo && o.Symbol == symbol && o.Time.ToString("yyyyMMdd") == date))
                        {
                            Error(session, 431, "查無此委託");
                            return;
                        }
                        reply = new BodyWriter().U16(0).Ascii(ud, 12).ToArray();
                        break;
                    }
                case 432: reply = Quota(book, acct, r.Ascii(6), r.Ascii(12), today); break;
                case 434: reply = Maintenance(book, acct, r.Ascii(6), r.Char(), r.Char(), r.Ascii(12)); break;
                case 438: reply = Settlement(book, acct, r.Ascii(12)); break;
                case 450:
                    {
                        r.Skip(2);
                        string symbol = r.Ascii(6);
                        r.Skip(2);
                        string from = r.Ascii(8), to = r.Ascii(8);
                        r.Skip(1);
                        reply = OrderHistory(book, acct, symbol, from, to, r.Ascii(12));
                        break;
                    }
                case 452:
                    {
                        r.Skip(1);
                        string symbol = r.Ascii(6);
                        r.Skip(2);
                        string from = r.Ascii(8), to = r.Ascii(8);
                        reply = DealHistory(book, acct, symbol, from, to, r.Ascii(12));
                        break;
                    }
                default:
                    return;
            }
            Send(session, dataType + 1, reply);
        }

        private static void Send(Session session, int dataType, byte[] body)
        {
            session.Send(LoginService.UserTopic(session.UserNo), (ushort)dataType, body);
        }

        private Book BookOf(Store.AccountInfo acct)
        {
            Book b = new Book();
            lock (_store)
            {
                b.Orders = _store.Orders.Where(o => o.DataType == 400 && o.Account.Key == acct.Key).ToList();
                b.Deals = _store.Deals.Where(d => d.Order.DataType == 400 && d.Order.Account.Key == acct.Key)
                    .OrderBy(d => d.Time).ToList();
            }
            foreach (Store.DealRec d in b.Deals)
            {
                if (d.Order.Side == 'B')
                {
                    b.Open.Add(new Lot { Buy = d, Qty = d.Qty });
                    continue;
                }
                int left = d.Qty;
                foreach (Lot lot in b.Open.Where(l => l.Buy.Order.Symbol == d.Order.Symbol && l.Qty > 0))
                {
                    int q = Math.Min(left, lot.Qty);
                    b.Closed.Add(new Lot { Buy = lot.Buy, Sell = d, Qty = q });
                    lot.Qty -= q;
                    left -= q;
                    if (left == 0) break;
                }
            }
            b.Open.RemoveAll(l => l.Qty == 0);
            return b;
        }

        private static decimal Amt(decimal price, int qty) { return price * qty; }
        private static decimal Fee(decimal amt) { return Math.Floor(amt * 0.001425m); }
        private static decimal Tax(decimal amt) { return Math.Floor(amt * 0.003m); }
        private static string Day(DateTime t) { return t.ToString("yyyyMMdd"); }
        private static string Ratio(decimal part, decimal whole) { return whole == 0 ? "0" : (part * 100 / whole).ToString("0.00", CultureInfo.InvariantCulture); }

        /// <summary>What a deal pays (-) or brings (+) once fee and tax are taken.</summary>
        private static decimal Net(Store.DealRec d)
        {
            decimal amt = Amt(d.Price, d.Qty);
            return d.Order.Side == 'B' ? -(amt + Fee(amt)) : amt - Fee(amt) - Tax(amt);
        }

        /// <summary>'N' cash, 'C' margin purchase, 'D' short sale.</summary>
        private static char Kind(Store.OrderRec o) { return o.OrderType == '3' ? 'C' : o.OrderType == '4' ? 'D' : 'N'; }

        /// <summary>The order types of MB424/426/428: '0' cash, '1' margin purchase, '2' short sale.</summary>
        private static char TypeCode(Store.OrderRec o) { return o.OrderType == '3' ? '1' : o.OrderType == '4' ? '2' : '0'; }

        private static bool TypeMatch(char wanted, Store.OrderRec o) { return wanted == 'A' || wanted == TypeCode(o); }

        private decimal LastPrice(string symbol)
        {
            lock (_store) return _store.Deals.Where(d => d.Order.Symbol == symbol).Select(d => d.Price).LastOrDefault();
        }

        /// <summary>Ordered and matched shares of one symbol, kind and side.</summary>
        private static int[] Qty(Book b, string symbol, char kind, char side)
        {
            var orders = b.Orders.Where(o => o.Symbol == symbol && Kind(o) == kind && o.Side == side).ToList();
            return new[] { orders.Sum(o => o.Qty + o.FilledQty + o.CancelledQty),
                b.Deals.Where(d => orders.Contains(d.Order)).Sum(d => d.Qty) };
        }

        private static IEnumerable<string> Symbols(Book b) { return b.Orders.Select(o => o.Symbol).Distinct(); }

        private static BodyWriter Head(int rows, Store.AccountInfo a, int subWidth)
        {
            return new BodyWriter().U16(0).U16(rows).U16(1).U16(1)
                .Ascii(a.Branch, 4).Ascii(a.Account, 7).Ascii(a.SubAccount, subWidth);
        }

        // 411: per symbol, cash / margin / short shares ordered and matched, and what is left
        private static byte[] Inventory(Book b, Store.AccountInfo a, string userDef)
        {
            var symbols = Symbols(b).ToList();
            BodyWriter w = new BodyWriter().U16(0).U16(symbols.Count)
                .Ascii(a.Branch, 4).Ascii(a.Account, 7).Ascii(a.SubAccount, 5).Ascii(userDef, 12);
            foreach (string s in symbols)
            {
                w.Ascii(s, 6);
                foreach (char kind in "NCD")
                {
                    int[] buy = Qty(b, s, kind, 'B'), sell = Qty(b, s, kind, 'S');
                    int left = kind == 'D' ? sell[1] - buy[1] : buy[1] - sell[1];
                    w.Ascii("0", 6).Ascii(buy[0].ToString(), 6).Ascii(buy[1].ToString(), 6)
                     .Ascii(sell[0].ToString(), 6).Ascii(sell[1].ToString(), 6).Ascii(left.ToString(), 6);
                    if (kind == 'N') w.Ascii(left.ToString(), 6);
                }
                for (int i = 0; i < 6; i++) w.Ascii("0", 6);
            }
            return w.ToArray();
        }

        // 413: one row per deal with its amount, fee, tax and net
        private static byte[] Balance(Book b, Store.AccountInfo a, string userDef)
        {
            BodyWriter w = new BodyWriter().U16(0).U16(b.Deals.Count)
                .Ascii(a.Branch, 4).Ascii(a.Account, 7).Ascii(a.SubAccount, 5).Ascii(userDef, 12);
            foreach (Store.DealRec d in b.Deals)
            {
                decimal amt = Amt(d.Price, d.Qty), net = Net(d);
                w.Ascii(d.Order.Symbol, 6).Ascii(d.Order.OrderNo, 5).Char(TypeCode(d.Order)).Ascii("", 3).Char(d.Order.Side)
                 .Ascii(N(d.Price), 10).Ascii(d.Qty.ToString(), 8).Ascii(N(amt), 10).Ascii(N(Fee(amt)), 8)
                 .Ascii(N(d.Order.Side == 'S' ? Tax(amt) : 0), 8);
                foreach (int width in new[] { 10, 10, 8, 8, 8, 8 }) w.Ascii("0", width);
                w.Ascii(N(Math.Max(net, 0)), 10).Ascii(N(Math.Max(-net, 0)), 10);
            }
            return w.ToArray();
        }

        // 417: per symbol, balances and ordered / matched shares by kind
        private static byte[] Position(Book b, Store.AccountInfo a, string userDef)
        {
            var symbols = Symbols(b).ToList();
            BodyWriter w = Head(symbols.Count, a, 7).Ascii(userDef, 12);
            foreach (string s in symbols)
            {
                w.Ascii(s, 6).Utf8("", 30);
                foreach (char kind in "NCD")
                {
                    int[] buy = Qty(b, s, kind, 'B'), sell = Qty(b, s, kind, 'S');
                    string bal = (kind == 'D' ? sell[1] - buy[1] : buy[1] - sell[1]).ToString();
                    w.Ascii(bal, 7).Ascii(buy[0].ToString(), 7).Ascii(buy[1].ToString(), 7)
                     .Ascii(sell[0].ToString(), 7).Ascii(sell[1].ToString(), 7);
                    w.Ascii(kind == 'N' ? "0" : bal, 7);
                    if (kind == 'N') w.Ascii("0", 7);
                }
                for (int i = 0; i < 6; i++) w.Ascii("0", 6);
            }
            return w.ToArray();
        }

        private byte[] FullDelivery(string userDef)
        {
            BodyWriter w = new BodyWriter().U16(0).U16(_ref.FullDelivery.Count).U16(1).U16(1).Ascii(userDef, 12);
            foreach (string[] f in _ref.FullDelivery) w.Ascii(f[0], 6).Utf8(f[1], 30);
            return w.ToArray();
        }

        private byte[] Warnings(string userDef)
        {
            BodyWriter w = new BodyWriter().U16(0).U16(_ref.Warnings.Count).U16(1).U16(1)
                .Ascii(_ref.Modified.ToString("yyyyMMdd"), 8).Ascii(userDef, 12);
            foreach (string[] f in _ref.Warnings) w.Ascii(f[0], 6).Utf8(f[1], 30).Ascii(f[2], 13).Ascii(f[3], 13);
            return w.ToArray();
        }

        private static IEnumerable<Store.DealRec> InRange(Book b, string from, string to)
        {
            return b.Deals.Where(d => string.CompareOrdinal(Day(d.Time), from) >= 0 && string.CompareOrdinal(Day(d.Time), to) <= 0);
        }

        // 421: per trade day, what came in (sells), went out (buys) and the net
        private static byte[] NetHistory(Book b, string from, string to, string userDef)
        {
            var days = InRange(b, from, to).GroupBy(d => Day(d.Time)).ToList();
            BodyWriter w = new BodyWriter().U16(0).U16(days.Count).U16(1).U16(1).Ascii(userDef, 12);
            foreach (var day in days)
            {
                decimal inAmt = day.Sum(d => Math.Max(Net(d), 0)), outAmt = day.Sum(d => Math.Max(-Net(d), 0));
                w.Ascii(day.Key, 8).Ascii(N(inAmt), 10).Ascii(N(outAmt), 10).Ascii(N(inAmt - outAmt), 10);
            }
            return w.ToArray();
        }

        // 423: the deals of the period (symbol, side '0' all / '1' buy / '2' sell) with their net
        private static byte[] Statement(Book b, Store.AccountInfo a, string from, string to, string symbol, char bs, string userDef)
        {
            var deals = InRange(b, from, to).Where(d => (symbol == "" || d.Order.Symbol == symbol)
                && (bs == '0' || d.Order.Side == (bs == '1' ? 'B' : 'S'))).ToList();
            decimal inAmt = deals.Sum(d => Math.Max(Net(d), 0)), outAmt = deals.Sum(d => Math.Max(-Net(d), 0));
            BodyWriter w = Head(deals.Count, a, 7).Ascii(N(inAmt), 10).Ascii(N(outAmt), 10).Ascii(N(inAmt - outAmt), 10)
                .Ascii(userDef, 12);
            foreach (Store.DealRec d in deals)
            {
                decimal amt = Amt(d.Price, d.Qty);
                w.Ascii(TypeCode(d.Order).ToString() + d.Order.Side, 2).Ascii(d.Order.Symbol, 6).Ascii(d.Qty.ToString(), 10)
                 .Ascii(N(d.Price), 10).Ascii(N(amt), 10).Ascii(N(Fee(amt)), 6).Ascii(N(d.Order.Side == 'S' ? Tax(amt) : 0), 6);
                foreach (int width in new[] { 10, 10, 10, 10, 6, 6, 6, 6 }) w.Ascii("0", width);
                w.Ascii(N(Net(d)), 10).Ascii(Day(d.Order.Time), 8).Ascii(d.Order.OrderNo, 5);
            }
            return w.ToArray();
        }

        // 425: sells matched against the earliest buys (FIFO), sold in the period
        private static byte[] Realised(Book b, Store.AccountInfo a, string from, string to, string symbol, char type, string userDef)
        {
            var rows = b.Closed.Where(l => string.CompareOrdinal(Day(l.Sell.Time), from) >= 0 && string.CompareOrdinal(Day(l.Sell.Time), to) <= 0
                && (symbol == "" || l.Sell.Order.Symbol == symbol) && TypeMatch(type, l.Sell.Order)).ToList();
            decimal buys = rows.Sum(l => Amt(l.Buy.Price, l.Qty)), sells = rows.Sum(l => Amt(l.Sell.Price, l.Qty));
            BodyWriter w = Head(rows.Count, a, 7).Ascii(N(buys), 10).Ascii(N(sells), 10).Ascii(N(sells - buys), 10)
                .Ascii(Ratio(sells - buys, buys), 7).Ascii(userDef, 12);
            foreach (Lot l in rows)
            {
                decimal buy = Amt(l.Buy.Price, l.Qty), sell = Amt(l.Sell.Price, l.Qty);
                w.Ascii(Day(l.Buy.Time), 8).Ascii(Day(l.Sell.Time), 8).Char(TypeCode(l.Sell.Order)).Ascii(l.Sell.Order.Symbol, 6)
                 .Utf8("", 30).Ascii(l.Qty.ToString(), 10).Ascii(N(l.Buy.Price), 10).Ascii(N(l.Sell.Price), 10)
                 .Ascii(N(buy), 10).Ascii(N(sell), 10).Ascii(N(sell - buy), 10).Ascii(Ratio(sell - buy, buy), 7);
            }
            return w.ToArray();
        }

        // 427 (per open lot) / 429 (per symbol): open buys valued at the last deal price of the symbol
        private byte[] Unrealised(Book b, Store.AccountInfo a, string symbol, char type, string userDef, bool bySymbol)
        {
            string today = Day(DateTime.Now);
            var lots = b.Open.Where(l => (symbol == "" || l.Buy.Order.Symbol == symbol) && TypeMatch(type, l.Buy.Order)).ToList();
            var groups = bySymbol ? lots.GroupBy(l => l.Buy.Order.Symbol).Select(g => g.ToList()).ToList()
                                  : lots.Select(l => new List<Lot> { l }).ToList();
            decimal allValue = 0, allCost = 0;
            BodyWriter rows = new BodyWriter();
            foreach (List<Lot> g in groups)
            {
                Store.DealRec first = g[0].Buy;
                int qty = g.Sum(l => l.Qty), todayQty = g.Where(l => Day(l.Buy.Time) == today).Sum(l => l.Qty);
                decimal amt = g.Sum(l => Amt(l.Buy.Price, l.Qty)), fee = Fee(amt), cost = amt + fee;
                decimal mkt = LastPrice(first.Order.Symbol), value = Amt(mkt, qty);
                allValue += value;
                allCost += cost;
                rows.Ascii(first.Order.Symbol, 6).Utf8("", 30);
                if (!bySymbol) rows.Ascii(Day(first.Time), 8);
                rows.Ascii(TypeCode(first.Order).ToString(), 2).Ascii(N(Math.Round(amt / qty, 2)), 10)
                    .Ascii((qty - todayQty).ToString(), 10).Ascii(todayQty.ToString(), 10).Ascii(qty.ToString(), 10)
                    .Ascii(N(mkt), 10).Ascii(N(value), 10).Ascii(N(fee), 6).Ascii(N(value - cost), 10).Ascii(Ratio(value - cost, cost), 7)
                    .Ascii(N(cost), 10).Ascii("0", 10).Ascii("0", 6).Ascii("0", 10);
                if (!bySymbol) rows.Ascii(first.Order.OrderNo, 5).Ascii(first.DealNo, 10);
            }
            return Head(groups.Count, a, 7).Ascii(N(allValue), 10).Ascii(N(allCost), 10).Ascii(N(allValue - allCost), 10)
                .Ascii("0", 10).Ascii("0", 10).Ascii(Ratio(allValue - allCost, allCost), 7).Ascii(userDef, 12)
                .Raw(rows.ToArray()).ToArray();
        }

        // 433: margin shares bought and short shares sold of the symbol, day-trade shares bought today
        private static byte[] Quota(Book b, Store.AccountInfo a, string symbol, string userDef, string today)
        {
            int cr = Qty(b, symbol, 'C', 'B')[1], db = Qty(b, symbol, 'D', 'S')[1];
            int dt = b.Deals.Where(d => d.Order.Symbol == symbol && Kind(d.Order) == 'N' && d.Order.Side == 'B'
                && Day(d.Time) == today).Sum(d => d.Qty);
            return new BodyWriter().U16(0).Ascii(a.Branch, 4).Ascii(a.Account, 7).Ascii(symbol, 6)
                .Ascii(cr.ToString(), 8).Ascii(db.ToString(), 8).Ascii("60", 3).Ascii("90", 3)
                .Ascii(today, 8).Ascii(today, 8).Ascii(today, 8).Ascii(today, 8).Ascii("", 1).Ascii("", 8).Ascii(today, 8)
                .Ascii("", 1).Char('Y').Char('Y').Char('Y').Char('Y').Ascii(dt.ToString(), 8).Ascii(userDef, 12).ToArray();
        }

        // 435: margin purchases ('C') and short sales ('D'), per deal ('D') or per symbol ('S'), with their maintenance rate
        private byte[] Maintenance(Book b, Store.AccountInfo a, string symbol, char tradeType, char detail, string userDef)
        {
            var deals = b.Deals.Where(d => (symbol == "" || d.Order.Symbol == symbol)
                && ((Kind(d.Order) == 'C' && d.Order.Side == 'B') || (Kind(d.Order) == 'D' && d.Order.Side == 'S'))
                && (tradeType == 'A' || Kind(d.Order) == tradeType)).ToList();
            var groups = detail == 'S' ? deals.GroupBy(d => d.Order.Symbol + Kind(d.Order)).Select(g => g.ToList()).ToList()
                                       : deals.Select(d => new List<Store.DealRec> { d }).ToList();
            decimal crLoan = 0, crValue = 0, dbHeld = 0, dbValue = 0;
            int crQty = 0, dbQty = 0;
            BodyWriter rows = new BodyWriter();
            foreach (var g in groups)
            {
                Store.DealRec d = g[0];
                bool credit = Kind(d.Order) == 'C';
                int qty = g.Sum(x => x.Qty);
                decimal amt = g.Sum(x => Amt(x.Price, x.Qty)), quote = LastPrice(d.Order.Symbol), value = Amt(quote, qty);
                decimal loan = credit ? Math.Floor(amt * 0.6m) : 0, margin = credit ? 0 : Math.Ceiling(amt * 0.9m);
                decimal rate = credit ? (loan == 0 ? 0 : value * 100 / loan) : (value == 0 ? 0 : (margin + amt) * 100 / value);
                if (credit) { crLoan += loan; crValue += value; crQty += qty; }
                else { dbHeld += margin + amt; dbValue += value; dbQty += qty; }
                rows.Ascii(Day(d.Time), 8).Ascii(d.Order.Symbol, 6).Char(credit ? 'C' : 'D').Ascii(qty.ToString(), 10)
                    .Ascii(N(quote), 10).Ascii(N(Math.Round(amt / qty, 2)), 10)
                    .Ascii(N(credit ? amt - loan : 0), 16).Ascii(N(loan), 16).Ascii(N(margin), 16).Ascii(N(credit ? 0 : amt), 16)
                    .Ascii("0", 16).Ascii("0", 16).Ascii(N(value), 16).Ascii("0", 10).Ascii("0", 16).Ascii(rate.ToString("0.00", CultureInfo.InvariantCulture), 10);
            }
            decimal owed = crLoan + dbValue;
            return Head(groups.Count, a, 7).Ascii(owed == 0 ? "0" : ((crValue + dbHeld) * 100 / owed).ToString("0.00", CultureInfo.InvariantCulture), 10)
                .Ascii(N(crLoan), 16).Ascii(N(dbHeld), 16).Ascii(crQty.ToString(), 10).Ascii(dbQty.ToString(), 10)
                .Ascii(N(crValue), 16).Ascii(N(dbValue), 16).Ascii(userDef, 12).Raw(rows.ToArray()).ToArray();
        }

        // 439: the net to settle for the last three trade days, 'P' to pay or 'R' to receive
        private static byte[] Settlement(Book b, Store.AccountInfo a, string userDef)
        {
            var days = b.Deals.GroupBy(d => Day(d.Time)).OrderByDescending(g => g.Key).Take(3).ToList();
            BodyWriter w = new BodyWriter().U16(0).Ascii(a.Branch, 4).Ascii(a.Account, 7).Ascii(a.SubAccount, 7);
            for (int i = 0; i < 3; i++)
            {
                decimal net = i < days.Count ? days[i].Sum(Net) : 0;
                w.Ascii(i < days.Count ? days[i].Key : "", 8).Ascii(i < days.Count ? (net < 0 ? "P" : "R") : "", 1)
                 .Ascii(i < days.Count ? N(Math.Abs(net)) : "", 16);
            }
            return w.Ascii(userDef, 12).ToArray();
        }

        private static BodyWriter HistoryHead(int rows, Store.AccountInfo a, string userDef)
        {
            return new BodyWriter().U16(0).U16(rows).U16(1).U16(1).Ascii(a.Branch, 4).Ascii(a.Account, 7)
                .U16(0).Raw(new byte[3]).Utf8("", 30).Ascii(userDef, 12);   // error code: 2 bytes in a 5-byte field
        }

        // 451: the orders of the period, with what became of them
        private static byte[] OrderHistory(Book b, Store.AccountInfo a, string symbol, string from, string to, string userDef)
        {
            var orders = b.Orders.Where(o => (symbol == "" || o.Symbol == symbol)
                && string.CompareOrdinal(Day(o.Time), from) >= 0 && string.CompareOrdinal(Day(o.Time), to) <= 0).ToList();
            BodyWriter w = HistoryHead(orders.Count, a, userDef);
            foreach (Store.OrderRec o in orders)
            {
                var deals = b.Deals.Where(d => d.Order == o).ToList();
                decimal avg = o.FilledQty == 0 ? 0 : deals.Sum(d => d.Price * d.Qty) / deals.Sum(d => d.Qty);
                char status = o.Qty > 0 ? (o.FilledQty > 0 ? 'P' : 'N') : (o.FilledQty > 0 ? 'F' : 'C');
                w.Char('T').Char('0').Char(status).U16(0).Ascii(a.Branch, 4).Ascii(a.Account, 7).Ascii(o.Symbol, 6).Utf8("", 30)
                 .Char(o.OrderType).Char(o.PriceFlag).Char(o.Side).Utf8("", 30).Char(o.PriceFlag).Utf8(N(o.Price), 10)
                 .Ascii((o.Qty + o.FilledQty + o.CancelledQty).ToString(), 10).Ascii(o.Qty.ToString(), 10)
                 .Ascii(o.CancelledQty.ToString(), 10).Ascii(o.FilledQty.ToString(), 10).Ascii(o.OrderNo, 5)
                 .Ascii(Day(o.Time), 8).Ascii(Day(o.Time), 8).Ascii(o.Time.ToString("HHmmss"), 6).Char('A').Char(' ')
                 .Ascii(N(Math.Round(avg, 2)), 10).Ascii("", 6).Ascii("", 4).Utf8("", 30)
                 .Ascii(deals.Count == 0 ? "" : deals.Last().Time.ToString("HHmmss"), 6).Char(' ').Char(o.TimeInForce)
                 .Utf8("", 10).U16(0);
            }
            return w.ToArray();
        }

        // 453: the deals of the period
        private static byte[] DealHistory(Book b, Store.AccountInfo a, string symbol, string from, string to, string userDef)
        {
            var deals = InRange(b, from, to).Where(d => symbol == "" || d.Order.Symbol == symbol).ToList();
            BodyWriter w = HistoryHead(deals.Count, a, userDef);
            foreach (Store.DealRec d in deals)
            {
                Store.OrderRec o = d.Order;
                w.Char('T').Ascii(a.Branch, 4).Ascii(a.Account, 7).Ascii(o.Symbol, 6).Utf8("", 30).Char(o.OrderType)
                 .Char(o.PriceFlag).Char(o.Side).Ascii(N(d.Price), 10).Ascii(d.Qty.ToString(), 10)
                 .Ascii(d.Qty.ToString(), 10).Ascii(o.OrderNo, 5).Ascii(Day(d.Time), 8).Ascii(d.Time.ToString("HHmmss"), 6)
                 .Char('A').Char(' ').Ascii(N(d.Price), 10).Ascii(d.DealNo, 6).Char(o.TimeInForce);
            }
            return w.ToArray();
        }
    }
}
