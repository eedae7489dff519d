// Stand-in for Microsoft.Owin.Hosting.WebApp (package Microsoft.Owin.Hosting) with the
// HttpListener server of Microsoft.Owin.Host.HttpListener: Start<TStartup>(url) creates TStartup,
// calls its Configuration(IAppBuilder), and serves the pipeline on the URL until the returned handle
// is disposed.
using System;
using System.Reflection;

using Microsoft.Owin.Builder;

using Owin;

namespace Microsoft.Owin.Hosting
{
    public static class WebApp
    {
        public static IDisposable Start<TStartup>(string url)
        {
            var startup = Activator.CreateInstance(typeof(TStartup));
            var configuration = typeof(TStartup).GetMethod("Configuration", BindingFlags.Public | BindingFlags.Instance, null, new[] { typeof(IAppBuilder) }, null)
                ?? throw new EntryPointNotFoundException($"{typeof(TStartup).FullName} has no public Configuration(IAppBuilder) method.");

            var builder = new AppBuilder();
            try
            {
                configuration.Invoke(startup, new object[] { builder });
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }

            return new HttpListenerServer(url, builder.Build());
        }
    }
}
