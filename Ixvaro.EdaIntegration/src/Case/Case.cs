/*
 * Wraps a stored case listing as the API's case object, giving access to the case's settings, its
 * feature managers and its processing state. The constructor copies the listing's fields into
 * validated properties. It then builds the general properties from the underlying case, so the
 * case is opened as soon as a Case is constructed. The underlying case is opened once and cached,
 * and may be migrated first if migrations were requested. Each manager is created from that open
 * case, and some also get the environment, the first time it is read, then reused. Processing
 * status is not stored but worked out again on each read. CaseBlacklistInfo is a read-only copy of
 * one blacklist record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VELMELIA.GenUtils.Extensions;
using EdaIntegrationContract;
using EdaIntegrationContract.Exceptions;
using EdaIntegrationContract.Process;
using VELMELIA.GenUtils.Sql;
using IXVARO.Eda.Util;
using Ixvaro.EdaIntegration.Indexing;
using Ixvaro.EdaIntegration.NearDuplicate;
using static IXVARO.Eda.EdaCaseListingExtensions;

namespace Ixvaro.EdaIntegration.Case
{
    /// <summary>
    /// This is the representation of the management layer Case providing access
    /// to the settings, files, and methods contained within.
    /// </summary>
    public class Case : EdaIntegrationContract.Case.ICase
    {
        private readonly ApiEnvironment _apiEnvironment;
        /// <summary>
        /// Cached opened case; stays null until EdaCase first runs and is then reused for the life
        /// of this object.
        /// </summary>
        private IXVARO.Eda.Models.IEdaCase _edaCase;
        private string _client;
        private EdaIntegrationContract.Import.ICustodianManager _custodianManager;
        private EdaIntegrationContract.Filters.IDateRangeFilterManager _dateRangeFilterManager;
        private EdaIntegrationContract.Filters.IDeduplicationManager _deduplicationManager;
        private EdaIntegrationContract.Document.IDocumentManager _documentManager;
        private EdaIntegrationContract.EDLConversion.IEDLConversionManager _edlConversionManager;
        private EdaIntegrationContract.EmailThreading.IEmailThreadingManager _emailThreadingManager;
        private EdaIntegrationContract.Exceptions.IExceptionManager _exceptionManager;
        private EdaIntegrationContract.Exports.IExportManager _exportManager;
        private EdaIntegrationContract.Filters.IFileTypeFilterManager _fileTypeFilterManager;
        private EdaIntegrationContract.Import.IImportManager _importManager;
        private EdaIntegrationContract.Indexing.IIndexManager _indexManager;
        private string _name;
        private EdaIntegrationContract.NearDuplicate.INearDuplicateManager _nearDuplicateManager;
        private EdaIntegrationContract.Filters.INistManager _nistManager;
        private EdaIntegrationContract.OCR.IOcrManager _ocrManager;
        /// <summary>
        /// Fixed at construction and read only by ShouldMigrate on the first open, so changing it
        /// later would have no effect.
        /// </summary>
        private bool _runEdaCaseMigrations;
        private EdaIntegrationContract.Import.ISourceManager _sourceManager;
        private EdaIntegrationContract.Statistics.IStatisticsManager _statistics;
        private EdaIntegrationContract.Tagging.ITagManager _tagManager;
        private Exceptions.UnifiedExceptionManager _unifiedExceptionManager;

        /// <summary>
        /// Used internally to construct the case through interface methods
        /// </summary>
        internal Case(ApiEnvironment env, IXVARO.EdaData.Management.EdaCaseListing caseListing, bool runMigrations = false)
        {
            _apiEnvironment = env;
            EdaCaseListing = caseListing;
            _runEdaCaseMigrations = runMigrations;
            // Guid.Parse throws if the listing's Uuid is null or not a valid GUID, so a malformed
            // listing fails here before any case is opened.
            Id = Guid.Parse(caseListing.Uuid);
            // Assigning through the private setter runs ValidateName, so an invalid stored name
            // throws ArgumentException and a long one is kept truncated.
            Name = caseListing.Name;
            Description = caseListing.Description;
            Client = caseListing.Client;
            CaseDirectory = caseListing.HomeDir;
            Created = caseListing.Created;
            LastAccessed = caseListing.LastOpened;
            IsActive = caseListing.Active;
            // Reading EdaCase here opens (and possibly migrates) the underlying case, so any
            // failure to open surfaces from this constructor; callers in CaseManager catch
            // migration and program-update exceptions around construction for that reason.
            Properties = new GeneralCaseProperties(EdaCase.Properties);
        }

        /// <summary>
        /// Copied as stored in the listing; SaveCaseIni resolves it against the management default
        /// case directory before building the settings file path.
        /// </summary>
        public string CaseDirectory { get; private set; }

        public string Client
        {
            get => _client;
            // A null client throws ArgumentException; an empty string is accepted and anything
            // longer is stored cut to 50 characters.
            set { _client = ValidateClient(value); }
        }

        public DateTime? Created { get; private set; }

        /// <summary>
        /// Created from the opened case on first read and cached, so every later read returns the
        /// same manager; the other manager properties below follow the same pattern.
        /// </summary>
        public EdaIntegrationContract.Import.ICustodianManager Custodians
        {
            get
            {
                if (_custodianManager == null)
                {
                    _custodianManager = new Import.CustodianManager(EdaCase);
                }

                return _custodianManager;
            }
        }

        public EdaIntegrationContract.Filters.IDateRangeFilterManager DateRangeFilter
        {
            get
            {
                if (_dateRangeFilterManager == null)
                {
                    _dateRangeFilterManager = new Filters.DateRangeFilterManager(EdaCase);
                }

                return _dateRangeFilterManager;
            }
        }

        public EdaIntegrationContract.Filters.IDeduplicationManager Deduplication
        {
            get
            {
                if (_deduplicationManager == null)
                {
                    _deduplicationManager = new Filters.DeduplicationManager(EdaCase);
                }

                return _deduplicationManager;
            }
        }

        public string Description { get; set; }

        public EdaIntegrationContract.Document.IDocumentManager Documents
        {
            get
            {
                if (_documentManager == null)
                {
                    _documentManager = new Document.DocumentManager(EdaCase);
                }

                return _documentManager;
            }
        }

        /// <summary>
        /// Unlike the other managers this one is given this Case object rather than the underlying
        /// case, so creating it does not itself read EdaCase.
        /// </summary>
        public EdaIntegrationContract.EDLConversion.IEDLConversionManager EDLConversion
        {
            get
            {
                if (_edlConversionManager == null)
                {
                    _edlConversionManager = new EDLConversion.EDLConversionManager(_apiEnvironment, this);
                }

                return _edlConversionManager;
            }
        }

        public EdaIntegrationContract.EmailThreading.IEmailThreadingManager EmailThreading
        {
            get
            {
                if (_emailThreadingManager == null)
                {
                    _emailThreadingManager = new EmailThreading.EmailThreadingManager(_apiEnvironment, EdaCase);
                }

                return _emailThreadingManager;
            }
        }

        public EdaIntegrationContract.Exceptions.IExceptionManager Exceptions
        {
            get
            {
                if (_exceptionManager == null)
                {
                    _exceptionManager = new Exceptions.ExceptionManager(EdaCase);
                }

                return _exceptionManager;
            }
        }

        public EdaIntegrationContract.Exports.IExportManager Exports
        {
            get
            {
                if (_exportManager == null)
                {
                    _exportManager = new Exports.ExportManager(_apiEnvironment, EdaCase);
                }

                return _exportManager;
            }
        }

        public EdaIntegrationContract.Filters.IFileTypeFilterManager FileTypeFilter
        {
            get
            {
                if (_fileTypeFilterManager == null)
                {
                    _fileTypeFilterManager = new Filters.FileTypeFilterManager(EdaCase);
                }

                return _fileTypeFilterManager;
            }
        }

        public Guid Id { get; private set; }

        public EdaIntegrationContract.Import.IImportManager Imports
        {
            get
            {
                if (_importManager == null)
                {
                    _importManager = new Import.ImportManager(EdaCase);
                }

                return _importManager;
            }
        }

        public EdaIntegrationContract.Indexing.IIndexManager Index
        {
            get
            {
                if (_indexManager == null)
                {
                    _indexManager = new IndexManager(EdaCase);
                }

                return _indexManager;
            }
        }

        public bool IsActive { get; set; }

        public DateTime? LastAccessed { get; private set; }

        public string Name
        {
            get => _name;
            private set { _name = ValidateName(value); }
        }

        public EdaIntegrationContract.NearDuplicate.INearDuplicateManager NearDuplicates
        {
            get
            {
                if (_nearDuplicateManager == null)
                {
                    _nearDuplicateManager = new NearDuplicateManager(_apiEnvironment, EdaCase);
                }

                return _nearDuplicateManager;
            }
        }

        public EdaIntegrationContract.Filters.INistManager Nist
        {
            get
            {
                if (_nistManager == null)
                {
                    _nistManager = new Filters.NistManager(EdaCase);
                }

                return _nistManager;
            }
        }

        public EdaIntegrationContract.OCR.IOcrManager OCR
        {
            get
            {
                if (_ocrManager == null)
                {
                    _ocrManager = new Ocr.OcrManager(EdaCase);
                }

                return _ocrManager;
            }
        }

        /// <summary>
        /// Not cached: every read calls GetProcessingStatus, which queries the listing store and
        /// may throw if the case's listing has gone.
        /// </summary>
        public ProcessingStatus ProcessingStatus => GetProcessingStatus();

        /// <summary>
        /// Set once in the constructor; changes made to its settable values reach the underlying
        /// case only when UpdateProperties copies them across.
        /// </summary>
        public EdaIntegrationContract.Case.IGeneralCaseProperties Properties { get; }

        public EdaIntegrationContract.Import.ISourceManager Sources
        {
            get
            {
                if (_sourceManager == null)
                {
                    _sourceManager = new Import.SourceManager(EdaCase);
                }

                return _sourceManager;
            }
        }

        public EdaIntegrationContract.Statistics.IStatisticsManager Statistics
        {
            get
            {
                if (_statistics == null)
                {
                    _statistics = new Statistics.StatisticsManager(_apiEnvironment, EdaCase);
                }

                return _statistics;
            }
        }

        public EdaIntegrationContract.Tagging.ITagManager Tags
        {
            get
            {
                if (_tagManager == null)
                {
                    _tagManager = new Tagging.TagManager(EdaCase);
                }

                return _tagManager;
            }
        }

        /// <summary>
        /// Exposed as the concrete class, not a contract interface, unlike the other managers.
        /// </summary>
        public Exceptions.UnifiedExceptionManager UnifiedExceptions
        {
            get
            {
                if (_unifiedExceptionManager == null)
                {
                    _unifiedExceptionManager = new Exceptions.UnifiedExceptionManager(_apiEnvironment, EdaCase);
                }

                return _unifiedExceptionManager;
            }
        }

        /// <summary>
        /// Opens the underlying case on first use and caches it; the order is cache check, empty-Id
        /// check, optional migration, then open.
        /// </summary>
        internal IXVARO.Eda.Models.IEdaCase EdaCase
        {
            get
            {
                if (_edaCase != null)
                {
                    return _edaCase;
                }

                // With an empty Id nothing is opened and the still-null cached value is returned.
                if (Id == Guid.Empty)
                {
                    return _edaCase;
                }

                // Migration runs only when this object was built with runMigrations true and the
                // management layer reports the case needs it, and it runs before OpenCase so the
                // case is opened on the migrated schema.
                if (ShouldMigrate(EdaCaseListing, _runEdaCaseMigrations))
                {
                    _apiEnvironment.EdaEnvironment.Management.MigrateCase(EdaCaseListing.GetDbConnector(), EdaCaseListing.HomeDir);
                }

                // Stored in the field so the migration check and the open happen at most once per
                // Case instance.
                _edaCase = _apiEnvironment.EdaEnvironment.Management.OpenCase(EdaCaseListing.GetDbConnector(), EdaCaseListing.HomeDir);

                return _edaCase;
            }
        }

        internal IXVARO.EdaData.Management.EdaCaseListing EdaCaseListing { get; private set; }

        /// <summary>
        /// Opens the case if needed, then returns the condensed pending activities as strings,
        /// materialized into a list so later enumeration does not query the model again.
        /// </summary>
        public IEnumerable<string> GetPendingActivities()
        {
            return EdaCase.ActivityModel.PendingActivitiesInCaseCondensed().Select(pa => pa.ToString()).ToList();
        }

        /// <summary>
        /// Update any properties that are not automatically updated
        /// </summary>
        public void UpdateProperties()
        {
            ((GeneralCaseProperties) Properties).CopyTo(EdaCase.Properties);
        }

        /// <summary>
        /// Only null is rejected; the value is not trimmed or checked for content, e.g. a
        /// 60-character client comes back as its first 50 characters.
        /// </summary>
        internal static string ValidateClient(string client)
        {
            if (client == null)
            {
                throw new ArgumentException("The client name provided is invalid.");
            }

            // Truncate to least length of client name columns in CORE and eda
            return client.Left(50);
        }

        /// <summary>
        /// Rejects null, empty or whitespace names, names that fail the standard-ASCII check, and
        /// the two reserved management names. Those two are compared with string.Equals, so the
        /// match is exact and case-sensitive, and "eda_management" passes. All checks run on the
        /// full input before it is truncated to 120 characters.
        /// </summary>
        internal static string ValidateName(string caseName)
        {
            if (string.IsNullOrWhiteSpace(caseName) || !caseName.IsStandardASCII() || caseName.Equals("EDA_Management") || caseName.Equals("IXVARO5_Management"))
            {
                throw new ArgumentException("The case name provided is invalid: " + caseName);
            }

            // Truncate to least length of case name columns in CORE and eda
            return caseName.Left(120);
        }

        /// <summary>
        /// Writes the case settings file from the listing's values, not from this object's
        /// properties, so unsaved edits to Description or Client here are not written.
        /// CaseManager.Create calls it after the listing has been saved.
        /// </summary>
        internal void SaveCaseIni()
        {
            // The file goes in the resolved case directory under the standard case settings file
            // name.
            var fullPath = System.IO.Path.Combine(CaseDirectory.GetFullPath(_apiEnvironment.EdaEnvironment.Management.DefaultCaseDirectory), IXVARO.EdaCommon.IXVARONames.EdaCaseIniFilename);
            var edaCaseSettings = IXVARO.EdaCommon.Configuration.ConfigurationSettingsFactory.Instance.CreateEdaCaseSettings(fullPath, new IXVARO.Eda.Util.PassProtectorImpl());

            edaCaseSettings.Server = EdaCaseListing.Server;
            edaCaseSettings.Database = EdaCaseListing.DatabaseName;
            edaCaseSettings.AuthMode = EdaCaseListing.GetAuthenticationMode();
            edaCaseSettings.Login = EdaCaseListing.Login;
            edaCaseSettings.Password = EdaCaseListing.GetPassword();
            edaCaseSettings.Name = EdaCaseListing.Name;
            edaCaseSettings.Client = EdaCaseListing.Client;
            edaCaseSettings.Matter = EdaCaseListing.Matter;
            edaCaseSettings.Active = EdaCaseListing.Active;
            edaCaseSettings.Description = EdaCaseListing.Description;

            // Nothing is persisted until this call; the assignments above only fill the in-memory
            // settings object.
            edaCaseSettings.Save();
        }

        /// <summary>
        /// Fetches the listing fresh on each call, then applies checks in priority order: missing
        /// listing throws, then blacklisted, suspended, pending work, and otherwise Complete. For
        /// example, a case that is both blacklisted and suspended reports Blacklisted.
        /// </summary>
        private ProcessingStatus GetProcessingStatus()
        {
            var caseId = Id.ToString();
            var caseListing = _apiEnvironment.EdaEnvironment.CaseListings.GetCaseListingByUuid(caseId);
            if (caseListing == null)
            {
                throw new EdaApiException("Unable to find case - " + caseId);
            }

            // Checked before suspension, so a blacklist entry always wins over the listing's own
            // flags.
            if (_apiEnvironment.EdaEnvironment.EdaCaseBlacklists.BlackListed(caseId))
            {
                return ProcessingStatus.Blacklisted;
            }

            if (caseListing.Suspended)
            {
                return ProcessingStatus.Suspended;
            }

            if (caseListing.WorkPending)
            {
                // Pending work with no agent running in the case is reported as Pending rather than
                // Working.
                return _apiEnvironment.EdaEnvironment.EdaAgents.AnyAgentsRunningInCase(caseListing.Uuid) ? ProcessingStatus.Working : ProcessingStatus.Pending;
            }

            return ProcessingStatus.Complete;
        }

        /// <summary>
        /// Returns false without touching the database when migrations were not requested;
        /// otherwise it asks the management layer about this listing's database and home directory.
        /// </summary>
        private bool ShouldMigrate(IXVARO.EdaData.Management.EdaCaseListing caseListing, bool runMigrations)
        {
            if (!runMigrations) return false;

            return _apiEnvironment.EdaEnvironment.Management.CaseRequiresMigrations(caseListing.GetDbConnector(), caseListing.HomeDir);
        }
    }

    /// <summary>
    /// Read-only copy of one blacklist record, taken when constructed; later changes to the record
    /// are not reflected. The constructor is internal, so only this assembly creates these.
    /// </summary>
    public class CaseBlacklistInfo
    {
        internal CaseBlacklistInfo(IXVARO.EdaData.Management.EdaCaseBlackListing edaCaseBlackListing)
        {
            ServiceUid = edaCaseBlackListing.ServiceUid;
            CaseUuid = edaCaseBlackListing.CaseUuid;
            Active = edaCaseBlackListing.Active;
            Attempts = edaCaseBlackListing.Attempts;
            Reason = edaCaseBlackListing.Reason;
            Detail = edaCaseBlackListing.Detail;
            Created = edaCaseBlackListing.Created;
        }

        public bool Active { get; }

        public int Attempts { get; }

        public string CaseUuid { get; }

        public DateTime Created { get; }

        public string Detail { get; }

        public string Reason { get; }

        public string ServiceUid { get; }
    }
}
