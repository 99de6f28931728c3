// Stand-in for the broker's trading server, used for development and tests.
using System;
using System.Collections.Generic;
using System.Linq;

namespace TradeServer
{
    /// <summary>
    /// Futures account queries, answered from the account's book (orders, open lots, covers):
    /// Financial.Sv 302 -> 303, 319 -> 320, 321 -> 322; FutFinaCN.Sv 327 -> 328, 309 -> 310,
    /// 311 -> 312, 333 -> 334, 315 -> 316, 228 -> 229, 313 -> 314, 325 -> 326, 304 -> 305, 335 -> 336;
    /// QueryCN.Sv 329 -> 330. An account the store does not hold gets code 2001 and a message.
    /// </summary>
    public sealed class FuturesQueryService
    {
        public const ushort NoAccount = 2001;
        private const string Twd = "TWD";
        private readonly Store _store;

        public FuturesQueryService(Store store)
        {
            _store = store;
        }

        public void Register(Server server)
        {
            server.Register("Financial.Sv", Financial);
            server.Register("FutFinaCN.Sv", FutFina);
            server.Register("QueryCN.Sv", QueryCN);
        }

        /// <summary>A futures account by branch (maybe prefixed), account and subaccount (or its last six).</summary>
        public Store.AccountInfo Find(string branch, string account, string sub)
        {
            sub = (sub ?? "").Trim();
            return _store.Users.SelectMany(u => u.Accounts).FirstOrDefault(a => a.Type == 'F'
                && (branch ?? "").Trim().EndsWith(a.Branch) && a.Account == (account ?? "").Trim()
                && (sub == "" ? a.SubAccount == "" : a.SubAccount.EndsWith(sub)));
        }

        private bool Known(Session session, ushort reply, Store.AccountInfo a, string account)
        {
            if (a == null)
                Fields.Error(session, reply, NoAccount, "查無帳號:" + account);
            return a != null;
        }

        // Financial.Sv: user_no, branch(4), company(5), account(7), subaccount(7), user_def(12)
        private void Financial(Session session, ushort dataType, byte[] body)
        {
            BodyReader r = new BodyReader(body);
            r.U16();
            string branch = r.Ascii(4);
            r.Ascii(5);
            string account = r.Ascii(7);
            string sub = r.Ascii(7);
            string userDef = r.Ascii(12);
            ushort reply = (ushort)(dataType + 1);
            Store.AccountInfo a = Find(branch, account, sub);
            if (!Known(session, reply, a, account)) return;
            FuturesBook book = new FuturesBook(_store, a);

            if (dataType == 302)
            {
                List<byte[]> rows = book.Open.Select(l => new BodyWriter()
                    .Ascii(a.Branch, 4, '\0').Ascii(a.Account, 7, '\0').Ascii(a.SubAccount, 7, '\0')
                    .Ascii(l.Order.OrderNo, 6, '\0').Ascii(l.Deal.Time.ToString("yyyyMMdd"), 8)
                    .Ascii(l.Order.Symbol, 20, '\0').Char(l.Order.Side).Char(l.Contract.ComType).Char(l.Contract.CP)
                    .Ascii(Fields.Zero((long)(l.Contract.Strike * 10), 13), 13).Ascii(l.Contract.ComYM, 6)
                    .Ascii(Fields.Zero(l.Qty, 5), 5).Ascii(book.Currency, 3)
                    .Ascii(Fields.Num(l.Deal.Price), 10, '\0').Ascii(Fields.Num(l.FloatProfit), 14, '\0')
                    .Ascii(Fields.Num(l.InitialMargin), 13, '\0').Ascii(Fields.Num(l.MaintenanceMargin), 13, '\0')
                    .Ascii(Fields.Num(l.InitialMargin), 13, '\0').ToArray()).ToList();
                Fields.Send(session, reply, Fields.All(new BodyWriter().U16(0).U16(rows.Count).Ascii(userDef, 12), rows));
            }
            else if (dataType == 319)
            {
                string[] money =
                {
                    Fields.Num(book.Balance), Fields.Num(book.LongValue), Fields.Num(book.ShortValue), Fields.Num(book.Equity),
                    Fields.Num(book.OptionValue), Fields.Num(book.Available), Fields.Num(book.InitialMargin), Fields.Num(book.Available),
                    Fields.Num(book.FloatProfit), Fields.Num(book.Equity), "0", Fields.Num(book.RiskIndex), "0", Fields.Num(book.Realized)
                };
                BodyWriter w = new BodyWriter().U16(0).U16(1).Ascii(userDef, 12)
                    .Ascii(a.Branch, 4).Ascii(a.Account, 7).Ascii(a.SubAccount, 7).Ascii(book.Currency, 3);
                foreach (string m in money) w.Ascii(m, 14);
                Fields.Send(session, reply, w);
            }
            else if (dataType == 321)
            {
                List<byte[]> rows = Sums(book.Open).Select(g => new BodyWriter()
                    .Ascii(a.Branch, 4).Ascii(a.Account, 7).Ascii(a.SubAccount, 7).Ascii(g.First().Order.Symbol, 20)
                    .Ascii(g.Sum(l => l.Qty).ToString(), 5).Char(g.First().Order.Side).Ascii(book.Currency, 3)
                    .Char(g.First().Contract.ComType).Ascii(Fields.Num(Average(g)), 10).Ascii(Fields.Num(g.Sum(l => l.FloatProfit)), 14)
                    .Ascii(Fields.Num(g.First().MarketPrice), 10).Ascii(Fields.Num(g.First().MarketPrice), 10).ToArray()).ToList();
                Fields.Send(session, reply, Fields.All(new BodyWriter().U16(0).U16(rows.Count).U16(1).U16(1).Ascii(userDef, 12), rows));
            }
        }

