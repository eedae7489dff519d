/*
 * Gives callers one object for a case database, through which they reach each per-table
 * repository. The constructor wraps the connector in a SqlDatabase and builds a single
 * QueryExecutor over it. Each repository property passes that same executor to the repository it
 * creates on first read, then keeps the object in a field so later reads return it. The audit
 * repository is the exception: it is built in the constructor and also handed to the tag
 * repository. Construction also sets the default command timeout on QueryStart.Defaults and the
 * static LongCommandTimeout, so building an instance changes state shared beyond it.
 */
using VELMELIA.GenUtils.Sql;
using IXVARO.EdaRepository.CaseRepos;
using IXVARO.EdaRepository.CaseRepos.Metadata;
using IXVARO.EdaRepository.CaseRepos.Operations;

namespace IXVARO.EdaRepository {
    /// <summary>
    /// Holds no per-query state of its own beyond the executor, the database and the cached
    /// repositories; the two timeouts it sets are shared through static members.
    /// </summary>
    internal sealed class EdaCaseRepository : IEdaCaseRepository {
        /// <summary>
        /// Used when the constructor's commandTimeout is negative; a caller value of 0 or more
        /// replaces it unchanged.
        /// </summary>
        const int DefaultCommandTimeout = 1500;
        /// <summary>
        /// Used when longCommandTimeout is negative; it ends up in the static LongCommandTimeout,
        /// not in QueryStart.Defaults, so this class only stores it and never applies it to a
        /// query.
        /// </summary>
        const int DefaultLongCommandTimeout = 7200;

        /// <summary>
        /// Built once in the constructor and passed to every repository this class creates, so all
        /// of them run through the same executor and database object.
        /// </summary>
        readonly QueryExecutor Qex;
        /// <summary>
        /// Kept so UnderlyingDb can return the same database object that Qex was built on.
        /// </summary>
        readonly ISqlServerDatabase RepositoryDatabase;

        /// <summary>
        /// Backing fields for the lazily created repositories; each stays null until its property
        /// is first read, and the field names do not always match the property names, for example
        /// casePropertiesRepository backs EdaCaseProperties.
        /// </summary>
        IActivityRepository activityRepository;
        IAnalyzerQueueItemRepository analyzerQueueItemRepository;
        ICaseEmailHashConfigurationRepository caseEmailHashConfigurationRepository;
        ICasePropertiesRepository casePropertiesRepository;
        IContentItemRepository contentItemRepository;
        IContentViewerActivityRepository contentViewerActivityRepository;
        ICustodianRepository custodianRepository;
        IDirectoryEntryRepository directoryEntryRepository;
        IDocumentDeleteQueueItemRepository documentDeleteQueueRepository;
        IEDocumentRepository edocumentRepository;
        IEmailRepository emailRepository;
        IExceptionItemRepository exceptionItemRepository;
        IExcludedContentRepository excludedContentRepository;
        IExportErrorsRepository exportErrorsRepository;
        IExportItemsRepository exportItemsRepository;
        IExportLocationRepository exportLocationsRepository;
        IExportQueueItemsRepository exportQueue;
        IExportRepository exportRepository;
        IExtractedFilesRepository extractedFilesRepository;
        IFileDeleteQueueRepository fileDeleteQueueRepository;
        IFiltersRepository filtersRepository;
        IImportSessionRepository importSessionRepository;
        IIndexOperationQueueRepository indexerQueue;
        IIndexerQueueItemRepository indexerQueueItems;
        IIndexRepository indexRepository;
        IInventoryItemLanguageRepository inventoryItemLanguageRepository;
        IInventoryItemRepository inventoryItemRepository;
        IInventoryQueueItemRepository inventoryQueue;
        IJobsRepository jobsRepository;
        ILotusNotesRepository lotusNotesRepository;
        IMailStoreRepository mailStoreRepository;
        IPeopleMonikersRepository peopleMonikersRepository;
        IProcessingSessionRepository processingSessionRepository;
        IProcessQueueItemRepository processQueueItemRepository;
        ISavedSearchFilterRepository savedSearchFilterRepository;
        ISavedSearchRepository savedSearchRepository;
        ISearchGroupRepository searchGroupRepository;
        ISourceRepository sourceRepository;
        ITagRepository tagRepository;
        IWebExploreSavedCriteriaRepository webExploreSavedCriteriaRepository;
        ICommunicationItemRepository communicationItemRepository;

        /// <summary>
        /// Static with a private setter, so every construction overwrites it and readers anywhere
        /// see the value from the most recently built instance, not one held per repository.
        /// </summary>
        internal static int LongCommandTimeout { get; private set; }

