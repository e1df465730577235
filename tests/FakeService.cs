using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Tests
{
    /// <summary>
    /// A listener on 127.0.0.1 that records each request and answers with what Reply gives, so the
    /// library's own handling of statuses, headers and bodies can be checked.
    /// </summary>
    sealed class FakeService : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public readonly string Url;
        public readonly List<string> Requests = new List<string>();
        /// <summary>The status, the body and the headers as name, value, name, value...</summary>
        public Func<HttpListenerRequest, string, (int status, string body, string[] headers)> Reply =
            (req, body) => (200, "null", new string[0]);

        /// <param name="host">Another loopback address keeps a server apart from those that the
        /// web client remembers from earlier sign-ins on a reused port.</param>
        public FakeService(string host = "127.0.0.1")
        {
            Url = "http://" + host + ":" + FreePort();
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            Task.Run(Loop);
        }

        async Task Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); } catch { return; }
                string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                lock (Requests) Requests.Add(ctx.Request.HttpMethod + " " + ctx.Request.Url.PathAndQuery + " " + body);
                var (status, text, headers) = Reply(ctx.Request, body);
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "application/json";
                for (int i = 0; i + 1 < headers.Length; i += 2) ctx.Response.Headers.Add(headers[i], headers[i + 1]);
                byte[] bytes = Encoding.UTF8.GetBytes(text ?? "");
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
        }

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Dispose() => listener.Close();
    }
}