        // FutFinaCN.Sv: user_no, branch(7), account(7), cust group(3), trader(6), [request fields], user_def(12)
        private void FutFina(Session session, ushort dataType, byte[] body)
        {
            BodyReader r = new BodyReader(body);
            r.U16();
            string branch = r.Ascii(7);
            string account = r.Ascii(7);
            if (dataType == 304)
            {
                CoverResult(session, r, Find(branch, account, ""), account);
                return;
            }
            r.Ascii(3);
            string trader = r.Ascii(6);
            string start = "", end = "";
            char queryType = ' ', sorting = ' ', foot = ' ';
            if (dataType == 325)
            {
                start = r.Ascii(8);
                end = r.Ascii(8);
            }
            if (dataType == 335)
            {
                queryType = r.Char();
                sorting = r.Char();
                foot = r.Char();
            }
            string userDef = r.Ascii(12);
            ushort reply = (ushort)(dataType + 1);
            Store.AccountInfo a = Find(branch, account, trader);
            if (!Known(session, reply, a, account)) return;
            FuturesBook book = new FuturesBook(_store, a);
            Func<int, int, int, BodyWriter> head = (rows, total, now) =>
                new BodyWriter().U16(0).U16(rows).U16(total).U16(now).Ascii(userDef, 12);

            switch (dataType)
            {
                case 327:
                    Fields.Send(session, reply, MarginRow(new BodyWriter().U16(0).U16(1).Ascii(userDef, 12), a, book));
                    break;
                case 309: // one packet, rows of PositionSumEx
                    List<byte[]> sums = PositionSums(a, book);
                    Fields.Send(session, reply, Fields.All(head(sums.Count, 1, 1), sums));
                    break;
                case 315:
                    Fields.Packets(session, reply, PositionSums(a, book), head);
                    break;
                case 311:
                case 333:
                    Fields.Packets(session, reply, book.Open.Select(l => DetailRow(a, l)).ToList(), head);
                    break;
                case 228: // covers summed per contract and side, in the PositionSumEx layout
                    Fields.Packets(session, reply, book.Covers.GroupBy(c => c.Open.Order.Symbol + c.Open.Order.Side)
                        .Select(g => SumRow(a, g.First().Contract, g.First().Open.Order.Side, g.Sum(c => c.Qty),
                            g.Sum(c => c.Open.Price * c.Qty) / g.Sum(c => c.Qty), g.Sum(c => c.Profit),
                            g.Sum(c => c.Close.Price * c.Qty) / g.Sum(c => c.Qty))).ToList(), head);
                    break;
                case 313:
                case 325:
                    Fields.Packets(session, reply, book.Covers.Where(c => FuturesBook.InRange(c.Close.Time, start, end))
                        .GroupBy(c => c.Close).Select(g => CoverRow(a, g.Key, g.ToList())).ToList(), head);
                    break;
                case 335:
                    List<byte[]> lots = book.Open.Where(l => queryType == 'O' ? l.Contract.IsOption : queryType == 'T' ? !l.Contract.IsOption : true)
                        .Select(l => CombinationRow(a, l)).ToList();
                    Fields.Packets(session, reply, lots, (rows, total, now) => new BodyWriter().U16(0)
                        .Char(queryType).Char(sorting).Char(foot).Ascii(Fields.Zero(rows, 6), 6)
                        .Ascii(Fields.Zero(total, 4), 4).Ascii(Fields.Zero(now, 4), 4).Ascii(userDef, 12));
                    break;
            }
        }

