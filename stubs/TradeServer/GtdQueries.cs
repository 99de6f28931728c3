// Stand-in for the broker's trading server, used for development and tests.
using System;
using System.Linq;
using System.Text;

namespace TradeServer
{
    /// <summary>
    /// The queries on the GTD and cloud trigger orders OrderService holds, answered to the sender: Gtd.Sv 603 -> 604
    /// (the account's GTD orders from 601), 605 -> 606 (the GTD order named by its key, order date and commodity
    /// made not workable: nothing of it stays open; an unknown one, or one with nothing open, is refused with a
    /// code and a message), Smart.Sv 531 -> 532 (the account's trigger orders from 529). 604 and 532 list the
    /// orders of a date from 603/531's start to end date (a blank one: no bound) in packets of RowsPerPacket rows;
    /// a row carries the request the order was sent with, its number and whether it is still open (workable).
    /// 603/531's type is not known to the stand-in and not applied.
    /// </summary>
    public static class GtdQueries
    {
        public const int RowsPerPacket = 2;

        /// <summary>529's fields from its function code to its trigger ticks, in the order and widths of a 532 row.</summary>
        private static readonly int[] TriggerFields = { 1, 3, 7, 4, 7, 8, 1, 1, 7, 6, 6, 13, 1, 4, 13, 4, 13, 1, 1, 1, 1, 1, 8, 9, 10, 1, 1, 1, 4 };

        public static void Gtd(Store store, Session session, ushort dataType, byte[] body)
        {
            if (dataType == 603) List(store, session, body, 601, 604, GtdRow);
            else if (dataType == 605) Disable(store, session, body);
        }

        public static void Smart(Store store, Session session, ushort dataType, byte[] body)
        {
            if (dataType == 531) List(store, session, body, 529, 532, TriggerRow);
        }

        /// <summary>603 / 531: user no, branch, account, department, subaccount, type, start and end date, user def.</summary>
        private static void List(Store store, Session session, byte[] body, ushort orderType, ushort replyType,
            Action<BodyWriter, Store.OrderRec> row)
        {
            BodyReader r = new BodyReader(body).Skip(2);
            string branch = r.Ascii(3), account = r.Ascii(7);
            Store.AccountInfo a = store.FindAccount(branch, account, r.Skip(4).Ascii(7));
            string from = r.Skip(1).Ascii(8), to = r.Ascii(8), userDef = r.Ascii(12);
            Store.OrderRec[] orders;
            lock (store)
            {
                orders = store.Orders.Where(o => o.Account == a && o.DataType == orderType
                    && (from == "" || string.CompareOrdinal(OrderDate(o), from) >= 0)
                    && (to == "" || string.CompareOrdinal(OrderDate(o), to) <= 0)).ToArray();
            }
            int packets = (orders.Length + RowsPerPacket - 1) / RowsPerPacket;
            for (int n = 0; n < Math.Max(1, packets); n++)
            {
                Store.OrderRec[] rows = orders.Skip(n * RowsPerPacket).Take(RowsPerPacket).ToArray();
                BodyWriter w = new BodyWriter().U16(0).U16(rows.Length).U16(packets).U16(n + 1).Ascii(userDef, 12);
                lock (store)
                {
                    foreach (Store.OrderRec o in rows) row(w, o);
                }
                session.Send(LoginService.UserTopic(session.UserNo), replyType, w.ToArray());
            }
        }

        /// <summary>A 604 row: what the 601 carried (no FCM, operator, sales or customer data here), number, key, workable.</summary>
        private static void GtdRow(BodyWriter w, Store.OrderRec o)
        {
            byte[] q = o.Request;
            w.Ascii(o.Account.Branch, 3).Ascii(o.Account.Account, 7).Ascii(Text(q, 68, 4), 4).Ascii(o.Account.SubAccount, 7)
             .Ascii(o.Exchange, 8).Ascii("", 4).Char((char)q[87]).Ascii("", 5 + 20 + 3 + 8 + 20).Ascii(OrderDate(o), 8)
             .Char(o.Side).Ascii(o.Symbol, 7).Ascii(o.Month, 6).Ascii(Reports.Fixed(o.Strike), 13).Char(o.CallPut)
             .Ascii((o.Qty + o.FilledQty + o.CancelledQty).ToString(), 4).Ascii(Reports.Fixed(o.Price), 13)
             .Ascii(Text(q, 133, 13), 13).Char(o.PriceFlag).Char(o.TimeInForce).Char(o.Offset).Char((char)q[149])
             .Ascii("", 5).Ascii(OrderDate(o), 8).Ascii(Text(q, 158, 9), 9).Ascii("", 15).Ascii(o.OrderNo, 10).Ascii("", 6)
             .Ascii(o.UserDef, 12).Ascii(Text(q, 177, 8), 8).Ascii(Text(q, 185, 8), 8).Ascii(o.FilledQty.ToString(), 4)
             .Char(o.Qty > 0 ? 'Y' : 'N').Ascii(o.OrderNo, 19).Ascii("", 5).Ascii("0", 3);
        }

        /// <summary>A 532 row: the 529's fields ('\0' padded, as 532 trims them), workable, no error.</summary>
        private static void TriggerRow(BodyWriter w, Store.OrderRec o)
        {
            BodyReader q = new BodyReader(o.Request) { Position = 57 };
            foreach (int width in TriggerFields)
            {
                if (width == 1) w.Char(q.Char());
                else w.Ascii(q.Ascii(width), width, '\0');
            }
            w.Char(o.Qty > 0 ? 'Y' : 'N').Ascii("", 5, '\0').Ascii("0", 3, '\0');
        }

        /// <summary>605: user no, branch, account, department, subaccount, key, order date, workable, commodity, user def.</summary>
        private static void Disable(Store store, Session session, byte[] body)
        {
            BodyReader r = new BodyReader(body).Skip(2);
            string branch = r.Ascii(3), account = r.Ascii(7);
            Store.AccountInfo a = store.FindAccount(branch, account, r.Skip(4).Ascii(7));
            string key = r.Ascii(19), date = r.Ascii(8);
            char workable = r.Char();
            string commodity = r.Ascii(7), userDef = r.Ascii(12), refusal = null;
            lock (store)
            {
                Store.OrderRec o = store.Orders.FirstOrDefault(x => x.Account == a && x.DataType == 601
                    && x.OrderNo == key && OrderDate(x) == date && x.Symbol == commodity);
                if (o == null) refusal = OrderService.NoOrder;
                else if (o.Qty == 0) refusal = OrderService.NothingOpen;
                else if (workable == 'N')
                {
                    o.CancelledQty += o.Qty;
                    o.Qty = 0;
                }
            }
            byte[] text = Encoding.UTF8.GetBytes(refusal ?? "");
            session.Send(LoginService.UserTopic(session.UserNo), 606, new BodyWriter()
                .U16(refusal == null ? 0 : refusal == OrderService.NoOrder ? 10002 : 10003).Ascii(userDef, 12)
                .Ascii(text.Length.ToString(), 2).Raw(text).ToArray());
        }

        /// <summary>The order date the 601 or 529 carried.</summary>
        private static string OrderDate(Store.OrderRec o)
        {
            return Text(o.Request, o.DataType == 601 ? 150 : 161, 8);
        }

        private static string Text(byte[] request, int position, int width)
        {
            return new BodyReader(request) { Position = position }.Ascii(width);
        }
    }
}
