// Stand-in for the broker's trading server, used for development and tests.
using System;
using System.Collections.Generic;
using System.Linq;

namespace TradeServer
{
    /// <summary>
    /// Foreign futures queries, answered from the account's book: FFinancial.Sv 510 -> 511 (equity),
    /// 512 -> 513 (position sums), 514 -> 515 (open lots), 516 -> 517 (covers); FQuery.Sv 518 -> 519
    /// (orders), 520 -> 521 (the deals of one order). An account the store does not hold gets code 2001.
    /// </summary>
    public sealed class ForeignQueryService
    {
        private readonly Store _store;
        private readonly FuturesQueryService _accounts;

        public ForeignQueryService(Store store)
        {
            _store = store;
            _accounts = new FuturesQueryService(store);
        }

        public void Register(Server server)
        {
            server.Register("FFinancial.Sv", Financial);
            server.Register("FQuery.Sv", Query);
        }

        // user_no, branch(3), account(7), department(4), subaccount(7), [exchange(8), [start(8), end(8)]], user_def(12)
        private void Financial(Session session, ushort dataType, byte[] body)
        {
            BodyReader r = new BodyReader(body);
            r.U16();
            string branch = r.Ascii(3);
            string account = r.Ascii(7);
            r.Ascii(4);
            string sub = r.Ascii(7);
            string exchange = dataType == 510 ? "" : r.Ascii(8);
            string start = dataType == 516 ? r.Ascii(8) : "";
            string end = dataType == 516 ? r.Ascii(8) : "";
            string userDef = r.Ascii(12);
            ushort reply = (ushort)(dataType + 1);
            Store.AccountInfo a = _accounts.Find(branch, account, sub);
            if (a == null)
            {
                Fields.Error(session, reply, FuturesQueryService.NoAccount, "查無帳號:" + account);
                return;
            }
            FuturesBook book = new FuturesBook(_store, a);
            List<FuturesBook.Lot> lots = book.Open.Where(l => exchange == "" || l.Order.Exchange == exchange).ToList();
            Func<int, int, int, BodyWriter> head = (rows, total, now) =>
                new BodyWriter().U16(0).U16(rows).U16(total).U16(now).Ascii(userDef, 12);

            if (dataType == 510)
            {
                decimal[] money = { book.Balance, book.Available, book.Fee, FuturesBook.Deposit, book.Equity, book.Equity,
                    book.OptionValue, book.InitialMargin, book.MaintenanceMargin, book.Available, book.FloatProfit,
                    book.FloatProfit, 0, book.RiskIndex };
                BodyWriter w = new BodyWriter().U16(0).U16(1).Ascii(userDef, 12).Ascii(a.Branch, 3).Ascii(a.Account, 7)
                    .Ascii(a.Company.Substring(0, 4), 4).Ascii(a.SubAccount, 7).Ascii(book.Currency, 3);
                foreach (decimal m in money) w.Ascii(Fields.Num(m), 14);
                Fields.Send(session, reply, w.Ascii("1", 13));
            }
            else if (dataType == 512) // one packet
            {
                List<byte[]> rows = lots.GroupBy(l => l.Order.Exchange + FuturesBook.Key(l.Order) + l.Order.Side).Select(g =>
                {
                    FuturesBook.Lot l = g.First();
                    return Head(a, l.Order, book).Char(l.Contract.ComType).Char(l.Order.Side).Ascii(l.Contract.ComId, 7).Ascii(l.Contract.ComYM, 6)
                        .Char(l.Contract.CP).Ascii(Fields.Implied(l.Contract.Strike, 6, 13), 13).Ascii(g.Sum(x => x.Qty).ToString(), 4)
                        .Ascii(Fields.Implied(g.Sum(x => x.Deal.Price * x.Qty) / g.Sum(x => x.Qty), 6, 13), 13)
                        .Ascii(Fields.Num(g.Sum(x => x.FloatProfit)), 16).Ascii(Fields.Implied(l.MarketPrice, 6, 13), 13).ToArray();
                }).ToList();
                Fields.Send(session, reply, Fields.All(head(rows.Count, 1, 1), rows));
            }
            else if (dataType == 514)
            {
                Fields.Packets(session, reply, lots.Select(l => Head(a, l.Order, book).Char(l.Contract.ComType).Char(l.Order.Side)
                    .Ascii(l.Contract.ComId, 7).Ascii(l.Contract.ComYM, 6).Char(l.Contract.CP).Ascii(Fields.Implied(l.Contract.Strike, 6, 13), 13)
                    .Ascii(l.Qty.ToString(), 4).Ascii(Fields.Implied(l.Deal.Price, 6, 13), 13).Ascii(Fields.Num(l.FloatProfit), 16)
                    .Ascii(l.Deal.Time.ToString("yyyyMMdd"), 8).Ascii(Last(l.Order.OrderNo, 8), 8).Ascii(Fields.Num(l.InitialMargin), 15)
                    .Ascii(Fields.Num(l.MaintenanceMargin), 15).Ascii(Fields.Implied(l.MarketPrice, 6, 13), 13)
                    .Ascii(Last(l.Deal.DealNo, 6), 6).ToArray()).ToList(), head);
            }
            else if (dataType == 516)
            {
                Fields.Packets(session, reply, book.Covers.Where(c => (exchange == "" || c.Close.Order.Exchange == exchange)
                    && FuturesBook.InRange(c.Close.Time, start, end)).Select(c => Head(a, c.Close.Order, book)
                    .Ascii(Last(c.Close.DealNo, 6), 6).Ascii(Last(c.Close.Order.OrderNo, 8), 8).Ascii(c.Close.Time.ToString("yyyyMMdd"), 8)
                    .Ascii(c.Contract.ComId, 7).Ascii(c.Contract.ComYM, 6).Char(c.Close.Order.Side).Char(c.Contract.ComType).Char(c.Contract.CP)
                    .Ascii(Fields.Implied(c.Contract.Strike, 6, 13), 13).Ascii(Fields.Implied(c.Close.Price, 6, 13), 13).Ascii(c.Qty.ToString(), 4)
                    .Ascii(c.Open.Time.ToString("yyyyMMdd"), 8).Ascii(Last(c.Open.Order.OrderNo, 8), 8).Ascii(Fields.Implied(c.Open.Price, 6, 13), 13)
                    .Ascii(Fields.Num(c.Profit), 16).Ascii("1", 10).Ascii(Fields.Num(2 * c.Qty * FuturesBook.FeePerLot), 16)
                    .Ascii(Fields.Num(c.Profit - 2 * c.Qty * FuturesBook.FeePerLot), 16).ToArray()).ToList(), head);
            }
        }