        // QueryCN.Sv 329: user_no, branch(4), company(5), account(7), subaccount(7), function, start(8), end(8), user_def(12)
        private void QueryCN(Session session, ushort dataType, byte[] body)
        {
            if (dataType != 329) return;
            BodyReader r = new BodyReader(body);
            r.U16();
            string branch = r.Ascii(4);
            r.Ascii(5);
            string account = r.Ascii(7);
            string sub = r.Ascii(7);
            r.Char();
            string start = r.Ascii(8);
            string end = r.Ascii(8);
            string userDef = r.Ascii(12);
            Store.AccountInfo a = Find(branch, account, sub);
            if (!Known(session, 330, a, account)) return;
            FuturesBook book = new FuturesBook(_store, a);

            List<byte[]> rows = book.Orders.Where(o => FuturesBook.InRange(o.Time, start, end)).Select(o =>
            {
                List<Store.DealRec> deals = book.Deals.Where(d => d.Order == o).ToList();
                return new BodyWriter().Ascii(a.Branch, 4, '\0').Ascii(a.Account, 7, '\0').Ascii(a.SubAccount, 7, '\0')
                    .Char(o.DataType == 230 ? '1' : '0').Ascii(o.OrderNo, 5, '\0').Char(Contract.Of(o).IsOption ? 'O' : 'F')
                    .Ascii(o.Time.ToString("yyyyMMdd"), 8).Char(o.Side).Ascii(o.Symbol, 20, '\0').Ascii("", 5, '\0').Ascii("", 8, '\0')
                    .Ascii(Fields.Implied(o.Price, 6, 13), 13).Char(o.PriceFlag).Char(o.TimeInForce).Char(o.Offset).Ascii("", 5, '\0')
                    .Ascii(o.Time.ToString("yyyyMMdd"), 8).Ascii(o.Time.ToString("HHmmssfff"), 9)
                    .Ascii(Fields.Zero(o.Qty + o.FilledQty + o.CancelledQty, 4), 4).Ascii(Fields.Zero(o.Qty, 4), 4)
                    .Ascii(Fields.Zero(o.FilledQty, 4), 4).Ascii(Fields.Num(deals.Sum(d => d.Price * d.Qty)), 13, '\0')
                    .Ascii("00000", 5).Ascii("000", 3).ToArray();
            }).ToList();
            Fields.Packets(session, 330, rows, (n, total, now) =>
                new BodyWriter().U16(0).U16(n).U16(total).U16(now).Ascii(userDef, 12));
        }

        private static IEnumerable<IGrouping<string, FuturesBook.Lot>> Sums(List<FuturesBook.Lot> lots)
        {
            return lots.GroupBy(l => l.Order.Symbol + "|" + l.Order.Side);
        }

        private static decimal Average(IEnumerable<FuturesBook.Lot> lots)
        {
            return lots.Sum(l => l.Deal.Price * l.Qty) / lots.Sum(l => l.Qty);
        }

        private static string Trader(Store.AccountInfo a)
        {
            return a.SubAccount.Length > 6 ? a.SubAccount.Substring(a.SubAccount.Length - 6) : a.SubAccount;
        }

