using System;
using System.Collections.Generic;

namespace IXVARO.Eda.Licensing.Clients.TemporaryLicensing
{
    /// <summary>
    /// Temporary licensing client. How a temporary serial is validated is not part of this code
    /// (the key cipher half is missing too), so no temporary serial is ever accepted: Connect
    /// refuses, and nothing can be checked out through this client.
    /// </summary>
    internal class TemporaryLicensingClient : ITemporaryLicensingClient
    {
        private readonly LicenseConfiguration LicenseConfiguration;

        private TemporaryLicensingClient(LicenseConfiguration licenseConfiguration)
        {
            LicenseConfiguration = licenseConfiguration;
        }

        public event EventHandler<ConnectionLostEventArgs> LicenseConnectionLost;

        public DateTime? ExpirationDate => null;

        public LicensingClientTypes LicensingClientType => LicensingClientTypes.Temporary;

        public static ITemporaryLicensingClient Create(LicenseConfiguration configuration)
        {
            return new TemporaryLicensingClient(configuration);
        }

        public void Connect()
        {
            // A blank serial raises NotConfiguredException rather than TemporaryLicenseException,
            // so callers can tell a missing serial from a rejected one.
            if (string.IsNullOrWhiteSpace(LicenseConfiguration.TemporarySerial))
            {
                throw new NotConfiguredException("No temporary serial specified");
            }

            throw new TemporaryLicenseException(LicenseConfiguration.TemporarySerial,
                "The temporary serial could not be validated.");
        }

        /// <summary>
        /// This returns false for any argument, including this client's own configuration.
        /// </summary>
        public bool IsValidConfiguration(LicenseConfiguration configuration)
        {
            return false;
        }

        public void CheckIn(EdaLicense license)
        {
            // Check-in, check-out and listing throw NotConnectedException, while the query methods
            // below answer false or zero instead of throwing.
            throw new NotConnectedException();
        }

        public void CheckOut(EdaLicense license)
        {
            throw new NotConnectedException();
        }

        public long GetLicenseCount(EdaLicense license)
        {
            return 0;
        }

        public bool HasLicenses(EdaLicense license)
        {
            return false;
        }

        public bool IsUnlimited(EdaLicense license)
        {
            return false;
        }

        public bool AreCheckoutsValid()
        {
            return false;
        }

        public IEnumerable<LicenseInfo> GetLicenses()
        {
            throw new NotConnectedException();
        }

        public LicenseConfiguration GetLicensingConfiguration()
        {
            return LicenseConfiguration;
        }

        public bool IsPerpetualMaintenanceValid()
        {
            return false;
        }

        /// <summary>
        /// Nothing is held, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
