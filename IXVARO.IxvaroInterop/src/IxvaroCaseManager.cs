using System;
using System.IO;
using System.Linq;
using VELMELIA.GenUtils.Sql;
using IXVARO.EdaCommon.Configuration;
using IXVARO.IxvaroInterop.Configuration;
using IXVARO.IxvaroInterop.Custodians;
using IXVARO.IxvaroInterop.Document;
using IXVARO.IxvaroInterop.Files;
using IXVARO.IxvaroInterop.Fields;
using IXVARO.IxvaroInterop.FileTypeManagement;
using IXVARO.IxvaroInterop.Pages;
using IXVARO.IxvaroInterop.Repositories;
using IXVARO.IxvaroInterop.EdSessions;
using IXVARO.IxvaroInterop.TimeZones;
using IXVARO.IxvaroInterop.EdFolders;
using IXVARO.IxvaroInterop.EdSources;
using IXVARO.IxvaroInterop.Volume;


namespace IXVARO.IxvaroInterop
{
    /// <summary>
    /// Provides access to IXVARO cases, including the means to open a case and read or create its properties.
    /// </summary>
    /// <remarks>
    /// Instances of this class are created and made available by <see cref="IxvaroIntegration.CaseManager" />.
    /// </remarks>
    public class IxvaroCaseManager
    {
        static readonly IConfigurationSettingsFactory configurationSettingsFactory = new ConfigurationSettingsFactory();

        private readonly IFileTypeManagementManager fileTypeManagementManager;


        /// <summary>
        /// Initializes a new instance of the <see cref="IxvaroCaseManager" /> class.
        /// </summary>
        internal IxvaroCaseManager(IFileTypeManagementManager fileTypeManagementManager)
        {
            this.fileTypeManagementManager = fileTypeManagementManager;
        }


        public bool DefaultFileTypeManagerDatabaseExists(string projectIni)
        {
            return File.Exists(PathConfiguration.GetDefaultFileTypeManagerDatabasePath(Path.GetDirectoryName(projectIni)));
        }


        /// <summary>
        /// Reads a case's .ini file and constructs a <see cref="CaseConfiguration"/> instance, but does not
        /// open a <see cref="IxvaroCase" /> instance yet.
        /// </summary>
        /// <remarks>
        /// You may specify a custom paths configuration instance as the <paramref name="paths"/> parameter,
        /// which informs us where the case's file system resides.  If you specify <c>null</c> then the
        /// <see cref="PathConfiguration"/> class is used instead to load it from values present in the
        /// .ini file itself.
        /// </remarks>
        /// <param name="iniPath">
        /// The path to the case's .ini file.
        /// </param>
        /// <param name="paths">
        /// Providers a custom <see cref="IPathConfiguration"/> instance.  If <c>null</c> the default,
        /// <see cref="PathConfiguration" />, is used.
        /// </param>
        /// <returns>
        /// An instance of <see cref="CaseConfiguration"/>.
        /// </returns>
        /// <exception cref="CouldNotConnectException">
        /// An error occurred connecting to the case's database.
        /// </exception>
        /// <exception cref="InvalidCaseIniException">
        /// The .ini file specified exists, but does not meet the requirements of a
        /// <see cref="IxvaroInterop"/> case.
        /// </exception>
        /// <exception cref="IncompatibleCaseVersionException">
        /// The case is not compatible with this version of the <see cref="IxvaroInterop"/> library.  This
        /// could mean that the case is too old or too new for this version of the library to use.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="iniPath"/> is null.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// The <paramref name="iniPath"/> is empty or does not specify a file that exists.
        /// </exception>
        public CaseConfiguration LoadCaseConfiguration(string iniPath, IPathConfiguration paths = null)
        {
            // The case database is not contacted here; connections are only created, and the path
            // configuration may use it later.
            var projectSettings = configurationSettingsFactory.GetProjectConfig(iniPath);

            var database = new DatabaseConfiguration(projectSettings);         
            
            var sqldb = GetSqlDatabase(database);
            var properties = new CasePropsManager(new PropsRepository(sqldb));

            // A caller-supplied path configuration replaces the one read from the .ini file and
            // database.
            IPathConfiguration pathConfiguration = paths ?? new PathConfiguration(projectSettings, sqldb);

            return new CaseConfiguration(database, pathConfiguration, properties);
        }


