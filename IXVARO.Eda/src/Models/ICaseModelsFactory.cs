/*
 * One factory method per case model, each building a model interface from the repository or
 * repositories it wraps and, for many, the IEdaCase it belongs to. Most methods take a single
 * repository, while CreateSearchModel takes only the case, the batch and review project methods
 * take an IEdaCaseRepositoryFactory, and CreateIndexerQueueModel takes three repositories.
 * CreateBatchManagementModel and CreateBatchReviewModel each also take a model that is already
 * built, so that model has to be created first and passed in.
 */
using IXVARO.Eda.Models.CaseModels.Metadata;
using IXVARO.Eda.Models.ReviewProjects;
using IXVARO.Eda.Models.Tagging;
using IXVARO.Eda.Repositories;
using IXVARO.EdaRepository.CaseRepos.Metadata;

namespace IXVARO.Eda.Models
{
    public interface ICaseModelsFactory
    {
        IXVARO.Eda.Models.CaseModels.Operations.IActivityModel CreateActivityModel(IXVARO.EdaRepository.CaseRepos.Operations.IActivityRepository activityRepo, IEdaCase edaCase);

        IXVARO.Eda.Models.CaseModels.Operations.IAnalyzerQueueModel CreateAnalyzerQueueModel(IXVARO.EdaRepository.CaseRepos.Operations.IAnalyzerQueueItemRepository analyzerQueueRepository, IEdaCase edaCase);

        /// <summary>
        /// Takes only the audit repository, with no case.
        /// </summary>
        IXVARO.Eda.Models.CaseModels.Operations.IAuditModel CreateAuditModel(IXVARO.EdaRepository.CaseRepos.IAuditRepository auditRepository);

        /// <summary>
        /// Needs an IReviewAccessModel that is already built, so create that model before calling
        /// this.
        /// </summary>
        IBatchManagementModel CreateBatchManagementModel(IEdaCaseRepositoryFactory edaCaseRepositoryFactory, IReviewAccessModel reviewAccessModel);

        /// <summary>
        /// Needs an IEdaTaggingModel, so call CreateEdaTaggingModel first and pass in its result.
        /// </summary>
        IBatchReviewModel CreateBatchReviewModel(IEdaCaseRepositoryFactory edaCaseRepositoryFactory, IEdaTaggingModel edaTaggingModel);                                

        /// <summary>
        /// Takes the case before the repository, the reverse of most methods here, so positional
        /// arguments must follow this order.
        /// </summary>
        IXVARO.Eda.Models.CaseModels.Operations.ICaseAdministrationModel CreateCaseAdministrationModel(IEdaCase edaCase, IXVARO.EdaRepository.CaseRepos.Operations.ICasePropertiesRepository casePropertiesRepository);

        /// <summary>
        /// Takes its own repository and also the audit repository, then the case.
        /// </summary>
        IXVARO.Eda.Models.CaseModels.Operations.ICaseEmailHashConfigurationModel CreateCaseEmailHashConfigurationModel(IXVARO.EdaRepository.CaseRepos.Operations.ICaseEmailHashConfigurationRepository caseEmailHashConfigurationRepository, IXVARO.EdaRepository.CaseRepos.IAuditRepository auditRepository, IEdaCase edaCase);

        /// <summary>
        /// Takes only the content item repository, with no case.
        /// </summary>
        IXVARO.Eda.Models.CaseModels.Metadata.IContentItemModel CreateContentItemModel(IXVARO.EdaRepository.CaseRepos.Metadata.IContentItemRepository contentItemRepo);

        IXVARO.Eda.Models.CaseModels.Operations.IContentViewerActivityModel CreateContentViewerActivityModel(IXVARO.EdaRepository.CaseRepos.Operations.IContentViewerActivityRepository contentViewerActivityRepository);

        IXVARO.Eda.Models.CaseModels.Operations.ICustodianModel CreateCustodianModel(IXVARO.EdaRepository.CaseRepos.Operations.ICustodianRepository custodianRepository);

        /// <summary>
        /// Returns IDirectoryEntrySourceMigration, so callers get only the members that interface
        /// declares, whatever the method name suggests.
        /// </summary>
        IXVARO.Eda.Models.CaseModels.Metadata.IDirectoryEntrySourceMigration CreateDirectoryEntryModel(IXVARO.EdaRepository.CaseRepos.Metadata.IDirectoryEntryRepository directoryEntryRepo);

        IXVARO.Eda.Models.CaseModels.Operations.IDocumentDeleteQueueModel CreateDocumentDeleteQueueModel(IXVARO.EdaRepository.CaseRepos.Operations.IDocumentDeleteQueueItemRepository documentDeleteQueueRepository, IEdaCase edaCase);

