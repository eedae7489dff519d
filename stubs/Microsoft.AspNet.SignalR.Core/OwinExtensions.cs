// Stand-in for Owin.OwinExtensions.MapSignalR (package Microsoft.AspNet.SignalR.Core). The real one
// maps the /signalr transports (negotiate, connect, send) for browser clients. No browser client is
// part of this project and the stand-in has no transport, so nothing is mapped: /signalr requests
// reach the 404 at the end of the pipeline, and the rest of the pipeline is untouched.
namespace Owin
{
    public static class OwinExtensions
    {
        public static IAppBuilder MapSignalR(this IAppBuilder builder) => builder;
    }
}
