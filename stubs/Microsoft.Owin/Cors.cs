// Stand-in for Microsoft.Owin.Cors (package Microsoft.Owin.Cors: CorsOptions, CorsMiddleware and
// Owin.CorsExtensions.UseCors) with the rules of the CORS engine it uses (System.Web.Cors, package
// Microsoft.AspNet.Cors, not served either). A request with an Origin header gets the
// Access-Control-* headers of the policy; a preflight (OPTIONS with Origin and
// Access-Control-Request-Method) is answered here and goes no further.
using System;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.Owin;
using Microsoft.Owin.Cors;

namespace Microsoft.Owin.Cors
{
    /// <summary>The policy flags of System.Web.Cors.CorsPolicy that CorsOptions.AllowAll sets.</summary>
    public class CorsPolicy
    {
        /// <summary>
        /// Only these four flags exist here; System.Web.Cors.CorsPolicy also has Origins, Methods,
        /// Headers, ExposedHeaders and PreflightMaxAge.
        /// </summary>
        public bool AllowAnyHeader { get; set; }
        public bool AllowAnyMethod { get; set; }
        public bool AllowAnyOrigin { get; set; }
        public bool SupportsCredentials { get; set; }
    }

    public class CorsOptions
    {
        /// <summary>Any origin, method and header, with credentials.</summary>
        public static CorsOptions AllowAll => new CorsOptions
        {
            Policy = new CorsPolicy { AllowAnyHeader = true, AllowAnyMethod = true, AllowAnyOrigin = true, SupportsCredentials = true }
        };

        /// <summary>
        /// Katana's CorsOptions has PolicyProvider and CorsEngine in place of this property.
        /// </summary>
        public CorsPolicy Policy { get; set; }
    }

    public class CorsMiddleware : OwinMiddleware
    {
        private static readonly string[] SimpleMethods = { "GET", "HEAD", "POST" };
        private static readonly string[] SimpleRequestHeaders = { "Origin", "Accept", "Accept-Language", "Content-Language" };

        private readonly CorsPolicy policy;

        public CorsMiddleware(OwinMiddleware next, CorsOptions options) : base(next)
        {
            policy = options?.Policy ?? throw new ArgumentNullException(nameof(options));
        }

        public override Task Invoke(IOwinContext context)
        {
            var origin = context.Request.Headers.Get("Origin");
            if (string.IsNullOrEmpty(origin))
                return Next.Invoke(context);

            var requestMethod = context.Request.Headers.Get("Access-Control-Request-Method");
            bool isPreflight = string.Equals(context.Request.Method, "OPTIONS", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(requestMethod);
            var headers = context.Response.Headers;

            if (!isPreflight)
            {
                WriteOriginHeaders(origin, headers);
                return Next.Invoke(context);
            }

            var requestHeaders = (context.Request.Headers.Get("Access-Control-Request-Headers") ?? "")
                .Split(',').Select(h => h.Trim()).Where(h => h.Length > 0).ToArray();
            if (!policy.AllowAnyMethod || (!policy.AllowAnyHeader && requestHeaders.Length > 0) || !WriteOriginHeaders(origin, headers))
            {
                context.Response.StatusCode = 400;
                return Task.CompletedTask;
            }

            if (!SimpleMethods.Contains(requestMethod))
                headers.Set("Access-Control-Allow-Methods", requestMethod);
            var nonSimpleHeaders = requestHeaders.Where(h => !SimpleRequestHeaders.Contains(h, StringComparer.OrdinalIgnoreCase)).ToArray();
            if (nonSimpleHeaders.Length > 0)
                headers.Set("Access-Control-Allow-Headers", string.Join(",", nonSimpleHeaders));
            context.Response.StatusCode = 200;
            return Task.CompletedTask;
        }

        private bool WriteOriginHeaders(string origin, IHeaderDictionary headers)
        {
            if (!policy.AllowAnyOrigin)
                return false;
            headers.Set("Access-Control-Allow-Origin", policy.SupportsCredentials ? origin : "*");
            if (policy.SupportsCredentials)
                headers.Set("Access-Control-Allow-Credentials", "true");
            return true;
        }
    }
}

namespace Owin
{
    public static class CorsExtensions
    {
        public static IAppBuilder UseCors(this IAppBuilder app, CorsOptions options)
        {
            return app.Use(typeof(CorsMiddleware), options);
        }
    }
}
