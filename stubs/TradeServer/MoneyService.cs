// Stand-in for the broker's trading server, used for development and tests.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static TradeServer.Lookup;

namespace TradeServer
{
    /// <summary>
    /// Money.Sv (261-271 -> 262-272): withdrawal (267) and currency conversion (269) applications kept in a
    /// ledger, the queries answer from it; the free margin is what the account's deals brought in less what
    /// they paid (price x qty) and less the withdrawals.
    /// Remit.Sv (700 -> 701, 702 -> 703): stock transfers against the inventory (shares) of the account's
    /// stock deals, the transfers in added and out taken off.
    /// VWap.Sv (340 -> 341, 342 -> 343): the account's deal days and deal quantities of a contract,
    /// one row per packet as the client gathers them.
    /// An unknown account gets code 1 and a message.
    /// </summary>
    public sealed class MoneyService
    {
        private sealed class Entry
        {
            public Store.AccountInfo Account;
            public ushort DataType;             // 267 withdrawal, 269 conversion
            public string Seq, Currency, BankMark, BankAccount, Ip;
            public decimal Amount;
            public char ApplyType, Ca, Source;
            public string Status = "00";        // "00" accepted, "99" cancelled
            public DateTime Time;
        }

        private readonly Store _store;
        private readonly List<Entry> _ledger = new List<Entry>();
        private readonly List<Tuple<string, string, decimal>> _transfers = new List<Tuple<string, string, decimal>>(); // account key, symbol, shares (+in / -out)

        public MoneyService(Store store)
        {
            _store = store;
        }

        public void Register(Server server)
        {
            server.Register("Money.Sv", Money);
            server.Register("Remit.Sv", Remit);
            server.Register("VWap.Sv", VWap);
        }

        private static void Send(Session session, int dataType, BodyWriter w)
        {
            session.Send(LoginService.UserTopic(session.UserNo), (ushort)dataType, w.ToArray());
        }

        private List<Entry> Ledger(Store.AccountInfo a)
        {
            lock (_ledger) return _ledger.Where(e => e.Account == a).ToList();
        }

        private void Add(Entry e)
        {
            lock (_ledger)
            {
                e.Seq = (_ledger.Count + 1).ToString("000");
                _ledger.Add(e);
            }
        }

        private decimal FreeMargin(Store.AccountInfo a)
        {
            decimal flow;
            lock (_store)
                flow = _store.Deals.Where(d => d.Order.Account.Key == a.Key).Sum(d => (d.Order.Side == 'S' ? 1 : -1) * d.Price * d.Qty);
            return flow - Ledger(a).Where(e => e.DataType == 267 && e.Status == "00").Sum(e => e.Amount);
        }

