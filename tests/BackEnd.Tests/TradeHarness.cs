using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Threading;
using PriraLia;
using TradeServer;
using VelneNo;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>The stand-in server with all its services in-process, and a TradeAPI whose events are queued.</summary>
    internal sealed class TradeHarness : IDisposable
    {
        public const string UserId = "A123456789";
        public const string Password = "1234";

        private readonly BlockingCollection<(MESSAGE_TYPE Type, string Msg)> _statuses =
            new BlockingCollection<(MESSAGE_TYPE, string)>();
        private readonly BlockingCollection<MomBase> _data = new BlockingCollection<MomBase>();
        private readonly BlockingCollection<(string Account, RECOVER_STATUS Status)> _recover =
            new BlockingCollection<(string, RECOVER_STATUS)>();

        public TradeHarness()
        {
            Store = Store.Load(Store.DefaultUsersFile);
            Server = new Server(0, 0);
            Services.RegisterAll(Server, Store);
            Server.Start();
            Api = NewApi();
        }

        public Store Store { get; }

        public Server Server { get; }

        public TradeAPI Api { get; }

        /// <summary>The product-file web service (started on first use); its base URL is Products.BaseUrl.</summary>
        public ProductWebService Products
        {
            get
            {
                // Started only on first access, so Dispose has nothing to stop when no test
                // touched it.
                if (_products == null) { _products = new ProductWebService(Store.Products); _products.Start(0); }
                return _products;
            }
        }

        private ProductWebService _products;

        /// <summary>A TradeAPI with logging off whose events go to this harness.</summary>
        public TradeAPI NewApi()
        {
            var api = new TradeAPI { LogFile = "" };
            api.OnTradeAPIStatus += (sender, type, msg) => _statuses.Add((type, msg));
            api.OnTradeAPIRcvData += (sender, data) => _data.Add(data);
            // The key is broker and account joined with no separator.
            api.OnTradeAPIRecoverStatus += (sender, broker, account, status) => _recover.Add((broker + account, status));
            return api;
        }

        public void Connect(TradeAPI api = null)
        {
            // Every API from NewApi shares these queues, so a CONNECT_SUCCESS from any of them
            // ends this wait.
            Assert.Equal(0, (api ?? Api).Connect("127.0.0.1", Server.Port));
            WaitStatus(MESSAGE_TYPE.CONNECT_SUCCESS);
        }

        public void Login()
        {
            Connect();
            Api.LoginTrade(UserId, Password, "", "");
            WaitStatus(MESSAGE_TYPE.LOGIN_SUCCESS);
        }

        /// <summary>Waits for the status, skipping others; returns its text.</summary>
        public string WaitStatus(MESSAGE_TYPE type)
        {
            // Non-matching statuses taken while waiting are dropped, not put back.
            return Wait(_statuses, s => s.Type == type, type.ToString()).Msg;
        }

        /// <summary>Waits for the next message of type T, skipping others.</summary>
        public T WaitData<T>() where T : MomBase
        {
            return (T)Wait(_data, d => d is T, typeof(T).Name);
        }

        /// <summary>A reply as the parsers take it: topic, reserved byte and length (left zero), then the body.</summary>
        public static byte[] Frame(BodyWriter body)
        {
            return Frame(body.ToArray());
        }

        public static byte[] Frame(byte[] body)
        {
            return new byte[19].Concat(body).ToArray();
        }

        /// <summary>A frame as the parsers get it: STX and dataType stripped.</summary>
        public static byte[] Src(byte[] frame)
        {
            return frame.Skip(3).ToArray();
        }

        /// <summary>A reply written back by its toBytes as a whole frame: the length field is the body's, parsed again it is the same.</summary>
        public static void SameAfterToBytes(MomBase reply, Func<byte[], MomBase> parse)
        {
            byte[] frame = reply.toBytes();
            // 23 is the 3 bytes Src strips, the 19-byte header, and one byte more: a 10-byte body
            // gives a 33-byte frame and length 10. BitConverter reads it in machine byte order.
            Assert.Equal(frame.Length - 23, BitConverter.ToUInt16(frame, 20));
            Assert.Equal(reply.toLog(), parse(Src(frame)).toLog());
        }

        public RECOVER_STATUS WaitRecover()
        {
            // Takes the next status for any account.
            return Wait(_recover, r => true, "recover status").Status;
        }

        /// <summary>Runs f with this thread's current culture set to the named one (de-DE: a comma decimal separator).</summary>
        public static T InCulture<T>(string name, Func<T> f)
        {
            CultureInfo saved = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo(name);
            // The saved culture comes back even when f throws.
            try { return f(); }
            finally { Thread.CurrentThread.CurrentCulture = saved; }
        }

        public void Dispose()
        {
            // Only the harness's own Api is disconnected; others from NewApi are the caller's to
            // close.
            Api.Disconnect();
            Server.Dispose();
            _products?.Dispose();
        }

        private static T Wait<T>(BlockingCollection<T> queue, Func<T, bool> match, string what)
        {
            // One 5-second deadline for the whole wait, not per item skipped.
            DateTime end = DateTime.UtcNow + TimeSpan.FromSeconds(5);
            while (true)
            {
                TimeSpan left = end - DateTime.UtcNow;
                // Clamped because TryTake rejects negative timeouts; at zero it makes one last try
                // without blocking.
                if (!queue.TryTake(out T item, left > TimeSpan.Zero ? left : TimeSpan.Zero))
                    throw new TimeoutException("no " + what);
                if (match(item)) return item;
            }
        }
    }
}
