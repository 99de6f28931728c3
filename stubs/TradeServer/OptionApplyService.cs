// Stand-in for the broker's trading server, used for development and tests.
using System.Linq;

namespace TradeServer
{
    /// <summary>
    /// FModify.Sv: signed applications on option positions. 220 (combine all / split), 221 (combine),
    /// 223 (cover) are answered with the 222 push, 226 (net off) with 227: accepted when the account
    /// holds the positions named, refused with a message otherwise.
    /// </summary>
    public sealed class OptionApplyService
    {
        private readonly Store _store;
        private readonly FuturesQueryService _accounts;

        public OptionApplyService(Store store)
        {
            _store = store;
            _accounts = new FuturesQueryService(store);
        }

        public void Register(Server server)
        {
            server.Register("FModify.Sv", Handle);
        }

        // user_no, ip(4), source(3), id(12), cert(50), dt, plaintext length, user_def(12), branch(7), account(7), application
        private void Handle(Session session, ushort dataType, byte[] body)
        {
            BodyReader r = new BodyReader(body);
            // The user number, address, source, id, 50-byte cert, time and plaintext length are
            // skipped unread, so no signature is checked here, unlike the broker's server, which
            // checks signed applications.
            r.Skip(2 + 4 + 3 + 12 + 50 + 2 + 2);
            string userDef = r.Ascii(12);
            string branch = r.Ascii(7);
            string account = r.Ascii(7);
            Store.AccountInfo a = _accounts.Find(branch, account, "");
            string error = a == null ? "查無帳號:" + account : null;
            string done = null;
            FuturesBook book = a == null ? null : new FuturesBook(_store, a);

            if (book != null && dataType == 220)
            {
                char applyType = r.Char();
                r.Ascii(10);
                string orderNo = r.Ascii(8);
                r.Skip(13);
                string orderNo2 = r.Ascii(8);
                r.Skip(13);
                string qty = r.Ascii(4);
                if (applyType == '0')
                    done = "全部組合 " + book.Open.Where(l => l.Contract.IsOption).Sum(l => l.Qty) + "口";
                else if (!Holds(book, orderNo) || (orderNo2 != "" && !Holds(book, orderNo2)))
                    error = "查無部位:" + orderNo + " " + orderNo2;
                else
                    done = "拆解 " + orderNo + " " + orderNo2 + " " + int.Parse(qty) + "口";
            }
            else if (book != null && (dataType == 221 || dataType == 226))
            {
                string leg1 = Leg(r);
                string leg2 = Leg(r);
                if (dataType == 221) r.Char();
                int qty = int.Parse(r.Ascii(dataType == 221 ? 6 : 5));
                if (!Holds(book, leg1, qty) || (leg2 != "" && !Holds(book, leg2, qty)))
                    error = "部位不足:" + leg1 + " " + leg2;
                else
                    done = (dataType == 221 ? "組合 " : "互抵 ") + leg1 + " " + leg2 + " " + qty + "口";
            }
            else if (book != null && dataType == 223)
            {
                r.Ascii(10);
                string orderNo = r.Ascii(8);
                r.Skip(13 + 10 + 8 + 13 + 1 + 7 + 6 + 9 + 1);
                string qty = r.Ascii(3);
                if (!Holds(book, orderNo))
                    error = "查無部位:" + orderNo;
                else
                    done = "平倉 " + orderNo + " " + int.Parse(qty) + "口";
            }
            else if (book != null)
                return;

            // Only a reply is built here: positions are read to check the request, but none is
            // combined, split, netted off or covered, unlike the broker's server, which acts on
            // accepted applications.
            byte[] reply = new BodyWriter().Ascii(a == null ? branch : a.Branch, 3).Ascii(account, 7)
                .Raw(new[] { dataType == 226 ? (byte)(error == null ? 0 : 1) : (byte)(error == null ? '0' : '1') })
                .Utf8(error ?? done + " 已受理", 100).Ascii(userDef, 12).ToArray();
            session.Send(LoginService.UserTopic(session.UserNo), (ushort)(dataType == 226 ? 227 : 222), reply);
        }

        /// <summary>One leg of 221/226: commodity(10), year-month(6), call/put, strike(13), side, as "TXO 202506 C 18000 B".</summary>
        private static string Leg(BodyReader r)
        {
            string comId = r.Ascii(10);
            string ym = r.Ascii(6);
            char cp = r.Char();
            string strike = r.Ascii(13).TrimStart('0');
            char side = r.Char();
            return comId == "" ? "" : comId + " " + ym + " " + cp + " " + strike + " " + side;
        }

        private static bool Holds(FuturesBook book, string orderNo)
        {
            return book.Open.Any(l => l.Order.OrderNo == orderNo);
        }

        private static bool Holds(FuturesBook book, string leg, int qty)
        {
            return book.Open.Where(l => leg == l.Contract.ComId + " " + l.Contract.ComYM + " " + l.Contract.CP + " "
                + l.Contract.Strike.ToString("0.######", System.Globalization.CultureInfo.InvariantCulture) + " " + l.Order.Side)
                .Sum(l => l.Qty) >= qty;
        }
    }
}