        private void Money(Session session, ushort dataType, byte[] body)
        {
            BodyReader r = new BodyReader(body);
            r.U16();
            string ip = "", userDef = "";
            char kind = ' ';
            if (dataType == 267 || dataType == 269)
            {
                byte[] b = r.Bytes(4);
                ip = string.Join(".", b);
                r.Skip(3 + 12 + 50 + 2 + 2);
                userDef = r.Ascii(12);
            }
            else if (dataType == 261) kind = r.Char();
            string broker = r.Ascii(7), account = r.Ascii(7);
            Store.AccountInfo a = Find(_store, broker, account, "");
            string now = DateTime.Now.ToString("yyyyMMdd"), time = DateTime.Now.ToString("HHmmss");
            int code = a == null ? 1 : 0;
            switch (dataType)
            {
                case 261:
                    {
                        userDef = r.Ascii(12);
                        var banks = a == null ? new List<Entry>() : Ledger(a).Where(e => e.DataType == 267)
                            .GroupBy(e => e.Currency + e.BankMark + e.BankAccount).Select(g => g.Last()).ToList();
                        BodyWriter w = new BodyWriter().U16(code).Char(kind).Ascii(broker, 7).Ascii(account, 7)
                            .Ascii(banks.Count.ToString(), 7, '\0').Ascii(userDef, 12, '\0');
                        foreach (Entry e in banks)
                            w.Ascii(account, 7, '\0').Ascii(e.Currency, 3, '\0').Char('1').Char(e.Currency == "TWD" ? 'Y' : 'N')
                             .Ascii(e.BankMark, 7, '\0').Ascii(e.BankAccount, 20, '\0').Ascii(Implied2(FreeMargin(a)), 13, '\0');
                        Send(session, 262, w);
                        break;
                    }
                case 263:
                    {
                        userDef = r.Ascii(12);
                        var rows = a == null ? new List<Entry>() : Ledger(a).Where(e => e.DataType == 267).ToList();
                        BodyWriter w = new BodyWriter().U16(code).Ascii(rows.Count.ToString(), 7, '\0').Ascii(userDef, 12);
                        foreach (Entry e in rows)
                            w.Ascii(broker, 7, '\0').Ascii(account, 7, '\0').Ascii(e.Time.ToString("yyyy/MM/dd"), 10, '\0')
                             .Ascii(e.BankMark, 7, '\0').Ascii(e.BankAccount, 25, '\0').Ascii("", 7, '\0').Ascii("", 25, '\0')
                             .Char('1').Ascii(e.Currency, 3, '\0').Ascii(Implied2(e.Amount), 14, '\0').Ascii(Implied2(e.Amount), 14, '\0')
                             .Ascii("W", 3, '\0').Ascii(e.Seq, 6, '\0').Ascii("", 3, '\0').Ascii(e.Status == "99" ? e.Seq : "", 6, '\0')
                             .Char(e.Status == "99" ? 'C' : 'A').Char(e.Status == "99" ? 'N' : 'Y')
                             .Ascii(e.Time.ToString("yyyy/MM/dd"), 10, '\0').Ascii(e.Time.ToString("HHmmss"), 6, '\0').Char(e.Source);
                        Send(session, 264, w);
                        break;
                    }
                case 265:
                    {
                        string from = r.Ascii(8), to = r.Ascii(8);
                        userDef = r.Ascii(12);
                        var rows = a == null ? new List<Entry>() : Ledger(a).Where(e => string.CompareOrdinal(e.Time.ToString("yyyyMMdd"), from) >= 0
                            && string.CompareOrdinal(e.Time.ToString("yyyyMMdd"), to) <= 0).ToList();
                        BodyWriter w = new BodyWriter().U16(code).Ascii(from, 8).Ascii(to, 8).Ascii(rows.Count.ToString(), 7, '\0').Ascii(userDef, 12);
                        foreach (Entry e in rows)
                            w.Ascii(e.Time.ToString("yyyyMMdd"), 8, '\0').Ascii(broker, 7, '\0').Ascii(account, 7, '\0').Ascii("", 3, '\0')
                             .Ascii("", 6, '\0').Char(e.DataType == 267 ? '1' : '3').Ascii(e.Currency, 3, '\0')
                             .Ascii(Implied2(e.Amount), 14, '\0').Ascii(Implied2(e.Amount), 14, '\0').Ascii(e.Seq, 6, '\0')
                             .Ascii(e.BankMark, 7, '\0').Ascii(e.BankAccount, 20, '\0').Ascii("", 7, '\0').Ascii("", 20, '\0')
                             .Ascii("", 10, '\0').Char('1').Char(e.Source).Char(e.Status == "99" ? 'C' : 'A')
                             .Ascii(e.Time.ToString("yyyyMMdd"), 8, '\0').Ascii(e.Time.ToString("HHmmss"), 6, '\0');
                        Send(session, 266, w);
                        break;
                    }
                case 267:
                case 269:
                    {
                        Entry e = new Entry { Account = a, DataType = dataType, Ip = ip, Time = DateTime.Now };
                        e.Currency = dataType == 267 ? r.Ascii(3) : "";
                        e.Amount = decimal.Parse(r.Ascii(14)) / 100;
                        string remark = "查無此帳號";
                        if (dataType == 267)
                        {
                            e.BankMark = r.Ascii(7);
                            e.BankAccount = r.Ascii(20);
                            r.Skip(8);
                            e.ApplyType = r.Char();
                            e.Ca = r.Char();
                            r.Skip(25);
                            string cancelSeq = r.Ascii(6);
                            char function = r.Char();
                            e.Source = r.Char();
                            Entry old = function != '2' || a == null ? null : Ledger(a).FirstOrDefault(x => x.Seq == cancelSeq && x.Status == "00");
                            if (a != null && function == '2')
                            {
                                code = old == null ? 2 : 0;
                                remark = old == null ? "查無此出金申請" : "出金已取消";
                                if (old != null) old.Status = "99";
                                e = old ?? e;
                            }
                            else if (a != null)
                            {
                                remark = "出金申請已受理";
                                Add(e);
                            }
                        }
                        else
                        {
                            e.Currency = r.Char() == '0' ? "USD" : "TWD";
                            e.Ca = r.Char();
                            r.Skip(25);
                            e.Source = r.Char();
                            if (a != null)
                            {
                                remark = "換匯申請已受理";
                                Add(e);
                            }
                        }
                        BodyWriter w = new BodyWriter().U16(code).Ascii(now, 8).Ascii(time, 6).Ascii(broker, 7).Ascii(account, 7)
                            .Ascii("1", 7).Ascii(userDef, 12);
                        if (dataType == 267)
                            w.Ascii(e.Seq, 3, '\0').Ascii(time, 6, '\0').Ascii(code.ToString("0000"), 4, '\0')
                             .Ascii(N(e.Amount), 14, '\0').Char(e.Ca).Ascii(ip, 25, '\0').Utf8(remark, 98, '\0')
                             .Ascii(e.Seq, 6, '\0').Ascii(e.Status == "99" ? e.Seq : "", 6, '\0').Char(e.ApplyType);
                        else
                            w.Ascii(time, 6, '\0').Ascii(code.ToString("0000"), 4, '\0').Char(e.Ca).Ascii(ip, 25, '\0').Utf8(remark, 98, '\0');
                        Send(session, dataType + 1, w);
                        break;
                    }
                case 271:
                    {
                        userDef = r.Ascii(12);
                        var rows = a == null ? new List<Entry>() : Ledger(a);
                        BodyWriter w = new BodyWriter().U16(code).U16(rows.Count).Ascii(userDef, 12);
                        foreach (Entry e in rows)
                            w.Ascii(a.Branch, 4, '\0').Ascii(account, 7, '\0').Ascii(e.Time.ToString("yyyyMMdd"), 8, '\0')
                             .Ascii(e.Time.ToString("HHmmss"), 6, '\0').Char(e.DataType == 267 ? '1' : '3').Char(e.Source)
                             .Ascii(e.Seq, 6, '\0').Ascii(e.Currency, 3, '\0').Ascii(e.BankMark, 7, '\0').Ascii(e.BankAccount, 14, '\0')
                             .Char(e.Status == "00" && e.DataType == 267 ? 'Y' : 'N').Ascii(N(e.Amount), 10, '\0')
                             .Ascii(e.Status, 2, '\0').Utf8(e.Status == "99" ? "已取消" : "已受理", 50, '\0');
                        Send(session, 272, w);
                        break;
                    }
            }
        }

