using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PSX.NET.EFB.Tests
{
    public class TestHttpServer : IDisposable
    {
        public Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();

        public List<string> Requests = new List<string>();

        public string Address = "http://127.0.0.1:" + FreePort() + "/";

        private HttpListener listener = new HttpListener();

        public TestHttpServer()
        {
            this.listener.Prefixes.Add(this.Address);
            this.listener.Start();
            Task.Run(this.Serve);
        }

        /// <summary>
        /// Port 0 makes the OS pick an unused loopback port; the probe is stopped so HttpListener
        /// can bind it.
        /// </summary>
        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            // Closing the listener fails the pending GetContextAsync, which ends the Serve loop.
            this.listener.Close();
        }

        private async Task Serve()
        {
            while (true)
            {
                HttpListenerContext context = await this.listener.GetContextAsync();
                // Serve runs on a thread-pool task, so additions are made under a lock on the
                // list.
                lock (this.Requests)
                {
                    this.Requests.Add(context.Request.RawUrl);
                }
                // The lookup ignores the query string, while Requests records it.
                if (this.Files.TryGetValue(context.Request.Url.AbsolutePath, out byte[] body))
                {
                    context.Response.OutputStream.Write(body);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }
        }
    }
}
