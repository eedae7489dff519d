/*
 * SignalR hub that lets browser clients write to the server log at each level, with every message
 * prefixed "[client]". When a client connects, the server's current default logging level is
 * pushed to the clients.
 */
using VELMELIA.Logging;
using Microsoft.AspNet.SignalR;

namespace DiscoveryPortal.Api.Infrastructure;

public class LogHub : Hub
{
    public Task Critical(string message)
    {
        Log.Critical($"[client] {message}");
        return Task.CompletedTask;
    }

    public Task Debug(string message)
    {
        Log.Debug($"[client] {message}");
        return Task.CompletedTask;
    }

    public Task Error(string message)
    {
        Log.Error($"[client] {message}");
        return Task.CompletedTask;
    }

    public Task Info(string message)
    {
        Log.Info($"[client] {message}");
        return Task.CompletedTask;
    }

    public override async Task OnConnected()
    {
        await base.OnConnected();
        // This goes to all connected clients, not only the caller, and the level is sent as its
        // integer value.
        await Clients.All.updateLogLevel(new LogLevelUpdate { LogLevel = (int)Log.Logger.Default.LoggingLevel });
    }

    public Task Trace(string message)
    {
        Log.Trace($"[client] {message}");
        return Task.CompletedTask;
    }

    public Task Warning(string message)
    {
        Log.Warning($"[client] {message}");
        return Task.CompletedTask;
    }

    /// <summary>
    /// Payload for updateLogLevel, carrying only the numeric level.
    /// </summary>
    private class LogLevelUpdate
    {
        public int LogLevel
        {
            get;
            set;
        }
    }
}
