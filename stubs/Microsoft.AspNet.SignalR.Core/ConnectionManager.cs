// Stand-in for Microsoft.AspNet.SignalR.IHubContext and, in Microsoft.AspNet.SignalR.Infrastructure,
// IConnectionManager, ConnectionManager and Connection (package Microsoft.AspNet.SignalR.Core).
// GetHubContext<T>() gives the Clients of hub T outside a hub. A Connection is the outbound side of
// one hub: it sends to the browser connections subscribed to that hub. This stand-in has no
// transport, so no connection ever subscribes and a send completes at once with nothing sent.
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

using Microsoft.AspNet.SignalR.Hubs;
using Microsoft.AspNet.SignalR.Infrastructure;

namespace Microsoft.AspNet.SignalR
{
    public interface IHubContext
    {
        IHubConnectionContext<dynamic> Clients { get; }
    }
}

namespace Microsoft.AspNet.SignalR.Infrastructure
{
    public interface IConnectionManager
    {
        IHubContext GetHubContext<T>() where T : IHub;

        Connection GetConnection(Type hubType);
    }

    public class ConnectionManager : IConnectionManager
    {
        private readonly ConcurrentDictionary<string, Connection> connections = new ConcurrentDictionary<string, Connection>(StringComparer.OrdinalIgnoreCase);

        public IHubContext GetHubContext<T>() where T : IHub => new HubContext(new HubConnectionContext(GetConnection(typeof(T))));

        public Connection GetConnection(Type hubType) => connections.GetOrAdd(hubType.Name, name => new Connection(name));

        private sealed class HubContext : IHubContext
        {
            public HubContext(IHubConnectionContext<dynamic> clients)
            {
                Clients = clients;
            }

            public IHubConnectionContext<dynamic> Clients { get; }
        }
    }

    public class Connection
    {
        public Connection(string hubName)
        {
            HubName = hubName;
        }

        public string HubName { get; }

        /// <summary>No transport, so there is never a subscriber: the message goes to no one.</summary>
        public Task Send(string method, object[] args) => Task.CompletedTask;
    }
}