        /// <summary>Shares of each symbol the stock account holds: deals bought less sold, plus transfers.</summary>
        private Dictionary<string, decimal> Inventory(Store.AccountInfo a)
        {
            Dictionary<string, decimal> inv;
            lock (_store)
                inv = _store.Deals.Where(d => d.Order.DataType == 400 && d.Order.Account.Key == a.Key).GroupBy(d => d.Order.Symbol)
                    .ToDictionary(g => g.Key, g => g.Sum(d => (d.Order.Side == 'B' ? 1 : -1) * (decimal)d.Qty));
            lock (_transfers)
                foreach (var t in _transfers.Where(t => t.Item1 == a.Key))
                    inv[t.Item2] = (inv.TryGetValue(t.Item2, out decimal q) ? q : 0) + t.Item3;
            return inv;
        }

        // 700 -> 701: '1' query, '2' transfer in, '3' transfer out (not more than the inventory)
        private void Remit(Session session, ushort dataType, byte[] body)
        {
            BodyReader r = new BodyReader(body);
            if (dataType == 702)
            {
                r.U16();
                string b = r.Ascii(4), acct = r.Ascii(7), symbol = r.Ascii(6);
                r.Char();
                string ud = r.Ascii(7);
                Store.AccountInfo sa = Find(_store, b, acct, null);
                var rows = sa == null ? new List<KeyValuePair<string, decimal>>()
                    : Inventory(sa).Where(kv => kv.Value > 0 && (symbol == "" || kv.Key == symbol)).ToList();
                BodyWriter w = new BodyWriter().U16(sa == null ? 1 : 0).U16(rows.Count).U16(1).U16(1).Ascii(ud, 7);
                foreach (var kv in rows)
                    w.Ascii(kv.Key, 6).Utf8("", 30).Char('T').Char('0').Ascii(N(kv.Value), 10).Ascii("1000", 4).Ascii("", 2).Char(' ');
                Send(session, 703, w);
                return;
            }
            string channel = r.Ascii(5);
            char stp = r.Char();
            r.Skip(25 + 32 + 1);
            string branch = r.Ascii(4), outAcct = r.Ascii(11), inAcct = r.Ascii(11), sym = r.Ascii(6);
            decimal qty;
            decimal.TryParse(r.Ascii(15), out qty);
            string userDef = r.Ascii(7);
            Store.AccountInfo a = Find(_store, branch, stp == '2' ? inAcct : outAcct, null);
            string message = "";
            if (a == null) message = "查無此帳號";
            else if (stp == '3' && (!Inventory(a).TryGetValue(sym, out decimal held) || held < qty)) message = "庫存不足";
            else if (stp != '1')
                lock (_transfers) _transfers.Add(Tuple.Create(a.Key, sym, stp == '2' ? qty : -qty));
            byte[] text = Encoding.UTF8.GetBytes(message);
            Send(session, 701, new BodyWriter().U16(message == "" ? 0 : 1).Ascii(channel, 5).Ascii(userDef, 7)
                .Ascii(Guid.NewGuid().ToString(), 36).Ascii(message == "" ? "00" : "99", 2).Ascii(DateTime.Now.ToString("yyyyMMdd"), 8)
                .Ascii(DateTime.Now.ToString("yyyyMMddHH"), 10).Ascii(DateTime.Now.ToString("yyyyMMdd"), 8)
                .Ascii(text.Length.ToString(), 2).Raw(text));
        }

