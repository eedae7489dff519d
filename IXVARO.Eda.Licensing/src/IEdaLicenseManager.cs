/*
 * The public licensing surface. It covers check-in and check-out by EdaLicense, connecting,
 * listing, a single-license check, and reporting connection loss through a plain EventArgs event.
 */
using System;
using System.Collections.Generic;

namespace IXVARO.Eda.Licensing
{
    /// <summary>
    /// Defines methods to check-in/check-out of licenses.
    /// </summary>
    public interface IEdaLicenseManager : IDisposable
    {
        event EventHandler<EventArgs> LicenseConnectionLost;
        DateTime? ExpirationDate { get; }
        void CheckIn(EdaLicense license);
        void CheckOut(EdaLicense license);
        void Connect();
        IEnumerable<LicenseInfo> GetLicenses();
        bool HasLicense(EdaLicense licenseCode);
        bool IsPerpetualMaintenanceValid();
    }
}
