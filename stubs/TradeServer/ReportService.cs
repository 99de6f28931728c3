// Stand-in for the broker's trading server, used for development and tests.
using System;
using System.Linq;

namespace TradeServer
{
    /// <summary>
    /// Report recovery, answered to the sender: FReport.Sv 283 -> 284 start, 285 and 212 for each futures/options
    /// order and deal of the account, 284 end; FFReport.Sv 503 -> 504, 501 / 502, 504; SReport.Sv 403 -> 404,
    /// 405 / 406, 404. A recovered order report carries the original quantity before and, after, what was not
    /// cancelled. An unknown account gets the start and end notices with nothing between.
    /// </summary>
    public sealed class ReportService
    {
        private readonly Store _store;

        public ReportService(Store store)
        {
            _store = store;
        }

        public void Register(Server server)
        {
            server.Register("FReport.Sv", Futures);
            server.Register("FFReport.Sv", Foreign);
            server.Register("SReport.Sv", Stock);
        }

        private void Futures(Session session, ushort dataType, byte[] body)
        {
            if (dataType != 283) return;
            BodyReader r = new BodyReader(body).Skip(3);
            string branch = r.Ascii(3), account = r.Ascii(7);
            Replay(session, 284, new BodyWriter().Ascii(branch, 3).Ascii(account, 7), Find('F', branch, account),
                new ushort[] { 200, 207, 230 }, 285, o => Reports.FuturesOrder(o, 'I', Original(o), Original(o) - o.CancelledQty, true),
                212, d => Reports.FuturesDeal(d, true));
        }

        private void Foreign(Session session, ushort dataType, byte[] body)
        {
            if (dataType != 503) return;
            BodyReader r = new BodyReader(body).Skip(3);
            string branch = r.Ascii(3), account = r.Ascii(7), department = r.Ascii(4), sub = r.Ascii(7);
            Replay(session, 504, new BodyWriter().Ascii(branch, 3).Ascii(account, 7).Ascii(department, 4).Ascii(sub, 7),
                _store.FindAccount(branch, account, sub), new ushort[] { 500 }, 501, o => Reports.ForeignOrder(o, 'O'),
                502, Reports.ForeignDeal);
        }

        private void Stock(Session session, ushort dataType, byte[] body)
        {
            if (dataType != 403) return;
            BodyReader r = new BodyReader(body).Skip(3);
            string branch = r.Ascii(4), account = r.Ascii(7);
            Replay(session, 404, new BodyWriter().Ascii(branch, 4).Ascii(account, 7), Find('S', branch, account),
                new ushort[] { 400 }, 405, o => Reports.StockOrder(o, 'O', Original(o), Original(o) - o.CancelledQty),
                406, Reports.StockDeal);
        }

        /// <summary>The account recovery names: branch, and its subaccount or (without one) its account.</summary>
        private Store.AccountInfo Find(char type, string branch, string account)
        {
            return _store.Users.SelectMany(u => u.Accounts).FirstOrDefault(a =>
                a.Type == type && a.Branch == branch && (a.SubAccount == "" ? a.Account : a.SubAccount) == account);
        }

        private static int Original(Store.OrderRec o)
        {
            return o.Qty + o.FilledQty + o.CancelledQty;
        }

        /// <summary>Start notice (0), each order of the account with its deals, end notice (1).</summary>
        private void Replay(Session session, ushort noticeType, BodyWriter notice, Store.AccountInfo account, ushort[] requestTypes,
            ushort orderType, Func<Store.OrderRec, byte[]> order, ushort dealType, Func<Store.DealRec, byte[]> deal)
        {
            Store.OrderRec[] orders;
            Store.DealRec[] deals;
            lock (_store)
            {
                orders = _store.Orders.Where(o => o.Account == account && requestTypes.Contains(o.DataType)).ToArray();
                deals = _store.Deals.Where(d => orders.Contains(d.Order)).ToArray();
            }
            string topic = LoginService.UserTopic(session.UserNo);
            byte[] fields = notice.ToArray();
            session.Send(topic, noticeType, new BodyWriter().Char('\0').Raw(fields).ToArray());
            foreach (Store.OrderRec o in orders)
            {
                session.Send(topic, orderType, order(o));
                foreach (Store.DealRec d in deals.Where(d => d.Order == o))
                    session.Send(topic, dealType, deal(d));
            }
            session.Send(topic, noticeType, new BodyWriter().Char('\u0001').Raw(fields).ToArray());
        }
    }
}
