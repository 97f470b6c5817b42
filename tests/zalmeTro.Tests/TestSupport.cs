using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using quavaRen;

// Settings, Log and the forms are process-wide, so the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace zalmeTro.Tests
{
    /// <summary>Receives (and drops) the log lines, so that Log.Msg keeps working under Mono.</summary>
    static class LogSink
    {
        static readonly UdpClient Receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));

        public static void Use()
        {
            Log.setStaticPort(((IPEndPoint)Receiver.Client.LocalEndPoint).Port);
        }
    }

    /// <summary>Serves the given paths on 127.0.0.1 and counts the requests.</summary>
    sealed class WebServer : IDisposable
    {
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        public int Requests;
        public readonly string Url;
        readonly HttpListener _listener = new HttpListener();

        public WebServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); } catch { return; }
                Interlocked.Increment(ref Requests);
                byte[] body;
                lock (Files) { Files.TryGetValue(context.Request.Url.AbsolutePath, out body); }
                context.Response.StatusCode = body == null ? 404 : 200;
                if (body != null) context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
