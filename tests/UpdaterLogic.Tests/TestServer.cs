/*
 * The constructor picks a port, starts an HttpListener and launches a background loop that answers
 * each request from an in-memory map of paths to UTF-8 bytes. Tests may call Add at any time,
 * since the map is concurrent, and Dispose ends the loop by closing the listener.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace UpdaterLogic.Tests
{
    // Serves the files that a test adds from 127.0.0.1 on a free port; any other path gives 404.
    internal sealed class TestServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly ConcurrentDictionary<string, byte[]> _files = new ConcurrentDictionary<string, byte[]>();

        public TestServer()
        {
            // Port 0 lets the operating system choose a free port, which is read and released so
            // that HttpListener can bind to it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint) probe.LocalEndpoint).Port;
            probe.Stop();

            // HttpListener prefixes must end with a slash.
            BaseUrl = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            // The loop runs on the thread pool and is not awaited, so the constructor returns
            // while requests are served.
            Task.Run(Serve);
        }

        public string BaseUrl { get; }

        public void Add(string name, string content)
        {
            _files[name] = Encoding.UTF8.GetBytes(content);
        }

        private async Task Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    // Closing the listener in Dispose makes GetContextAsync throw, which ends the
                    // loop here.
                    return;
                }

                // Keys have no leading slash, so a request for "/update.xml" finds the file added
                // as "update.xml".
                if (_files.TryGetValue(context.Request.Url.AbsolutePath.TrimStart('/'), out byte[] body))
                {
                    // Setting the length before writing lets clients see the total size, which the
                    // progress test checks.
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                // Closing sends the response; a 404 goes out with an empty body.
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
