// Stand-in for Microsoft.Owin.Builder.AppBuilder (package Microsoft.Owin): collects the middleware
// in the order Use is called and builds the chain, which ends in a 404 Not Found as Katana's does.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Owin;

namespace Microsoft.Owin.Builder
{
    public class AppBuilder : IAppBuilder
    {
        private readonly List<Tuple<Type, object[]>> middleware = new List<Tuple<Type, object[]>>();

        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>(StringComparer.Ordinal);

        public IAppBuilder Use(object middleware, params object[] args)
        {
            // Only OwinMiddleware types are accepted here, while Katana's AppBuilder also takes
            // delegates and other middleware shapes.
            if (!(middleware is Type type) || !typeof(OwinMiddleware).IsAssignableFrom(type))
                throw new NotSupportedException("This OWIN stand-in takes only OwinMiddleware types as middleware, not " + middleware);
            this.middleware.Add(Tuple.Create(type, args ?? new object[0]));
            return this;
        }

        public OwinMiddleware Build()
        {
            OwinMiddleware next = new NotFoundMiddleware();
            for (int i = middleware.Count - 1; i >= 0; i--)
            {
                var args = new object[middleware[i].Item2.Length + 1];
                args[0] = next;
                Array.Copy(middleware[i].Item2, 0, args, 1, middleware[i].Item2.Length);
                next = (OwinMiddleware)Activator.CreateInstance(middleware[i].Item1, args);
            }
            return next;
        }

        private sealed class NotFoundMiddleware : OwinMiddleware
        {
            public NotFoundMiddleware() : base(null) { }

            public override Task Invoke(IOwinContext context)
            {
                context.Response.StatusCode = 404;
                return Task.CompletedTask;
            }
        }
    }
}