        /// <summary>
        /// Its result is the tagging model that CreateBatchReviewModel needs.
        /// </summary>
        IXVARO.Eda.Models.Tagging.IEdaTaggingModel CreateEdaTaggingModel(IXVARO.EdaRepository.CaseRepos.ITagRepository tagRepository, IEdaCase edaCase);

        IXVARO.Eda.Models.CaseModels.Metadata.IEDocumentModel CreateEDocumentModel(IXVARO.EdaRepository.CaseRepos.Metadata.IEDocumentRepository eDocumentRepository);

        IXVARO.Eda.Models.CaseModels.Metadata.IEmailModel CreateEmailModel(IXVARO.EdaRepository.CaseRepos.Metadata.IEmailRepository emailRepository, IEdaCase edaCase);

        /// <summary>
        /// Written with short type names resolved through the using directives, unlike the fully
        /// qualified methods around it.
        /// </summary>
        ICommunicationItemModel CreateCommunicationItemModel(ICommunicationItemRepository communicationItemRepository, IEdaCase edaCase);

        IXVARO.Eda.Models.CaseModels.Operations.IExceptionsModel CreateExceptionsModel(IXVARO.EdaRepository.CaseRepos.Operations.IExceptionItemRepository exceptionItemsRepo, IEdaCase edaCase);

        /// <summary>
        /// The parameter names differ from those of other methods, but the roles match: its own
        /// repository, the audit repository, then the case.
        /// </summary>
        IXVARO.Eda.Models.CaseModels.Operations.IExportItemsModel CreateExportItemsModel(IXVARO.EdaRepository.CaseRepos.Operations.IExportItemsRepository exportItems, IXVARO.EdaRepository.CaseRepos.IAuditRepository audit, IEdaCase edaCaseImpl);

        /// <summary>
        /// Takes the whole case repository rather than a single repository.
        /// </summary>
        IXVARO.Eda.Models.CaseModels.Operations.IExportModel CreateExportModel(IXVARO.EdaRepository.IEdaCaseRepository caseRepository, IEdaCase edaCase);

        IXVARO.Eda.Models.CaseModels.Operations.IExportQueueModel CreateExportQueueModel(IXVARO.EdaRepository.CaseRepos.Operations.IExportQueueItemsRepository exportQueueRepository);

        IXVARO.Eda.Models.CaseModels.Metadata.IExtractedFilesModel CreateExtractedFilesModel(IXVARO.EdaRepository.CaseRepos.Metadata.IExtractedFilesRepository extractedFilesRepository, IEdaCase edaCase);

        IXVARO.Eda.Models.CaseModels.Operations.IFileDeleteQueueModel CreateFileDeleteQueueModel(IXVARO.EdaRepository.CaseRepos.Operations.IFileDeleteQueueRepository fileDeleteQueueRepository, IEdaCase edaCase);

        IXVARO.Eda.Models.CaseModels.Operations.IFiltersModel CreateFiltersModel(IXVARO.EdaRepository.CaseRepos.Operations.IFiltersRepository filtersRepository, IXVARO.EdaRepository.CaseRepos.IAuditRepository auditRepo, IEdaCase edaCase);

        IXVARO.Eda.Models.CaseModels.Operations.IImportSessionModel CreateImportSessionModel(IXVARO.EdaRepository.CaseRepos.Operations.IImportSessionRepository importSessionRepository, IEdaCase edaCase);

        /// <summary>
        /// Takes three repositories, for index operations, queue items and indexes, plus the case.
        /// </summary>
        IXVARO.Eda.Models.CaseModels.Operations.IIndexerQueueModel CreateIndexerQueueModel(IXVARO.EdaRepository.CaseRepos.Operations.IIndexOperationQueueRepository indexerQueueRepository, IXVARO.EdaRepository.CaseRepos.Operations.IIndexerQueueItemRepository indexerQueueItemRepository, IXVARO.EdaRepository.CaseRepos.Operations.IIndexRepository indexRepository, IEdaCase edaCase);

        /// <summary>
        /// Uses the same IIndexRepository type as CreateIndexerQueueModel.
        /// </summary>
        IXVARO.Eda.Models.CaseModels.Operations.IIndexModel CreateIndexModel(IXVARO.EdaRepository.CaseRepos.Operations.IIndexRepository indexRepository, IEdaCase edaCase);

