// Stand-in for the broker's trading server, used for development and tests.
using System;
using System.Linq;

namespace TradeServer
{
    /// <summary>
    /// FOrder.Sv (200, 207 speedy, 230 with web id: futures/options), SOrder.Sv (400 stocks), FFOrder.Sv (500
    /// foreign futures), Gtd.Sv (601 GTD order -> 602), Smart.Sv (529 cloud trigger -> 530). No exchange: a new
    /// order gets a number, an order report on its account's topic, and is filled at its own price (a deal report)
    /// when it has one; a change of quantity ('M'), of price ('R', 'P') or a cancel ('C') changes the account's
    /// open order of that number and is reported the same way. A request for another user's or an unknown account,
    /// an unknown order or one with nothing open is refused to the sender with a code and a message.
    /// </summary>
    public sealed class OrderService
    {
        public const string NoAccount = "查無此帳號", NoOrder = "查無此委託", NothingOpen = "委託已無剩餘數量";

        private readonly Store _store;
        private Server _server;

        public OrderService(Store store)
        {
            _store = store;
        }

        public void Register(Server server)
        {
            _server = server;
            server.Register("FOrder.Sv", Futures);
            server.Register("SOrder.Sv", Stock);
            server.Register("FFOrder.Sv", Foreign);
            server.Register("Gtd.Sv", Gtd);
            server.Register("Smart.Sv", Smart);
        }

        private void Futures(Session session, ushort dataType, byte[] body)
        {
            if (dataType != 200 && dataType != 207 && dataType != 230) return;
            BodyReader r = new BodyReader(body);
            string id = Header(r);
            char fcode = r.Skip(3).Char();
            string orderNo = r.Ascii(5), branch = r.Ascii(3), account = r.Ascii(7), sub = r.Skip(1).Ascii(7);
            Store.OrderRec req = NewRec(dataType, id, branch, account, sub, "");
            req.Market = r.Char();
            req.Symbol = r.Ascii(20);
            req.Side = r.Skip(8).Char();
            req.Qty = Int(r.Ascii(5));
            req.PriceFlag = r.Char();
            req.Price = Dec(r.Ascii(10));
            req.TimeInForce = r.Char();
            req.Offset = r.Char();
            req.UserDef = r.Skip(dataType == 230 ? 5 : 0).Ascii(12);

            bool web = dataType == 230;
            ushort orderType = (ushort)(web ? 241 : 201), dealType = (ushort)(web ? 242 : dataType == 207 ? 208 : 202);
            string refusal = Apply(req, fcode, orderNo, "D5", out Store.OrderRec order, out int before);
            if (refusal != null)
            {
                session.Send(LoginService.UserTopic(session.UserNo), orderType,
                    Reports.FuturesOrder(req, fcode, 0, 0, web, Code(refusal), refusal));
                return;
            }
            string topic = Reports.Topic(order.Account);
            _server.Publish(topic, orderType, Reports.FuturesOrder(order, fcode, before, order.Qty, web));
            Store.DealRec deal = Fill(order, fcode);
            if (deal != null) _server.Publish(topic, dealType, Reports.FuturesDeal(deal, dealType != 202));
        }

