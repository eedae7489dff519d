/*
 * Splits server connection work across three collaborators: one validator answers whether a name
 * is a valid license server, another whether a connection to it already exists, and a connector
 * performs the connect.
 */
using IXVARO.Licensing.Sentinel.Rms.Connection;

namespace IXVARO.Licensing.Models
{
    internal class ConnectionModel : IConnectionModel
    {
        private readonly IConnectionValidator ConnectionValidator;
        private readonly ILicenseServerConnect LicenseServerConnect;
        private readonly IServerValidator ServerValidator;

        public ConnectionModel(IServerValidator serverValidator, IConnectionValidator connectionValidator,
            ILicenseServerConnect licenseServerConnect)
        {
            ServerValidator = serverValidator;
            ConnectionValidator = connectionValidator;
            LicenseServerConnect = licenseServerConnect;
        }

        /// <summary>
        /// Only validates the server name; it does not open a connection.
        /// </summary>
        public bool CanConnect(string licenseServer)
        {
            return ServerValidator.IsValidLicenseServer(licenseServer);
        }

        public void Connect(string licenseServer)
        {
            LicenseServerConnect.Connect(licenseServer);
        }

        /// <summary>
        /// Asks whether a connection to this server is already in place, not whether the server
        /// itself is valid.
        /// </summary>
        public bool IsConnectionValid(string licenseServer)
        {
            return ConnectionValidator.IsAlreadyConnected(licenseServer);
        }
    }
}