        // 518: user_no, branch(4), account(7), dep(4), subaccount(7), type, start(8), end(8), function, user_def(12)
        // 520: user_no, branch(4), account(7), dep(4), subaccount(7), trade date(8), order no(10), seq no(6), user_def(12)
        private void Query(Session session, ushort dataType, byte[] body)
        {
            BodyReader r = new BodyReader(body);
            r.U16();
            string branch = r.Ascii(4);
            string account = r.Ascii(7);
            r.Ascii(4);
            string sub = r.Ascii(7);
            string start, end, orderNo = null;
            if (dataType == 518)
            {
                r.Char();
                start = r.Ascii(8);
                end = r.Ascii(8);
                r.Char();
            }
            else
            {
                start = end = r.Ascii(8);
                orderNo = r.Ascii(10);
                r.Ascii(6);
            }
            string userDef = r.Ascii(12);
            ushort reply = (ushort)(dataType + 1);
            Store.AccountInfo a = _accounts.Find(branch, account, sub);
            if (a == null)
            {
                Fields.Error(session, reply, FuturesQueryService.NoAccount, "查無帳號:" + account);
                return;
            }
            FuturesBook book = new FuturesBook(_store, a);

            if (dataType == 518)
            {
                List<byte[]> rows = book.Orders.Where(o => FuturesBook.InRange(o.Time, start, end)).Select(o =>
                {
                    List<Store.DealRec> deals = book.Deals.Where(d => d.Order == o).ToList();
                    decimal avg = o.FilledQty == 0 ? 0 : deals.Sum(d => d.Price * d.Qty) / o.FilledQty;
                    return Order(a, o, o.Qty + o.FilledQty + o.CancelledQty, o.Price, deals.Count == 0 ? "" : deals.Last().Time.ToString("HHmmssfff"))
                        .Ascii(Fields.Zero(o.Qty + o.FilledQty + o.CancelledQty, 4), 4).Ascii(Fields.Zero(o.Qty, 4), 4)
                        .Ascii(Fields.Zero(o.CancelledQty, 4), 4).Ascii(Fields.Zero(o.FilledQty, 4), 4)
                        .Ascii(Fields.Implied(avg, 6, 13), 13).Ascii("00000", 5).Ascii("000", 3).ToArray();
                }).ToList();
                Fields.Packets(session, reply, rows, (n, total, now) =>
                    new BodyWriter().U16(0).U16(n).U16(total).U16(now).Ascii(userDef, 12));
            }
            else
            {
                List<byte[]> rows = book.Deals.Where(d => d.Order.OrderNo == orderNo && FuturesBook.InRange(d.Time, start, end)).Select(d =>
                    Order(a, d.Order, d.Qty, d.Order.Price, null)
                        .Ascii(Fields.Zero(d.Order.Qty + d.Order.FilledQty + d.Order.CancelledQty, 4), 4).Ascii(Fields.Zero(d.Order.Qty, 4), 4)
                        .Ascii(Fields.Zero(d.Order.CancelledQty, 4), 4).Ascii(Fields.Implied(d.Price, 6, 13), 13)
                        .Ascii(d.DealNo, 10).Ascii("00000", 5).Ascii("000", 3).ToArray()).ToList();
                Fields.Send(session, reply, Fields.All(new BodyWriter().U16(0).U16(rows.Count).Ascii(userDef, 12), rows));
            }
        }

