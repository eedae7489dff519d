using System;
using IXVARO.Eda.Licensing;

namespace IXVARO.Eda.Services.Licensing
{
    /// <summary>
    /// Service for Eda License related activities.
    /// </summary>
    public class LicensingService : LicensingServiceBase, ILicensingService
    {
        private readonly ILicenseManagerFactory LicenseManagerFactory;

        private readonly LicenseClients LicenseClients;
        private IEdaLicenseManager currentLicenseManager;

        /// <summary>
        /// Event raised when there is a detected loss of connection to a license server.
        /// </summary>
        public event EventHandler<LicenseConnectionLostEventArgs> LicenseConnectionLost;

        /// <summary>
        /// Creates a new instance of the licensing service.
        /// </summary>
        /// <param name="licenseClients">License clients to utilize when connecting to the licensing servers</param>
        public LicensingService(LicenseClients licenseClients) : this(new LicenseManagerFactory(), licenseClients)
        {
        }

        /// <summary>
        /// Creates a new instance of the licensing service. 
        /// </summary>
        /// <param name="licenseManagerFactory">a class responsible for that can create instances of ILicenseManager</param>
        /// <param name="licenseClients">License clients to utilize when connecting to the licensing servers</param>
        internal LicensingService(ILicenseManagerFactory licenseManagerFactory, LicenseClients licenseClients)
        {
            LicenseManagerFactory = licenseManagerFactory;
            LicenseClients = licenseClients;
        }

        public void Dispose()
        {
        }

        public void AuthorizeProcess(LicenseProcess process)
        {
            ThrowIfNotConnected();
            CheckOutProcess(process);
        }

        public void DeAuthorizeProcess(LicenseProcess process)
        {
            ThrowIfNotConnected();
            CheckInProcess(process);
        }

        public void Connect(LicensingConfiguration licensingConfiguration)
        {
            // The handler is removed from the old manager so a replaced connection no longer
            // raises events here.
            if (currentLicenseManager != null)
            {
                currentLicenseManager.LicenseConnectionLost -= CurrentLicenseManagerOnLicenseConnectionLost;
            }

            IEdaLicenseManager licenseManager = LicenseManagerFactory.CreateLicenseManager(LicenseClients, licensingConfiguration);

            // Connect runs before the field is replaced, so if it throws, the previous manager
            // stays in the field but no longer has the handler attached.
            licenseManager.Connect();

            currentLicenseManager = licenseManager;
            currentLicenseManager.LicenseConnectionLost += CurrentLicenseManagerOnLicenseConnectionLost;
        }

        public bool IsValidConfiguration(LicensingConfiguration licensingConfiguration)
        {
            return LicenseManagerFactory.IsValidConfiguration(LicenseClients, licensingConfiguration);
        }

        public bool CanPerformProcess(LicenseProcess process)
        {
            // Activities that need no license are always allowed, even when not connected.
            if (process == LicenseProcess.None)
                return true;

            // Before Connect this reports false instead of throwing.
            if (currentLicenseManager == null)
            {
                return false;
            }

            var license = GetEdaLicense(process);
            return currentLicenseManager.HasLicense(license);
        }

        /// <summary>
        /// Checkin a license.
        /// </summary>
        /// <param name="license"></param>
        protected override void CheckInEdaLicense(EdaLicense license)
        {
            // Assumes a connection; callers go through DeAuthorizeProcess, which checks for it
            // first.
            currentLicenseManager.CheckIn(license);
        }

        /// <summary>
        /// Checkout a license.
        /// </summary>
        /// <param name="license"></param>
        protected override void CheckOutEdaLicense(EdaLicense license)
        {
            currentLicenseManager.CheckOut(license);
        }

        private void CurrentLicenseManagerOnLicenseConnectionLost(object sender, EventArgs eventArgs)
        {
            // The raised args carry no exception, because the manager's event gives no error
            // detail.
            OnLicenseConnectionLost(new LicenseConnectionLostEventArgs());
        }

        private void OnLicenseConnectionLost(LicenseConnectionLostEventArgs e)
        {
            // With no subscribers, a connection loss is silently ignored.
            if (LicenseConnectionLost != null)
            {
                LicenseConnectionLost(this, e);
            }
        }

        private void ThrowIfNotConnected()
        {
            if (currentLicenseManager == null)
            {
                throw new NotConnectedException();
            }
        }
    }
}
