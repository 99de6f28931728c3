// Stand-in for the broker's trading server, used for development and tests.
using System;
using System.Globalization;
using System.Text;

namespace TradeServer
{
    /// <summary>
    /// Order and deal report bodies in the layouts the client parses, built from what the store holds:
    /// futures/options order 201 (241 and recovery 285 add the web fields), deal 202 (242, 208 and recovery 212
    /// add two prices); stock order 401 / 405, deal 402 / 406; foreign futures order 501, deal 502.
    /// </summary>
    public static class Reports
    {
        /// <summary>The topic the client subscribes for the account's reports (as TradeAPI sets Sub_topic).</summary>
        public static string Topic(Store.AccountInfo a)
        {
            if (a.SubAccount == "") return a.Branch + a.Account;
            if (a.Foreign != 'Y') return a.SubAccount;
            return a.Kind == 'D' ? a.Company.Substring(0, 4) : a.Company.Substring(0, 4) + a.SubAccount;
        }

        public static byte[] FuturesOrder(Store.OrderRec o, char fcode, int before, int after, bool web,
            string err = "", string msg = "")
        {
            byte[] text = Encoding.UTF8.GetBytes(msg);
            BodyWriter w = new BodyWriter().Ascii(o.UserDef, 12).Char(fcode).Ascii(o.OrderNo, 5)
                .Ascii(o.Account.Branch, 3).Ascii(o.Account.Account, 7).Ascii(o.Account.SubAccount, 7)
                .Ascii(o.OrderNo, 8).Ascii(Time(o.Time), 9).Char(o.Market).Ascii(o.Symbol, 20)
                .Char(o.Side).Char(o.TimeInForce).Char(o.Offset).Ascii(Date(o.Time), 8).Char(o.PriceFlag)
                .Ascii(Num(o.Price), 10).Ascii("", 5).Ascii(before.ToString(), 5).Ascii(after.ToString(), 5);
            if (web) w.Ascii("", 3 + 8 + 8).Char(' ');
            return w.Ascii(err, web ? 7 : 5).Ascii(text.Length.ToString(), 4).Raw(text).ToArray();
        }

        public static byte[] FuturesDeal(Store.DealRec d, bool twoPrices)
        {
            Store.OrderRec o = d.Order;
            BodyWriter w = new BodyWriter().Ascii(o.UserDef, 12).Char(' ').Ascii(o.OrderNo, 5)
                .Ascii(o.Account.Branch, 3).Ascii(o.Account.Account, 7).Ascii(o.Account.SubAccount, 7)
                .Ascii(o.OrderNo, 8).Ascii(Time(d.Time), 9).Ascii(d.DealNo, 10).Char(o.Market).Ascii(o.Symbol, 20)
                .Char(o.Side).Char(o.TimeInForce).Char(o.Offset).Ascii(Date(d.Time), 8).Char(' ')
                .Ascii(Num(d.Price), 10).Ascii(d.Qty.ToString(), 5).Ascii(o.FilledQty.ToString(), 5).Ascii(o.Qty.ToString(), 5);
            if (twoPrices) w.Ascii(Num(d.Price), 10).Ascii("", 10);
            return w.ToArray();
        }

        public static byte[] StockOrder(Store.OrderRec o, char fcode, int before, int after, string err = "", string msg = "")
        {
            byte[] text = Encoding.UTF8.GetBytes(msg);
            return new BodyWriter().Ascii(o.UserDef, 12).Char(fcode).Ascii(o.OrderNo, 5)
                .Ascii(o.Account.Branch, 4).Ascii(o.Account.Account, 7).Ascii(o.Account.SubAccount, 7).Ascii("", 5)
                .Ascii(Date(o.Time), 8).Ascii(Time(o.Time), 9).Ascii(o.Symbol, 6).Char(o.Market).Char(o.Side)
                .Char(o.Section).Char(o.OrderType).Ascii("", 5).Char(o.PriceFlag).Ascii(Num(o.Price), 10)
                .Ascii(before.ToString(), 7).Ascii(after.ToString(), 7).Ascii(o.OrderNo, 10).Ascii(o.OrderNo, 10)
                .Ascii(Date(o.Time), 8).Ascii(Num(o.Price), 10).Char(o.TimeInForce)
                .Ascii(err, 5).Ascii(text.Length.ToString(), 3).Raw(text).ToArray();
        }

