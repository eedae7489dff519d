/*
 * Creates, opens, migrates and deletes case databases and their home directories, and checks the
 * program-level setup. Schema state is read through a schema manager that GetSchemaManager builds
 * on each call, and its migration provider opens the case lazily through OpenCaseInternal.
 * OpenCase refuses to continue when migrations or a program update are needed. Creation and
 * migration both finish by writing the schema version into the environment's case listings, and
 * both can seed the Activities table and the source application list file. Schema manager
 * failures, and in MigrateCase any failure, are rewrapped as SchemaMigrationException with the
 * failing step named in the message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using VELMELIA.GenUtils.Windows;
using VELMELIA.Logging;
using IXVARO.Eda.Config;
using IXVARO.Eda.Management;
using IXVARO.Eda.Migration;
using IXVARO.Eda.Services.Licensing;
using IXVARO.EdaCommon;
using IXVARO.EdaData;
using IXVARO.EdaData.Audit;
using IXVARO.EdaData.Management;
using IXVARO.EdaRepository;

namespace IXVARO.Eda.Models.Management
{
    internal sealed class ManagementModel : IManagementModel
    {
        private readonly IEdaCaseFactory EdaCaseFactory;
        private readonly IEdaEnvironment ParentEdaEnvironment;

        private readonly IEdaDatabaseRepositoryProvider RepositoryProvider;
        /// <summary>
        /// Seed entries for the source application list; SaveSourceApps merges them with any
        /// existing file instead of replacing it.
        /// </summary>
        private static readonly IEnumerable<string> DefaultSourceAppList = new[]
        {
            "<No Source Specified>",
            "Adobe Acrobat",
            "AutoVue Suite",
            "Binary/Hex Printer",
            "Corel WordPerfect",
            "eDrawings Viewer",
            "Image Printer",
            "Internet Explorer",
            "IrfanView",
            "Microsoft Excel",
            "Microsoft Outlook",
            "Microsoft PowerPoint",
            "Microsoft Visio",
            "Microsoft Word",
            "Microsoft Project",
            "Native PDF Printer",
            "Quick View Plus",
            "Shell Printer",
            "Snapshot Viewer",
            "Text/RTF Printer",
            "VoloView Express"
        };
        /// <summary>
        /// UTF-8 without a byte order mark, used both to read and to write the list files, so
        /// written files carry no BOM.
        /// </summary>
        private static readonly Encoding IxvaroListEncoding = new UTF8Encoding(false);
        #region "Constants and readonly values"

        /// <summary>
        /// -1 means not yet computed; GetRequiredSchemaVersion fills it once and every later read
        /// returns the cached value.
        /// </summary>
        private static int requiredSchemaVersion = -1;

        #endregion "Constants and readonly values"

        #region "Constructors"

        internal ManagementModel(IEdaEnvironment edaEnvironment, IEdaDatabaseRepositoryProvider repositoryProvider,
            IEdaCaseFactory edaCaseFactory)
        {
            ParentEdaEnvironment = edaEnvironment;
            RepositoryProvider = repositoryProvider;
            EdaCaseFactory = edaCaseFactory;
        }

        #endregion "Constructors"

        #region "Properties"

        public static int RequiredSchemaVersion
        {
            get { return GetRequiredSchemaVersion(); }
        }

        /// <summary>
        /// With HomeDirectory C:\Data and a blank cases directory the result is C:\Data\cases. With
        /// any non-blank cases directory it is C:\Data itself, never the cases directory value.
        /// </summary>
        public string DefaultCaseDirectory
        {
            get
            {
                // If the IXVARO Cases Directory has been set at install time from the custom installer (passed as a prop on the command line)
                // or user intervention on th care directory form during setup, use the shared home directory
                if (!string.IsNullOrWhiteSpace(ParentEdaEnvironment.SharedProperties.IxvaroCasesDirectory))
                    return ParentEdaEnvironment.SharedProperties.HomeDirectory;

                // Otherwise the case directory is hard-coded to <shared homedir>\cases
                return Path.Combine(ParentEdaEnvironment.SharedProperties.HomeDirectory, "cases");
            }
        }

        #endregion "Properties"

        /// <summary>
        /// True only for MigrationRequired; a ProgramUpdateRequired status returns false here and
        /// is left to CaseRequiresProgramUpdate.
        /// </summary>
        public bool CaseRequiresMigrations(DbConnector connector, string homeDirectory)
        {
            try
            {
                var schemaManager = GetSchemaManager(connector, homeDirectory);
                return schemaManager.GetMigrationStatus() == SchemaManager.MigrationStatus.MigrationRequired;
            }
            catch (SchemaManager.SchemaManagerException ex)
            {
                throw new SchemaMigrationException("Failed to determine if migrations are required. " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Builds its own schema manager instead of sharing one with CaseRequiresMigrations, so
        /// OpenCase reads the status twice.
        /// </summary>
        public bool CaseRequiresProgramUpdate(DbConnector connector, string homeDirectory)
        {
            try
            {
                var schemaManager = GetSchemaManager(connector, homeDirectory);
                var schemaManagerGetMigrationStatus = schemaManager.GetMigrationStatus();
                return schemaManagerGetMigrationStatus == SchemaManager.MigrationStatus.ProgramUpdateRequired;
            }
            catch (SchemaManager.SchemaManagerException ex)
            {
                throw new SchemaMigrationException("Failed to determine if program update is required. " + ex.Message,
                    ex);
            }
        }

        /// <summary>
        /// Order matters: folders first, then the schema, then the activity rows, and only then
        /// OpenCase, whose status checks would throw against a database without a schema.
        /// Properties, filters and the source list are written after opening because they go
        /// through the opened case. Only schema manager failures are rewrapped; other exceptions
        /// propagate unchanged.
        /// </summary>
        public IEdaCase CreateCase(DbConnector connector, CaseCreateOptions options)
        {
            try
            {
                var homeDirectory = options.HomeDirectory;
                Log.Info($"Creating case at {homeDirectory}. Database: {connector.ToLogString()}");

                // Ensure that we have the directory structure:
                Directory.CreateDirectory(homeDirectory);
                // The "$EDA" folder is also the marker EnsureIxvaroCaseIsInitialized uses to decide
                // whether activities and the source list still need creating.
                Directory.CreateDirectory(Path.Combine(homeDirectory, "$EDA"));
                EdaCaseInfo.VerifyCaseDirectories(homeDirectory);
                IXVARO.SchemaManager.Case.ICaseSchemaManager schemaManager = GetSchemaManager(connector, options.HomeDirectory);
                schemaManager.CreateCase();
                InitializeActivities(connector);

                IEdaCase edaCase = OpenCase(connector, options.HomeDirectory);

                int schemaVersion = schemaManager.GetSchemaVersion();
                String caseUuid = options.Uuid.ToString();


                // Keyed by the UUID from the options, the same value written into the case
                // properties just below.
                UpdateCaseListingSchemaVersion(caseUuid, schemaVersion);

                // Set the case name so that it is available in the properties if anything goes to look it up
                options.Properties.Uuid = caseUuid;
                options.Properties.Name = options.Name;
                edaCase.Admin.WriteAllPropertiesToRepository(options.Properties);
                ApplyDefaultFileTypeFilters(edaCase, options.ApplyDefaultFileTypeFilters);
                CreateSourceList(homeDirectory);

                edaCase.CaseEmailHashConfigurationModel.ValidateEmailHashConfiguration();
                return edaCase;
            }
            catch (SchemaManager.SchemaManagerException ex)
            {
                throw new SchemaMigrationException("Failed to create case. " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Saves the merged list in the home directory. When that directory ends with the case
        /// subdirectory name (ignoring case), it also saves to the parent, passing the already
        /// merged array so the parent file holds the union of both. For example, a home of
        /// C:\cases\A\&lt;subdir&gt; causes a second write in C:\cases\A. GetDirectoryName returns
        /// null for a root, hence the check.
        /// </summary>
        private static void CreateSourceList(string homeDir)
        {
            string[] apps = SaveSourceApps(homeDir, DefaultSourceAppList);

            if (homeDir.EndsWith(IXVARONames.EdaCaseSubDirectory, StringComparison.OrdinalIgnoreCase))
            {
                var enclosingDir = Path.GetDirectoryName(homeDir);
                if (enclosingDir != null)
                    SaveSourceApps(enclosingDir, apps);
            }
        }

        /// <summary>
        /// Defaults come first and existing lines follow. Distinct keeps the first occurrence while
        /// ignoring case, so a default "My Viewer" wins over an existing "my viewer" line. The file
        /// is then overwritten with this order.
        /// </summary>
        private static string[] SaveSourceApps(string directory, IEnumerable<string> sourceApps)
        {
            var sourceAppList = Path.Combine(directory, IXVARONames.SouceAppListFilename);
            var result = !File.Exists(sourceAppList)
                ? sourceApps
                : sourceApps.Concat(File.ReadAllLines(sourceAppList, IxvaroListEncoding));

            var uniqueApps =
                result.Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToArray();

            File.WriteAllLines(sourceAppList, uniqueApps, IxvaroListEncoding);

            return uniqueApps;
        }

        public bool DatabaseExists(DbConnector connector)
        {
            return QueryStart.WithDatabase(connector)
                .AsAdmin()
                .DatabaseExists();
        }

        /// <summary>
        /// An unknown UUID returns without doing anything. Otherwise the database is dropped before
        /// the listing and user links are removed, and the home directory is deleted recursively
        /// last; passing false keeps the files.
        /// </summary>
        public void DeleteCase(string caseUuid, bool removeHomeDir = true)
        {
            var existingCaseListing = ParentEdaEnvironment.CaseListings.GetCaseListingByUuid(caseUuid);

            if (existingCaseListing == null)
            {
                return;
            }

            DropDatabase(existingCaseListing.GetDbConnector());
            ParentEdaEnvironment.CaseListings.RemoveCasesAndUserRelationships(new[] { existingCaseListing.Uuid });

            if (removeHomeDir && Directory.Exists(existingCaseListing.HomeDir))
            {
                Directory.Delete(existingCaseListing.HomeDir, true);
            }
        }

        /// <summary>
        /// Reads the version before and after Migrate so the audit entry records both. The case is
        /// opened through OpenCaseInternal, which skips OpenCase's status checks. Every exception
        /// is rewrapped, including the SchemaMigrationException from EnsureIxvaroCaseIsInitialized,
        /// which then ends up nested.
        /// </summary>
        public void MigrateCase(DbConnector connector, string homeDirectory)
        {
            try
            {
                var schemaManager = GetSchemaManager(connector, homeDirectory);

                var oldSchemaVersion = schemaManager.GetSchemaVersion();

                schemaManager.Migrate();

                var newSchemaVersion = schemaManager.GetSchemaVersion();

                var edaCase = OpenCaseInternal(connector, homeDirectory);

                EnsureIxvaroCaseIsInitialized(edaCase, connector);

                AuditMigration(edaCase, oldSchemaVersion, newSchemaVersion);

                UpdateCaseListingSchemaVersion(edaCase.Properties.Uuid, newSchemaVersion);
            }
            catch (Exception ex)
            {
                throw new SchemaMigrationException("Failed to migrate case. " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Acts only when the case properties have no Uuid. It copies the Uuid from the listing
        /// found by case name and writes it back. If that listing's home has no $EDA folder, it
        /// also builds the folders, activity rows and source list that CreateCase makes. A blank
        /// name or a missing listing throws.
        /// </summary>
        private void EnsureIxvaroCaseIsInitialized(IEdaCase edaCase, DbConnector connector)
        {
            // Case name and Uuid do not exist in TBL_LAWFILES in the original EDA 5.0 case, and need to be set
            if (string.IsNullOrWhiteSpace(edaCase.Properties.Uuid))
            {
                if (string.IsNullOrWhiteSpace(edaCase.Properties.Name))
                {
                    throw new SchemaMigrationException("Case name is not set in the case properties.");
                }

                var caseListing = ParentEdaEnvironment.CaseListings.GetCaseListingByName(edaCase.Properties.Name);
                if (caseListing == null)
                {
                    throw new SchemaMigrationException("Case listing is missing");
                }

                // Set missing Uuid to match database in EDA5.0 case...
                edaCase.Properties.Uuid = caseListing.Uuid;
                edaCase.Admin.WriteAllPropertiesToRepository(edaCase.Properties);

                // Sustain-Only: in an EDA5.0 -> EH6.0 upgrade, we may end up with a missing tblCaseActivities table,
                // which will cause EDA to fail pretty hard, so just add all of the activities if that's not there
                string edaConfigurationDirectory = Path.Combine(caseListing.HomeDir, "$EDA");
                // Checks the listing's HomeDir, not the directory that was passed to MigrateCase.
                if (!Directory.Exists(edaConfigurationDirectory))
                {
                    Directory.CreateDirectory(edaConfigurationDirectory);
                    EdaCaseInfo.VerifyCaseDirectories(caseListing.HomeDir);
                    InitializeActivities(connector);
                    CreateSourceList(caseListing.HomeDir);
                }
            }
        }

        private static void ApplyDefaultFileTypeFilters(IEdaCase edaCase, bool applyDefaultFileTypeFilters)
        {
            edaCase.FiltersModel.CreateAndInitializeFiltersForNewCase(applyDefaultFileTypeFilters);
        }

        /// <summary>
        /// The provider here builds a case with no environment, an empty connector and an empty
        /// home, only so the factory can report the latest version the code knows. For example, if
        /// the first call gets 42, later calls return 42 without building a schema manager.
        /// </summary>
        private static int GetRequiredSchemaVersion()
        {
            if (requiredSchemaVersion == -1)
            {
                var codeMigrationProvider =
                    new EdaCodeMigrationProvider(() => new EdaCaseFactory().CreateEdaCase(null, DbConnector.Empty, "", null));

                var schemaManager = SchemaManager.Factory.GetCaseSchemaManager(DbConnector.Empty, codeMigrationProvider);

                requiredSchemaVersion = schemaManager.GetLatestSchemaVersion();
            }
            return requiredSchemaVersion;
        }

        /// <summary>
        /// Inserts one row per Activities enum value, labelled with its description, with Running
        /// set to 0 and both timestamps set to the insert's UTC time. The same executor is reused
        /// on every pass.
        /// </summary>
        private static void InitializeActivities(DbConnector connector)
        {
            QueryExecutor query = QueryStart.WithDatabase(connector);

            foreach (Activities activity in Enum.GetValues(typeof(Activities)))
            {
                query.ReturnsNothing()
                    .WithText(@"
INSERT INTO [dbo].[Activities] 
([ActivityId], [Label], [Running], [LastUpdated], [StatusDesc], [PropertiesEx], [QueueLastValidated]) 
VALUES (@activityId, @label, 0, GetUtcDate(), '', '', GetUtcDate())
")
                    .AddIntParameter("@activityId", (int)activity)
                    .AddStringParameter("@label", activity.GetDescription())
                    .Execute();
            }
        }

        /// <summary>
        /// Uses object id 0 and empty extra fields; the message reads, for example, "Migration from
        /// 12 to 15".
        /// </summary>
        private void AuditMigration(IEdaCase edaCase, int oldSchemaVersion, int newSchemaVersion)
        {
            var auditModel = edaCase.AuditModel;
            auditModel.AddAudit(AuditAction.SchemaMigration, GetType().FullName, 0,
                $"Migration from {oldSchemaVersion} to {newSchemaVersion}", "", "");
        }

        /// <summary>
        /// A missing database is skipped, so DeleteCase can still remove the listing and folder of
        /// a case whose database is already gone.
        /// </summary>
        private void DropDatabase(DbConnector connector)
        {
            if (!DatabaseExists(connector))
            {
                return;
            }

            QueryStart.WithDatabase(connector)
                .AsAdmin()
                .DeleteDatabase(true);
        }

        /// <summary>
        /// The provider holds a lambda, so a case is opened only if a code migration asks for one,
        /// and it uses the same connector and directory.
        /// </summary>
        private SchemaManager.Case.ICaseSchemaManager GetSchemaManager(DbConnector connector, string homeDirectory)
        {
            var codeMigrationProvider = new EdaCodeMigrationProvider(() => OpenCaseInternal(connector, homeDirectory));

            var schemaManager = SchemaManager.Factory.GetCaseSchemaManager(connector, codeMigrationProvider);
            return schemaManager;
        }

        /// <summary>
        /// Both status checks run before any case object is built, so a case that needs a migration
        /// or a newer program is never returned.
        /// </summary>
        public IEdaCase OpenCase(DbConnector connector, string homeDirectory)
        {
            try
            {
                if (CaseRequiresMigrations(connector, homeDirectory))
                {
                    throw MigrationsRequiredException.CaseMigrationsRequired();
                }

                if (CaseRequiresProgramUpdate(connector, homeDirectory))
                {
                    throw ProgramUpdateRequiredException.CaseProgramUpdateRequired();
                }

                Log.Info($"Opening case at {homeDirectory}. Database: {connector.ToLogString()}");
                return OpenCaseInternal(connector, homeDirectory);
            }
            catch (SchemaManager.SchemaManagerException ex)
            {
                throw new SchemaMigrationException("Failed to open case. " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Skips the migration and program update checks, so properties can be read even from a
        /// case that OpenCase would reject.
        /// </summary>
        public CaseProperties OpenCaseProperties(DbConnector connector, string homeDirectory)
        {
            return OpenCaseInternal(connector, homeDirectory).Properties;
        }

        /// <summary>
        /// Builds the case from a repository that uses the shared command timeouts. No schema
        /// checks happen here, which lets GetSchemaManager and MigrateCase use it on out-of-date
        /// cases.
        /// </summary>
        private IEdaCase OpenCaseInternal(DbConnector connector, string homeDirectory)
        {
            EdaSharedProperties sharedProperties = ParentEdaEnvironment.SharedProperties;

            var caseRepository = RepositoryProvider.GetCaseRepository(connector,
                sharedProperties.CommandTimeout,
                sharedProperties.LongCommandTimeout);

            var actualHomeDir = VELMELIA.GenUtils.Extensions.PathExtensions.GetFullPath(homeDirectory,
                DefaultCaseDirectory);

            IEdaCase edaCase = EdaCaseFactory.CreateEdaCase(ParentEdaEnvironment, connector, actualHomeDir, caseRepository);

            return edaCase;
        }

        /// <summary>
        /// Directory checks run before licensing, so a missing home directory is recreated even
        /// when the license server cannot be reached.
        /// </summary>
        public void ValidateConfiguration()
        {
            TestDirectoryConfiguration();
            TestLicensingConfiguration();
        }

        /// <summary>
        /// A missing home is rebuilt together with its cases and settings subfolders, and the write
        /// check is skipped. An existing home must be writable, or UnauthorizedAccessException is
        /// thrown.
        /// </summary>
        private void TestDirectoryConfiguration()
        {
            if (!Directory.Exists(ParentEdaEnvironment.SharedProperties.HomeDirectory))
            {
                Directory.CreateDirectory(ParentEdaEnvironment.SharedProperties.HomeDirectory);

                // Create default case directory (in case HomeDirectory or edacases.ini was deleted)
                Directory.CreateDirectory(DefaultCaseDirectory);

                // Create Settings directory in case program was re-installed, so that it's OK to save program-level settings
                Directory.CreateDirectory(Path.Combine(ParentEdaEnvironment.SharedProperties.HomeDirectory, "settings"));

                return;
            }

            if (!PathUtils.CanWrite(ParentEdaEnvironment.SharedProperties.HomeDirectory))
            {
                throw new UnauthorizedAccessException(
                    "Please ensure the user has permissions to write and create permissions to the configured home directory");
            }
        }

        /// <summary>
        /// Passes only if Connect returns without throwing; the service is disposed either way.
        /// </summary>
        private void TestLicensingConfiguration()
        {
            using (var licensingService = LicensingServiceFactory.CreateLicensingService())
            {
                ITemporaryLicenseConfiguration config = new TemporaryLicenseConfiguration();

                var licensingConfig = new LicensingConfiguration
                {
                    TemporarySerial = config.TemporaryLicenseSerial,
                    LicenseServer = ParentEdaEnvironment.SharedProperties.LicenseServer
                };

                licensingService.Connect(licensingConfig);

            }
        }

        private void UpdateCaseListingSchemaVersion(string uuid, int schemaVersion)
        {
            ParentEdaEnvironment.CaseListings.UpdateSchemaVersion(uuid, schemaVersion);
        }
    }
}
