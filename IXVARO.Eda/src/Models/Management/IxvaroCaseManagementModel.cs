/*
 * Reads and changes which processing engine a case uses, keeping the management database's case
 * table and the case's project settings file in step. Reads and writes both go through a
 * management connector; the one-argument overload builds that connector from the common settings
 * file. SetProcessingEngine updates the case row first and then rewrites the project file in the
 * case's home directory.
 */
using System.Data.Common;
using VELMELIA.GenUtils.Sql;
using VELMELIA.GenUtils.Util;
using IXVARO.EdaCommon;
using IXVARO.EdaCommon.Configuration;
using IXVARO.Eda.Util;

namespace IXVARO.Eda.Models.Management
{
	/// <summary>
	/// Model for getting the existing IXVARO Management case database.
	/// </summary>
    public class IxvaroCaseManagementModel
    {
        #region "Constants"

        /// <summary>
        /// Shared by every static method and handed to the settings factory whenever the project or
        /// common settings file is loaded.
        /// </summary>
        private static readonly VELMELIA.GenUtils.Encryption.IEncryptor encryptor = new PassProtectorImpl();
        private static readonly IPath path = new PathImpl();

        #endregion "Constants"



        public static IxvaroProcessingEngine GetProcessingEngine(string caseName)
        {
            DbConnector managementConnector = GetIxvaroManagementConnector();

            return GetProcessingEngine(caseName, managementConnector);
        }

        public static IxvaroProcessingEngine GetProcessingEngine(string caseName, DbConnector managementConnector)
        {
            // An invalid connector yields None without running any query, the same result an
            // unknown case name gives.
            if (!managementConnector.AppearsValid())
                return IxvaroProcessingEngine.None;

            // Even when no case has this name, the variable stays NULL and the final SELECT still
            // returns one row. The stored smallint is then cast straight to the enum.
            var processingEngine =
                (IxvaroProcessingEngine)
                QueryStart.WithDatabase(managementConnector)
                    .ReturnsScalar(r => r.GetInt16(0, (short)IxvaroProcessingEngine.None))
                    .WithText(
                        @"
DECLARE @ProcessingEngine smallint
SELECT @ProcessingEngine = [ProcessingEngine]
FROM [dbo].[tblCases] 
WHERE [CaseName] = @Name
SELECT @ProcessingEngine
")
                    .AddStringParameter("@Name", caseName)
                    .Execute();

            return processingEngine;
        }

        public static void SetProcessingEngine(string caseName, string homeDirectory, IxvaroProcessingEngine processingEngine, DbConnector managementConnector)
        {
            ChangeCaseListing(caseName, managementConnector, processingEngine);

            ChangeProjectIni(homeDirectory, processingEngine);
        }

        private static void ChangeCaseListing(string name, DbConnector managementConnector, IxvaroProcessingEngine processingEngine)
        {
            // Matches on case name only; a name with no row updates nothing and raises no SQL
            // error.
            QueryStart.WithDatabase(managementConnector)
                .ReturnsNothing()
                .WithText(
                    @"
UPDATE [dbo].[tblCases] 
SET [ProcessingEngine] = @ProcessingEngine 
WHERE [CaseName] = @Name
")
                .AddIntParameter("@ProcessingEngine", (int)processingEngine)
                .AddStringParameter("@Name", name)
                .Execute();
        }

        private static void ChangeProjectIni(string homeDirectory, IxvaroProcessingEngine processingEngine)
        {
            string iniFile = path.Combine(homeDirectory, IXVARONames.ProjectIniFilename);
            // The factory's result is cast to the concrete project type to set the engine, so a
            // different settings type makes the cast throw before Save runs.
            var projectConfig = ConfigurationSettingsFactory.Instance.GetProjectConfig(iniFile, encryptor);
            ((ProjectIni)projectConfig).ProcessingEngineType = processingEngine;
            projectConfig.Save();
        }

        private static DbConnector GetIxvaroManagementConnector()
        {
            // Each call builds a new factory and re-reads the common settings file; no connector
            // is cached.
            string commonIniPath = Paths.IxvaroCommonIniFile;
            var cf = new ConfigurationSettingsFactory();
            var commonConfig = cf.GetCommonConfig(commonIniPath, encryptor, false);
            return commonConfig.MgmtDbConnector;
        }
    }
}