        private void Stock(Session session, ushort dataType, byte[] body)
        {
            if (dataType != 400) return;
            BodyReader r = new BodyReader(body);
            string id = Header(r);
            char fcode = r.Char();
            string branch = r.Ascii(4), account = r.Ascii(7), sub = r.Ascii(7);
            Store.OrderRec req = NewRec(dataType, id, branch, account, sub, "");
            req.Market = r.Char();
            string orderNo = r.Ascii(5);
            req.Section = r.Char();
            req.OrderType = r.Char();
            req.Symbol = r.Ascii(6);
            req.Side = r.Char();
            req.Price = Dec(r.Ascii(10));
            req.PriceFlag = r.Char();
            req.Qty = Int(r.Ascii(8));
            req.UserDef = r.Skip(5).Ascii(12);
            req.TimeInForce = r.Skip(20 + 8).Char();

            string refusal = Apply(req, fcode, orderNo, "D5", out Store.OrderRec order, out int before);
            if (refusal != null)
            {
                session.Send(LoginService.UserTopic(session.UserNo), 401, Reports.StockOrder(req, fcode, 0, 0, Code(refusal), refusal));
                return;
            }
            string topic = Reports.Topic(order.Account);
            _server.Publish(topic, 401, Reports.StockOrder(order, fcode, before, order.Qty));
            Store.DealRec deal = Fill(order, fcode);
            if (deal != null) _server.Publish(topic, 402, Reports.StockDeal(deal));
        }

        private void Foreign(Session session, ushort dataType, byte[] body)
        {
            if (dataType != 500) return;
            Store.OrderRec req = ReadForeign(body, dataType, out char fcode, out string orderNo);
            string refusal = Apply(req, fcode, orderNo, "D10", out Store.OrderRec order, out int before);
            if (refusal != null)
            {
                session.Send(LoginService.UserTopic(session.UserNo), 501, Reports.ForeignOrder(req, fcode, Code(refusal), refusal));
                return;
            }
            string topic = Reports.Topic(order.Account);
            _server.Publish(topic, 501, Reports.ForeignOrder(order, fcode));
            Store.DealRec deal = Fill(order, fcode);
            if (deal != null) _server.Publish(topic, 502, Reports.ForeignDeal(deal));
        }

        /// <summary>601: a GTD order, held open until its dates come; 602 tells the sender it is taken.</summary>
        private void Gtd(Session session, ushort dataType, byte[] body)
        {
            if (dataType == 601) Acknowledge(session, 602, ReadForeign(body, dataType, out _, out _));
        }

        /// <summary>529: a cloud trigger order, held open until it triggers; 530 tells the sender it is taken.</summary>
        private void Smart(Session session, ushort dataType, byte[] body)
        {
            if (dataType == 529) Acknowledge(session, 530, ReadForeign(body, dataType, out _, out _));
        }

        /// <summary>Reads a foreign futures order (500), GTD order (601) or cloud trigger order (529).</summary>
        private Store.OrderRec ReadForeign(byte[] body, ushort dataType, out char fcode, out string orderNo)
        {
            BodyReader r = new BodyReader(body);
            string id = Header(r);
            fcode = r.Char();
            string branch = r.Ascii(3), account = r.Ascii(7), department = r.Ascii(4), sub = r.Ascii(7);
            Store.OrderRec req = NewRec(dataType, id, branch, account, sub, department);
            req.Exchange = r.Ascii(8);
            req.Side = r.Skip(dataType == 500 ? 8 : dataType == 601 ? 1 : 0).Char();
            req.Symbol = r.Skip(dataType == 529 ? 1 : 0).Ascii(7);
            req.Month = r.Ascii(6);
            req.Strike = Reports.Fixed(r.Skip(dataType == 601 ? 0 : 6).Ascii(13));
            req.CallPut = r.Char();
            req.Qty = Int(r.Ascii(4));
            req.Price = Reports.Fixed(r.Ascii(13));
            req.PriceFlag = r.Skip(dataType == 529 ? 4 + 13 : 13).Char();
            req.TimeInForce = r.Skip(dataType == 529 ? 1 : 0).Char();
            req.Offset = r.Char();
            orderNo = r.Skip(1 + 8 + 9).Ascii(10);
            req.UserDef = r.Skip(dataType == 500 ? 8 : dataType == 601 ? 8 + 8 : 1 + 1 + 1 + 4 + 8).Ascii(12);
            return req;
        }

