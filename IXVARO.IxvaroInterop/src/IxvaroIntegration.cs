using IXVARO.EdaCommon;
using IXVARO.EdaCommon.Configuration;
using IXVARO.IxvaroInterop.Configuration;
using IXVARO.IxvaroInterop.Document;
using IXVARO.IxvaroInterop.EdSessions;
using IXVARO.IxvaroInterop.FileTypeManagement;

namespace IXVARO.IxvaroInterop
{
    /// <summary>
    /// Represents a IXVARO System deployment, providing ways to access <see cref="IxvaroCase"/> instances
    /// and perform other IXVARO-system-wide tasks.
    /// </summary>
    public class IxvaroIntegration
    {
        /// <summary>
        /// Static, so every IxvaroIntegration instance and every case manager share one file type
        /// management manager.
        /// </summary>
        static readonly IFileTypeManagementManager fileTypeManagementManager = new FileTypeManagementManager();
        static readonly IConfigurationSettingsFactory configSettingsFactory = new ConfigurationSettingsFactory();


        /// <summary>
        /// Provides ways for opening IXVARO cases and a way to obtain their case properties.
        /// </summary>
        public IxvaroCaseManager CaseManager { get; } = new IxvaroCaseManager(fileTypeManagementManager);

        public IFileTypeManagementManager FileTypeManagement
        {
            get { return fileTypeManagementManager; }
        }


        /// <summary>
        /// Gets system information pertaining to the IXVARO System.
        /// </summary>
        public IIxvaroSystemSettings IxvaroSystemSettings
        {
            // The system configuration is fetched again on each read, not cached.
            get { return configSettingsFactory.GetIxvaroSystemConfig(); }
        }
    }
}
