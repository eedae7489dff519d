using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DiscoveryPortal.DalveVan.Tests
{
    /// <summary>
    /// Hands out a loopback port number that was unused when it was asked for.
    /// </summary>
    internal static class Ports
    {
        public static int Free()
        {
            // Port 0 lets the operating system pick an unused port; the listener is stopped at
            // once so the caller can bind that port itself.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }
    }

    /// <summary>A received request: method, query, headers and body.</summary>
    internal sealed record Received(string HttpMethod, System.Collections.Specialized.NameValueCollection Query, WebHeaderCollection Headers, string Body);

    /// <summary>
    /// Stand-in for the review platform's uploader endpoint: a listener on 127.0.0.1 that hands each
    /// request to the test's handler and answers with what it returns.
    /// </summary>
    internal sealed class ReviewServiceStandIn : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Func<Received, (int status, string body)> handler;
        public readonly ConcurrentQueue<Received> Requests = new ConcurrentQueue<Received>();

        public ReviewServiceStandIn(Func<Received, (int status, string body)> handler)
        {
            this.handler = handler;
            int port = Ports.Free();
            Url = $"http://127.0.0.1:{port}/client/version3/uploader.ashx";
            // The prefix is the port's root, so a request to any path reaches Loop, while Url
            // names the uploader path the tests compare against.
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            // Background thread, so a listener left running cannot keep the test process alive.
            new Thread(Loop) { IsBackground = true }.Start();
        }

        public string Url { get; }

        private void Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // GetContext throws once Dispose has closed the listener; that is what ends this
                // thread.
                try { context = listener.GetContext(); } catch { return; }
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                var headers = new WebHeaderCollection();
                // Headers go into a separate collection so the Received record can keep them after
                // the response is closed.
                foreach (string key in context.Request.Headers) headers[key] = context.Request.Headers[key];
                var received = new Received(context.Request.HttpMethod, context.Request.QueryString, headers, body);
                // Recorded before the handler runs, so Requests holds every request in arrival
                // order.
                Requests.Enqueue(received);
                (int status, string answer) = handler(received);
                var bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.StatusCode = status;
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }

    /// <summary>
    /// A real FTP server (Debian's python3-pyftpdlib) on 127.0.0.1, serving one writable folder to
    /// one user, started for a test and stopped after it.
    /// </summary>
    internal sealed class FtpServer : IDisposable
    {
        private readonly Process process;

        public FtpServer(string root, string user, string password)
        {
            Root = root;
            Port = Ports.Free();
            var info = new ProcessStartInfo(File.Exists("/usr/bin/python3") ? "/usr/bin/python3" : "python3", $"-m pyftpdlib -i 127.0.0.1 -p {Port} -w -d \"{root}\" -u {user} -P {password}")
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true
            };
            process = Process.Start(info);
            // Output is read and thrown away; a redirected pipe that nobody reads can fill up and
            // block the server process.
            process.ErrorDataReceived += (s, e) => { };
            process.OutputDataReceived += (s, e) => { };
            process.BeginErrorReadLine();
            process.BeginOutputReadLine();
            // Waits up to 15 seconds for the port to accept a connection. Once that time is up, or
            // the process has exited, the SocketException leaves the constructor.
            var until = DateTime.UtcNow.AddSeconds(15);
            while (true)
            {
                try
                {
                    using (var c = new TcpClient()) { c.Connect(IPAddress.Loopback, Port); }
                    break;
                }
                catch (SocketException) when (DateTime.UtcNow < until && !process.HasExited)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public string Root { get; }

        public int Port { get; }

        public void Dispose()
        {
            // The process can exit between the check and Kill, so any error from Kill is ignored.
            try { if (!process.HasExited) process.Kill(); } catch { }
            process.Dispose();
        }
    }
}
