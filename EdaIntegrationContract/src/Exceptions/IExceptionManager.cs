namespace EdaIntegrationContract.Exceptions
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The types of values that can be used for filtering.
    /// </summary>
    public enum ExceptionFilterType
    {
        /// <summary>
        /// Only Custodian is numbered explicitly; the rest follow in order. Reordering changes the
        /// stored meaning, so append new members.
        /// </summary>
        Custodian = 0,
        FileType,
        ImportSet,
        Source,
        Analysis,
        Discovery,
        Processing,
        Export
    }

    /// <summary>
    /// Exception error types.
    /// </summary>
    public enum ExceptionType
    {
        /// <summary>
        /// Values are implicit and follow the declaration order. Any value stored or sent as a
        /// number shifts if a member is inserted, so add new members only at the end.
        /// </summary>
        AnalysisFailed,
        ArchiveOpenError,
        ContainerError,
        ContentExtractionError,
        DeduplicationFailed,
        DocumentDelete,
        EmailOpenError,
        FilterError,
        ForensicImageOpenFailureError,
        HashError,
        IdentificationError,
        InventoryError,
        InventoryFailed,
        LanguageRecognitionError,
        MailStoreOpenError,
        MetadataExtractionError,
        ReprocessingRequired,
        /// <summary>
        /// Unknown sits in the middle of the list, not at zero. A default ExceptionType value is
        /// AnalysisFailed, not Unknown.
        /// </summary>
        Unknown,
        /// <summary>
        /// Together with the types that follow (EmptyFile, EncryptedFile and others), these cover
        /// items excluded rather than failed.
        /// IExceptionFilter.IncludeExceptionsForExcludedDocuments decides whether they are counted.
        /// </summary>
        DateRange,
        EmptyFile,
        EncryptedFile,
        ExecutableFile,
        NoContent,
        UnknownFileType,
        AnalyticsFailed,
        EmailThreadDetectionError,
        IndexError,
        IndexingFailed,
        IndexingTruncated,
        NearDuplicateDetectionError,
        NearDuplicateGroupingError,
        NearNativeImagingError,
        NoOcrContent,
        OcrError,
        OcrFailed,
        EDLCompatibility,
        UfdrOpenFailure,
        AttachmentItemConflict,
        ConflictingControl,
        ConflictingTemplate,
        ConversionError,
        EncryptedDocument,
        EmptyControlWithoutTemplate,
        Grouping,
        ImageNotAvailable,
        ItemCountLimit,
        ConversionLockTimeout,
        MsgParseOutPath,
        NativeFileNotFound,
        NativeFailToJoinStream,
        RollbackFailed,
        MailMerge,
        PdfTemplateMappingException,
        PreGenImagesException,
        ProjectedFileNotFound,
        RedactionException,
        SecureBoxException,
        SkippedAttachment,
        TimeOutExceededWhileArchiving,
        UnprotectFailed,
        Unrecognized,
        Macro,
        PostGenCheckFail,
        PdfConversion,
        MessageCenter,
        InvalidDateValue,
        NonExcludableException,
        GeneralError,
        License,
        IllegalXmlCharacter,
        TeamsNonChatItems,
        ExtractionError,
        UnsupportedFile,
        CaseMappingOther,
        CaseMappingDataPopulationNotDone,
        ImportParse,
        ImportDataNotLoaded
    }

    /// <summary>
    /// Specifies filtering options for exceptions.
    /// </summary>
    public interface IExceptionFilter
    {
        /// <summary>
        /// Gets or sets the ids of the exceptions that should be returned.
        /// </summary>
        IEnumerable<int> CustodianIds { get; set; }

        /// <summary>
        /// Gets or sets the ids of the exceptions that should be returned.
        /// </summary>
        IEnumerable<int> FileTypeIds { get; set; }

        /// <summary>
        /// Gets or sets the ids of the exceptions that should be returned.
        /// </summary>
        IEnumerable<int> ImportSetIds { get; set; }

        /// <summary>
        /// Gets or sets if exceptions for items that are not reported as errors (informational)
        /// should be returned.  For example, items identified as encrypted are not processed and
        /// are reported as exceptions.  The encrypted folders can be considered non-documents.  When this
        /// value is false those items will not be included in exception statistics.
        /// </summary>
        bool IncludeExceptionsForExcludedDocuments { get; set; }

        /// <summary>
        /// Gets or sets a specific source ids to identify exceptions for.
        /// </summary>
        IEnumerable<int> SourceIds { get; set; }

        /// <summary>
        /// Gets or sets which types should be included.
        /// </summary>
        IEnumerable<ExceptionType> Types { get; set; }
    }

    /// <summary>
    /// Representation of a value for filtering exceptions.
    /// </summary>
    public interface IExceptionFilterValue
    {
        /// <summary>
        /// Gets the description of the filter.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Gets the count of exceptions for that filter.
        /// </summary>
        int ExceptionCount { get; }

        /// <summary>
        /// The unique id for filtering.
        /// </summary>
        int Id { get; }
    }

    /// <summary>
    /// Details of and exception that occured during processing of a document.
    /// </summary>
    public interface IExceptionItem : IEdaIntegrationUniqueEntity
    {
        /// <summary>
        /// Gets the created.
        /// </summary>
        DateTime Created { get; }

        /// <summary>
        /// Gets a longer message about the error.
        /// </summary>
        string Detail { get; }

        /// <summary>
        /// Gets the document id the exception was detected in.
        /// </summary>
        int? DocumentId { get; }

        /// <summary>
        /// Gets the File uri, if any.
        /// </summary>
        string FileReference { get; }

        /// <summary>
        /// Gets the id associated with the exception.
        /// </summary>
        new int Id { get; }

        /// <summary>
        /// Gets a short message about the error.
        /// </summary>
        string Message { get; }

        /// <summary>
        /// Gets the type of error.
        /// </summary>
        ExceptionType Type { get; }
    }

    /// <summary>
    /// Provides access to exceptions that ocurred during import proccessing.
    /// </summary>
    public interface IExceptionManager
    {
        /// <summary>
        /// Gets the properties for the exception manager.
        /// </summary>
        IExceptionProperties Properties { get; }

        /// <summary>Returns all exceptions in the case that meet optional filter criteria.</summary>
        /// <param name="filter">Filter to use to find exceptions to return; if not supplied, all exceptions will be returned.</param>
        /// <param name="excludeItems">Indication of whether or not to return the exceptions on excluded (filtered) items.</param>
        /// <returns>An <see cref="IEnumerable{IExceptionItem}"/> that can be used to iterate over the results.</returns>
        IEnumerable<IExceptionItem> All(IExceptionFilter filter = null, bool excludeItems = false);

        /// <summary>Indicates whether there are any exceptions in the case that meet optional filter criteria.</summary>
        /// <param name="filter">Filter to use to find exceptions to for; if not supplied, test will be over all exceptions in the case.</param>
        /// <param name="excludeItems">Indication of whether or not to include the exceptions on excluded (filtered) items.</param>
        /// <returns>True if there are any exceptions meeting the test conditions; otherwise, false.</returns>
        bool Any(IExceptionFilter filter = null, bool excludeItems = false);

        /// <summary>Returns a value indicating if any excluded items have exceptions.</summary>
        /// <returns>True if excluded items have exceptions; otherwise, false.</returns>
        bool AnyExcludedItems();

        /// <summary>
        /// Returns an exception by the exception id.
        /// </summary>
        /// <returns>An <see cref="IExceptionItem"/> object.</returns>
        IExceptionItem ById(int id);

        /// <summary>
        /// Creates a new exception filter.  You can use this instance to query new items.
        /// </summary>
        /// <returns>An exception filter.</returns>
        IExceptionFilter NewExceptionFilter();

        /// <summary>Summarize the exceptions...</summary>
        /// <param name="excludeItems">Indication of whether or not to include the exceptions on excluded (filtered) items.</param>
        /// <returns>The checksum.</returns>
        Int64 Checksum(bool excludeItems = false);

        /// <summary>
        /// Returns all exceptions in the case that meet optional filter criteria.
        /// </summary>
        /// <param name="filter">Filter to use to find exceptions to return; if not supplied, all exceptions will be returned.</param>
        /// <param name="excludeItems">Indication of whether or not to return the exceptions on excluded (filtered) items.</param>
        /// <returns>Number of exceptions that meet the filter criteria.</returns>
        int Count(IExceptionFilter filter = null, bool excludeItems = false);

        /// <summary>
        /// Returns a collection containing counts of the available exception types.
        /// </summary>
        /// <param name="filter">Filter to use to find exceptions to return; if not supplied, all exceptions will be returned.</param>
        /// <param name="excludeItems">Indication of whether or not to return the exceptions on excluded (filtered) items.</param>
        /// <returns>A collection of key value pairs representing the exception counts per type.</returns>
        /// <remarks>Only exception types that are present appear in the returned collection, i.e. if there
        /// are no ErrorType.DeduplicationFailed exceptions, that key will not be present in the collection.</remarks>
        List<KeyValuePair<ExceptionType, int>> CountsByType(IExceptionFilter filter = null, bool excludeItems = false);

        /// <summary>
        /// <para>Clears the errors from the exceptions with optional filtering criteria.</para>
        /// <strong style="color: red">WARNING!!!</strong>
        /// <para>Using this method can potentially clear all errors in the database because no filter is required.</para>
        /// </summary>
        /// <param name="filter">Filter to use to find exceptions to clear; if not supplied, all exceptions will be cleared.</param>
        void DismissErrors(IExceptionFilter filter = null);

        /// <summary>
        /// Excludes the specified inventory items and associated items from results when reading.
        /// </summary>
        /// <param name="ids">An enumeration of the inventory IDs that indicate the items that will be excluded from results.</param>
        void ExcludeItems(IEnumerable<int> ids);

        /// <summary>
        /// Returns a collection of filter values.  This value contains the description that can be user facing and the id for filtering.
        /// </summary>
        /// <param name="filterType">The type of filter values to return.</param>
        /// <param name="excludeItems">Indicates whether errors on excluded items should be returned.</param>
        /// <returns>A list of filter values.</returns>
        List<IExceptionFilterValue> FilterValues(ExceptionFilterType filterType, bool excludeItems = false);

        /// <summary>
        /// Returns an exception Id for the last exception in the dataset.  If there are no exceptions, 0 will be returned.
        /// </summary>
        /// <param name="filter">Filter to use to find exceptions to return; if not supplied, all exceptions will be returned.</param>
        /// <param name="excludeItems">Indication of whether or not to return the exceptions on excluded (filtered) items.</param>
        /// <returns>Exception Id of the last exception in the dataset.</returns>
        int LastExceptionId(IExceptionFilter filter = null, bool excludeItems = false);

        /// <summary>Returns the next page of exceptions according to the given page size, last item processing occurrance ID in the prior page, and filter.</summary>
        /// <param name="lastItemId">The last ID in the page; this causes the results to begin after that record.  If 0 is specified
        /// the first page will be returned.</param>
        /// <param name="pageSize">Maximum size of the page to return.</param>
        /// <param name="filter">Filter to return the next recordset.  If not specified all results are included.</param>
        /// <returns>An <see cref="IEnumerable{IExceptionItem}"/> that can be used to iterate over the results.</returns>
        IEnumerable<IExceptionItem> NextPage(int lastItemId, int pageSize, IExceptionFilter filter = null, bool excludeItems = false);

        /// <summary>
        /// Takes a collection one or more exceptions and will reprocess those items and any associated children.
        /// </summary>
        /// <param name="exceptions">Collection of exceptions to retry.</param>
        /// <exception cref="ArgumentNullException"><paramref name="exceptions"/> is null.</exception>
        /// <exception cref="ArgumentException"><paramref name="exceptions"/> is zero length.</exception>
        void ReProcess(IEnumerable<IExceptionItem> exceptions);

        /// <summary>
        /// <para>Takes a collection one or more exceptions and will reprocess those items and any associated children.</para>
        /// <strong style="color: red">WARNING!!!</strong>
        /// <para>Using this method can allow Explore to restart items that have previously failed. If
        /// failures were due to unstable software, file corruption, passwords or damage, they will reoccur.</para>
        /// </summary>
        /// <param name="filter">Filter to use to find exceptions to reprocess; if not supplied, all exceptions will be reprocessed.</param>
        /// <param name="exceptionsToExclude"></param>
        /// <param name="excludeItems">Indication of whether or not to return the exceptions on excluded (filtered) items.</param>
        void ReProcessAll(IExceptionFilter filter, IEnumerable<IExceptionItem> exceptionsToExclude = null, bool excludeItems = false);

        /// <summary>
        /// Saves excluded exceptions to CSV.
        /// </summary>
        /// <param name="filename">Filename to save csv file.</param>
        /// <param name="append">Whether to append to file if it exists.</param>
        void SaveExcludedToCsv(string filename, bool append);

        /// <summary>Creates a CSV file containing all information for documents having exveptions.</summary>
        /// <param name="filename">Path and file name to be used for file save; if the destination file exists, it will be overwritten.</param>
        /// <param name="exceptionIdsToSkip">Specific exception id's to not include in CSV results.</param>
        /// <param name="filter">Filter to use to find exceptions to export; if not supplied, all exceptions will be retrieved.</param>
        /// <param name="excludeItems">Indication of whether or not to include the exceptions on excluded (filtered) items.</param>
        void SaveAllToCsv(string filename, IEnumerable<int> exceptionIdsToSkip = null, IExceptionFilter filter = null, bool excludeItems = false);

        /// <summary>Creates a CSV file containing all information for selected exceptions.</summary>
        /// <param name="filename">Path and file name to be used for file save; if the destination file exists, it will be overwritten.</param>
        /// <param name="exceptionIdsToSave">Specific exception ID's to retrieve documents for generating the file; required.</param>
        /// <exception cref="System.ArgumentException"><paramref name="exceptionIdsToSave"/> is not specified.</exception>
        void SaveSelectedToCsv(string filename, IEnumerable<int> exceptionIdsToSave);

        /// <summary>
        /// Updates the <see cref="Properties"/> in the case.
        /// </summary>
        void UpdateProperties();
    }

    /// <summary>
    /// Provides exception manager properties.
    /// </summary>
    public interface IExceptionProperties
    {
        /// <summary>
        /// Local until IExceptionManager.UpdateProperties persists it.
        /// </summary>
        bool ExceptionsForConditionalAnalysis { get; set; }
    }
}
