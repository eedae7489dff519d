// Stand-in for Microsoft.AspNet.SignalR.GlobalHost, IDependencyResolver, DefaultDependencyResolver
// and Configuration.IConfigurationManager (package Microsoft.AspNet.SignalR.Core). As in the real
// library, GlobalHost.ConnectionManager and .Configuration are resolved from
// GlobalHost.DependencyResolver, and DefaultDependencyResolver registers the defaults (connection
// manager, configuration, JSON serializer) that a derived resolver falls back on; unknown types give
// null from GetService and GetServices.
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.AspNet.SignalR.Configuration;
using Microsoft.AspNet.SignalR.Infrastructure;

using Newtonsoft.Json;

namespace Microsoft.AspNet.SignalR
{
    public interface IDependencyResolver : IDisposable
    {
        object GetService(Type serviceType);

        IEnumerable<object> GetServices(Type serviceType);

        void Register(Type serviceType, Func<object> activator);
    }

    public class DefaultDependencyResolver : IDependencyResolver
    {
        private readonly Dictionary<Type, IList<Func<object>>> resolvers = new Dictionary<Type, IList<Func<object>>>();

        public DefaultDependencyResolver()
        {
            var connectionManager = new Lazy<ConnectionManager>(() => new ConnectionManager());
            Register(typeof(IConnectionManager), () => connectionManager.Value);
            var configuration = new Lazy<DefaultConfigurationManager>(() => new DefaultConfigurationManager());
            Register(typeof(IConfigurationManager), () => configuration.Value);
            var serializer = new Lazy<JsonSerializer>(() => JsonSerializer.Create(new JsonSerializerSettings()));
            Register(typeof(JsonSerializer), () => serializer.Value);
        }

        public virtual object GetService(Type serviceType)
        {
            lock (resolvers)
                return resolvers.TryGetValue(serviceType, out var activators) ? activators.Last()() : null;
        }

        public virtual IEnumerable<object> GetServices(Type serviceType)
        {
            lock (resolvers)
                return resolvers.TryGetValue(serviceType, out var activators) ? activators.Select(a => a()).ToList() : null;
        }

        public virtual void Register(Type serviceType, Func<object> activator)
        {
            lock (resolvers)
                resolvers[serviceType] = new List<Func<object>> { activator };
        }

        public void Dispose() { }
    }

    public static class DependencyResolverExtensions
    {
        public static T Resolve<T>(this IDependencyResolver resolver) => (T)resolver.GetService(typeof(T));
    }

    public static class GlobalHost
    {
        private static readonly Lazy<IDependencyResolver> defaultResolver = new Lazy<IDependencyResolver>(() => new DefaultDependencyResolver());
        private static IDependencyResolver resolver;

        public static IDependencyResolver DependencyResolver
        {
            get => resolver ?? defaultResolver.Value;
            set => resolver = value;
        }

        public static IConnectionManager ConnectionManager => DependencyResolver.Resolve<IConnectionManager>();

        public static IConfigurationManager Configuration => DependencyResolver.Resolve<IConfigurationManager>();
    }
}

namespace Microsoft.AspNet.SignalR.Configuration
{
    public interface IConfigurationManager
    {
        TimeSpan DisconnectTimeout { get; set; }
    }

    public class DefaultConfigurationManager : IConfigurationManager
    {
        public TimeSpan DisconnectTimeout { get; set; } = TimeSpan.FromSeconds(30);
    }
}
