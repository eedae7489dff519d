/*
 * Builds the model objects used for one case, pairing the repositories the caller passes in with,
 * in many cases, the case they act on, and returns each behind its interface. The factory holds no
 * fields, so each call constructs a new model and nothing is cached or shared between calls.
 * Because the caller supplies the repositories, which store a model reads from is settled before
 * the call. A few methods also build helper factories themselves, most of all the review
 * management model, whose collaborators beyond the case and repository factory are all created
 * here rather than passed in.
 */
using VELMELIA.GenUtils.Sql;
using IXVARO.Eda.Models.CaseModels.Metadata;
using IXVARO.Eda.Models.CaseModels.Operations;
using IXVARO.Eda.Models.Review;
using IXVARO.Eda.Models.ReviewProjects;
using IXVARO.Eda.Models.ReviewProjects.Batches;
using IXVARO.Eda.Models.ReviewProjects.Creation;
using IXVARO.Eda.Models.Tagging;
using IXVARO.Eda.Repositories;
using IXVARO.EdaRepository;
using IXVARO.EdaRepository.CaseRepos;
using IXVARO.EdaRepository.CaseRepos.Metadata;
using IXVARO.EdaRepository.CaseRepos.Operations;

namespace IXVARO.Eda.Models
{
    /// <summary>
    /// Stateless implementation of ICaseModelsFactory; EdaCaseFactory gives each case it creates
    /// its own new instance of this class, so one factory can be called any number of times and
    /// each call returns a distinct model.
    /// </summary>
    public class CaseModelsFactory : ICaseModelsFactory
    {
        public IActivityModel CreateActivityModel(IActivityRepository activityRepo,IEdaCase edaCase)
        {
            return new ActivityModel(activityRepo,edaCase);
        }

        public IAnalyzerQueueModel CreateAnalyzerQueueModel(IAnalyzerQueueItemRepository analyzerQueueRepository, IEdaCase edaCase)
        {
            return new AnalyzerQueueModel(analyzerQueueRepository, edaCase);
        }

        public IAuditModel CreateAuditModel(IAuditRepository auditRepository)
        {
            return new AuditModel(auditRepository);
        }

        /// <summary>
        /// Receives the repository factory itself rather than built repositories, plus a review
        /// access model that the caller has to have created beforehand.
        /// </summary>
        public IBatchManagementModel CreateBatchManagementModel(IEdaCaseRepositoryFactory edaCaseRepositoryFactory, IReviewAccessModel reviewAccessModel)
        {
            return new BatchManagementModel(edaCaseRepositoryFactory, reviewAccessModel);
        }

        /// <summary>
        /// Needs an existing tagging model, which a caller can get from CreateEdaTaggingModel. The
        /// review status updater factory is not a parameter: a new one is made on every call, so
        /// callers cannot substitute it and changing it means changing this line.
        /// </summary>
        public IBatchReviewModel CreateBatchReviewModel(IEdaCaseRepositoryFactory edaCaseRepositoryFactory, IEdaTaggingModel edaTaggingModel)
        {
            return new BatchReviewModel(edaCaseRepositoryFactory, edaTaggingModel, new ReviewStatusUpdaterFactory());
        }

        public ICaseAdministrationModel CreateCaseAdministrationModel(IEdaCase edaCase, ICasePropertiesRepository casePropertiesRepository)
        {
            return new CaseAdministrationModel(edaCase, casePropertiesRepository);
        }

        /// <summary>
        /// One of four builders here (with export items, filters and source) that also take an
        /// audit repository alongside the model's own repository and the case.
        /// </summary>
        public ICaseEmailHashConfigurationModel CreateCaseEmailHashConfigurationModel(ICaseEmailHashConfigurationRepository caseEmailHashConfigurationRepository, IAuditRepository auditRepository, IEdaCase edaCase)
        {
            return new CaseEmailHashConfigurationModel(caseEmailHashConfigurationRepository, auditRepository, edaCase);
        }

        public IContentItemModel CreateContentItemModel(IContentItemRepository contentItemRepo)
        {
            return new ContentItemModel(contentItemRepo);
        }

        public IContentViewerActivityModel CreateContentViewerActivityModel(IContentViewerActivityRepository contentViewerActivityRepository)
        {
            return new ContentViewerActivityModel(contentViewerActivityRepository);
        }

        public ICustodianModel CreateCustodianModel(ICustodianRepository custodianRepository)
        {
            return new CustodianModel(custodianRepository);
        }