        IXVARO.Eda.Models.CaseModels.Metadata.IInventoryItemLanguageModel CreateInventoryItemLanguageModel(IXVARO.EdaRepository.CaseRepos.Metadata.IInventoryItemLanguageRepository languageRepo, IEdaCase edaCase);

        /// <summary>
        /// Returns IInventoryItemTestsModel even though the method is named for the inventory item
        /// model.
        /// </summary>
        IXVARO.Eda.Models.CaseModels.Metadata.IInventoryItemTestsModel CreateInventoryItemModel(IXVARO.EdaRepository.CaseRepos.Metadata.IInventoryItemRepository inventoryItemRepo, IEdaCase edaCase);

        IXVARO.Eda.Models.CaseModels.Operations.IInventoryQueueModel CreateInventoryQueueModel(IXVARO.EdaRepository.CaseRepos.Operations.IInventoryQueueItemRepository inventoryQueueItemRepository, IEdaCase edaCase);

        IXVARO.Eda.Models.CaseModels.Operations.IJobsModel CreateJobsModel(IXVARO.EdaRepository.CaseRepos.Operations.IJobsRepository jobsRepository, IEdaCase edaCase);

        IXVARO.Eda.Models.CaseModels.Metadata.IMailStoreModel CreateMailStoreModel(IXVARO.EdaRepository.CaseRepos.Metadata.IMailStoreRepository mailStoreRepository);

        /// <summary>
        /// Built only from the excluded content repository, with no case.
        /// </summary>
        IXVARO.Eda.Models.CaseModels.Operations.INearDuplicateModel CreateNearDuplicateModel(IXVARO.EdaRepository.CaseRepos.Operations.IExcludedContentRepository excludedContentRepository);

        IXVARO.Eda.Models.CaseModels.Metadata.IPeopleMonikersModel CreatePeopleMonikersModel(IXVARO.EdaRepository.CaseRepos.Metadata.IPeopleMonikersRepository peopleMonikersRepository, IEdaCase edaCase);

        IXVARO.Eda.Models.CaseModels.Operations.IProcessingSessionModel CreateProcessingSessionModel(IXVARO.EdaRepository.CaseRepos.Operations.IProcessingSessionRepository processingSessionRepository, IEdaCase edaCase);

        IXVARO.Eda.Models.CaseModels.Operations.IProcessQueueModel CreateProcessQueueModel(IXVARO.EdaRepository.CaseRepos.Operations.IProcessQueueItemRepository processQueueItemRepository, IEdaCase edaCase);

        /// <summary>
        /// Like CreateCaseAdministrationModel, takes the case first and then the repository
        /// factory.
        /// </summary>
        IReviewManagementModel CreateReviewProjectManagementModel(IEdaCase edaCase, IEdaCaseRepositoryFactory edaCaseRepositoryFactory);

        /// <summary>
        /// No case parameter; it takes only the saved search filter repository.
        /// </summary>
        IXVARO.Eda.Models.CaseModels.Operations.ISavedSearchFilterModel CreateSavedSearchFilterModel(IXVARO.EdaRepository.CaseRepos.Operations.ISavedSearchFilterRepository savedSearchFilterRepository);

        IXVARO.Eda.Models.CaseModels.Operations.ISavedSearchModel CreateSavedSearchModel(IXVARO.EdaRepository.CaseRepos.Operations.ISavedSearchRepository savedSearchRepository, IEdaCase edaCase);

        IXVARO.Eda.Models.CaseModels.Operations.ISearchGroupModel CreateSearchGroupModel(IXVARO.EdaRepository.CaseRepos.Operations.ISearchGroupRepository searchGroupRepository, IEdaCase edaCase);

        /// <summary>
        /// The only method that takes just the case, with no repository.
        /// </summary>
        IXVARO.Eda.Models.CaseModels.Operations.ISearchModel CreateSearchModel(IEdaCase edaCase);

        /// <summary>
        /// Takes the source and audit repositories plus the case.
        /// </summary>
        IXVARO.Eda.Models.CaseModels.Metadata.ISourceModel CreateSourceModel(IXVARO.EdaRepository.CaseRepos.Metadata.ISourceRepository sourceRepository, IXVARO.EdaRepository.CaseRepos.IAuditRepository auditRepository, IEdaCase edaCase);                                                                                                

        /// <summary>
        /// Takes only its saved criteria repository, with no case.
        /// </summary>
        IXVARO.Eda.Models.CaseModels.Operations.IWebExploreSavedCriteriaModel CreateWebExploreSavedCriteriaModel(IXVARO.EdaRepository.CaseRepos.Operations.IWebExploreSavedCriteriaRepository webExploreSavedCriteriaRepository);
    }
}
