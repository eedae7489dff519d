using System;
using System.Data.Common;
using VELMELIA.GenUtils.Sql;
using IXVARO.IxvaroInterop.Configuration;
using IXVARO.IxvaroInterop.Custodians;
using IXVARO.IxvaroInterop.Document;
using IXVARO.IxvaroInterop.Fields;
using IXVARO.IxvaroInterop.EdSessions;
using IXVARO.IxvaroInterop.TimeZones;
using IXVARO.IxvaroInterop.Repositories;
using IXVARO.IxvaroInterop.EdFolders;
using IXVARO.IxvaroInterop.FileTypeManagement;
using IXVARO.IxvaroInterop.EdSources;
using IXVARO.IxvaroInterop.Volume;

namespace IXVARO.IxvaroInterop
{
    /// <summary>
    /// Represents a IXVARO case.
    /// </summary>
    /// <remarks>
    /// To obtain an instance of this class, use the <see cref="IxvaroIntegration.CaseManager"/> class.
    /// </remarks>
    public class IxvaroCase
    {
        private readonly CaseConfiguration _config;
        private readonly CustodianManager _custodians;
        private readonly DocumentManager _documents;
        private readonly FieldManager _fields;
        private readonly TimeZoneManager _timezones;
        private readonly EdSessionManager _edSessions;
        private readonly EdFolderManager _edFolders;
        private readonly FileTypeManager _fileTypeManager;
        private readonly EdSourceManager _edSources;
        private readonly VolumeManager _volumeManger;


        /// <summary>
        /// Initializes a new instance of the <see cref="IxvaroCase"/> class.
        /// </summary>
        /// <param name="config"></param>
        /// <param name="fields"></param>
        /// <param name="custodians"></param>
        /// <param name="documents"></param>
        /// <param name="timezones"></param>
        /// <param name="edSessions"></param>
        internal IxvaroCase(CaseConfiguration config, FieldManager fields, CustodianManager custodians, 
                         DocumentManager documents, TimeZoneManager timezones, EdSessionManager edSessions,
                         EdFolderManager edFolders, FileTypeManager fileTypeManager, EdSourceManager edSourceManager,
                         VolumeManager volumeManger)
        { 
            // Custodians, folders and sources are not checked and may be null; the other managers
            // are required.
            if(config == null)
            {
                throw new ArgumentNullException("config");
            }

            if(fields == null)
            {
                throw new ArgumentNullException("fields");
            }

            if (documents == null)
            {
                throw new ArgumentNullException("documents");
            }

            if (timezones == null)
            {
                throw new ArgumentNullException("timezones");
            }

            if (edSessions == null)
            {
                throw new ArgumentNullException("edSessions");
            }

            if (fileTypeManager == null)
            {
                throw new ArgumentNullException("fileTypeManager");
            }

            if (volumeManger == null)
            {
                throw new ArgumentNullException("volumeManger");
            }

            _config   = config;
            _fields = fields;
            _custodians = custodians;
            _documents = documents;
            _timezones = timezones;
            _edSessions = edSessions;
            _edFolders = edFolders;
            _fileTypeManager = fileTypeManager;
            _edSources = edSourceManager;
            _volumeManger = volumeManger;
        }


        #region Manager Properties


        /// <summary>
        /// Manages the properties for this case in the tblVSPRops table.
        /// </summary>
        public CasePropsManager Properties
        {
            // Reads from the case configuration, which was loaded when the case was opened.
            get { return _config.Properties; }
        }


        /// <summary>
        /// Manages the custodians for this case.
        /// </summary>
        public CustodianManager Custodians
        {
            get { return _custodians; }
        }


        /// <summary>
        /// Manages the documents for this case.
        /// </summary>
        public DocumentManager Documents
        {
            get { return _documents; }
        }


        /// <summary>
        /// Manages the fields for this case.
        /// </summary>
        public FieldManager Fields
        {
            get { return _fields; }
        }


        public EdSessionManager EdSessions
        {
            get { return _edSessions; }
        }


        public EdSourceManager EdSources
        {
            get { return _edSources; }
        }


        public FileTypeManager FileTypeManager
        {
            get { return _fileTypeManager; }
        }

        
        public EdFolderManager EdFolders
        {
            get { return _edFolders; }
        }

        public VolumeManager Volumes
        {
            get { return _volumeManger; }
            }

        #endregion


        #region Directory Properties


        /// <summary>
        /// Gets the path of the case's IXVARO home directory.
        /// </summary>
        public string HomeDirectory
        {
            get { return _config.Paths.HomeDirectory; }
        }


        /// <summary>
        /// Gets the path of the case's image directory.
        /// </summary>
        public string ImageDirectory
        {
            get { return _config.Paths.ImageDirectory; }
        }


        /// <summary>
        /// Gets the path of the case's image archive directory.
        /// </summary>
        public string ImageArchiveDirectory
        {
            get { return _config.Paths.ImageArchiveDirectory; }
        }


        /// <summary>
        /// Comes from the path configuration, not from the case database properties.
        /// </summary>
        public bool UpdateDeduplicationStatus 
        {
            get { return _config.Paths.UpdateDeduplicationStatus; }
        }


        #endregion

        /// <summary>
        /// Checks the connection to the case's database to make sure it talks
        /// </summary>
        internal void TestConnection()
        {
            // Access and unknown engines are rejected before any connection is tried, because only
            // SQL Server is queried below.
            if (_config.Database.EngineType == DatabaseEngine.MSAccess)
            {
                throw new CaseNotSupportedException("Microsoft Access cases are not supported.");
            }

            if (_config.Database.EngineType == DatabaseEngine.None)
            {
                throw new CaseNotSupportedException(
                    "Cannot access case: Database engine type not recognized or not set");
            }

            var db = new SqlDatabase(DbConnector.Parse(_config.Database.ConnectionString));

            SqlServerVersion CurrentVersion;

            // Any failure reading the compatibility level is treated as a connection failure and
            // wrapped, so callers see a IxvaroException.
            try
            {
                CurrentVersion = db.GetCompatibilityLevel();
            }
            catch (Exception e)
            {
                throw new CouldNotConnectException("Could not connect to case", e);
            }

            // The check uses the database's compatibility level rather than the server version, so
            // a newer server running an older level is still rejected.
            if (CurrentVersion < SqlServerVersion.SqlServer2008)
            {
                throw new CaseNotSupportedException(
                    "Cannot access case: SQL Server 2008 or later is required. Specified database's compatibility level is " + CurrentVersion);
            }


        }
    }
}