        private static BodyWriter MarginRow(BodyWriter w, Store.AccountInfo a, FuturesBook b)
        {
            w.Ascii(a.Branch, 7, '\0').Ascii(a.Account, 7, '\0').Ascii("", 3, '\0').Ascii(Trader(a), 6, '\0').Ascii(b.Currency, 3);
            // Balance LCTDAB Fee DwAmt OSPRTLOS BMktVal SMktVal Premium OPremiumAmt TPremium Equity IAmt MAmt CloseAmt DayTradeAmt
            // Ordexcess FloatProfit ActMarketValue MarginCall AddMargin RiskIdx Offset PRTLOS BeQuity EPRTLOS Tax
            decimal[] values = { b.Balance, b.Available, b.Fee, FuturesBook.Deposit, b.FloatProfit, b.LongValue, b.ShortValue, b.Equity,
                b.OptionValue, b.OptionValue, b.Available, b.InitialMargin, b.MaintenanceMargin, 0, b.Available,
                b.Available, b.FloatProfit, b.Equity, 0, 0, b.RiskIndex, 0, b.Realized, b.RiskIndex, b.Realized, 0 };
            int[] widths = { 14, 14, 13, 14, 14, 14, 14, 14, 14, 14, 14, 13, 13, 14, 13, 14, 14, 14, 14, 13, 7, 13, 14, 14, 14, 13 };
            for (int i = 0; i < values.Length; i++) // OSPRTLOS and CloseAmt are read as text
                w.Ascii(i == 4 || i == 13 ? Fields.Num(values[i]) : Fields.Implied(values[i], 2, widths[i]), widths[i], '\0');
            return w.Ascii("", 30, '\0');
        }

        private static List<byte[]> PositionSums(Store.AccountInfo a, FuturesBook book)
        {
            return Sums(book.Open).Select(g => SumRow(a, g.First().Contract, g.First().Order.Side, g.Sum(l => l.Qty),
                Average(g), g.Sum(l => l.FloatProfit), g.First().MarketPrice)).ToList();
        }

        /// <summary>PositionSumEx (229, 310, 316): one leg, the second left empty.</summary>
        private static byte[] SumRow(Store.AccountInfo a, Contract c, char side, int qty, decimal price, decimal profit, decimal marketPrice)
        {
            return new BodyWriter()
                .Ascii(a.Branch, 7, '\0').Ascii(a.Account, 7, '\0').Ascii("", 3, '\0').Ascii(Trader(a), 6, '\0')
                .Ascii(c.ComId, 7, '\0').Ascii(c.ComId, 7, '\0').Char(side).Char(c.ComType).Char(c.CP)
                .Ascii(Fields.Implied(c.Strike, 6, 13), 13).Ascii(c.ComYM, 6).Ascii(Fields.Zero(qty, 5), 5)
                .Ascii(Twd, 3).Ascii(Fields.Implied(price, 6, 14), 14).Ascii(Fields.Implied(profit, 2, 14), 14)
                .Ascii(Fields.Implied(marketPrice, 6, 13), 13)
                .Raw(new byte[7 + 3 + 13 + 6 + 5 + 3 + 14 + 14 + 13]).Char('\0').Ascii("", 29, '\0').ToArray();
        }

        /// <summary>MB312Item (312, 334): one open lot.</summary>
        private static byte[] DetailRow(Store.AccountInfo a, FuturesBook.Lot l)
        {
            Contract c = l.Contract;
            return new BodyWriter()
                .Ascii(a.Branch, 7, '\0').Ascii(a.Account, 7, '\0').Ascii("", 3, '\0').Ascii(Trader(a), 6, '\0')
                .Ascii(l.Order.OrderNo, 6, '\0').Ascii(l.Deal.Time.ToString("yyyyMMdd"), 8).Ascii(c.ComId, 7, '\0')
                .Char(l.Order.Side).Char(c.ComType).Char(c.CP).Ascii(Fields.Implied(c.Strike, 6, 13), 13).Ascii(c.ComYM, 6)
                .Ascii(Fields.Zero(l.Qty, 5), 5).Ascii(Twd, 3).Ascii(Fields.Implied(l.Deal.Price, 6, 14), 14)
                .Ascii(Fields.Implied(l.FloatProfit, 2, 14), 14).Ascii(Fields.Implied(l.InitialMargin, 2, 13), 13)
                .Ascii(Fields.Implied(l.MaintenanceMargin, 2, 13), 13).Ascii(Fields.Num(l.InitialMargin), 13, '\0')
                .Ascii(l.Deal.DealNo, 10, '\0').Ascii(Fields.Implied(l.MarketPrice, 6, 13), 13).Ascii("001", 3)
                .Ascii("", 24, '\0').ToArray();
        }

