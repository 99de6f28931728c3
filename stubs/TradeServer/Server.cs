// Stand-in for the broker's trading server, used for development and tests.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace TradeServer
{
    /// <summary>
    /// The broker: accepts clients on 127.0.0.1, gives each a UserNo, sends heartbeats,
    /// hands frames for a registered topic to its service and delivers the others
    /// to the sessions subscribed to their topic.
    /// </summary>
    public sealed class Server : IDisposable
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private readonly Dictionary<string, Action<Session, ushort, byte[]>> _services =
            new Dictionary<string, Action<Session, ushort, byte[]>>();
        private readonly List<Session> _sessions = new List<Session>();
        private TcpListener _listener;
        private Timer _heartbeat;
        private int _lastUserNo;

        /// <param name="port">port to listen on, 0 for a free one</param>
        /// <param name="heartbeatInterval">milliseconds between heartbeats, 0 for none</param>
        public Server(int port = 0, int heartbeatInterval = 5000)
        {
            Port = port;
            HeartbeatInterval = heartbeatInterval;
        }

        /// <summary>The port listened on (the actual one once started).</summary>
        public int Port { get; private set; }

        public int HeartbeatInterval { get; }

        /// <summary>Raised when a session subscribes to a topic.</summary>
        public event Action<Session, string> Subscribed;

        /// <summary>The open sessions.</summary>
        public Session[] Sessions
        {
            get { lock (_sessions) return _sessions.ToArray(); }
        }

        /// <summary>Hands the frames published to this topic to the handler (session, dataType, body).</summary>
        public void Register(string topic, Action<Session, ushort, byte[]> handler)
        {
            if (topic == null || topic.Length > Frame.TopicLength)
                throw new ArgumentException("bad topic: " + topic);
            if (handler == null)
                throw new ArgumentNullException(nameof(handler));
            lock (_services) _services.Add(topic, handler);
        }

        /// <summary>Sends a frame to every session subscribed to the topic.</summary>
        public void Publish(string topic, ushort dataType, byte[] body)
        {
            foreach (Session session in Sessions)
            {
                if (session.IsSubscribed(topic))
                    session.Send(topic, dataType, body);
            }
        }

        public void Start()
        {
            lock (_sessions)
            {
                if (_listener != null) return;
                _listener = new TcpListener(IPAddress.Loopback, Port);
                _listener.Start();
                Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
                new Thread(AcceptLoop) { IsBackground = true, Name = "TradeServer accept" }.Start(_listener);
                if (HeartbeatInterval > 0)
                    _heartbeat = new Timer(_ => SendHeartbeat(), null, HeartbeatInterval, HeartbeatInterval);
            }
        }

        /// <summary>Closes every session and stops listening.</summary>
        public void Stop()
        {
            lock (_sessions)
            {
                if (_listener == null) return;
                _listener.Stop();
                _listener = null;
                if (_heartbeat != null) _heartbeat.Dispose();
                _heartbeat = null;
            }
            foreach (Session session in Sessions)
                session.Close();
        }

        public void Dispose()
        {
            Stop();
        }

        internal void Dispatch(Session session, string topic, ushort dataType, byte[] body)
        {
            Action<Session, ushort, byte[]> handler;
            lock (_services) _services.TryGetValue(topic, out handler);
            if (handler == null)
            {
                Publish(topic, dataType, body);
                return;
            }
            try
            {
                handler(session, dataType, body);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("service " + topic + " failed on dataType " + dataType + ": " + ex);
            }
        }

        internal void OnSubscribed(Session session, string topic)
        {
            try
            {
                Subscribed?.Invoke(session, topic);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Subscribed handler failed on " + topic + ": " + ex);
            }
        }

        internal void Remove(Session session)
        {
            lock (_sessions) _sessions.Remove(session);
        }

        private void AcceptLoop(object state)
        {
            TcpListener listener = (TcpListener)state;
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (SocketException) { return; }
                catch (ObjectDisposedException) { return; }
                catch (InvalidOperationException) { return; }

                client.NoDelay = true;
                Session session = new Session(this, client, (ushort)Interlocked.Increment(ref _lastUserNo));
                lock (_sessions)
                {
                    if (_listener != listener)
                    {
                        client.Close();
                        return;
                    }
                    _sessions.Add(session);
                }
                session.Send("", Frame.HandShake, BitConverter.GetBytes(session.UserNo));
                session.Start();
            }
        }

        private void SendHeartbeat()
        {
            ulong nanoseconds = (ulong)(DateTime.UtcNow - UnixEpoch).Ticks * 100;
            byte[] body = BitConverter.GetBytes(nanoseconds);
            foreach (Session session in Sessions)
                session.Send("", Frame.HeartBeat, body);
        }
    }
}
