// Stand-in for Microsoft.Owin.Host.HttpListener's OwinHttpListener (package
// Microsoft.Owin.Host.HttpListener, which WebApp uses as its server): listens on the URL, turns each
// HttpListenerContext into an OwinContext, runs the pipeline, then writes the status, headers and
// buffered body back. Disposing it stops the listener. Like http.sys, the listener answers only the
// host names of its prefixes, so a localhost URL is also served as 127.0.0.1 (the same loopback),
// for clients that call the address rather than the name.
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Owin.Hosting
{
    internal sealed class HttpListenerServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly OwinMiddleware pipeline;
        private readonly CancellationTokenSource stopping = new CancellationTokenSource();

        public HttpListenerServer(string url, OwinMiddleware pipeline)
        {
            this.pipeline = pipeline;
            var prefix = url.EndsWith("/") ? url : url + "/";
            listener.Prefixes.Add(prefix);
            var uri = new Uri(prefix);
            if (uri.IsLoopback && string.Equals(uri.Host, "localhost", StringComparison.OrdinalIgnoreCase))
                listener.Prefixes.Add(new UriBuilder(uri) { Host = "127.0.0.1" }.Uri.AbsoluteUri);
            listener.Start();
            Task.Run(AcceptLoop);
        }

        public void Dispose()
        {
            if (stopping.IsCancellationRequested)
                return;
            stopping.Cancel();
            listener.Close();
        }

        private async Task AcceptLoop()
        {
            while (!stopping.IsCancellationRequested)
            {
                HttpListenerContext listenerContext;
                try
                {
                    listenerContext = await listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception) when (stopping.IsCancellationRequested || !listener.IsListening)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    continue;
                }
                _ = Task.Run(() => ProcessRequest(listenerContext));
            }
        }

        private async Task ProcessRequest(HttpListenerContext listenerContext)
        {
            var listenerRequest = listenerContext.Request;
            var listenerResponse = listenerContext.Response;
            try
            {
                // CallCancelled here fires only when the server stops, not when the client
                // disconnects as in the real host.
                var request = new OwinRequest
                {
                    Method = listenerRequest.HttpMethod,
                    Uri = listenerRequest.Url,
                    Body = listenerRequest.InputStream,
                    IsLocal = listenerRequest.IsLocal,
                    CallCancelled = stopping.Token
                };
                foreach (string name in listenerRequest.Headers.AllKeys)
                    request.Headers[name] = listenerRequest.Headers.GetValues(name);

                var context = new OwinContext(request);
                try
                {
                    await pipeline.Invoke(context).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceError("Unhandled exception in the OWIN pipeline for " + request.Uri + ": " + ex);
                    context = new OwinContext(request);
                    context.Response.StatusCode = 500;
                }

                var response = context.Response;
                listenerResponse.StatusCode = response.StatusCode;
                if (!string.IsNullOrEmpty(response.ReasonPhrase))
                    listenerResponse.StatusDescription = response.ReasonPhrase;
                foreach (var header in response.Headers)
                {
                    switch (header.Key.ToLowerInvariant())
                    {
                        case "content-length":
                        case "transfer-encoding":
                        case "keep-alive":
                        case "connection":
                            // The listener writes these itself from the buffered body.
                            break;
                        case "content-type":
                            listenerResponse.ContentType = string.Join(",", header.Value);
                            break;
                        default:
                            foreach (var value in header.Value)
                                listenerResponse.Headers.Add(header.Key, value);
                            break;
                    }
                }

                // The whole body is buffered and sent after the pipeline returns, whereas the real
                // listener streams it as middleware writes.
                var body = (MemoryStream)response.Body;
                listenerResponse.ContentLength64 = body.Length;
                if (body.Length > 0 && listenerRequest.HttpMethod != "HEAD")
                    await listenerResponse.OutputStream.WriteAsync(body.GetBuffer(), 0, (int)body.Length).ConfigureAwait(false);
                listenerResponse.Close();
            }
            catch (Exception)
            {
                // The client went away or the listener was stopped while answering.
                try { listenerResponse.Abort(); } catch (Exception) { }
            }
        }
    }
}
