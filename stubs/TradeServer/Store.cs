// Stand-in for the broker's trading server, used for development and tests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TradeServer
{
    /// <summary>
    /// What the stand-in holds: users and their accounts (read from data/users.txt),
    /// and the orders and deals sent this session. Lock on the store while touching the lists.
    /// </summary>
    public sealed class Store
    {
        public sealed class User
        {
            public string Id, Password, Name, Birthday;
            public List<AccountInfo> Accounts = new List<AccountInfo>();
        }

        public sealed class AccountInfo
        {
            public char Type;               // 'F' futures/options, 'S' stock
            public string Branch, Company, Account, SubAccount;
            public char Foreign;            // 'Y' foreign futures
            public char Kind;               // 'M' main, 'D' department, 'S' sub account
            public char VIP;                // 'Y' VIP (WLT) account
            public User Owner;

            /// <summary>The key the client uses: branch + account + subaccount.</summary>
            public string Key { get { return Branch + Account + SubAccount; } }
        }

        /// <summary>An order as sent, with what became of it.</summary>
        public sealed class OrderRec
        {
            public AccountInfo Account;
            public ushort DataType;         // request: 200, 230, 400, 500 ...
            public string OrderNo;          // given by the stand-in
            public string Symbol;
            public char Side;               // 'B' / 'S'
            public decimal Price;
            public int Qty;                 // still open
            public int FilledQty;
            public int CancelledQty;
            public char PriceFlag, TimeInForce, Offset, OrderType;
            public char Market, Section;    // futures/options omkt ('F', 'O') or stock market ('T', 'C'); stock segment
            public string Exchange = "", Month = ""; public decimal Strike; public char CallPut;  // foreign futures (Symbol = commodity)
            public string UserDef = "";
            public DateTime Time;
        }

        public sealed class DealRec
        {
            public OrderRec Order;
            public string DealNo;
            public decimal Price;
            public int Qty;
            public DateTime Time;
        }

        public readonly List<User> Users = new List<User>();
        public readonly List<OrderRec> Orders = new List<OrderRec>();
        public readonly List<DealRec> Deals = new List<DealRec>();
        private int _lastNo;

        /// <summary>Reads users and accounts from a file in the format of data/users.txt.</summary>
        public static Store Load(string usersFile)
        {
            Store store = new Store();
            User user = null;
            foreach (string raw in File.ReadAllLines(usersFile))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                string[] f = line.Split('|');
                if (f[0] == "U")
                {
                    user = new User { Id = f[1], Password = f[2], Name = f[3], Birthday = f[4] };
                    store.Users.Add(user);
                }
                else if (f[0] == "A" && user != null)
                {
                    user.Accounts.Add(new AccountInfo
                    {
                        Type = f[1][0], Branch = f[2], Company = f[3], Account = f[4], SubAccount = f[5],
                        Foreign = Flag(f[6]), Kind = Flag(f[7]), VIP = Flag(f[8]), Owner = user
                    });
                }
            }
            return store;
        }

        /// <summary>data/users.txt beside the program.</summary>
        public static string DefaultUsersFile
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "users.txt"); }
        }

        public User FindUser(string id)
        {
            return Users.FirstOrDefault(u => u.Id == id);
        }

        public AccountInfo FindAccount(string branch, string account, string subAccount)
        {
            string key = (branch ?? "").Trim() + (account ?? "").Trim() + (subAccount ?? "").Trim();
            return Users.SelectMany(u => u.Accounts).FirstOrDefault(a => a.Key == key);
        }

        /// <summary>A new number for an order or a deal, unique this session.</summary>
        public int NextNo()
        {
            lock (this) return ++_lastNo;
        }

        private static char Flag(string s)
        {
            return string.IsNullOrEmpty(s) ? ' ' : s[0];
        }
    }
}
