/*
 * Connection root for TurboImport that lays out each case's data folder under a IXVARO case
 * directory. After a case is created, it writes the project ini, records the case name in the case
 * database, registers the case in the management database and adds a IXVARO direct export.
 * PrepareForCaseCreation must run before ApplyPostCreationChanges, because the second reads the
 * IxvaroCaseDir that the first writes into the options. File and directory access goes through the
 * IDirectory and IPath wrappers.
 */
using Ixvaro.EdaIntegration.Case;
using EdaIntegrationContract;
using EdaIntegrationContract.Case;
using EdaIntegrationContract.Exports;
using VELMELIA.GenUtils.Encryption;
using VELMELIA.GenUtils.Sql;
using VELMELIA.GenUtils.Util;
using IXVARO.Eda.Models;
using IXVARO.Eda.Models.Management;
using IXVARO.Eda.Util;
using IXVARO.EdaCommon;
using IXVARO.EdaCommon.Configuration;
using System;
using System.Collections.Generic;

namespace Ixvaro.EdaIntegration
{
    /// <summary>
    /// IXVARO direct-import entry point; cases keep their data in a hidden subfolder under the IXVARO
    /// case directory, which also holds the project ini file.
    /// </summary>
    internal class TurboImportRoot : ITurboImportIntegration, IExploreIntegration, IProcessingTypeCaseInitializer
    {
        private readonly ApiEnvironment _apiEnvironment;
        private CaseManager _caseManager;
        private readonly IDirectory _directory = new DirectoryImpl();
        private readonly IPath _path = new PathImpl();
        /// <summary>
        /// Handed to the project config that SaveProjectIni loads.
        /// </summary>
        private readonly IEncryptor encryptor = new PassProtectorImpl();

        internal TurboImportRoot(ApiEnvironment environment)
        {
            _apiEnvironment = environment;
        }

        public ICaseManager Cases => _caseManager ?? (_caseManager = new CaseManager(_apiEnvironment, this));

        internal ManagementStoreProxy ManagementStore
        {
            get
            {
                // A new proxy is built on every read, over the current environment. A null
                // environment gives a proxy whose calls do nothing.
                return new ManagementStoreProxy(_apiEnvironment?.EdaEnvironment);
            }
        }

        public void ApplyPostCreationChanges(Case.Case apiCase, CaseCreateOptions options)
        {
            // IxvaroCaseDir comes from PrepareForCaseCreation, so that call must come first.
            var projectInipath = _path.Combine(options.Properties.IxvaroCaseDir, IXVARONames.ProjectIniFilename);
            // The ini is saved first because the settings it returns supply the name and other
            // fields for the next two steps.
            var legacySettings = SaveProjectIni(projectInipath, apiCase);
            // The name comes from the saved settings, which SaveProjectIni set to the case name.
            UpdateIxvaroProps(apiCase.EdaCase.Connector, legacySettings.Name);
            // Registration uses the management connection, whereas the previous step used the
            // case's own connector.
            AddToIxvaroCaseList(_apiEnvironment.EdaEnvironment.UnderlyingDbConn, options.Properties.IxvaroCaseDir, legacySettings);
            // The export points at the case directory and at the ini just written.
            InitializeIxvaroDirectExport(apiCase, options.Properties.IxvaroCaseDir, projectInipath);
        }

