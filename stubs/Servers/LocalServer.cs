/*
 * Stand-in: the base of the small replacement servers in stubs/ (none of them is the real service).
 * An HTTP server on 127.0.0.1, on a free port chosen when it starts; each request is handed to Handle.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs
{
    public abstract class LocalServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        /// <summary>The server's address, ending with a slash: http://127.0.0.1:port/</summary>
        public string Url { get; }

        protected LocalServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint) probe.LocalEndpoint).Port;
            probe.Stop();

            Url = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                try
                {
                    lock (this)
                    {
                        Handle(context);
                    }
                }
                catch (Exception e)
                {
                    Reply(context, 500, e.Message);
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        protected abstract void Handle(HttpListenerContext context);

        protected static byte[] ReadBody(HttpListenerRequest request)
        {
            using (var memory = new MemoryStream())
            {
                request.InputStream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        protected static void Reply(HttpListenerContext context, int status, byte[] body, string contentType = "application/octet-stream")
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
        }

        protected static void Reply(HttpListenerContext context, int status, string text, string contentType = "application/json")
        {
            Reply(context, status, Encoding.UTF8.GetBytes(text ?? ""), contentType);
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
