namespace IXVARO.EdaRepository;

using IXVARO.EdaRepository.CaseRepos;
using IXVARO.EdaRepository.CaseRepos.Metadata;

using IXVARO.EdaRepository.CaseRepos.Operations;
using VELMELIA.GenUtils.Sql;

/// <summary>
/// Case database repository interface.
/// </summary>
public interface IEdaCaseRepository
{
    /// <summary>
    /// Gets the analyzer queue.
    /// </summary>
    /// <value>
    /// The analyzer queue.
    /// </value>
    IAnalyzerQueueItemRepository AnalyzerQueue { get; }

    /// <summary>
    /// Gets the audit repository.
    /// </summary>
    /// <value>
    /// The audit repository.
    /// </value>
    IAuditRepository Audit { get; }

    /// <summary>
    /// Gets the custodian repository.
    /// </summary>
    /// <value>
    /// The custodian repository.
    /// </value>
    ICustodianRepository Custodians { get; }

    /// <summary>
    /// Gets the directory entries.
    /// </summary>
    /// <value>
    /// The directory entries.
    /// </value>
    IDirectoryEntryRepository DirectoryEntries { get; }

    /// <summary>
    /// Gets the communication items repository.
    /// </summary>
    /// <value>
    /// The communication items repository.
    /// </value>
    ICommunicationItemRepository CommunicationItems { get; }

    /// <summary>
    /// Gets the e-documents.
    /// </summary>
    /// <value>
    /// The e-documents.
    /// </value>
    IEDocumentRepository Edocuments { get; }

    /// <summary>
    /// Gets the emails.
    /// </summary>
    /// <value>
    /// The emails.
    /// </value>
    IEmailRepository Emails { get; }

    /// <summary>
    /// Gets the exception items.
    /// </summary>
    /// <value>
    /// The exception items.
    /// </value>
    IExceptionItemRepository ExceptionItems { get; }

    /// <summary>
    /// Gets the excluded content.
    /// </summary>
    /// <value>
    /// The excluded content.
    /// </value>
    IExcludedContentRepository ExcludedContent { get; }

    /// <summary>
    /// Gets the export errors.
    /// </summary>
    /// <value>
    /// The export errors.
    /// </value>
    IExportErrorsRepository ExportErrors { get; }

    /// <summary>
    /// Gets the ExportItems repository.
    /// </summary>
    /// <value>
    /// The ExportItems repository.
    /// </value>
    IExportItemsRepository ExportItems { get; }

    /// <summary>
    /// Gets the export queue.
    /// </summary>
    /// <value>
    /// The export queue.
    /// </value>
    IExportQueueItemsRepository ExportQueue { get; }

    /// <summary>
    /// Gets the exports.
    /// </summary>
    /// <value>
    /// The exports.
    /// </value>
    IExportRepository Exports { get; }

    /// <summary>
    /// Gets the extracted files.
    /// </summary>
    /// <value>
    /// The extracted files.
    /// </value>
    IExtractedFilesRepository ExtractedFiles { get; }

    /// <summary>
    /// Gets the filters.
    /// </summary>
    /// <value>
    /// The filters.
    /// </value>
    IFiltersRepository Filters { get; }

    /// <summary>
    /// Gets the import sessions.
    /// </summary>
    /// <value>
    /// The import sessions.
    /// </value>
    IImportSessionRepository ImportSessions { get; }

    /// <summary>
    /// Gets the indexer queue.
    /// </summary>
    /// <value>
    /// The indexer queue.
    /// </value>
    IIndexOperationQueueRepository IndexerQueue { get; }

    /// <summary>
    /// Gets the inventory items.
    /// </summary>
    /// <value>
    /// The inventory items.
    /// </value>
    IInventoryItemRepository InventoryItems { get; }

    /// <summary>
    /// Gets the inventory item languages.
    /// </summary>
    /// <value>
    /// The inventory item languages.
    /// </value>
    IInventoryItemLanguageRepository InventoryItemLanguages { get; }

    /// <summary>
    /// Gets the inventory queue.
    /// </summary>
    /// <value>
    /// The inventory queue.
    /// </value>
    IInventoryQueueItemRepository InventoryQueue { get; }

    /// <summary>
    /// Gets the jobs.
    /// </summary>
    /// <value>
    /// The jobs.
    /// </value>
    IJobsRepository Jobs { get; }

