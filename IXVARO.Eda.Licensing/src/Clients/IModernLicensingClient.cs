/*
 * Combines check-in and check-out, license reading, connecting, listing, configuration checks and
 * a connection-lost event into one disposable client contract.
 */
using System;
using System.Collections.Generic;

namespace IXVARO.Eda.Licensing.Clients
{
    internal interface IModernLicensingClient : IDisposable, ILicenseCheckInCheckOutClient, ILicenseReaderClient
    {
        event EventHandler<ConnectionLostEventArgs> LicenseConnectionLost;

        DateTime? ExpirationDate { get; }

        LicensingClientTypes LicensingClientType { get; }

        /// <summary>
        /// Obsolete without a message, so using it gives a warning, not an error.
        /// </summary>
        [Obsolete]
        bool AreCheckoutsValid();

        void Connect();

        IEnumerable<LicenseInfo> GetLicenses();

        LicenseConfiguration GetLicensingConfiguration();

        bool IsValidConfiguration(LicenseConfiguration configuration);
        bool IsPerpetualMaintenanceValid();
    }
}
