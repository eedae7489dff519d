/*
 * Static entry point that wires a TinyIoC container once, through the bootstrapper in the static
 * constructor, and resolves license managers from it for a named server. CanConnectToServer only
 * tests a freshly resolved manager, while ConnectToServer also sets up its connection and keeps it
 * as ActiveLicenseManager.
 */
using IXVARO.Licensing.Bootstrap;
using IXVARO.Licensing.Core.Managers;
using IXVARO.Licensing.Services.Config;
using TinyIoC;

namespace IXVARO.Licensing.Core
{
    public static class LicensingFramework
    {
        private const ConfigurationMode configurationMode = ConfigurationMode.Prod;
        private static readonly TinyIoCContainer Container = new TinyIoCContainer();
        
        static LicensingFramework()
        {
            TinyIocBootstrapper.Setup(Container);
        }

        /// <summary>
        /// Stays null until ConnectToServer completes; each later call replaces it.
        /// </summary>
        public static ILicenseManager ActiveLicenseManager { get; private set; }

        /// <summary>
        /// The getter always reports Prod; assigning Prod does nothing, and any other mode is
        /// forwarded to the container's configuration service.
        /// </summary>
        internal static ConfigurationMode ConfigurationMode
        {
            get { return ConfigurationMode.Prod; }
            set
            {
                if (value.Equals(ConfigurationMode.Prod))
                {
                    return;
                }

                SetConfigurationMode(value);
            }
        }

        public static bool CanConnectToServer(string licenseServer)
        {
            return NewLicenseManager(licenseServer).CanConnect();
        }

        public static void ConnectToServer(string licenseServer)
        {
            // SetupConnection runs only when the resolved manager is the concrete LicenseManager;
            // other implementations are stored without it.
            var licenseManager = NewLicenseManager(licenseServer);
            (licenseManager as LicenseManager)?.SetupConnection();
            ActiveLicenseManager = licenseManager;
        }

        private static ILicenseManager NewLicenseManager(string licenseServer)
        {
            // The override key must match the constructor parameter name so the server string
            // reaches the manager's constructor.
            return Container.Resolve<ILicenseManager>( new NamedParameterOverloads
            {
                { "licenseServer",licenseServer }
            });
        }

        private static void SetConfigurationMode(ConfigurationMode newConfigurationMode)
        {
            Container.Resolve<IConnectionModeConfigService>().SetConfigurationMode( newConfigurationMode );
        }
    }
}