        /// <summary>CoverDetailEx (314, 326): the closing deal, then the lots it offset.</summary>
        private static byte[] CoverRow(Store.AccountInfo a, Store.DealRec close, List<FuturesBook.Cover> covers)
        {
            Contract c = covers[0].Contract;
            decimal fee = covers.Sum(x => x.Qty) * FuturesBook.FeePerLot;
            BodyWriter w = new BodyWriter()
                .Ascii(a.Branch, 7, '\0').Ascii(a.Account, 7, '\0').Ascii("", 3, '\0').Ascii(Trader(a), 6, '\0')
                .Ascii("0001", 4).Ascii(close.Order.OrderNo, 6, '\0').Ascii(close.Time.ToString("yyyyMMdd"), 8)
                .Ascii(c.ComId, 7, '\0').Char(close.Order.Side).Char(c.ComType).Char(c.CP)
                .Ascii(Fields.Implied(c.Strike, 6, 13), 13).Ascii(c.ComYM, 6).Ascii(Fields.Zero(covers.Sum(x => x.Qty), 5), 5)
                .Ascii(Twd, 3).Ascii(Fields.Implied(close.Price, 6, 14), 14)
                .Ascii(Fields.Implied(fee, 2, 9), 9).Ascii(Fields.Implied(0, 2, 9), 9)
                .Ascii(Fields.Implied(covers.Sum(x => x.Profit), 2, 14), 14).Ascii(Fields.Implied(covers.Sum(x => x.Profit) - fee, 2, 14), 14)
                .Ascii("", 10).Char(c.IsOption ? 'O' : 'F').Ascii(close.DealNo, 10, '\0').Ascii("001", 3).U16(covers.Count);
            foreach (FuturesBook.Cover x in covers)
                w.Ascii(x.Open.Order.OrderNo, 6, '\0').Ascii(c.ComYM, 6).Ascii(x.Open.Time.ToString("yyyyMMdd"), 8)
                 .Ascii(Fields.Zero(x.Qty, 5), 5).Ascii(Fields.Implied(x.Open.Price, 6, 14), 14).Ascii(Fields.Num(close.Price), 10, '\0')
                 .Ascii(Fields.Implied(x.Qty * FuturesBook.FeePerLot, 2, 9), 9).Ascii(Fields.Implied(0, 2, 9), 9)
                 .Ascii(x.Open.DealNo, 10, '\0').Ascii("001", 3);
            return w.ToArray();
        }

        /// <summary>MB336Detail (336): an open lot as a single-leg row.</summary>
        private static byte[] CombinationRow(Store.AccountInfo a, FuturesBook.Lot l)
        {
            Contract c = l.Contract;
            BodyWriter w = new BodyWriter()
                .Ascii(a.Branch, 7, '\0').Ascii(a.Account, 7, '\0').Ascii("", 3, '\0').Ascii(Trader(a), 6, '\0')
                .Ascii(l.Order.OrderNo, 6, '\0').Ascii(l.Deal.DealNo, 10, '\0').Ascii("001", 3).Ascii(l.Deal.Time.ToString("yyyyMMdd"), 8)
                .Char(l.Order.Side).Char(c.ComType).Ascii(c.ComId, 7, '\0').Utf8(l.Order.Symbol, 40, '\0').Ascii(c.ComYM, 6)
                .Ascii(Fields.Implied(c.Strike, 6, 13), 13).Char(c.CP).Ascii(Fields.Zero(l.Qty, 5), 5)
                .Ascii(Fields.Num(l.MarketPrice), 13, '\0').Ascii(Fields.Num(l.MarketPrice), 13, '\0')
                .Ascii(Fields.Num(l.FloatProfit), 14, '\0').Ascii(Fields.Num(l.InitialMargin), 13, '\0')
                .Ascii(Fields.Num(l.MaintenanceMargin), 13, '\0').Ascii(Twd, 3).Ascii(Fields.Num(l.Deal.Price), 14, '\0');
            // no second leg
            w.Raw(new byte[6 + 10 + 3 + 8 + 1 + 1 + 7 + 40 + 6 + 13 + 1]).Ascii("00000", 5).Raw(new byte[13 + 13 + 14 + 13 + 13 + 3 + 14]);
            decimal value = l.MarketPrice * l.Qty * c.Multiplier;
            return w.Char('0').Char(' ').Ascii(l.Deal.Time.ToString("HHmmssff"), 8).Ascii("", 8, '\0')
                .Ascii(Fields.Num(value), 13, '\0').Ascii("", 13, '\0')
                .Ascii(Fields.Num(c.IsOption ? value : 0), 14, '\0').Ascii("", 14, '\0').ToArray();
        }