        /// <summary>
        /// Normalises either form of the home directory. For example, C:\Cases\A and
        /// C:\Cases\A\&lt;subdir&gt; both give the IXVARO dir C:\Cases\A and the home dir
        /// C:\Cases\A\&lt;subdir&gt;.
        /// </summary>
        public void PrepareForCaseCreation(CaseCreateOptions options)
        {
            var originalHomeDirectory = options.HomeDirectory;
            // EndsWith here is case-sensitive and culture-sensitive, so a path whose last part
            // differs only in letter case is treated as the case directory and gets the
            // subdirectory appended.
            var ixvaroCaseDir = originalHomeDirectory;
            //strip _casedata if it exists
            if (originalHomeDirectory.EndsWith(IXVARONames.EdaCaseSubDirectory))
                ixvaroCaseDir = _path.GetDirectoryName(originalHomeDirectory);

            if (!originalHomeDirectory.EndsWith(IXVARONames.EdaCaseSubDirectory))
            {
                // Appending the subdirectory makes the home directory the data folder inside the
                // case directory.
                originalHomeDirectory = _path.Combine(ixvaroCaseDir, IXVARONames.EdaCaseSubDirectory);
            }
            // The folder is created and hidden only when absent, so an existing folder keeps its
            // current attributes.
            if (!_directory.Exists(originalHomeDirectory))
            {
                _directory.CreateDirectory(originalHomeDirectory);
                _directory.MarkAsHidden(originalHomeDirectory);
            }

            // Both values are written back into the caller's options, which is how
            // ApplyPostCreationChanges later finds the case directory.
            options.HomeDirectory = originalHomeDirectory;
            options.Properties.IxvaroCaseDir = ixvaroCaseDir;
        }

        /// <summary>
        /// Brings an existing case up to IXVARO form, using the same directory normalisation as case
        /// creation, and runs its steps only where they are missing.
        /// </summary>
        public void PrepareEDLCaseConversion(Case.Case apiCase)
        {
            var edaCase = apiCase.EdaCase;
            var homeDir = edaCase.HomeDir;

            var ixvaroCaseDir = homeDir;
            //strip _casedata if it exists
            if (homeDir.EndsWith(IXVARONames.EdaCaseSubDirectory))
                ixvaroCaseDir = _path.GetDirectoryName(homeDir);

            if (!homeDir.EndsWith(IXVARONames.EdaCaseSubDirectory))
                homeDir = _path.Combine(ixvaroCaseDir, IXVARONames.EdaCaseSubDirectory);

            if (!_directory.Exists(homeDir))
            {
                _directory.CreateDirectory(homeDir);
                _directory.MarkAsHidden(homeDir);
            }

            edaCase.Properties.IxvaroCaseDir = ixvaroCaseDir;
            // This uses apiCase.Name directly, whereas case creation uses the name from the saved
            // settings.
            UpdateIxvaroProps(edaCase.Connector, apiCase.Name);
            // A IXVARO export is added only when the case has no active export, so a case that
            // already has an active export keeps it.
            if (apiCase.Exports.ActiveExport == null)
            {
                var projectInipath = _path.Combine(ixvaroCaseDir, IXVARONames.ProjectIniFilename);
                InitializeIxvaroDirectExport(apiCase, ixvaroCaseDir, projectInipath);
            }

            // Filter setup is keyed on the DuplicatesFilter definition; if it exists, no filters
            // are created, so a rerun does not add them again.
            if (edaCase.FiltersModel.GetFilterDefinition("DuplicatesFilter") == null)
            {
                edaCase.FiltersModel.CreateAndInitializeFiltersForNewCase(false);
            }
        }