        // 340 -> 341: the days the account dealt in the contract (latest first, at most Limit);
        // 342 -> 343: its deals in the contract in the dates and times asked
        private void VWap(Session session, ushort dataType, byte[] body)
        {
            BodyReader r = new BodyReader(body);
            r.U16();
            string broker = r.Ascii(3), account = r.Ascii(7), dep = r.Ascii(4), sub = r.Ascii(7);
            r.Skip(5 + 2);
            Store.AccountInfo a = Find(_store, broker, account, sub);
            List<Store.DealRec> deals;
            lock (_store) deals = a == null ? null : _store.Deals.Where(d => d.Order.Account.Key == a.Key).OrderBy(d => d.Time).ToList();
            List<byte[]> rows = new List<byte[]>();
            string userDef;
            if (dataType == 340)
            {
                int limit;
                int.TryParse(r.Ascii(4), out limit);
                string contract = r.Ascii(30);
                userDef = r.Ascii(12);
                if (a != null)
                    foreach (string day in deals.Where(d => d.Order.Symbol == contract).Select(d => d.Time.ToString("yyyyMMdd"))
                        .Distinct().OrderByDescending(d => d).Take(limit > 0 ? limit : int.MaxValue))
                        rows.Add(new BodyWriter().Ascii(day, 8, '\0').Ascii(contract, 30, '\0').ToArray());
            }
            else
            {
                string from = r.Ascii(8), to = r.Ascii(8);
                r.Skip(16);
                string t0 = r.Ascii(8), t1 = r.Ascii(8), contract = r.Ascii(30);
                r.Skip(30);
                userDef = r.Ascii(12);
                if (a != null)
                    foreach (Store.DealRec d in deals.Where(d => d.Order.Symbol == contract))
                    {
                        string day = d.Time.ToString("yyyyMMdd"), time = d.Time.ToString("HH:mm:ss");
                        if (string.CompareOrdinal(day, from) >= 0 && string.CompareOrdinal(day, to) <= 0
                            && (t0 == "" || string.CompareOrdinal(time, t0) >= 0) && (t1 == "" || string.CompareOrdinal(time, t1) <= 0))
                            rows.Add(new BodyWriter().Ascii(d.Qty.ToString(), 16, '\0').Ascii(time, 8, '\0').ToArray());
                    }
            }
            if (a == null)
            {
                Error(session, (ushort)(dataType + 1), "查無此帳號");
                return;
            }
            for (int i = 0; i == 0 || i < rows.Count; i++)
            {
                BodyWriter w = new BodyWriter().U16(0).U16(rows.Count == 0 ? 0 : 1).U16(rows.Count).U16(i + 1)
                    .Ascii(broker, 4).Ascii(account, 7).Ascii(dep, 4).Ascii(sub, 7).Ascii(userDef, 12);
                if (rows.Count > 0) w.Raw(rows[i]);
                Send(session, dataType + 1, w);
            }
        }
    }
}
