// Stand-in for the broker's trading server, used for development and tests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace TradeServer
{
    /// <summary>The reference lists and notices of data/reference.txt (format in the file's head).</summary>
    public sealed class Reference
    {
        public readonly List<string[]> FullDelivery = new List<string[]>();   // symbol, name
        public readonly List<string[]> Warnings = new List<string[]>();       // symbol, name, single, multiple
        public readonly List<string[]> Notices = new List<string[]>();        // type, kind, post time, text
        public readonly List<string[]> HostNotices = new List<string[]>();    // type, text
        public DateTime Modified;

        public static Reference Load(string file)
        {
            Reference r = new Reference { Modified = File.GetLastWriteTime(file) };
            foreach (string raw in File.ReadAllLines(file))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                string[] f = line.Split('|');
                string[] rest = f.Skip(1).ToArray();
                if (f[0] == "D") r.FullDelivery.Add(rest);
                else if (f[0] == "W") r.Warnings.Add(rest);
                else if (f[0] == "N") r.Notices.Add(rest);
                else if (f[0] == "H") r.HostNotices.Add(rest);
            }
            return r;
        }

        /// <summary>data/reference.txt beside the program.</summary>
        public static string DefaultFile
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "reference.txt"); }
        }
    }

    /// <summary>Small helpers shared by the query services.</summary>
    public static class Lookup
    {
        /// <summary>
        /// The account of a request: the broker id ends with the account's branch (a 3-char prefix may
        /// come before it), the account number matches, and so does the subaccount unless it is null or "All".
        /// </summary>
        public static Store.AccountInfo Find(Store store, string brokerId, string account, string subAccount)
        {
            brokerId = (brokerId ?? "").Trim();
            account = (account ?? "").Trim();
            subAccount = subAccount == null ? null : subAccount.Trim();
            bool anySub = subAccount == null || subAccount == "All";
            return store.Users.SelectMany(u => u.Accounts).FirstOrDefault(a =>
                a.Branch.Length > 0 && brokerId.EndsWith(a.Branch) && a.Account == account
                && (anySub || a.SubAccount == subAccount));
        }

        /// <summary>A number as plain text: no grouping, up to 4 decimals.</summary>
        public static string N(decimal d)
        {
            return d.ToString("0.####", CultureInfo.InvariantCulture);
        }

        /// <summary>An amount with 2 implied decimals (123.45 -> "12345").</summary>
        public static string Implied2(decimal d)
        {
            return Math.Round(d * 100).ToString("0", CultureInfo.InvariantCulture);
        }

        /// <summary>Reply with a non-zero code and the message right after it.</summary>
        public static void Error(Session session, ushort dataType, string message)
        {
            session.Send(LoginService.UserTopic(session.UserNo), dataType,
                new BodyWriter().U16(1).Utf8(message, 30, '\0').ToArray());
        }
    }
}
