using VELMELIA.WorkflowEngine.Common;
using System.Threading.Tasks;

namespace VELMELIA.WorkflowEngine.Repository
{
    public interface IServerConfigurationRepository
    {
        /// <summary>
        /// Synchronous counterpart of AddServerConfigurationAsync, taking the same settings object.
        /// </summary>
        void AddServerConfiguration(ServerConfigurationData serverConfigurationData);

        /// <summary>
        /// Asynchronously adds server configuration settings.
        /// </summary>
        Task AddServerConfigurationAsync(ServerConfigurationData serverConfigurationData);

        /// <summary>
        /// Returns the settings of all servers together, where GetServerConfigurationData returns
        /// one server's.
        /// </summary>
        ServerConfigurations GetServerConfiguration();

        /// <summary>
        /// Asynchronously gets Server Configuration settings.
        /// </summary>
        Task<ServerConfigurations> GetServerConfigurationAsync();

        ServerConfigurationData GetServerConfigurationData(string serverName);

        /// <summary>
        /// Asynchronously gets server configuration for a given server
        /// </summary>
        Task<ServerConfigurationData> GetServerConfigurationDataAsync(string serverName);

        void RemoveServerConfiguration(string serverName);

        /// <summary>
        /// Asynchronously removes a server from the configuration.
        /// </summary>
        /// <param name="serverName">The server to remove</param>
        Task RemoveServerConfigurationAsync(string serverName);

        /// <summary>
        /// Only a server name is passed, so the status that is sent must come from elsewhere.
        /// </summary>
        void SendServerStatusUpdate(string serverName);

        /// <summary>
        /// Synchronous counterpart of UpdateServerConfigurationAsync.
        /// </summary>
        void UpdateServerConfiguration(ServerConfigurationData serverConfigurationData);

        /// <summary>
        /// Asynchronously updates the server configuration.
        /// </summary>
        Task UpdateServerConfigurationAsync(ServerConfigurationData serverConfigurationData);
    }
}