    /// <summary>
    /// Gets the lotus notes.
    /// </summary>
    /// <value>
    /// The lotus notes.
    /// </value>
    ILotusNotesRepository LotusNotes { get; }

    /// <summary>
    /// Gets the mail stores.
    /// </summary>
    /// <value>
    /// The mail stores.
    /// </value>
    IMailStoreRepository MailStores { get; }
    
    /// <summary>
    /// Gets the inventory item content.
    /// </summary>
    /// <value>
    /// The inventory item content.
    /// </value>
    IContentItemRepository ContentItems { get; }

    /// <summary>
    /// Gets the people monikers.
    /// </summary>
    /// <value>
    /// The people monikers.
    /// </value>
    IPeopleMonikersRepository PeopleMonikers { get; }

    /// <summary>
    /// Gets the processing session.
    /// </summary>
    /// <value>
    /// The processing session.
    /// </value>
    IProcessingSessionRepository ProcessingSession { get; }

    /// <summary>
    /// Gets the process queue.
    /// </summary>
    /// <value>
    /// The process queue.
    /// </value>
    IProcessQueueItemRepository ProcessQueue { get; }

    /// <summary>
    /// Gets the saved searches.
    /// </summary>
    /// <value>
    /// The saved searches.
    /// </value>
    ISavedSearchRepository SavedSearches { get; }

    /// <summary>
    /// Gets the saved search filters.
    /// </summary>
    /// <value>
    /// The saved search filters.
    /// </value>
    ISavedSearchFilterRepository SavedSearchFilters { get; }

    /// <summary>
    /// Gets the search groups.
    /// </summary>
    /// <value>
    /// The search groups.
    /// </value>
    ISearchGroupRepository SearchGroups { get; }

    /// <summary>
    /// Gets the sources.
    /// </summary>
    /// <value>
    /// The sources.
    /// </value>
    ISourceRepository Sources { get; }

    /// <summary>
    /// Gets the tags.
    /// </summary>
    /// <value>
    /// The tags.
    /// </value>
    ITagRepository Tags { get; }

    /// <summary>
    /// Gets the content viewer activity.
    /// </summary>
    /// <value>
    /// The content viewer activity.
    /// </value>
    IContentViewerActivityRepository ContentViewerActivity { get; }

    /// <summary>
    /// Gets the underlying DB instance.
    /// </summary>
    /// <value>
    /// The database.
    /// </value>
    ISqlServerDatabase UnderlyingDb { get; }

    /// <summary>
    /// Gets the export location repository.
    /// </summary>
    /// <value>
    /// The export location repository.
    /// </value>
    IExportLocationRepository ExportLocations { get; }

    /// <summary>
    /// Gets the case email hash configuration repository.
    /// </summary>
    /// <value>
    /// The case email hash configuration repository.
    /// </value>
    ICaseEmailHashConfigurationRepository CaseEmailHashConfiguration { get; }

    /// <summary>
    /// Gets the activity repository.
    /// </summary>
    /// <value>
    /// The activity repository.
    /// </value>
    IActivityRepository Activities { get; }

    /// <summary>
    /// Gets the indexer queue item repository.
    /// </summary>
    /// <value>
    /// The indexer queue item repository.
    /// </value>
    IIndexerQueueItemRepository IndexerQueueItems { get; }

    /// <summary>
    /// Gets the filename deletion queue item repository.
    /// </summary>
    /// <value>
    /// The file name deletion queue item repository.
    /// </value>
    IFileDeleteQueueRepository FileDeleteQueue { get; }


    /// <summary>
    /// Gets the document deletion queue item repository.
    /// </summary>
    /// <value>
    /// The document deletion queue item repository.
    /// </value>
    IDocumentDeleteQueueItemRepository DocumentDeleteQueue { get; }

    /// <summary>
    /// Gets the properties repository.
    /// </summary>
    /// <value>
    /// The properties repository.
    /// </value>
    ICasePropertiesRepository EdaCaseProperties { get; }

    /// <summary>
    /// Gets the web explore saved criteria repository.
    /// </summary>
    /// <value>
    /// The web explore saved criteria repository.
    /// </value>
    IWebExploreSavedCriteriaRepository WebExploreSavedCriteria { get; }

    /// <summary>
    /// Gets the index repository.
    /// </summary>
    /// <value>
    /// The index repository.
    /// </value>
    IIndexRepository IndexRepository { get; }
}