        /// <summary>Holds a GTD or trigger order (not filled) and answers code, user def, branch, account, error.</summary>
        private void Acknowledge(Session session, ushort replyType, Store.OrderRec req)
        {
            string refusal = Apply(req, ' ', "", "D10", out _, out _);
            byte[] text = System.Text.Encoding.UTF8.GetBytes(refusal ?? "");
            session.Send(LoginService.UserTopic(session.UserNo), replyType, new BodyWriter()
                .U16(refusal == null ? 0 : 1).Ascii(req.UserDef, 12).Ascii(req.Account.Branch, 3).Ascii(req.Account.Account, 7)
                .Ascii(refusal == null ? "" : Code(refusal), 5).Ascii(text.Length.ToString(), 3).Raw(text).ToArray());
        }

        /// <summary>
        /// A request as an order of the sender's account; for another user's or an unknown account, an account
        /// without owner built from the request (only to answer the refusal).
        /// </summary>
        private Store.OrderRec NewRec(ushort dataType, string id, string branch, string account, string sub, string department)
        {
            Store.AccountInfo a = _store.FindAccount(branch, account, sub);
            if (a == null || a.Owner.Id != id)
                a = new Store.AccountInfo { Branch = branch, Account = account, SubAccount = sub, Company = department };
            return new Store.OrderRec { DataType = dataType, Account = a, Time = DateTime.Now };
        }

        /// <summary>
        /// A new order is numbered and held; a change or cancel applies to the account's order of that number.
        /// Gives the order held and its open quantity before, or the refusal's message.
        /// </summary>
        private string Apply(Store.OrderRec req, char fcode, string orderNo, string numberFormat,
            out Store.OrderRec order, out int before)
        {
            order = null;
            before = 0;
            req.OrderNo = orderNo;
            if (req.Account.Owner == null) return NoAccount;
            lock (_store)
            {
                if (!IsChange(fcode))
                {
                    req.OrderNo = _store.NextNo().ToString(numberFormat);
                    _store.Orders.Add(order = req);
                    return null;
                }
                order = _store.Orders.FirstOrDefault(o => o.Account == req.Account && o.OrderNo == orderNo);
                if (order == null) return NoOrder;
                if (order.Qty == 0) return NothingOpen;
                before = order.Qty;
                int cut = fcode == 'C' ? order.Qty : fcode == 'M' ? Math.Min(req.Qty, order.Qty) : 0;
                order.Qty -= cut;
                order.CancelledQty += cut;
                if (cut == 0) order.Price = req.Price;
                return null;
            }
        }

        /// <summary>Fills a new order with a price at that price; none for a change or a price-less order.</summary>
        private Store.DealRec Fill(Store.OrderRec order, char fcode)
        {
            if (IsChange(fcode) || order.Price <= 0) return null;
            lock (_store)
            {
                Store.DealRec deal = new Store.DealRec
                {
                    Order = order, DealNo = _store.NextNo().ToString("D8"), Price = order.Price, Qty = order.Qty, Time = DateTime.Now
                };
                order.FilledQty += order.Qty;
                order.Qty = 0;
                _store.Deals.Add(deal);
                return deal;
            }
        }

        private static bool IsChange(char fcode)
        {
            return fcode == 'C' || fcode == 'M' || fcode == 'R' || fcode == 'P';
        }

        /// <summary>The error code sent with a refusal.</summary>
        private static string Code(string refusal)
        {
            return refusal == NoAccount ? "10001" : refusal == NoOrder ? "10002" : "10003";
        }

        /// <summary>Skips user no, IP and source, reads the login id, skips cert, dataType and plaintext length.</summary>
        private static string Header(BodyReader r)
        {
            string id = r.Skip(2 + 4 + 3).Ascii(12);
            r.Skip(32 + 2 + 2);
            return id;
        }

        private static int Int(string s)
        {
            int.TryParse(s, out int n);
            return n;
        }

        private static decimal Dec(string s)
        {
            decimal.TryParse(s, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out decimal d);
            return d;
        }
    }
}