        /// <summary>Branch(3), account, department, subaccount, exchange, currency: the head of 513, 515, 517 rows.</summary>
        private static BodyWriter Head(Store.AccountInfo a, Store.OrderRec o, FuturesBook book)
        {
            return new BodyWriter().Ascii(a.Branch, 3).Ascii(a.Account, 7).Ascii(a.Company.Substring(0, 4), 4).Ascii(a.SubAccount, 7)
                .Ascii(o.Exchange, 8).Ascii(book.Currency, 3);
        }

        /// <summary>The order part of 519 and 521 rows, up to the user_def.</summary>
        private static BodyWriter Order(Store.AccountInfo a, Store.OrderRec o, int qty, decimal price, string dealTime)
        {
            BodyWriter w = new BodyWriter().Ascii(a.Branch, 4).Ascii(a.Account, 7).Ascii(a.Company.Substring(0, 4), 4).Ascii(a.SubAccount, 7)
                .Char('O').Ascii(o.Exchange, 8).Ascii("", 4).Ascii("", 20).Ascii("", 3).Ascii("", 8).Ascii(o.OrderNo, 20)
                .Ascii(o.Time.ToString("yyyyMMdd"), 8).Char(o.Side).Ascii(o.Symbol, 7).Ascii(o.Month, 6)
                .Ascii(Fields.Implied(o.Strike, 6, 13), 13).Char(o.CallPut).Ascii(qty.ToString(), 4)
                .Ascii(Fields.Implied(price, 6, 13), 13).Ascii(Fields.Implied(0, 6, 13), 13)
                .Char(o.PriceFlag).Char(o.TimeInForce).Char(o.Offset).Char('N').Ascii("", 5)
                .Ascii(o.Time.ToString("yyyyMMdd"), 8).Ascii(o.Time.ToString("HHmmssfff"), 9);
            if (dealTime != null) w.Ascii(dealTime, 9);
            return w.Ascii(o.OrderNo, 10).Ascii("1", 6).Ascii(o.UserDef, 12);
        }

        private static string Last(string s, int n)
        {
            return s.Length > n ? s.Substring(s.Length - n) : s;
        }
    }
}
