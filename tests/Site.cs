/*
 * Serves a fixed set of files over HTTP on a loopback port for the crawler tests and counts every
 * request it receives. The constructor picks a port, starts an HttpListener and starts a
 * background thread that answers requests until Dispose closes the listener. The test thread reads
 * Hits while the serving thread writes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Tool.Common;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tool.Tests
{
    /// <summary>
    /// A small site on 127.0.0.1 that counts the requests it answers.
    /// </summary>
    public sealed class Site : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// Keyed by the escaped absolute path, such as /a.html; the query string is not part of the
        /// key.
        /// </summary>
        private readonly Dictionary<string, (string Type, string Body)> files;
        private int hits;

        public string Root { get; }

        public int Hits => hits;

        public Site(Dictionary<string, (string, string)> files)
        {
            this.files = files;
            Root = "http://127.0.0.1:" + FreePort() + "/";
            listener.Prefixes.Add(Root);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static int FreePort()
        {
            // Binding port 0 lets the system choose a free port, which is read back and released
            // for the caller to use.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }

        /// <summary>
        /// A new store folder, behind the licence check as the tests begin.
        /// </summary>
        public static void NewStore()
        {
            // A new GUID folder under the temp path gives each test an empty store; the trailing
            // separator matters because callers append relative paths directly.
            Settings.DataPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) + Path.DirectorySeparatorChar;
            Gv.A19 = true;
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // GetContext throws HttpListenerException once Dispose closes the listener,
                    // which ends this thread.
                    context = listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                // Counted before the lookup, so 404 answers are hits too; Interlocked is used
                // because the test thread reads the count.
                Interlocked.Increment(ref hits);
                if (files.TryGetValue(context.Request.Url.AbsolutePath, out var file))
                {
                    context.Response.ContentType = file.Type;
                    var body = Encoding.UTF8.GetBytes(file.Body);
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                // Close sends the response; a 404 goes out with an empty body.
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