        /// <summary>
        /// A negative timeout picks the default: commandTimeout -1 gives 1500, commandTimeout 30
        /// gives 30, and 0 is passed through as 0; the same rule maps longCommandTimeout -1 to
        /// 7200.
        /// </summary>
        internal EdaCaseRepository(DbConnector caseDbConnector, int commandTimeout = -1, int longCommandTimeout = -1) {
            RepositoryDatabase = new SqlDatabase(caseDbConnector);
            // Built on the wrapped SqlDatabase rather than the raw connector, so Qex and
            // UnderlyingDb refer to the same database object.
            Qex = QueryStart.WithDatabase(RepositoryDatabase);
            // Created eagerly, unlike the other repositories, so it already exists when Tags is
            // first read and hands it to TagRepository.
            Audit = new AuditRepository(Qex);
            // QueryStart.Defaults is reached through the type rather than this instance, so each
            // new EdaCaseRepository sets this default again instead of keeping its own value.
            QueryStart.Defaults.SetDefaultCommandTimeout(commandTimeout < 0 ? DefaultCommandTimeout : commandTimeout);
            LongCommandTimeout = longCommandTimeout < 0 ? DefaultLongCommandTimeout : longCommandTimeout;
        }

        /// <summary>
        /// Each repository property follows this pattern: ?? returns the cached field if it is set,
        /// otherwise it creates the repository with Qex, stores it in the field and returns it, so
        /// repeated reads on one instance give the same object.
        /// </summary>
        public IActivityRepository Activities {
            get {
                return activityRepository ?? (activityRepository = new ActivityRepository(Qex));
            }
        }

        public IAnalyzerQueueItemRepository AnalyzerQueue {
            get {
                return analyzerQueueItemRepository ?? (analyzerQueueItemRepository = new AnalyzerQueueItemRepository(Qex));
            }
        }

        /// <summary>
        /// Get-only and assigned in the constructor, so it is set before any property can be read
        /// and is never replaced afterwards.
        /// </summary>
        public IAuditRepository Audit { get; }

        public ICaseEmailHashConfigurationRepository CaseEmailHashConfiguration {
            get {
                return caseEmailHashConfigurationRepository ?? (caseEmailHashConfigurationRepository = new CaseEmailHashConfigurationRepository(Qex));
            }
        }

        public IContentItemRepository ContentItems {
            get {
                return contentItemRepository ?? (contentItemRepository = new ContentItemRepository(Qex));
            }
        }

        public IContentViewerActivityRepository ContentViewerActivity {
            get {
                return contentViewerActivityRepository ?? (contentViewerActivityRepository = new ContentViewerActivityRepository(Qex));
            }
        }

        public ICustodianRepository Custodians {
            get {
                return custodianRepository ?? (custodianRepository = new CustodianRepository(Qex));
            }
        }

        public IDirectoryEntryRepository DirectoryEntries {
            get {
                return directoryEntryRepository ?? (directoryEntryRepository = new DirectoryEntryRepository(Qex));
            }
        }

        public IDocumentDeleteQueueItemRepository DocumentDeleteQueue {
            get {
                return documentDeleteQueueRepository ?? (documentDeleteQueueRepository = new DocumentDeleteQueueItemRepository(Qex));
            }
        }

        /// <summary>
        /// Backed by casePropertiesRepository; the property and the field are named differently.
        /// </summary>
        public ICasePropertiesRepository EdaCaseProperties {
            get {
                return casePropertiesRepository ?? (casePropertiesRepository = new CasePropertiesRepository(Qex));
            }
        }

        public IEDocumentRepository Edocuments {
            get {
                return edocumentRepository ?? (edocumentRepository = new EDocumentRepository(Qex));
            }
        }

        public IEmailRepository Emails {
            get {
                return emailRepository ?? (emailRepository = new EmailRepository(Qex));
            }
        }

        public ICommunicationItemRepository CommunicationItems {
            get {
                return communicationItemRepository ?? (communicationItemRepository = new CommunicationItemRepository(Qex));
            }
        }

        public IExceptionItemRepository ExceptionItems {
            get {
                return exceptionItemRepository ?? (exceptionItemRepository = new ExceptionItemRepository(Qex));
            }
        }

        public IExcludedContentRepository ExcludedContent {
            get {
                return excludedContentRepository ?? (excludedContentRepository = new ExcludedContentRepository(Qex));
            }
        }

        public IExportErrorsRepository ExportErrors {
            get {
                return exportErrorsRepository ?? (exportErrorsRepository = new ExportErrorsRepository(Qex));
            }
        }

        public IExportItemsRepository ExportItems {
            get {
                return exportItemsRepository ?? (exportItemsRepository = new ExportItemsRepository(Qex));
            }
        }

        public IExportLocationRepository ExportLocations {
            get {
                return exportLocationsRepository ?? (exportLocationsRepository = new ExportLocationRepository(Qex));
            }
        }

        public IExportQueueItemsRepository ExportQueue {
            get {
                return exportQueue ?? (exportQueue = new ExportQueueItemsRepository(Qex));
            }
        }

