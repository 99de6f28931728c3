// Stand-in for the broker's trading server, used for development and tests.
using System;
using System.Threading;

namespace TradeServer
{
    public static class Program
    {
        private const string Usage = "usage: mono TradeServer.exe [--port 7001] [--heartbeat 5000]";

        public static int Main(string[] args)
        {
            int port = 7001;
            int heartbeat = 5000;
            for (int i = 0; i < args.Length; i++)
            {
                if (i + 1 < args.Length && args[i] == "--port" && int.TryParse(args[i + 1], out port))
                    i++;
                else if (i + 1 < args.Length && args[i] == "--heartbeat" && int.TryParse(args[i + 1], out heartbeat))
                    i++;
                else
                {
                    Console.Error.WriteLine(Usage);
                    return 2;
                }
            }

            using (Server server = new Server(port, heartbeat))
            {
                Services.RegisterAll(server, Store.Load(Store.DefaultUsersFile));
                server.Start();
                Console.WriteLine("TradeServer listening on 127.0.0.1:" + server.Port);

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
