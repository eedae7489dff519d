/*
 * Implements the per-case hub of models. Each model property builds its model on first read
 * through the injected ICaseModelsFactory, passing the matching repository from CaseRepository and
 * often the case itself. It then keeps the model in a private field, so later reads return the
 * same instance. The constructor stores the environment, connection, repository, factory and home
 * directory, then lets the repository factory initialise against this object. Cache, Properties,
 * SearchOptions, Statistics and TimeStamps are built directly and cached, OcrItems and
 * SavedSearches are rebuilt on every read, and NearNative connects through the imaging library.
 */
namespace IXVARO.Eda.Models
{
	#region Usings
	using CaseModels;
	using CaseModels.Metadata;
	using CaseModels.Operations;
	using VELMELIA.GenUtils.Sql;
	using IXVARO.Eda.Repositories;
	using IXVARO.Eda.Search;
	using IXVARO.Eda.Models.Tagging;
	using IXVARO.EdaRepository;
	using ReviewProjects;
	using NearNativeImagingContract.Processing;
	using SavedSearches;
	using VELMELIA.GenUtils.Extensions;
	#endregion

	/// <summary>
	/// Many models receive this case as an argument, so they can reach sibling models through it;
	/// reading one property can therefore create others on demand.
	/// </summary>
	internal sealed class EdaCaseImpl : IEdaCase
	{
		/// <summary>
		/// Builds every factory-created model below; set once in the constructor and never
		/// replaced.
		/// </summary>
		readonly ICaseModelsFactory CaseModelFactory;
		/// <summary>
		/// Supplies the per-area repositories handed to each model as it is created, and also backs
		/// UnderlyingDb.
		/// </summary>
		readonly IEdaCaseRepository CaseRepository;
		/// <summary>
		/// Passed whole to the batch review, batch management and review management models instead
		/// of a single repository, and told to initialise against this case at the end of
		/// construction.
		/// </summary>
		readonly IEdaCaseRepositoryFactory EdaCaseRepoFactory;

		/// <summary>
		/// Backing fields for the lazily built members below; each stays null until its property is
		/// first read, and because the ?? test runs on every read, a null result from the factory
		/// would be rebuilt on the next read.
		/// </summary>
		IActivityModel activityModel;
		IAnalyzerQueueModel analyzerQueue;
		IAuditModel auditModel;
		IBatchReviewModel batchReviewModel;
		CaseCache cacheInstance;
		ICaseAdministrationModel caseAdministrationModel;
		ICaseEmailHashConfigurationModel caseEmailHashConfigurationModel;
		CaseProperties caseProperties;
		IContentItemModel contentItemModel;
		IContentViewerActivityModel contentViewerActivityModel;
		ICustodianModel custodianModel;
		IDirectoryEntrySourceMigration directoryEntryModel;
		IDocumentDeleteQueueModel documentDeleteQueueModel;
		IEDocumentModel eDocumentModel;
		IEmailModel emailModel;
		IExceptionsModel exceptionsModel;
		IExportItemsModel exportItemsModel;
		IExportModel exportModel;
		IExportQueueModel exportQueue;
		IExtractedFilesModel extractedFilesModel;
		IFileDeleteQueueModel fileDeleteQueueModel;
		IFiltersModel filtersModel;
		IImportSessionModel importSessionModel;
		IIndexerQueueModel indexerQueue;
		IIndexModel indexModel;
		IInventoryItemLanguageModel inventoryItemLanguageModel;
		IInventoryItemTestsModel inventoryItemModel;
		IInventoryQueueModel inventoryQueue;
		IJobsModel jobsModel;
		IMailStoreModel mailStoreModel;
		INearDuplicateModel nearDupModel;
		INearNativeProcessing nearNative;
		IPeopleMonikersModel peopleMonikersModel;
		IProcessingSessionModel processingSessionModel;
		IProcessQueueModel processQueueModel;
		IBatchManagementModel reviewBatchManagementModel;
		IReviewManagementModel reviewProjectManagementModel;
		ISavedSearchFilterModel savedSearchFilterModel;
		ISavedSearchModel savedSearchModel;
		ISearchGroupModel searchGroupModel;
		ISearchModel searchModel;
		SearchOptions searchOptions;
		ISourceModel sourceModel;
		Statistics statistics;
		IEdaTaggingModel taggingModel;
		TimeStampRepository timeStampRepository;
		IWebExploreSavedCriteriaModel webExploreSavedCriteriaModel;
		ICommunicationItemModel communicationItemModel;