        /// <summary>
        /// Each call inserts one management row with no check for an existing one, so calling it
        /// twice registers the case twice. The only caller omits active, so rows are active with a
        /// null DateInactive, and both the created and last-opened dates get the current local
        /// time.
        /// </summary>
        private void AddToIxvaroCaseList(DbConnector managementConnector, string homeDir, IProjectSettings settings, bool active = true)
        {
            var qry = QueryStart.WithDatabase(managementConnector)
                .ReturnsNothing()
                .WithText(@"
INSERT INTO [dbo].[TblCases]
    ([CaseName]
    ,[CaseDir]
    ,[Description]
    ,[ProjectID]
    ,[DataEngine]
    ,[ProphetEnabled]
    ,[Active]
    ,[DateInactive]
    ,[DateCreated]
    ,[DateLastOpened]
    ,[ProcessingEngine])
VALUES
    (@CaseName
    ,@CaseDir
    ,@Description
    ,@ProjectID
    ,@DataEngine
    ,@ProphetEnabled
    ,@Active
    ,@DateInactive
    ,@DateCreated
    ,@DateLastOpened
    ,@ProcessingEngine)
")
                .AddStringParameter("CaseName", settings.Name)
                .AddStringParameter("CaseDir", homeDir)
                .AddStringParameter("Description", settings.Description)
                .AddIntNullableParameter("ProjectID", null as int?)
                .AddIntNullableParameter("DataEngine", (int)settings.EngineType)
                .AddStringNullableParameter("ProphetEnabled", "0")
                .AddBoolNullableParameter("Active", active)
                .AddDateTimeNullableParameter("DateInactive", active ? (DateTime?)null : DateTime.Now)
                .AddDateTimeNullableParameter("DateCreated", DateTime.Now)
                .AddDateTimeNullableParameter("DateLastOpened", DateTime.Now)
                .AddShortNullableParameter("ProcessingEngine", (short)settings.ProcessingEngineType);

            qry.Execute();
        }

        /// <summary>
        /// Runs against the case database, not the management one. The IF NOT EXISTS guard leaves
        /// an existing CaseName property unchanged.
        /// </summary>
        private static void UpdateIxvaroProps(DbConnector caseConnector, string caseName)
        {
            var qry = QueryStart.WithDatabase(caseConnector)
                .ReturnsNothing()
                .WithText(@"
IF NOT EXISTS (SELECT * FROM [dbo].[tblProps] WHERE [Name]=@Name)
BEGIN
	INSERT INTO [dbo].[tblProps]
		([Name]
		,[Value])
	VALUES
		(@Name
		,@Value)
END
")
                .AddStringParameter("Name", "CaseName")
                .AddStringParameter("Value", caseName);

            qry.Execute();
        }

        private void InitializeIxvaroDirectExport(Case.Case apiCase, string ixvaroCaseDir, string ixvaroCaseIni)
        {
            // The export has a fixed name and points at the IXVARO case dir and its ini so the import
            // finds the project.
            IExport ixvaroDirect = apiCase.Exports.Create("IXVARO_Direct", ExportType.IXVARODirect, ixvaroCaseDir);
            // IxvaroCaseName and IxvaroCaseIni are set on the config before Update, which writes
            // them back together with the ordering.
            ixvaroDirect.Config.IxvaroCaseName = apiCase.Name;
            ixvaroDirect.Config.IxvaroCaseIni = ixvaroCaseIni;

            // This is the same two-level ordering as the DalveVan export: attachment level first,
            // then document-level sort order.
            var orderBys = new List<ExportSetOrderBy>();
            orderBys.Add(ExportSetOrderBy.SortByDocumentAttachmentLevel);
            orderBys.Add(ExportSetOrderBy.SortByDocumentLevelSortOrder);

            ixvaroDirect.Config.ExportSetOrderBys = orderBys;
            apiCase.Exports.Update(ixvaroDirect);
        }

        /// <summary>
        /// Loads the project config for the ini path, overwrites its identity and connection fields
        /// from the case, saves it and returns it. Fields not assigned here keep whatever
        /// GetProjectConfig returned.
        /// </summary>
        private IProjectSettings SaveProjectIni(string projectIni, Case.Case apiCase)
        {
            var settings = ConfigurationSettingsFactory.Instance.GetProjectConfig(projectIni, encryptor);

            settings.Name = apiCase.Name;
            settings.Client = apiCase.Client;
            settings.Description = apiCase.Description;
            settings.EngineType = DatabaseEngine.SqlServer;
            // Connection settings are copied from the case's own database connector, with the
            // engine fixed to SqlServer.
            settings.Server = apiCase.EdaCase.Connector.Server;
            settings.Username = apiCase.EdaCase.Connector.Login;
            settings.SetPassword(apiCase.EdaCase.Connector.Password);
            settings.UseWindowsAuthentication = apiCase.EdaCase.Connector.UseWindowsAuthentication;

            //Processing stuffs
            settings.ProcessingEngineType = IxvaroProcessingEngine.Eda;

            // Save must come after all the assignments so the written ini holds them.
            // AddToIxvaroCaseList later reads EngineType and ProcessingEngineType from the
            // returned object.
            settings.Save();

            return settings;
        }
    }
}
