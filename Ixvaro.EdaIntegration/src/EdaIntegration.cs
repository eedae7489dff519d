/*
 * Public entry point that turns an optional management database connection string into a connected
 * environment and wraps it in the root object for DalveVan, Explore or TurboImport work. Each
 * Connect method calls InitializeEnvironment with its own processing type. A blank string makes
 * FindDbConnector read the machine-wide common settings ini, and any other string is parsed
 * directly. The two upgrade-related exceptions from connecting are rethrown as the contract's
 * exception types with user-facing text. FindDbConnector writes the static Paths settings and
 * leaves them changed for the rest of the process.
 */
using EdaIntegrationContract;
using EdaIntegrationContract.Case;
using VELMELIA.GenUtils.Sql;
using IXVARO.Eda.Roots;
using System;
using System.IO;
using IXVARO.Eda.Models;
using IXVARO.EdaCommon;
using IXVARO.EdaCommon.Configuration;
using IXVARO.Eda.Util;

namespace Ixvaro.EdaIntegration
{
    public class EdaIntegration : IEdaIntegration
    {
        public EdaIntegration()
        {
        }

        #region Connecting

        public IDalveVanIntegration ConnectToDalveVan(string mgmtDbConnectionString = null)
        {
            return new DalveVanRoot(InitializeEnvironment(CaseProcessingType.DalveVan, mgmtDbConnectionString));
        }

        public IExploreIntegration ConnectToExplore(string mgmtDbConnectionString = null)
        {
            // Explore uses the Eda processing type, so it shares DalveVan's settings file and
            // migration message.
            return new ExploreRoot(InitializeEnvironment(CaseProcessingType.Eda, mgmtDbConnectionString));
        }

        public ITurboImportIntegration ConnectToTurboImport(string mgmtDbConnectionString = null)
        {
            return new TurboImportRoot(InitializeEnvironment(CaseProcessingType.TurboImport, mgmtDbConnectionString));
        }

        private static DbConnector FindDbConnector(CaseProcessingType processingType)
        {
            // The settings directory sits under the common application data folder, which all
            // users of the machine share.
            var commonSettingsDir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"ZalsaRen\EdAnalyzer\Settings");
            // Only TurboImport reads IxvaroCommonIniFilename, while Eda and DalveVan read
            // CommonIniSettingsFilename.
            var commonSettingsFileName = processingType == CaseProcessingType.TurboImport
                ? IXVARONames.IxvaroCommonIniFilename
                : IXVARONames.CommonIniSettingsFilename;

            if (!string.IsNullOrEmpty(commonSettingsDir))
            {
                Paths.CommonSettingsDir = commonSettingsDir;
            }

            if (!string.IsNullOrEmpty(commonSettingsFileName))
            {
                // This must follow the directory assignment, because it combines with
                // Paths.CommonSettingsDir as just set rather than with the local variable.
                Paths.CommonSettingsIniFile = System.IO.Path.Combine(Paths.CommonSettingsDir, commonSettingsFileName);
            }

            var configSettingsFactory = new ConfigurationSettingsFactory();
            var commonConfig = configSettingsFactory.GetCommonConfig(new PassProtectorImpl());

            // Only the management database connector is taken from the loaded common config.
            return commonConfig.MgmtDbConnector;
        }

        /// <summary>
        /// Eda and DalveVan map to one application name for the migration message. Any other value
        /// throws ArgumentOutOfRangeException, and because this is called inside a catch block,
        /// that exception would replace the migration exception.
        /// </summary>
        private static string GetMigrationApplication(CaseProcessingType processingType)
        {
            switch (processingType)
            {
                case CaseProcessingType.Eda:
                case CaseProcessingType.DalveVan:
                    return "PriviDor Explore";
                case CaseProcessingType.TurboImport:
                    return "PriviDor IXVARO";
                default:
                    throw new ArgumentOutOfRangeException(nameof(processingType));
            }
        }

        private static ApiEnvironment InitializeEnvironment(CaseProcessingType processingType, string mgmtDbConnectionString)
        {
            try
            {
                // Null, empty or whitespace-only input, for example "  ", falls back to the
                // settings file. Anything else must be a string that DbConnector.Parse accepts.
                var dbConnector = string.IsNullOrWhiteSpace(mgmtDbConnectionString)
                    ? FindDbConnector(processingType)
                    : DbConnector.Parse(mgmtDbConnectionString);

                var edaEnv = new EarlyDataAnalyzerRoot()
                    .ConnectToEdaEnvironment(dbConnector);
                return new ApiEnvironment(processingType, edaEnv);
            }
            catch (IXVARO.Eda.MigrationsRequiredException mre)
            {
                // The original exception is kept as the inner exception, so its details survive
                // the translation to the contract type.
                throw new EdaIntegrationContract.MigrationsRequiredException(
                    "Unable to open management store, migrations required. Please open " + GetMigrationApplication(processingType) + " to perform the migrations and try again", mre);
            }
            catch (IXVARO.Eda.ProgramUpdateRequiredException pre)
            {
                throw new EdaIntegrationContract.ProgramUpdateRequiredException("Unable to open management store, program update is required. Please install program update on this machine and try again", pre);
            }
        }

        #endregion Connecting

        /// <summary>
        /// These read static Paths values, so they reflect whatever Paths holds at the moment of
        /// reading.
        /// </summary>
        public static string ApplicationInstallationPath => Paths.IxvaroInstallationDir;
        public static string EdaIntegration32LibraryFilePath => Paths.EdaIntegration32LibraryFilePath;
        public static string EdaIntegration64LibraryFilePath => Paths.EdaIntegration64LibraryFilePath;
    }
}