		/// <summary>
		/// No model is built here; every model is created later, on first access of its property.
		/// </summary>
		public EdaCaseImpl(IEdaEnvironment edaEnvironment, DbConnector caseConnector, string caseHome, IEdaCaseRepository caseRepository, ICaseModelsFactory caseModelsFactory, IEdaCaseRepositoryFactory edaCaseRepositoryFactory)
		{
			EdaEnvironment = edaEnvironment;
			Connector = caseConnector;
			CaseRepository = caseRepository;
			CaseModelFactory = caseModelsFactory;

			HomeDir = caseHome;
			Case = new Case(this);
			EdaCaseRepoFactory = edaCaseRepositoryFactory;
			// Runs last, so the factory receives an object whose environment, connector,
			// repository, model factory and home directory are already assigned.
			edaCaseRepositoryFactory.InitializeCase(this);
		}

		#region IEdaCase Properties

		/// <summary>
		/// The pattern used throughout: the first read finds activityModel null, calls the factory
		/// with the activities repository and this case, and stores the result; every later read
		/// returns that stored model.
		/// </summary>
		public IActivityModel ActivityModel => 
			activityModel
			?? ( activityModel = CaseModelFactory.CreateActivityModel( CaseRepository.Activities, this ) );

		public ICaseAdministrationModel Admin =>
			caseAdministrationModel
			?? (caseAdministrationModel = CaseModelFactory.CreateCaseAdministrationModel( this, CaseRepository.EdaCaseProperties) );

		public IAnalyzerQueueModel AnalyzerQueue =>
			analyzerQueue
			?? ( analyzerQueue = CaseModelFactory.CreateAnalyzerQueueModel( CaseRepository.AnalyzerQueue, this ) );

		public IAuditModel AuditModel =>
			auditModel
			?? ( auditModel = CaseModelFactory.CreateAuditModel( CaseRepository.Audit ) );

		/// <summary>
		/// Reading this also forces TaggingModel to be created, because the tagging model is one of
		/// the factory arguments.
		/// </summary>
		public IBatchReviewModel BatchReviewModel =>
			batchReviewModel
			?? ( batchReviewModel = CaseModelFactory.CreateBatchReviewModel( EdaCaseRepoFactory, TaggingModel ) );

		/// <summary>
		/// Built directly rather than through the factory, with only the case as input, and cached
		/// like the models.
		/// </summary>
		public CaseCache Cache =>
			cacheInstance
			?? ( cacheInstance = new CaseCache( this ) );

		public Case Case { get; }

		/// <summary>
		/// Gets the audit repository alongside its own, as do the export items, filters and source
		/// models.
		/// </summary>
		public ICaseEmailHashConfigurationModel CaseEmailHashConfigurationModel => 
			caseEmailHashConfigurationModel
			?? (caseEmailHashConfigurationModel = CaseModelFactory.CreateCaseEmailHashConfigurationModel( CaseRepository.CaseEmailHashConfiguration, CaseRepository.Audit, this));

		public DbConnector Connector { get; }

		public IContentItemModel ContentItemModel => 
			contentItemModel
			?? (contentItemModel = CaseModelFactory.CreateContentItemModel( CaseRepository.ContentItems ));

		public IContentViewerActivityModel ContentViewerActivityModel =>
			contentViewerActivityModel
			?? ( contentViewerActivityModel = CaseModelFactory.CreateContentViewerActivityModel( CaseRepository.ContentViewerActivity ) );

		public ICustodianModel CustodianModel =>
			custodianModel
			?? ( custodianModel = CaseModelFactory.CreateCustodianModel( CaseRepository.Custodians ) );

		public IDirectoryEntrySourceMigration DirectoryEntryForSourceMigration =>
			directoryEntryModel
			?? ( directoryEntryModel = CaseModelFactory.CreateDirectoryEntryModel( CaseRepository.DirectoryEntries ) );

		/// <summary>
		/// Alias that returns the very same cached object as DirectoryEntryForSourceMigration,
		/// exposed through the narrower interface.
		/// </summary>
		public IDirectoryEntryModel DirectoryEntryModel => DirectoryEntryForSourceMigration;

		public IDocumentDeleteQueueModel DocumentDeleteQueueModel =>
			documentDeleteQueueModel
			?? ( documentDeleteQueueModel = CaseModelFactory.CreateDocumentDeleteQueueModel( CaseRepository.DocumentDeleteQueue, this ) );

		public IEdaEnvironment EdaEnvironment { get; }

		public IEDocumentModel EDocumentModel => eDocumentModel
			?? ( eDocumentModel = CaseModelFactory.CreateEDocumentModel( CaseRepository.Edocuments ) );