        // 304: ... qtype, start(8), end(8), order no(6), user_def(12) -> 305 in one packet
        private void CoverResult(Session session, BodyReader r, Store.AccountInfo a, string account)
        {
            char qtype = r.Char();
            string start = r.Ascii(8);
            string end = r.Ascii(8);
            string orderNo = r.Ascii(6);
            string userDef = r.Ascii(12);
            if (!Known(session, 305, a, account)) return;
            FuturesBook book = new FuturesBook(_store, a);
            if (qtype == 'T')
                start = end = DateTime.Now.ToString("yyyyMMdd");

            List<FuturesBook.Cover> covers = book.Covers.Where(c => FuturesBook.InRange(c.Close.Time, start, end)
                && (orderNo == "" || c.Close.Order.OrderNo == orderNo || c.Open.Order.OrderNo == orderNo)).ToList();
            BodyWriter w = new BodyWriter().U16(0).Ascii(a.Branch, 7).Ascii(a.Account, 7)
                .Ascii(Fields.Num(book.Balance), 14, '\0').Ascii(Fields.Num(FuturesBook.Deposit), 14, '\0')
                .Ascii(Fields.Num(book.FloatProfit), 14, '\0').Ascii("0", 14, '\0')
                .Ascii(Fields.Zero(covers.Count, 6), 6).Ascii(userDef, 12);
            foreach (FuturesBook.Cover c in covers)
            {
                Contract k = c.Contract;
                decimal feeOpen = c.Qty * FuturesBook.FeePerLot;
                w.Ascii(c.Open.Time.ToString("yyyyMMdd"), 8).Ascii(c.Open.Time.ToString("yyyyMMdd"), 8)
                 .Ascii(c.Open.Order.OrderNo, 6, '\0').Ascii(c.Open.DealNo, 10, '\0').Ascii("001", 3)
                 .Ascii(c.Close.Time.ToString("yyyyMMdd"), 8).Ascii(c.Close.Order.OrderNo, 6, '\0').Ascii(c.Close.DealNo, 10, '\0')
                 .Ascii("001", 3).Char(' ').Char('0').Char('2').Ascii(k.ComId, 7, '\0').Ascii(k.ComYM, 6)
                 .Ascii(Fields.Implied(k.Strike, 6, 13), 13).Char(k.CP).Ascii(k.ComId, 7, '\0')
                 .Ascii(Fields.Zero(c.Qty, 5), 5).Ascii(Fields.Zero(c.Qty, 5), 5)
                 .Ascii(Fields.Num(c.Open.Price), 14, '\0').Ascii(Fields.Num(c.Close.Price), 14, '\0')
                 .Ascii(Fields.Num(c.Profit), 14, '\0').Ascii(book.Currency, 3)
                 .Ascii(Fields.Num(feeOpen), 9, '\0').Ascii("0", 9, '\0').Char('U').Char('U').Char(k.ComType).Char(k.ComType).Char(' ')
                 .Ascii(Fields.Num(c.Profit - 2 * feeOpen), 14, '\0').Ascii(Fields.Num(feeOpen), 9, '\0').Ascii("0", 9, '\0')
                 .Utf8(c.Open.Order.Symbol, 40, '\0').Utf8(c.Close.Order.Symbol, 40, '\0');
            }
            Fields.Send(session, 305, w);
        }
    }
}
