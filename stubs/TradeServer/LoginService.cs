// Stand-in for the broker's trading server, used for development and tests.
using System;
using System.Collections.Generic;

namespace TradeServer
{
    /// <summary>
    /// Login.Sv: 104 (login) -> 125 with the user's accounts, or a non-zero code and a message;
    /// a second login of the same id from another connection sends 113 to the older one;
    /// 120 (two-factor record) -> 121; 106 (option white list) -> 107 from the product list.
    /// </summary>
    public sealed class LoginService
    {
        private readonly Store _store;
        private readonly Dictionary<string, Session> _loggedIn = new Dictionary<string, Session>();

        public LoginService(Store store)
        {
            _store = store;
        }

        public static string UserTopic(ushort userNo)
        {
            return "UN" + userNo.ToString("00000");
        }

        public void Register(Server server)
        {
            server.Register("Login.Sv", Handle);
        }

        private void Handle(Session session, ushort dataType, byte[] body)
        {
            if (dataType == 104) Login(session, body);
            else if (dataType == 120) TwoFactorRecord(session, body);
            else if (dataType == 106) session.Send(UserTopic(session.UserNo), 107, _store.Products.WhiteList(body));
        }

        private void Login(Session session, byte[] body)
        {
            BodyReader r = new BodyReader(body);
            r.Skip(2 + 15);
            string id = r.Ascii(12);
            string pwd = r.Ascii(32);

            Store.User user = _store.FindUser(id);
            if (user == null || user.Password != pwd)
            {
                byte[] err = new BodyWriter().U16(1001).Utf8(user == null ? "查無此帳號" : "密碼錯誤", 30, '\0').ToArray();
                session.Send(UserTopic(session.UserNo), 125, err);
                return;
            }

            Session older;
            lock (_loggedIn)
            {
                _loggedIn.TryGetValue(id, out older);
                _loggedIn[id] = session;
            }
            if (older != null && older != session && !older.IsClosed)
            {
                byte[] text = System.Text.Encoding.UTF8.GetBytes("帳號於他處登入");
                older.Send(UserTopic(older.UserNo), 113,
                    new BodyWriter().Ascii("T1113", 5).U16(text.Length).Raw(text).ToArray());
            }

            BodyWriter w = new BodyWriter()
                .U16(0).Ascii(user.Id, 12, '\0').Utf8(user.Name, 21, '\0').U16(255)
                .Char('A').Char('1').Char('Y').Char('Y').Char('Y')
                .Ascii(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"), 20, '\0')
                .Raw(new byte[30]).U16(user.Accounts.Count);
            foreach (Store.AccountInfo a in user.Accounts)
            {
                w.Char(a.Type).Ascii(a.Branch, 4, '\0').Ascii(a.Company, 5, '\0')
                 .Ascii(a.Account, 7, '\0').Ascii(a.SubAccount, 7, '\0').Ascii("", 5, '\0')
                 .Char(a.Foreign).Char('1').Char('1').Char('N').Char('Y').Char('N').Char('N')
                 .Char(a.VIP).Char(a.Kind).Char('N').Char('N').Char('Y')
                 .Ascii(user.Birthday, 8, '\0').Raw(new byte[50]);
            }
            session.Send(UserTopic(session.UserNo), 125, w.ToArray());
        }

        private static void TwoFactorRecord(Session session, byte[] body)
        {
            BodyReader r = new BodyReader(body);
            ushort userNo = r.U16();
            string id = r.Ascii(30);
            string sendTime = r.Ascii(14);
            char loginType = r.Char();
            string channel = r.Ascii(3);
            int version = r.I32();
            byte[] ip = r.Bytes(4);
            string subAccount = r.Ascii(7);
            int apVersion = r.I32();
            string subDept = r.Ascii(4);
            string factorData = r.Ascii(128);
            string loginDT = r.Ascii(20);
            string resultCode = r.Ascii(5);

            string content = "RECORDED " + resultCode + " " + loginDT;
            byte[] reply = new BodyWriter()
                .U16(0).U16(userNo).Ascii(id, 30, '\0').Ascii(sendTime, 14, '\0').Char(loginType)
                .Ascii(channel, 3, '\0').I32(version).Raw(ip).Ascii(subAccount, 7, '\0')
                .I32(apVersion).Ascii(subDept, 4, '\0').Ascii(factorData, 30, '\0')
                .U16(content.Length).Ascii(content, content.Length).ToArray();
            session.Send(UserTopic(session.UserNo), 121, reply);
        }
    }
}