		public IEmailModel EmailModel => emailModel
			?? ( emailModel = CaseModelFactory.CreateEmailModel( CaseRepository.Emails, this ) );
		public ICommunicationItemModel CommunicationItemModel => communicationItemModel
			?? ( communicationItemModel = CaseModelFactory.CreateCommunicationItemModel( CaseRepository.CommunicationItems, this ) );

		public IExceptionsModel ExceptionsModel => 
			exceptionsModel
			?? ( exceptionsModel = CaseModelFactory.CreateExceptionsModel( CaseRepository.ExceptionItems, this ) );

		public IExportItemsModel ExportItemsModel =>
			exportItemsModel
			?? ( exportItemsModel = CaseModelFactory.CreateExportItemsModel( CaseRepository.ExportItems, CaseRepository.Audit, this ) );

		/// <summary>
		/// Unlike the other models, this one receives the whole case repository rather than one of
		/// its parts.
		/// </summary>
		public IExportModel ExportModel =>
			exportModel
			?? ( exportModel = CaseModelFactory.CreateExportModel( CaseRepository, this ) );

		public IExportQueueModel ExportQueue => 
			exportQueue
			?? ( exportQueue = CaseModelFactory.CreateExportQueueModel( CaseRepository.ExportQueue ) );

		public IExtractedFilesModel ExtractedFilesModel =>
			extractedFilesModel
			?? ( extractedFilesModel = CaseModelFactory.CreateExtractedFilesModel( CaseRepository.ExtractedFiles, this ) );

		public IFileDeleteQueueModel FileDeleteQueueModel =>
			fileDeleteQueueModel
			?? ( fileDeleteQueueModel = CaseModelFactory.CreateFileDeleteQueueModel( CaseRepository.FileDeleteQueue, this ) );

		public IFiltersModel FiltersModel =>
			filtersModel
			?? ( filtersModel = CaseModelFactory.CreateFiltersModel( CaseRepository.Filters, CaseRepository.Audit, this ) );

		public string HomeDir { get; }
		 
		public IImportSessionModel ImportSessionsModel =>
			importSessionModel
			?? ( importSessionModel = CaseModelFactory.CreateImportSessionModel( CaseRepository.ImportSessions, this ) );

		/// <summary>
		/// Needs three repositories: the queue, its items and the index repository that IndexModel
		/// also uses.
		/// </summary>
		public IIndexerQueueModel IndexerQueueModel =>
			indexerQueue
			?? ( indexerQueue = CaseModelFactory.CreateIndexerQueueModel( CaseRepository.IndexerQueue, CaseRepository.IndexerQueueItems, CaseRepository.IndexRepository, this ) );

		public IIndexModel IndexModel =>
			indexModel
			?? ( indexModel = CaseModelFactory.CreateIndexModel( CaseRepository.IndexRepository,this ) );

		public IInventoryItemLanguageModel InventoryItemLanguageModel =>
			inventoryItemLanguageModel
			?? ( inventoryItemLanguageModel = CaseModelFactory.CreateInventoryItemLanguageModel( CaseRepository.InventoryItemLanguages, this ) );

		/// <summary>
		/// Both this and InventoryItemReportsModel return the object cached by
		/// InventoryItemTestsModel, so all three interfaces share one instance.
		/// </summary>
		public IInventoryItemModel InventoryItemModel => InventoryItemTestsModel;

		public IInventoryItemReportsModel InventoryItemReportsModel => InventoryItemTestsModel;

		/// <summary>
		/// The backing field is named inventoryItemModel and the factory method
		/// CreateInventoryItemModel, yet the result is typed as the tests model that the two
		/// aliases above return.
		/// </summary>
		public IInventoryItemTestsModel InventoryItemTestsModel =>
			inventoryItemModel
			?? ( inventoryItemModel = CaseModelFactory.CreateInventoryItemModel( CaseRepository.InventoryItems, this ) );

		public IInventoryQueueModel InventoryQueueModel =>
			inventoryQueue
			?? ( inventoryQueue = CaseModelFactory.CreateInventoryQueueModel( CaseRepository.InventoryQueue, this ) );
		
		public IJobsModel JobsModel => 
			jobsModel
			?? ( jobsModel = CaseModelFactory.CreateJobsModel( CaseRepository.Jobs, this ) );

		public IMailStoreModel MailStoreModel =>
			mailStoreModel
			?? ( mailStoreModel = CaseModelFactory.CreateMailStoreModel( CaseRepository.MailStores ) );

		public INearDuplicateModel NearDuplicateModel =>
			nearDupModel
			?? ( nearDupModel = CaseModelFactory.CreateNearDuplicateModel( CaseRepository.ExcludedContent ) );

