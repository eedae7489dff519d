// Stand-in for Microsoft.AspNet.SignalR.Hubs.IHubConnectionContext<T>,
// IHubCallerConnectionContext<T>, HubConnectionContext and ClientProxy (package
// Microsoft.AspNet.SignalR.Core). `Clients.All.someMethod(args)` is a dynamic call that the proxy
// turns into a send of (hub, method, args) over the hub's Connection and returns its Task.
using System.Dynamic;
using System.Threading.Tasks;

using Microsoft.AspNet.SignalR.Infrastructure;

namespace Microsoft.AspNet.SignalR.Hubs
{
    public interface IHubConnectionContext<T>
    {
        T All { get; }
    }

    public interface IHubCallerConnectionContext<T> : IHubConnectionContext<T>
    {
    }

    public class HubConnectionContext : IHubCallerConnectionContext<object>
    {
        public HubConnectionContext(Connection connection)
        {
            All = new ClientProxy(connection);
        }

        public dynamic All { get; }
    }

    public class ClientProxy : DynamicObject
    {
        private readonly Connection connection;

        public ClientProxy(Connection connection)
        {
            this.connection = connection;
        }

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            result = Invoke(binder.Name, args);
            return true;
        }

        public Task Invoke(string method, params object[] args) => connection.Send(method, args);
    }
}
