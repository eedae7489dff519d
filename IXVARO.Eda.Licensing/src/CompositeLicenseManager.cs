using IXVARO.Eda.Licensing.Clients;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVARO.Eda.Licensing
{
    /// <summary>
    /// Tries each client from the factory pipeline in order and forwards every license call to the
    /// first one that connects.
    /// </summary>
    internal class CompositeLicenseManager : IEdaLicenseManager
    {
        /// <summary>
        /// The factory that produces the client pipeline.
        /// </summary>
        private readonly IClientFactory ClientFactory;

        /// <summary>
        /// Stores the license configuration settings.
        /// </summary>
        private readonly LicenseConfiguration Configuration;

        /// <summary>
        /// Denotes which clients are valid. This is filled in on the <see cref="LicenseManagerFactory"/>.
        /// </summary>
        private readonly LicensingClientTypes LicensingClientTypes;

        /// <summary>
        /// The client to use for licensing. This is initialized during the <see cref="Connect"/> method.
        /// <remarks>
        /// If the <see cref="Connect"/> operation fails, <see cref="currentClient"/> will be left in the
        /// initialized state (that is, not connected).
        /// </remarks>
        /// </summary>
        private IModernLicensingClient currentClient;

        /// <summary>
        /// Initializes a new instance of the <see cref="CompositeLicenseManager"/> class.
        /// </summary>
        public CompositeLicenseManager(
            IClientFactory clientFactory,
            LicensingClientTypes licensingClientTypes,
            LicenseConfiguration configuration)
        {
            ClientFactory = clientFactory;
            LicensingClientTypes = licensingClientTypes;
            Configuration = configuration;
        }

        /// <summary>
        /// Indicates something happened on a license client that resulted in the client losing its connection
        /// to its isolator.
        /// </summary>
        public event EventHandler<EventArgs> LicenseConnectionLost;

        public DateTime? ExpirationDate
        {
            get
            {
                ThrowIfNotConnected();

                return currentClient.ExpirationDate;
            }
        }

        public void CheckIn(EdaLicense edaLicense)
        {
            ThrowIfNotConnected();

            currentClient.CheckIn(edaLicense);
        }

        public void CheckOut(EdaLicense edaLicense)
        {
            ThrowIfNotConnected();

            currentClient.CheckOut(edaLicense);
        }

        /// <summary>
        /// Throws CannotConnectException when the pipeline is empty or every client fails with a
        /// LicenseException. Any other exception disposes that client and propagates without trying
        /// the remaining clients.
        /// </summary>
        public void Connect()
        {
            ICollection<IModernLicensingClient> clients = ClientFactory.CreateClientPipeline(LicensingClientTypes, Configuration);

            if (!clients.Any())
            {
                throw new CannotConnectException("No enabled license clients");
            }

            IDictionary<LicensingClientTypes, LicenseException> exceptions = new Dictionary<LicensingClientTypes, LicenseException>();

            foreach (IModernLicensingClient client in clients)
            {
                try
                {
                    client.Connect();

                    // Set only after the client's Connect succeeds, so a failing client never
                    // becomes current and ThrowIfNotConnected keeps throwing.
                    currentClient = client;

                    // Subscribed through a weak wrapper so the client does not keep this manager
                    // alive. Once the manager is collected, lost-connection events are dropped.
                    currentClient.LicenseConnectionLost += new WeakEventHandler<ConnectionLostEventArgs>(CurrentClientOnLicenseConnectionLost).Handler;
                    return;
                }
                catch (LicenseException exception)
                {
                    // Failed clients are disposed before moving on. Only the connected client is
                    // kept, and Dispose releases it later.
                    client.Dispose();

                    // Keyed by client type. Each type appears at most once in the factory
                    // pipeline, so Add never meets a duplicate key.
                    exceptions.Add(client.LicensingClientType, exception);
                }
                catch (Exception)
                {
                    client.Dispose();

                    throw;
                }
            }

            if (exceptions.Any())
            {
                // A type that did not fail, or was not enabled, maps to null, and
                // GetLicenseMessages leaves it out.
                LicenseException softwareLicensingException = exceptions.GetValueOrDefault(LicensingClientTypes.Software, null);

                LicenseException temporaryLicensingException = exceptions.GetValueOrDefault(LicensingClientTypes.Temporary, null);

                throw new CannotConnectException(softwareLicensingException, temporaryLicensingException);
            }

            throw new CannotConnectException("No discernible issue was encountered. Please try your request again.");
        }

        public IEnumerable<LicenseInfo > GetLicenses()
        {
            ThrowIfNotConnected();

            return currentClient.GetLicenses();
        }

        public bool HasLicense(EdaLicense licenseCode)
        {
            ThrowIfNotConnected();

            return currentClient.HasLicenses(licenseCode);
        }

        public void Dispose()
        {
            if (currentClient != null)
            {
                currentClient.Dispose();
            }
        }

        public bool IsPerpetualMaintenanceValid()
        {
            return currentClient.IsPerpetualMaintenanceValid();
        }

        /// <summary>
        /// Forwards with EventArgs.Empty, so the client's ConnectionLostEventArgs, including its
        /// Exception, are not passed on.
        /// </summary>
        private void CurrentClientOnLicenseConnectionLost(object sender, ConnectionLostEventArgs connectionLostEventArgs)
        {
            LicenseConnectionLost?.Invoke(this, EventArgs.Empty);
        }

        private bool IsConnected()
        {
            return currentClient != null;
        }

        /// <summary>
        /// Connected only means a client has been selected. The client's own state is not checked
        /// again.
        /// </summary>
        private void ThrowIfNotConnected()
        {
            if (!IsConnected())
            {
                throw new NotConnectedException();
            }
        }
    }
}