		/// <summary>
		/// Connected through the imaging library instead of the factory, using a connection string
		/// generated from Connector, and cached after the first read.
		/// </summary>
		public INearNativeProcessing NearNative =>
			nearNative
			?? (nearNative = NearNativeImagingLib.NearNativeImaging.ConnectToNearNativeProcessing(Connector.GenerateConnectionString(false, 5)));

		/// <summary>
		/// Not cached: every read constructs a new repository for this case.
		/// </summary>
		public OcrItemsRepository OcrItems => new OcrItemsRepository( this );

		public IPeopleMonikersModel PeopleMonikersModel =>
			peopleMonikersModel
			?? ( peopleMonikersModel = CaseModelFactory.CreatePeopleMonikersModel (CaseRepository.PeopleMonikers, this ) );

		public IProcessingSessionModel ProcessingSessionModel =>
			processingSessionModel
			?? ( processingSessionModel = CaseModelFactory.CreateProcessingSessionModel( CaseRepository.ProcessingSession, this ) );

		public IProcessQueueModel ProcessQueueModel =>
			processQueueModel
			?? ( processQueueModel = CaseModelFactory.CreateProcessQueueModel( CaseRepository.ProcessQueue, this ) );
		
		/// <summary>
		/// Built directly from the case and the same case-properties repository that Admin is
		/// given.
		/// </summary>
		public CaseProperties Properties =>
			caseProperties
			?? ( caseProperties = new CaseProperties( this, CaseRepository.EdaCaseProperties ) );


		/// <summary>
		/// Reading this forces ReviewManagementModel to be created first, since that model is
		/// passed to the factory.
		/// </summary>
		public IBatchManagementModel ReviewBatchManagementModel =>
			reviewBatchManagementModel
			?? ( reviewBatchManagementModel = CaseModelFactory.CreateBatchManagementModel( EdaCaseRepoFactory, ReviewManagementModel ) );

		/// <summary>
		/// Receives the repository factory rather than a specific repository, like the two batch
		/// models.
		/// </summary>
		public IReviewManagementModel ReviewManagementModel =>
			reviewProjectManagementModel
			?? ( reviewProjectManagementModel = CaseModelFactory.CreateReviewProjectManagementModel( this, EdaCaseRepoFactory ) );

		/// <summary>
		/// Not cached: every read constructs a new SavedSearches object for this case.
		/// </summary>
		public IXVARO.Eda.SavedSearches.SavedSearches SavedSearches => new IXVARO.Eda.SavedSearches.SavedSearches( this );

		public ISavedSearchFilterModel SavedSearchFilterModel =>
			savedSearchFilterModel
			?? ( savedSearchFilterModel = CaseModelFactory.CreateSavedSearchFilterModel( CaseRepository.SavedSearchFilters ) );

		public ISavedSearchModel SavedSearchModel =>
			savedSearchModel
			?? ( savedSearchModel = CaseModelFactory.CreateSavedSearchModel( CaseRepository.SavedSearches, this ) );

		public ISearchGroupModel SearchGroupModel =>
			searchGroupModel
			?? ( searchGroupModel = CaseModelFactory.CreateSearchGroupModel( CaseRepository.SearchGroups, this ) );

		/// <summary>
		/// Built from the case alone, with no repository argument.
		/// </summary>
		public ISearchModel SearchModel =>
			searchModel
			?? ( searchModel = CaseModelFactory.CreateSearchModel( this ) );

		public SearchOptions SearchOptions => searchOptions
			?? ( searchOptions = new SearchOptions( this ) );

		public ISourceModel SourceModel =>
			sourceModel
			?? ( sourceModel = CaseModelFactory.CreateSourceModel( CaseRepository.Sources, CaseRepository.Audit, this ) );

		public Statistics Statistics => statistics
			?? ( statistics = new Statistics( this ) );

		public IEdaTaggingModel TaggingModel =>
			taggingModel
			?? ( taggingModel = CaseModelFactory.CreateEdaTaggingModel( CaseRepository.Tags, this ) );

		public TimeStampRepository TimeStamps =>
			timeStampRepository
			?? ( timeStampRepository = new TimeStampRepository( this ) );

		/// <summary>
		/// Read straight from the case repository on each access, with no field of its own.
		/// </summary>
		public VELMELIA.GenUtils.Sql.ISqlServerDatabase UnderlyingDb => CaseRepository.UnderlyingDb;

		public IWebExploreSavedCriteriaModel WebExploreSavedCriteriaModel =>
			webExploreSavedCriteriaModel
			?? ( webExploreSavedCriteriaModel = CaseModelFactory.CreateWebExploreSavedCriteriaModel( CaseRepository.WebExploreSavedCriteria ) );

		#endregion IEdaCase properties
	}
}
