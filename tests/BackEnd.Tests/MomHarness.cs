/*
 * Wraps an in-process Server and a MomClient for tests, turning the client's OnStatus and
 * OnRcvData events into two blocking queues that the test thread drains with timed waits. The
 * server is started before the client is created, Connect must come before any publish, and
 * Dispose disconnects the client before disposing the server.
 */
using System;
using System.Collections.Concurrent;
using TradeServer;
using VelneNo;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>The stand-in server in-process on a free port, and a MomClient whose events are queued.</summary>
    internal sealed class MomHarness : IDisposable
    {
        /// <summary>
        /// Also used by tests that poll the server directly with SpinUntil.
        /// </summary>
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);

        private readonly BlockingCollection<(MESSAGE_TYPE Type, byte[] Msg)> _statuses =
            new BlockingCollection<(MESSAGE_TYPE, byte[])>();
        private readonly BlockingCollection<(ushort DataType, byte[] Src)> _data =
            new BlockingCollection<(ushort, byte[])>();

        public MomHarness(int heartbeatInterval = 0)
        {
            // Port 0 lets the server bind a free port, which Server.Port then gives to Connect.
            Server = new Server(0, heartbeatInterval);
            Server.Start();
            Client = new MomClient { LogFile = "" };
            Client.OnStatus += (sender, type, msg) => _statuses.Add((type, msg));
            Client.OnRcvData += (sender, dataType, src) => _data.Add((dataType, src));
        }

        public Server Server { get; }

        public MomClient Client { get; }

        public void Connect()
        {
            Assert.Equal(0, Client.Connect("127.0.0.1", Server.Port));
            WaitStatus(MESSAGE_TYPE.CONNECT_SUCCESS);
        }

        /// <summary>Waits for the status, skipping others (heartbeats); returns its msg.</summary>
        public byte[] WaitStatus(MESSAGE_TYPE type)
        {
            DateTime end = DateTime.UtcNow + Timeout;
            // Statuses of other types, such as heartbeats, are dropped while waiting, so a later
            // wait can't see them.
            while (_statuses.TryTake(out var status, Remaining(end)))
            {
                if (status.Type == type) return status.Msg;
            }
            throw new TimeoutException("no " + type + " status");
        }

        public (ushort DataType, byte[] Src) WaitData()
        {
            // Data is taken strictly in arrival order with no skipping, so tests must wait for
            // reports in the order they come.
            if (_data.TryTake(out var data, Timeout)) return data;
            throw new TimeoutException("no data");
        }

        public void Dispose()
        {
            Client.Disconnect();
            Server.Dispose();
        }

        private static TimeSpan Remaining(DateTime end)
        {
            TimeSpan left = end - DateTime.UtcNow;
            // Clamped at zero because TryTake rejects negative timeouts other than infinite; once
            // the deadline has passed, a zero wait still takes anything already queued.
            return left > TimeSpan.Zero ? left : TimeSpan.Zero;
        }
    }
}
