// Stand-in for the broker's trading server, used for development and tests.
using System;
using System.Linq;
using System.Text;

namespace TradeServer
{
    /// <summary>
    /// Notice.Sv: 102 (notice query) -> 103 with the notices of data/reference.txt posted in the dates asked.
    /// NoticeT: a client that subscribes there gets a 9000 market status per market from the clock
    /// (stock 'S' 09:00-13:30, futures 'F' day 08:45-13:45 / night 15:00-05:00) and a 114 per host notice.
    /// </summary>
    public sealed class NoticeService
    {
        private readonly Reference _ref;

        public NoticeService(Reference reference)
        {
            _ref = reference;
        }

        public void Register(Server server)
        {
            server.Register("Notice.Sv", Query);
            server.Subscribed += (session, topic) =>
            {
                if (topic != "NoticeT") return;
                foreach (byte[] status in MarketStatus(DateTime.Now)) session.Send(topic, 9000, status);
                foreach (string[] h in _ref.HostNotices)
                {
                    byte[] text = Encoding.UTF8.GetBytes(h[1]);
                    session.Send(topic, 114, new BodyWriter().Char(h[0][0]).U16(text.Length).Raw(text).ToArray());
                }
            };
        }

        /// <summary>Market 'S' and 'F': session 0 day / 1 night, group 0, status 'O' open / 'C' closed.</summary>
        public static byte[][] MarketStatus(DateTime now)
        {
            TimeSpan t = now.TimeOfDay;
            bool stock = t >= new TimeSpan(9, 0, 0) && t < new TimeSpan(13, 30, 0);
            bool day = t >= new TimeSpan(8, 45, 0) && t < new TimeSpan(13, 45, 0);
            bool night = t >= new TimeSpan(15, 0, 0) || t < new TimeSpan(5, 0, 0);
            return new[]
            {
                new BodyWriter().Char('S').U16(0).U16(0).Char(stock ? 'O' : 'C').ToArray(),
                new BodyWriter().Char('F').U16(night ? 1 : 0).U16(0).Char(day || night ? 'O' : 'C').ToArray()
            };
        }

        private void Query(Session session, ushort dataType, byte[] body)
        {
            if (dataType != 102) return;
            BodyReader r = new BodyReader(body);
            r.U16();
            r.Char();
            char type = r.Char(), kind = r.Char();
            string from = r.Ascii(8), to = r.Ascii(8);
            var rows = _ref.Notices.Where(n => (type == ' ' || n[0][0] == type) && (kind == ' ' || n[1][0] == kind)
                && string.CompareOrdinal(n[2].Substring(0, 8), from) >= 0 && string.CompareOrdinal(n[2].Substring(0, 8), to) <= 0).ToList();
            BodyWriter w = new BodyWriter().U16(0).U16(rows.Count);
            foreach (string[] n in rows)
            {
                byte[] text = Encoding.UTF8.GetBytes(n[3]);
                w.Char(n[0][0]).Char(n[1][0]).Ascii(n[2], 14, '\0').U16(text.Length).Raw(text);
            }
            session.Send(LoginService.UserTopic(session.UserNo), 103, w.ToArray());
        }
    }
}