        /// <summary>
        /// The concrete DirectoryEntryModel is returned typed as IDirectoryEntrySourceMigration, so
        /// callers reach only that interface's members unless they cast.
        /// </summary>
        public IDirectoryEntrySourceMigration CreateDirectoryEntryModel(IDirectoryEntryRepository directoryEntryRepo)
        {
            return new DirectoryEntryModel(directoryEntryRepo);
        }

        public IDocumentDeleteQueueModel CreateDocumentDeleteQueueModel(IDocumentDeleteQueueItemRepository documentDeleteQueueRepository, IEdaCase edaCase)
        {
            return new DocumentDeleteQueueModel(documentDeleteQueueRepository, edaCase);
        }

        public IEdaTaggingModel CreateEdaTaggingModel(ITagRepository tagRepository, IEdaCase edaCase)
        {
            return new EdaTaggingModel(tagRepository, edaCase);
        }

        public IEDocumentModel CreateEDocumentModel(IEDocumentRepository eDocumentRepository)
        {
            return new EDocumentModel(eDocumentRepository);
        }

        public IEmailModel CreateEmailModel(IEmailRepository emailRepository, IEdaCase edaCase)
        {
            return new EmailModel(emailRepository, edaCase);
        }

        public ICommunicationItemModel CreateCommunicationItemModel(ICommunicationItemRepository communicationItemRepository, IEdaCase edaCase)
        {
            return new CommunicationItemModel(communicationItemRepository, edaCase);
        }

        public IExceptionsModel CreateExceptionsModel(IExceptionItemRepository exceptionItemsRepo, IEdaCase edaCase)
        {
            return new ExceptionsModel(exceptionItemsRepo, edaCase);
        }

        /// <summary>
        /// The case parameter is named edaCaseImpl here but is typed as the IEdaCase interface like
        /// the others, so any implementation is accepted.
        /// </summary>
        public IExportItemsModel CreateExportItemsModel(IExportItemsRepository exportItems, IAuditRepository audit, IEdaCase edaCaseImpl)
        {
            return new ExportItemsModel(exportItems, audit, edaCaseImpl);
        }

        public IExportModel CreateExportModel(IEdaCaseRepository caseRepository, IEdaCase edaCase)
        {
            return new ExportModel(caseRepository, edaCase);
        }

        public IExportQueueModel CreateExportQueueModel(IExportQueueItemsRepository exportQueueRepository)
        {
            return new ExportQueueModel(exportQueueRepository);
        }

        public IExtractedFilesModel CreateExtractedFilesModel(IExtractedFilesRepository extractedFilesRepository, IEdaCase edaCase)
        {
            return new ExtractedFilesModel(extractedFilesRepository, edaCase);
        }

        public IFileDeleteQueueModel CreateFileDeleteQueueModel(IFileDeleteQueueRepository fileDeleteQueueRepository, IEdaCase edaCase)
        {
            return new FileDeleteQueueModel(fileDeleteQueueRepository, edaCase);
        }

        public IFiltersModel CreateFiltersModel(IFiltersRepository filtersRepository, IAuditRepository auditRepo, IEdaCase edaCase)
        {
            return new FiltersModel(filtersRepository, auditRepo, edaCase);
        }

        public IImportSessionModel CreateImportSessionModel(IImportSessionRepository importSessionRepository, IEdaCase edaCase)
        {
            return new ImportSessionModel(importSessionRepository, edaCase);
        }

        /// <summary>
        /// Takes three repositories plus the case; the returned concrete type is IndexQueueModel,
        /// and the two queue repositories and the index repository are passed on in the same order
        /// they arrive.
        /// </summary>
        public IIndexerQueueModel CreateIndexerQueueModel(IIndexOperationQueueRepository indexerQueueRepository, IIndexerQueueItemRepository indexerQueueItemRepository, IIndexRepository indexRepository, IEdaCase edaCase)
        {
            return new IndexQueueModel(indexerQueueRepository, indexerQueueItemRepository, indexRepository, edaCase);
        }

        public IIndexModel CreateIndexModel(IIndexRepository indexRepository, IEdaCase edaCase)
        {
            return new IndexModel(indexRepository, edaCase);
        }
        public IInventoryItemLanguageModel CreateInventoryItemLanguageModel(IInventoryItemLanguageRepository languageRepo, IEdaCase edaCase)
        {
            return new InventoryItemLanguageModel(languageRepo, edaCase);
        }

