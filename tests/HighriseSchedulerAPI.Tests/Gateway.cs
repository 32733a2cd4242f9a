/*
 * Runs a small HTTP server on a free loopback port for the tests. A background loop answers each
 * request with the current Status and Reply and keeps that request and its body for the asserts.
 * Dispose closes the listener, which ends the loop.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace HighriseSchedulerAPI.Tests
{
    /// <summary>
    /// An HTTP server on 127.0.0.1 that records the last request and answers with Status and Reply.
    /// </summary>
    public sealed class Gateway : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public string Url { get; }
        public int Status { get; set; } = 200;
        public string Reply { get; set; } = "";
        public HttpListenerRequest Request { get; private set; }
        public string Body { get; private set; }

        public Gateway()
        {
            // Port 0 lets the system pick a free port; the probe is stopped so that HttpListener
            // can bind to it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            listener.Prefixes.Add(Url);
            listener.Start();
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    // Closing the listener in Dispose makes the pending wait throw, which is how
                    // this loop ends.
                    return;
                }
                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    Body = reader.ReadToEnd();
                }
                Request = context.Request;
                // Status and Reply are read for each request, so a test can change them between
                // sends.
                context.Response.StatusCode = Status;
                context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(Reply));
                context.Response.Close();
            }
        }

        public void Dispose() => listener.Close();
    }
}