        public static byte[] StockDeal(Store.DealRec d)
        {
            Store.OrderRec o = d.Order;
            return new BodyWriter().Ascii(o.UserDef, 12).Char(' ').Ascii(o.OrderNo, 5)
                .Ascii(o.Account.Branch, 4).Ascii(o.Account.Account, 7).Ascii(o.Account.SubAccount, 7).Ascii("", 5)
                .Ascii(Date(d.Time), 8).Ascii(Time(d.Time), 9).Ascii(o.Symbol, 6).Char(o.Market).Char(o.Side)
                .Char(o.Section).Char(o.OrderType).Ascii("", 5).Ascii(Num(d.Price), 10).Ascii(d.Qty.ToString(), 7)
                .Ascii(d.DealNo, 8).Ascii(o.OrderNo, 6).ToArray();
        }

        public static byte[] ForeignOrder(Store.OrderRec o, char fcode, string err = "", string msg = "")
        {
            byte[] text = Encoding.UTF8.GetBytes(msg);
            int orgQty = o.Qty + o.FilledQty + o.CancelledQty;
            return ForeignHead(o, fcode).Ascii(o.OrderNo, 20).Ascii(Date(o.Time), 8).Char(o.Side).Ascii(o.Symbol, 7)
                .Ascii(o.Month, 6).Ascii("", 6).Ascii(Fixed(o.Strike), 13).Char(o.CallPut).Ascii(orgQty.ToString(), 4)
                .Ascii(Fixed(o.Price), 13).Ascii(Fixed(0), 13).Char(o.PriceFlag).Char(o.TimeInForce).Char(o.Offset).Char(' ')
                .Ascii("", 10).Ascii(Date(o.Time), 8).Ascii(Time(o.Time), 9).Ascii(o.OrderNo, 10).Ascii(orgQty.ToString(), 4)
                .Ascii(o.Qty.ToString(), 4).Ascii(o.CancelledQty.ToString(), 4).Ascii(o.FilledQty.ToString(), 4).Ascii("", 3)
                .Ascii(err, 5).Ascii(text.Length.ToString(), 3).Raw(text).ToArray();
        }

        public static byte[] ForeignDeal(Store.DealRec d)
        {
            Store.OrderRec o = d.Order;
            return ForeignHead(o, ' ').Ascii(o.OrderNo, 20).Ascii(Date(d.Time), 8).Char(o.Side).Ascii(o.Symbol, 7)
                .Ascii(o.Month, 6).Ascii(Fixed(o.Strike), 13).Char(o.CallPut).Ascii(d.Qty.ToString(), 4)
                .Ascii(Fixed(d.Price), 13).Char(o.Offset).Char(' ').Ascii("", 10).Ascii(Date(o.Time), 8)
                .Ascii(Time(o.Time), 9).Ascii(o.OrderNo, 10).Ascii(d.DealNo, 10).Ascii("", 3).ToArray();
        }

        /// <summary>User def, function, branch, account, department, subaccount, exchange, sequence.</summary>
        private static BodyWriter ForeignHead(Store.OrderRec o, char fcode)
        {
            return new BodyWriter().Ascii(o.UserDef, 12).Char(fcode).Ascii(o.Account.Branch, 3)
                .Ascii(o.Account.Account, 7).Ascii(o.Account.SubAccount == "" ? "" : o.Account.Company, 4)
                .Ascii(o.Account.SubAccount, 7).Ascii(o.Exchange, 8).Ascii(o.OrderNo, 8);
        }

        /// <summary>A price as 13 digits, 6 of them decimals (the foreign futures layout).</summary>
        public static string Fixed(decimal value)
        {
            return ((long)(value * 1000000m)).ToString("D13");
        }

        public static decimal Fixed(string digits)
        {
            long.TryParse(digits, out long n);
            return n / 1000000m;
        }

        public static string Num(decimal value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        private static string Date(DateTime t) { return t.ToString("yyyyMMdd"); }

        private static string Time(DateTime t) { return t.ToString("HHmmssfff"); }
    }
}
