// Stand-in for the broker's trading server, used for development and tests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace TradeServer
{
    /// <summary>One client connection: its UserNo, its subscribed topics, and a send lock.</summary>
    public sealed class Session
    {
        private readonly Server _server;
        private readonly TcpClient _client;
        private readonly NetworkStream _stream;
        private readonly object _sendLock = new object();
        private readonly HashSet<string> _topics = new HashSet<string>();
        private bool _closed;

        internal Session(Server server, TcpClient client, ushort userNo)
        {
            _server = server;
            _client = client;
            _stream = client.GetStream();
            UserNo = userNo;
        }

        /// <summary>The number given to the client in the handshake.</summary>
        public ushort UserNo { get; }

        public bool IsClosed
        {
            get { lock (_sendLock) return _closed; }
        }

        public bool IsSubscribed(string topic)
        {
            lock (_topics) return _topics.Contains(topic);
        }

        /// <summary>Sends one frame to this client.</summary>
        /// <returns>false when the session is closed or the write failed</returns>
        public bool Send(string topic, ushort dataType, byte[] body)
        {
            byte[] frame = Frame.Build(dataType, topic, body);
            lock (_sendLock)
            {
                if (_closed) return false;
                try
                {
                    _stream.Write(frame, 0, frame.Length);
                    return true;
                }
                catch (IOException) { }
                catch (ObjectDisposedException) { }
            }
            Shutdown();
            return false;
        }

        /// <summary>Tells the client the session ends (dataType 5), then closes the socket.</summary>
        public void Close()
        {
            Send("", Frame.Disconnect, null);
            Shutdown();
        }

        internal void Start()
        {
            new Thread(Run) { IsBackground = true, Name = "Session " + UserNo }.Start();
        }

        private void Run()
        {
            try
            {
                while (Frame.Read(_stream, out ushort dataType, out string topic, out byte[] body))
                {
                    switch (dataType)
                    {
                        case Frame.HandShake:
                        case Frame.HeartBeat:
                            break;
                        case Frame.Subscribe:
                            lock (_topics) _topics.Add(topic);
                            _server.OnSubscribed(this, topic);
                            break;
                        case Frame.Unsubscribe:
                            lock (_topics) _topics.Remove(topic);
                            break;
                        case Frame.Disconnect:
                            Shutdown();
                            return;
                        default:
                            _server.Dispatch(this, topic, dataType, body);
                            break;
                    }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            Shutdown();
        }

        private void Shutdown()
        {
            lock (_sendLock)
            {
                if (_closed) return;
                _closed = true;
                _client.Close();
            }
            _server.Remove(this);
        }
    }
}