        public IExportRepository Exports {
            get {
                return exportRepository ?? (exportRepository = new ExportRepository(Qex));
            }
        }

        public IExtractedFilesRepository ExtractedFiles {
            get {
                return extractedFilesRepository ?? (extractedFilesRepository = new ExtractedFilesRepository(Qex));
            }
        }

        public IFileDeleteQueueRepository FileDeleteQueue {
            get {
                return fileDeleteQueueRepository ?? (fileDeleteQueueRepository = new FileDeleteQueueRepository(Qex));
            }
        }

        public IFiltersRepository Filters {
            get {
                return filtersRepository ?? (filtersRepository = new FiltersRepository(Qex));
            }
        }

        public IImportSessionRepository ImportSessions {
            get {
                return importSessionRepository ?? (importSessionRepository = new ImportSessionRepository(Qex));
            }
        }

        /// <summary>
        /// IndexerQueue and IndexerQueueItems are separate repositories: this one builds
        /// IndexOperationQueueRepository and the next builds IndexerQueueItemRepository.
        /// </summary>
        public IIndexOperationQueueRepository IndexerQueue {
            get {
                return indexerQueue ?? (indexerQueue = new IndexOperationQueueRepository(Qex));
            }
        }

        public IIndexerQueueItemRepository IndexerQueueItems {
            get {
                return indexerQueueItems ?? (indexerQueueItems = new IndexerQueueItemRepository(Qex));
            }
        }

        public IIndexRepository IndexRepository {
            get {
                return indexRepository ?? (indexRepository = new IndexRepository(Qex));
            }
        }

        public IInventoryItemLanguageRepository InventoryItemLanguages {
            get {
                return inventoryItemLanguageRepository ?? (inventoryItemLanguageRepository = new InventoryItemLanguageRepository(Qex));
            }
        }

        public IInventoryItemRepository InventoryItems {
            get {
                return inventoryItemRepository ?? (inventoryItemRepository = new InventoryItemRepository(Qex));
            }
        }

        public IInventoryQueueItemRepository InventoryQueue {
            get {
                return inventoryQueue ?? (inventoryQueue = new InventoryQueueItemRepository(Qex));
            }
        }

        public IJobsRepository Jobs {
            get {
                return jobsRepository ?? (jobsRepository = new JobsRepository(Qex));
            }
        }

        public ILotusNotesRepository LotusNotes {
            get {
                return lotusNotesRepository ?? (lotusNotesRepository = new LotusNotesRepository(Qex));
            }
        }

        public IMailStoreRepository MailStores {
            get {
                return mailStoreRepository ?? (mailStoreRepository = new MailStoreRepository(Qex));
            }
        }

        public IPeopleMonikersRepository PeopleMonikers {
            get {
                return peopleMonikersRepository ?? (peopleMonikersRepository = new PeopleMonikersRepository(Qex));
            }
        }

        public IProcessingSessionRepository ProcessingSession {
            get {
                return processingSessionRepository ?? (processingSessionRepository = new ProcessingSessionRepository(Qex));
            }
        }

        public IProcessQueueItemRepository ProcessQueue {
            get {
                return processQueueItemRepository ?? (processQueueItemRepository = new ProcessQueueItemRepository(Qex));
            }
        }

        public ISavedSearchRepository SavedSearches {
            get {
                return savedSearchRepository ?? (savedSearchRepository = new SavedSearchRepository(Qex));
            }
        }

        public ISavedSearchFilterRepository SavedSearchFilters {
            get {
                return savedSearchFilterRepository ?? (savedSearchFilterRepository = new SavedSearchFilterRepository(Qex));
            }
        }

        public ISearchGroupRepository SearchGroups {
            get {
                return searchGroupRepository ?? (searchGroupRepository = new SearchGroupRepository(Qex));
            }
        }

        public ISourceRepository Sources {
            get {
                return sourceRepository ?? (sourceRepository = new SourceRepository(Qex));
            }
        }

        /// <summary>
        /// The only lazily created repository that takes a second argument: it receives the Audit
        /// repository built in the constructor, so TagRepository and the Audit property share one
        /// audit object.
        /// </summary>
        public ITagRepository Tags {
            get {
                return tagRepository ?? (tagRepository = new TagRepository(Qex, Audit));
            }
        }

        /// <summary>
        /// Returns the SqlDatabase created in the constructor, the same one Qex runs against; there
        /// is no lazy creation here because the object always exists.
        /// </summary>
        public ISqlServerDatabase UnderlyingDb {
            get {
                return RepositoryDatabase;
            }
        }

        public IWebExploreSavedCriteriaRepository WebExploreSavedCriteria {
            get {
                return webExploreSavedCriteriaRepository ?? (webExploreSavedCriteriaRepository = new WebExploreSavedCriteriaRepository(Qex));
            }
        }
    }
}
