// Stand-in for System.Web.Http.Owin (package Microsoft.AspNet.WebApi.Owin: HttpMessageHandlerAdapter
// and Owin.WebApiAppBuilderExtensions.UseWebApi). Each request is turned into an
// HttpRequestMessage (body buffered, so filters may read it again), handed to Web API's own
// HttpServer (package Microsoft.AspNet.WebApi.Core), and the HttpResponseMessage is copied back. A
// 404 because no route matched goes on to the next middleware, as in the real adapter.
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Hosting;
using System.Web.Http.Owin;

using Microsoft.Owin;

namespace System.Web.Http.Owin
{
    public class HttpMessageHandlerAdapter : OwinMiddleware, IDisposable
    {
        private readonly HttpServer server;
        private readonly HttpMessageInvoker invoker;

        /// <summary>
        /// Katana's adapter takes HttpMessageHandlerAdapterOptions; this one takes the
        /// configuration and builds its own HttpServer.
        /// </summary>
        public HttpMessageHandlerAdapter(OwinMiddleware next, HttpConfiguration configuration) : base(next)
        {
            server = new HttpServer(configuration ?? throw new ArgumentNullException(nameof(configuration)));
            invoker = new HttpMessageInvoker(server, false);
        }

        public override async Task Invoke(IOwinContext context)
        {
            var owinRequest = context.Request;
            var buffer = new MemoryStream();
            await owinRequest.Body.CopyToAsync(buffer).ConfigureAwait(false);
            buffer.Position = 0;

            using (var request = new HttpRequestMessage(new HttpMethod(owinRequest.Method), owinRequest.Uri))
            {
                request.Content = new StreamContent(buffer);
                foreach (var header in owinRequest.Headers)
                {
                    if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value))
                        request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                bool isLocal = owinRequest.IsLocal;
                request.Properties[HttpPropertyKeys.IsLocalKey] = new Lazy<bool>(() => isLocal);

                using (var response = await invoker.SendAsync(request, owinRequest.CallCancelled).ConfigureAwait(false))
                {
                    if (response.StatusCode == HttpStatusCode.NotFound
                        && request.Properties.TryGetValue(HttpPropertyKeys.NoRouteMatched, out var noRoute) && noRoute is bool b && b)
                    {
                        await Next.Invoke(context).ConfigureAwait(false);
                        return;
                    }

                    var owinResponse = context.Response;
                    owinResponse.StatusCode = (int)response.StatusCode;
                    owinResponse.ReasonPhrase = response.ReasonPhrase;
                    foreach (var header in response.Headers)
                        owinResponse.Headers[header.Key] = new System.Collections.Generic.List<string>(header.Value).ToArray();
                    if (response.Content != null)
                    {
                        foreach (var header in response.Content.Headers)
                            owinResponse.Headers[header.Key] = new System.Collections.Generic.List<string>(header.Value).ToArray();
                        await response.Content.CopyToAsync(owinResponse.Body).ConfigureAwait(false);
                    }
                }
            }
        }

        public void Dispose()
        {
            invoker.Dispose();
            server.Dispose();
        }
    }
}

namespace Owin
{
    public static class WebApiAppBuilderExtensions
    {
        public static IAppBuilder UseWebApi(this IAppBuilder builder, HttpConfiguration configuration)
        {
            return builder.Use(typeof(HttpMessageHandlerAdapter), configuration);
        }
    }
}
