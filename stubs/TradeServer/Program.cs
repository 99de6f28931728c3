// Stand-in for the broker's trading server, used for development and tests.
using System;
using System.Threading;

namespace TradeServer
{
    public static class Program
    {
        private const string Usage = "usage: mono TradeServer.exe [--port 7001] [--heartbeat 5000] [--http-port 7002]";

        public static int Main(string[] args)
        {
            int port = 7001;
            int heartbeat = 5000;
            int httpPort = 7002;
            for (int i = 0; i < args.Length; i++)
            {
                if (i + 1 < args.Length && args[i] == "--port" && int.TryParse(args[i + 1], out port))
                    i++;
                else if (i + 1 < args.Length && args[i] == "--heartbeat" && int.TryParse(args[i + 1], out heartbeat))
                    i++;
                else if (i + 1 < args.Length && args[i] == "--http-port" && int.TryParse(args[i + 1], out httpPort))
                    i++;
                else
                {
                    Console.Error.WriteLine(Usage);
                    return 2;
                }
            }

            Store store = Store.Load(Store.DefaultUsersFile);
            using (Server server = new Server(port, heartbeat))
            using (ProductWebService products = new ProductWebService(store.Products))
            {
                Services.RegisterAll(server, store);
                server.Start();
                products.Start(httpPort);
                Console.WriteLine("TradeServer listening on 127.0.0.1:" + server.Port);
                Console.WriteLine("Product files on " + products.BaseUrl);

                ManualResetEvent stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                Thread input = new Thread(() =>
                {
                    while (Console.In.ReadLine() != null) { }
                    stop.Set();
                });
                input.IsBackground = true;
                input.Start();
                stop.WaitOne();
            }
            return 0;
        }
    }
}
