/*
 * Describes one case: the environment it belongs to, its case record, cache and properties, its
 * SQL Server database and connector, a home directory, and one model object per area of case data.
 * Every member is a read-only property. Several models hand out further helper objects; for
 * example, the email model returns the hash batch model, and the language model returns the
 * language adder.
 */
using VELMELIA.GenUtils.Sql;
using IXVARO.Eda.Models.CaseModels.Metadata;
using IXVARO.Eda.Models.CaseModels.Operations;
using IXVARO.Eda.Models.Tagging;
using IXVARO.Eda.Search;
using IXVARO.Eda.Models.ReviewProjects;
using IXVARO.Eda.Repositories;
using IXVARO.Eda.SavedSearches;
using NearNativeImagingContract.Processing;
using IXVARO.EdaData;

namespace IXVARO.Eda.Models
{
    public interface IEdaCase
    {
        /// <summary>
        /// Same interface type that IEdaCaseFactory.CreateEdaCase takes as its first argument.
        /// </summary>
        IEdaEnvironment EdaEnvironment { get; }

        Case Case { get; }

        CaseCache Cache { get; }

        CaseProperties Properties { get; }

        /// <summary>
        /// The database is reached two ways: as an ISqlServerDatabase here and as the DbConnector
        /// below, which is the same type the factory receives for the case.
        /// </summary>
        ISqlServerDatabase UnderlyingDb { get; }

        DbConnector Connector { get; }

        IContentItemModel ContentItemModel { get; }

        ICustodianModel CustodianModel { get; }

        IDirectoryEntryModel DirectoryEntryModel { get; }

        /// <summary>
        /// Typed as IDirectoryEntrySourceMigration, which extends IDirectoryEntryModel, so it
        /// offers everything DirectoryEntryModel does plus the per-source listing and path-update
        /// members.
        /// </summary>
        IDirectoryEntrySourceMigration DirectoryEntryForSourceMigration { get; }

        string HomeDir { get; }

        IActivityModel ActivityModel { get; }

        ICaseAdministrationModel Admin { get; }

        IAnalyzerQueueModel AnalyzerQueue { get; }

        IAuditModel AuditModel { get; }

        ICaseEmailHashConfigurationModel CaseEmailHashConfigurationModel { get; }

        IDocumentDeleteQueueModel DocumentDeleteQueueModel { get; }

        IEDocumentModel EDocumentModel { get; }

        /// <summary>
        /// IEmailModel.GetEmailHashBatchModel is where IEmailHashBatchModel instances come from.
        /// </summary>
        IEmailModel EmailModel { get; }

        ICommunicationItemModel CommunicationItemModel { get; }

        IExceptionsModel ExceptionsModel { get; }

        IExportItemsModel ExportItemsModel { get; }

        IExportModel ExportModel { get; }

        IExportQueueModel ExportQueue { get; }

        IExtractedFilesModel ExtractedFilesModel { get; }

        IFileDeleteQueueModel FileDeleteQueueModel { get; }

        IFiltersModel FiltersModel { get; }

        IImportSessionModel ImportSessionsModel { get; }

        IIndexerQueueModel IndexerQueueModel { get; }

        IIndexModel IndexModel { get; }

        /// <summary>
        /// IInventoryItemLanguageModel.GetLanguageAdder returns the IInventoryItemLanguageAdder
        /// used to queue language ids.
        /// </summary>
        IInventoryItemLanguageModel InventoryItemLanguageModel { get; }

        /// <summary>
        /// Its GetLanguageIdStatusBatchAdder returns an IInventoryItemLanguageIdStatusBatchModel.
        /// </summary>
        IInventoryItemModel InventoryItemModel { get; }

        /// <summary>
        /// IInventoryItemReportsModel extends IInventoryItemModel, so this property also carries
        /// every inventory item query alongside the report queries.
        /// </summary>
        IInventoryItemReportsModel InventoryItemReportsModel { get; }

        IInventoryItemTestsModel InventoryItemTestsModel { get; }

        IInventoryQueueModel InventoryQueueModel { get; }

        IJobsModel JobsModel { get; }

        IMailStoreModel MailStoreModel { get; }

        INearDuplicateModel NearDuplicateModel { get; }

        IPeopleMonikersModel PeopleMonikersModel { get; }

        IProcessingSessionModel ProcessingSessionModel { get; }

        IProcessQueueModel ProcessQueueModel { get; }

        IBatchReviewModel BatchReviewModel { get; }

        IReviewManagementModel ReviewManagementModel { get; }

        IBatchManagementModel ReviewBatchManagementModel { get; }

        ISearchGroupModel SearchGroupModel { get; }

        SearchOptions SearchOptions { get; }

        ISearchModel SearchModel { get; }

        ISavedSearchModel SavedSearchModel { get; }

        ISavedSearchFilterModel SavedSearchFilterModel { get; }

        /// <summary>
        /// Fully qualified because, inside IXVARO.Eda.Models, a bare SavedSearches resolves to the
        /// enclosing namespace IXVARO.Eda.SavedSearches before the imported type.
        /// </summary>
        IXVARO.Eda.SavedSearches.SavedSearches SavedSearches { get; }

        ISourceModel SourceModel { get; }

        Statistics Statistics { get; }

        TimeStampRepository TimeStamps { get; }

        IWebExploreSavedCriteriaModel WebExploreSavedCriteriaModel { get; }

        IEdaTaggingModel TaggingModel { get; }

        IContentViewerActivityModel ContentViewerActivityModel { get; }

        INearNativeProcessing NearNative { get; }

        OcrItemsRepository OcrItems { get; }
    }
}