        /// <summary>
        /// Opens a IXVARO case and returns a <see cref="IxvaroCase" /> instance persuant to the specified
        /// .ini file.
        /// </summary>
        /// <param name="iniPath">
        /// The path to the case's .ini file.
        /// </param>
        /// <returns>
        /// An instance of <see cref="IxvaroCase"/> representing the case specified.
        /// </returns>
        /// <exception cref="CouldNotConnectException">
        /// An error occurred connecting to the case's database.
        /// </exception>
        /// <exception cref="InvalidCaseIniException">
        /// The .ini file specified exists, but does not meet the requirements of a <see cref="IxvaroInterop"/> case.
        /// </exception>
        /// <exception cref="IncompatibleCaseVersionException">
        /// The case is not compatible with this version of the <see cref="IxvaroInterop"/> library.  This could mean
        /// that the case is too old or too new for this version of the library to use.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="iniPath"/> is null.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// The <paramref name="iniPath"/> is empty or does not specify a file that exists.
        /// </exception>
        public IxvaroCase Open(string iniPath, string fileTypeManagementOverride = null)
        {
            // Everything is built inside the try so that any failure other than a IxvaroException is
            // wrapped as a CouldNotConnectException with the cause kept.
            IxvaroCase ixvaroCase;

            try
            {
                var config = LoadCaseConfiguration(iniPath);

                // The override is applied before the file type manager is opened below, which
                // reads this path.
                if (!string.IsNullOrWhiteSpace(fileTypeManagementOverride))
                {
                    config.Paths.FileTypeManagementDatabase = fileTypeManagementOverride;
                }

                var db   = GetSqlDatabase(config.Database);
                var cr   = new CustodianRepository(db);
                var custodians = new CustodianManager(cr);

                var efr = new EdFolderRepository(db);
                var edFolders = new EdFolderManager(repository: efr);


                var esr = new EdSessionRepository(db);
                var edSessions = new EdSessionManager(esr);

                var edsr = new EdSourceRepository(db);
                var edSources = new EdSourceManager(edsr);

                var fld  = new FieldRepository(db);

                var volume = new VolumeRepository(db);
                var volumeManager = new VolumeManager(volume);

                // Decorate the core field factory with class wrappers, creating the actual factory instance.
                IFieldFactory fieldFactory = new CoreFieldFactory();
                fieldFactory = new BooleanStringFieldWrapper(fieldFactory);
                fieldFactory = new LookupFieldWrapper(fieldFactory,
                    f => new CustodianField(f, custodians),
                    f => new EdSessionField(f, edSessions),
                    f => new EdFolderField(f, edFolders),
                    f => new EdSourceField(f, edSources),
                    f => new VolumeField(f, volumeManager));
                fieldFactory = new DefaultValueSetter(fieldFactory);

                var fm = new FieldManager(fld, fieldFactory);

                var pr = new PageRepository(db);
                // Page and file managers are made per document through these factories, so the
                // repository can build them while loading documents.
                Func<int, PageManager> pageManagerFactory = (id) => new PageManager(pr, id);

                Func<int, string, PageManager, IField<string>, TextState,string, FileManager> fileManagerFactory = (id, path, pages, textPath, textState, ocrStatus) =>
                {
                    return new FileManager(config.Paths, id, path, pages, textPath, textState,ocrStatus);
                };

                var doc  = new DocumentRepository(db, fileManagerFactory, pageManagerFactory);
                var dr   = new DocumentRetrieverFactory(doc);

                var imageDirectory = config.Paths.ImageDirectory;

                var filePathHelper = new FilePathHelper(doc, imageDirectory);

                var folderManager = new FolderManager(imageDirectory);

                var dm   = new DocumentManager(doc, filePathHelper, folderManager, dr, fm, fileManagerFactory);

                var tz = new TimeZoneManager(new TimeZoneRepository(new TimeZoneCache(db)));
                var fileTypeManager = this.fileTypeManagementManager.Open(config.Paths.FileTypeManagementDatabase);

                ixvaroCase = new IxvaroCase(config, fm, custodians, dm, tz, edSessions, edFolders, fileTypeManager, edSources, volumeManager);
            }
            catch (IxvaroException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new CouldNotConnectException(
                    "Error occurred while trying to construct the case.  See inner exception for details.", e);
            }

            // Test connection prior to returning object to give
            // a better indication of whether this case is viable.
            ixvaroCase.TestConnection();
            return ixvaroCase;
        }

        /// <summary>
        /// Determines whether the specified ixvaro case is ED enabled
        /// </summary>
        /// <param name="iniPath"></param>
        /// <returns></returns>
        public bool ValidateCaseIsElectronicDiscoveryEnabled(string iniPath)
        {
            var caseConfig = LoadCaseConfiguration(iniPath);

            var db = GetSqlDatabase(caseConfig.Database);
            return ValidateCaseIsElectronicDiscoveryEnabled(db);
        }


        private static SqlDatabase GetSqlDatabase(DatabaseConfiguration config)
        {
            return new SqlDatabase(DbConnector.Parse(config.ConnectionString));
        }


        /// <summary>
        /// Validates whether a IXVARO Case is ED enabled.
        /// </summary>
        /// <remarks>
        /// Checks whether the tblEdSources table exists in the case database.
        /// </remarks>
        /// <param name="database"></param>
        private bool ValidateCaseIsElectronicDiscoveryEnabled(SqlDatabase database)
        {
            try
            {
                var qex = QueryStart.WithDatabase(database)
                    .ReturnsScalar<int>()
                    .WithText("SELECT 1 as IsExists FROM dbo.sysobjects where id = object_id('[dbo].[tblEdSources]')");

                // The query returns 1 only when the tblEdSources table exists.
                return qex.Execute() == 1;
            }
            catch (Exception)
            {
                // Any query failure, including a failed connection, is reported as not supported,
                // and the original error is not attached.
                throw new CaseNotSupportedException("Unable to determine if the requested IXVARO case is ED enabled.");
            }
        }
    }
}
