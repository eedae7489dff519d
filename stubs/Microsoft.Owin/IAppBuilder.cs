// Stand-in for Owin.IAppBuilder (package Owin): the builder a Startup class's Configuration method
// receives. Use adds a middleware type (an OwinMiddleware subclass whose constructor takes the next
// middleware and then the given arguments) to the end of the pipeline.
using System.Collections.Generic;

namespace Owin
{
    public interface IAppBuilder
    {
        IDictionary<string, object> Properties { get; }

        IAppBuilder Use(object middleware, params object[] args);
    }
}
