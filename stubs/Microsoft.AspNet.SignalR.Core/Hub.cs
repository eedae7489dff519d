// Stand-in for Microsoft.AspNet.SignalR.Hub and Microsoft.AspNet.SignalR.Hubs.IHub (package
// Microsoft.AspNet.SignalR.Core): the base of a hub class, with its Clients and the connection
// hooks. The real library sets Clients when its hub pipeline creates the hub; here no pipeline
// exists, so a hub starts with Clients pointing at its own hub's (always empty) set of connections,
// and the hooks can be run by whoever creates it.
using System.Threading.Tasks;

using Microsoft.AspNet.SignalR.Hubs;

namespace Microsoft.AspNet.SignalR.Hubs
{
    public interface IHub
    {
        IHubCallerConnectionContext<dynamic> Clients { get; set; }

        Task OnConnected();

        Task OnReconnected();
    }
}

namespace Microsoft.AspNet.SignalR
{
    public abstract class Hub : IHub
    {
        protected Hub()
        {
            Clients = new HubConnectionContext(GlobalHost.ConnectionManager.GetConnection(GetType()));
        }

        public IHubCallerConnectionContext<dynamic> Clients { get; set; }

        public virtual Task OnConnected() => Task.CompletedTask;

        public virtual Task OnReconnected() => Task.CompletedTask;
    }
}
