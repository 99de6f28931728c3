// Stand-in for the broker's trading server, used for development and tests.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace TradeServer
{
    /// <summary>
    /// The product-file web service on http://127.0.0.1:{port}/: the version file and the zips
    /// built from the product list (see ProductList.BuildFiles), 404 for anything else.
    /// </summary>
    public sealed class ProductWebService : IDisposable
    {
        private readonly ProductList _list;
        private readonly List<string> _requests = new List<string>();
        private Dictionary<string, byte[]> _files;
        private HttpListener _listener;

        public ProductWebService(ProductList list)
        {
            _list = list;
            Publish(list.Version);
        }

        public int Port { get; private set; }

        /// <summary>The base URL the client downloads from (ends in '/').</summary>
        public string BaseUrl { get { return "http://127.0.0.1:" + Port + "/"; } }

        /// <summary>The version of the files served.</summary>
        public long Version { get; private set; }

        /// <summary>The paths requested so far (without the leading '/').</summary>
        public string[] Requests
        {
            get { lock (_requests) return _requests.ToArray(); }
        }

        /// <summary>A served file by its path (e.g. "prods/Common/CyvemexProductDataVersion.txt"); null if none.</summary>
        public byte[] this[string path]
        {
            get { lock (this) return _files.TryGetValue(path, out byte[] data) ? data : null; }
            set { lock (this) _files[path] = value; }
        }

        /// <summary>Builds and serves the files of a new version.</summary>
        public void Publish(long version)
        {
            Dictionary<string, byte[]> files = _list.BuildFiles(version);
            lock (this)
            {
                _files = files;
                Version = version;
            }
        }

        /// <param name="port">port to listen on, 0 for a free one</param>
        public void Start(int port)
        {
            for (int tries = 1; ; tries++)
            {
                int p = port != 0 ? port : FreePort();
                HttpListener listener = new HttpListener();
                listener.Prefixes.Add("http://127.0.0.1:" + p + "/");
                try
                {
                    listener.Start();
                    _listener = listener;
                    Port = p;
                    break;
                }
                catch (Exception) when (port == 0 && tries < 5)
                {
                    listener.Close();
                }
            }
            new Thread(Serve) { IsBackground = true, Name = "TradeServer products" }.Start(_listener);
        }

        public void Dispose()
        {
            if (_listener != null) _listener.Close();
        }

        private void Serve(object state)
        {
            HttpListener listener = (HttpListener)state;
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    string path = context.Request.Url.AbsolutePath.TrimStart('/');
                    lock (_requests) _requests.Add(path);
                    byte[] data = this[path];
                    context.Response.StatusCode = data != null ? 200 : 404;
                    if (data != null)
                    {
                        context.Response.ContentLength64 = data.Length;
                        context.Response.OutputStream.Write(data, 0, data.Length);
                    }
                    context.Response.Close();
                }
                catch (Exception)
                {
                    // the client went away
                }
            }
        }

        private static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