        /// <summary>
        /// Builds an InventoryItemModel but exposes it as IInventoryItemTestsModel, so the members
        /// callers see are that interface's.
        /// </summary>
        public IInventoryItemTestsModel CreateInventoryItemModel(IInventoryItemRepository inventoryItemRepo, IEdaCase edaCase)
        {
            return new InventoryItemModel(inventoryItemRepo, edaCase);
        }

        public IInventoryQueueModel CreateInventoryQueueModel(IInventoryQueueItemRepository inventoryQueueItemRepository, IEdaCase edaCase)
        {
            return new InventoryQueueModel(inventoryQueueItemRepository, edaCase);
        }

        public IJobsModel CreateJobsModel(IJobsRepository jobsRepository, IEdaCase edaCase)
        {
            return new JobsModel(jobsRepository, edaCase);
        }

        public IMailStoreModel CreateMailStoreModel(IMailStoreRepository mailStoreRepository)
        {
            return new MailStoreModel(mailStoreRepository);
        }

        /// <summary>
        /// Takes no case argument, only the excluded content repository, so the model gets no case
        /// from this factory.
        /// </summary>
        public INearDuplicateModel CreateNearDuplicateModel(IExcludedContentRepository excludedContentRepository)
        {
            return new NearDuplicateModel(excludedContentRepository);
        }

        public IPeopleMonikersModel CreatePeopleMonikersModel(IPeopleMonikersRepository peopleMonikersRepository, IEdaCase edaCase)
        {
            return new PeopleMonikersModel(peopleMonikersRepository, edaCase);
        }

        public IProcessingSessionModel CreateProcessingSessionModel(IProcessingSessionRepository processingSessionRepository, IEdaCase edaCase)
        {
            return new ProcessingSessionModel(processingSessionRepository, edaCase);
        }

        public IProcessQueueModel CreateProcessQueueModel(IProcessQueueItemRepository processQueueItemRepository, IEdaCase edaCase)
        {
            return new ProcessQueueModel(processQueueItemRepository, edaCase);
        }

        public ISavedSearchFilterModel CreateSavedSearchFilterModel(ISavedSearchFilterRepository savedSearchFilterRepository)
        {
            return new SavedSearchFilterModel(savedSearchFilterRepository);
        }

        public ISavedSearchModel CreateSavedSearchModel(ISavedSearchRepository savedSearchRepository, IEdaCase edaCase)
        {
            return new SavedSearchModel(savedSearchRepository, edaCase);
        }

        public ISearchGroupModel CreateSearchGroupModel(ISearchGroupRepository searchGroupRepository, IEdaCase edaCase)
        {
            return new SearchGroupModel(searchGroupRepository, edaCase);
        }

        /// <summary>
        /// The only builder taking the case alone, with no repository; whatever data access the
        /// search model needs is not supplied through this factory.
        /// </summary>
        public ISearchModel CreateSearchModel(IEdaCase edaCase)
        {
            return new SearchModel(edaCase);
        }

        public IReviewManagementModel CreateReviewProjectManagementModel(IEdaCase edaCase, IEdaCaseRepositoryFactory edaCaseRepositoryFactory)
        {
            // The caller provides only the case and the repository factory; the five other
            // collaborators are created new on each call, and the review creator factory is itself
            // composed of three further new factories for document selection, creator objects and
            // creation processing, so every review management model gets its own separate set.
            return new ReviewManagementModel(edaCase, edaCaseRepositoryFactory, new ReviewManagementModelDependencyFactory(), new SampleTypeCountGenerator(), new DocumentSourceInventoryIdSelectorFactory(),
                new ReviewCreatorFactory(new ReviewDocumentSelectorFactory(),new ReviewCreatorObjectFactory(),new ReviewCreationProcessorFactory()),new ReviewSetupFactory());
        }

        /// <summary>
        /// Like the filters and export items builders, pairs the source repository with an audit
        /// repository and the case.
        /// </summary>
        public ISourceModel CreateSourceModel(ISourceRepository sourceRepository, IAuditRepository auditRepository, IEdaCase edaCase)
        {
            return new SourceModel(sourceRepository, auditRepository, edaCase);
        }

        /// <summary>
        /// Needs only the saved criteria repository; no case is passed.
        /// </summary>
        public IWebExploreSavedCriteriaModel CreateWebExploreSavedCriteriaModel(IWebExploreSavedCriteriaRepository webExploreSavedCriteriaRepository)
        {
            return new WebExploreSavedCriteriaModel(webExploreSavedCriteriaRepository);
        }
    }
}
