namespace EdaIntegrationContract.Exports
{
    using System;
    using System.Collections.Generic;
    using Case;
    using Document;
    using EmailThreading;
    using Exceptions;
    using Filters;
    using NearDuplicate;
    using Tagging;

    /// <summary>
    /// Represents an export for a given case.
    /// </summary>
    public interface IExport
    {
        /// <summary>
        /// The config for the export.
        /// </summary>
        IExportConfig Config { get; set; }

        /// <summary>
        /// Gets or sets the profile used for the export...
        /// </summary>
        string Profile { get; set; }

        /// <summary>
        /// Initial create time of the export.
        /// </summary>
        DateTime Created { get; }

        /// <summary>
        /// Access to manage documents within the export.
        /// </summary>
        IExportDocumentManager Documents { get; }

        /// <summary>
        /// Access to manage errors within the export.
        /// </summary>
        IExportErrorManager Errors { get; }

        /// <summary>
        /// If export exception occurred this is the exception that indicates why the export failed.
        /// </summary>
        Exception Exception { get; }

        /// <summary>
        /// Unique id for the export.
        /// </summary>
        int Id { get; }

        /// <summary>
        /// Date of last performing this export.
        /// </summary>
        DateTime? LastRun { get; }

        /// <summary>
        /// Id of export...
        /// </summary>
        int IxvaroSessionId { get; }

        /// <summary>
        /// The display name of the export.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Number of errors in the export.
        /// </summary>
        int NumErrors { get; }

        /// <summary>
        /// Number of error exported.
        /// </summary>
        int NumExported { get; }

        /// <summary>
        /// Number of documents completed with extraction (EXCLUDING PREVIOUS).
        /// </summary>
        int NumExtracted { get; }

        /// <summary>
        /// Number of times the export was run.
        /// </summary>
        int RunCount { get; }

        /// <summary>
        /// Indicator of processing state for the export.
        /// </summary>
        ExportState State { get; }

        /// <summary>
        /// Total number of documents to process.
        /// </summary>
        int TotalDocuments { get; }

        /// <summary>
        /// Type of export.
        /// </summary>
        ExportType Type { get; }
    }

    /// <summary>
    /// Configuration to export metadata...
    /// </summary>
    public interface IExportConfig
    {
        /// <summary>
        /// Whether the native files will be renamed using alphanumeric identifiers, or
        /// left to Bates.
        /// </summary>
        bool AlphaNumericNumbering { get; set; }

        /// <summary>
        /// Gets or sets the destination directory for the workspace.  Default = "DataSet".
        /// </summary>
        string ExportDirectory { get; set; }

        /// <summary>
        /// Indicates whether or not documents that encountered errors while text extraction should
        /// be placed in the export.  If false failed documents are considered errors and will not be
        /// populated in the export. If true the failed text extraction will report as an export "exceptions"
        /// but the error will be cleared during the process.
        /// </summary>
        bool ExportExtractionFailures { get; set; }

        /// <summary>
        /// Specifies the sort order for the custodians in the export.
        /// </summary>
        IEnumerable<ExportSetOrderBy> ExportSetOrderBys { get; set; }

        /// <summary>
        /// Is the text being placed as a separate text file
        /// </summary>
        bool ExportTextToFile { get; set; }

        /// <summary>
        /// Specific DAT fields are to be exported with field names (maps to DCF - v.4 generated DATs only) .
        /// </summary>
        bool DatIncludeFieldNames { get; set; }

        /// <summary>
        /// Specifies whether Native file System path will include Volume or only Start from the Export Folder
        /// </summary>
        bool IncludeVolumeInFolderPath { get; set; }

        /// <summary>
        /// Folder numbering size
        /// </summary>
        int DocumentsPerFolder { get; set; }

        /// <summary>
        /// <para>Any load file formats that will be generated as part of the export.</para>
        /// <para><seealso cref="LoadFileFormat"/></para>
        /// </summary>
        LoadFileFormat GeneratedLoadFileFormat { get; set; }

        /// <summary>
        /// <para>Whether email fields should be included when exporting extended email text files.</para>
        /// </summary>
        bool IncludeEmailsInThread { get; set; }

        /// <summary>
        /// Indicates that the requisite email threading fields are set for EDL export.
        /// </summary>
        bool ContainsEmailThreadingFields { get; }

        /// <summary>
        /// Indicates that the requisite near dupe threading fields are set for EDL export.
        /// </summary>
        bool ContainsNearDupeFields { get; }

        /// <summary>
        /// Indication of whether or not native files should be included in the export.
        /// </summary>
        bool IncludeNativeFiles { get; set; }

        /// <summary>
        /// Indication of whether or not attachments for email messages should be included in the export.
        /// </summary>
        bool IncludeAttachments { get; set; }

        /// <summary>
        /// Destination path in which to store the renamed exposed view result INI file if
        /// this option is enabled.
        /// </summary>
        string IxvaroCaseIni { get; set; }

        /// <summary>
        /// Gets or sets the name of the IXVARO case to export to.
        /// </summary>
        string IxvaroCaseName { get; set; }

        /// <summary>
        /// <para>The format to use for message body in the export.</para>
        /// <para>Valid values are:</para>
        /// <para><see cref="ExportMessageFormat.Native"/></para>
        /// <para><see cref="ExportMessageFormat.Html"/></para>
        /// <para><see cref="ExportMessageFormat.Mhtml"/></para>
        /// <para>If ExportMessageFormat.Native is used then <see cref="AuxiliaryMessageFormat"/> must
        /// be set to any setting other than <see cref="ExportMessageFormat.Native"/></para>
        /// </summary>
        ExportMessageFormat MessageFormat { get; set; }

        /// <summary>
        /// Gets or sets the auxiliary message format used as a fallback if desired format
        /// is not available for a given message.
        /// </summary>
        ExportMessageFormat AuxiliaryMessageFormat { get; set; }

        /// <summary>
        /// <para>Indicates the date format that should be used for Concordance or custom DAT files.</para>
        /// <para>e.g. mm/dd/yy</para>
        /// </summary>
        string DatDateFormat { get; set; }

        /// <summary>
        /// If specified, items in the case will be numbered using the supplied prefix.  The numbering will be
        /// continous and applied alike to items included in the export and in the project workspace as a whole.  This
        /// differs from PreciseExportSettings.NumberingPrefix in that it will number all items in the project.  Also
        /// unlike PreciseExportSettings.NumberingPrefix this does not change the export naming provided there is sufficient
        /// leading character space in the value of PreciseExportSettings.NamingLength.
        /// </summary>
        string NumberingSeed { get; set; }

        /// <summary>
        /// If true numbers each attachment item relative to the document number e.g
        /// D0001 with attachment would be D001.001, D001.002, etc.
        /// </summary>
        bool NumberAttachments { get; set; }

        /// <summary>
        /// Gets or sets the scope which defines the full set of items that will be exported.  The FilterVersion
        /// must be populated for the scope to take effect; otherwise the current filter will be applied.
        /// </summary>
        ExportScope Scope { get; set; }

        /// <summary>
        /// <para>
        /// Only items that are <strong>not</strong> tagged with tags in this list will be exported.  In addition
        /// to the standard rules governing included as files in the export all files must not have the specified
        /// tag.  TagsToExclude have precedence over TagsToInclude.
        /// </para>
        /// <strong style="color: red">CAUTION:</strong>
        /// Tags filter on the primary documents only.  In order to include
        /// attachments or siblings associated with email items they <strong>must</strong> also be tagged.
        /// </summary>
        IEnumerable<ITag> TagsToExclude { get; set; }

        /// <summary>
        /// <para>
        /// Only items that are tagged with one of the tags in this list will be exported.  In addition to the
        /// standard rules governing included as files in the export all files must be tagged with one of the specified
        /// tags.  TagsToExclude have precedence over TagsToInclude.
        /// </para>
        /// <strong style="color: red">CAUTION:</strong>
        /// Tags filter on the primary documents only.  In order to include attachments or siblings associated
        /// with email items they <strong>must</strong> also be tagged.
        /// </summary>
        IEnumerable<ITag> TagsToInclude { get; set; }

        /// <summary>
        /// Determine if the older folder structure should be used.
        /// </summary>
        bool UseLegacyFolderStructure { get; set; }

        /// <summary>
        /// Indication of sort order for email items in the export.
        /// </summary>
        EmailItemOrderBy EmailSortOrder { get; set; }

        /// <summary>
        /// If enabled, will attempt to export native files using their file name as the Bates numbered filename instead
        /// Once enabled, a numbering seed will be needed to properly export
        /// </summary>
        bool UseNestedFilenames { get; set; }

        /// <summary>
        /// The fields written to the export, in the order given by each field's Order. Choose them
        /// from IExportManager.AllFields.
        /// </summary>
        IEnumerable<IExportField> Fields { get; set; }
    }

    /// <summary>
    /// Provides access to metadata for a specific file within an export.
    /// </summary>
    public interface IExportDocument : IDocument
    {
        /// <summary>
        /// Export-only metadata layered on IDocument. It is tied to this export's numbering, so
        /// values differ between exports.
        /// </summary>
        IAttachmentMetadata AttachmentMetadata { get; }

        IDupeMetadata DuplicateMetadata { get; }

        IEmailThreadMetadata EmailThreadingMetadata { get; }

        /// <summary>
        /// Indicates the title for the native file in the export.
        /// </summary>
        string ExportNativeFileTitle { get; }

        /// <summary>
        /// Provides the size of the native file in the export.
        /// </summary>
        long ExportNativeFileSize { get; }

        /// <summary>
        /// The generated export number.  This is often the same as the Bates numbers, with the
        /// notable exception of PriviDor Direct if you are supplying your own Bates numbers.
        /// </summary>
        string ExportNumber { get; }

        /// <summary>
        /// The unique path in which this native file and associated metadata is saved.
        /// </summary>
        string ExportPath { get; }

        /// <summary>
        /// Indicates the title for the text content file.
        /// </summary>
        string ExportTextFileTitle { get; }

        /// <summary>
        /// Collection of languages, if any, identified in this document's text.
        /// </summary>
        IEnumerable<string> Languages { get; }

        /// <summary>
        /// Near-duplicate data for the export, matching ContainsNearDupeFields on the config.
        /// </summary>
        INearDupeMetadata NearDuplicateMetadata { get; }

        /// <summary>
        /// Gets or sets the tags for this document.
        /// </summary>
        IEnumerable<ITag> Tags { get; set; }
    }

    /// <summary>
    /// Retrieves documents associated with an export.
    /// </summary>
    public interface IExportDocumentManager
    {
        /// <summary>
        /// Returns documents for this export.
        /// </summary>
        /// <param name="includeReceivedDocs">Specify whether to include previously produced documents (Docs marked as received).</param>
        /// <returns>An enumeration of documents for this export.</returns>
        IEnumerable<IExportDocument> All(bool includeReceivedDocs = false);

        /// <summary>
        /// Marks a document as previously produced.  It will not be included in subsequent exports.  This operation is idempotent - multiple calls will not have an effect beyond the initial invocation.
        /// </summary>
        /// <param name="documentId">The ID of the document to be marked that was provided in the original document export.</param>
        void MarkAsNotReceived(int documentId);

        /// <summary>
        /// Marks documents as previously produced.  They will not be included in subsequent exports.  This operation is idempotent - multiple calls will not have an effect beyond the initial invocation.
        /// </summary>
        /// <param name="documentIds">The ID(s) of the documents to be marked that was provided in the original document export.</param>
        void MarkAsNotReceived(IEnumerable<int> documentIds);

        /// <summary>
        /// Marks a document as previously produced.  It will not be included in subsequent exports.  This operation is idempotent - multiple calls will not have an effect beyond the initial invocation.
        /// </summary>
        /// <param name="documentId">The ID of the document to be marked that was provided in the original document export.</param>
        void MarkAsReceived(int documentId);

        /// <summary>
        /// Marks documents as previously produced.  They will not be included in subsequent exports.  This operation is idempotent - multiple calls will not have an effect beyond the initial invocation.
        /// </summary>
        /// <param name="documentIds">The ID(s) of the documents to be marked that was provided in the original document export.</param>
        void MarkAsReceived(IEnumerable<int> documentIds);
    }

    /// <summary>
    /// Represents an error that occured during an export.
    /// </summary>
    public interface IExportError : IEdaIntegrationUniqueEntity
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
        /// Gets the document id the export error was created for.
        /// </summary>
        int DocumentId { get; }

        /// <summary>
        /// Gets the export id associated with this error.
        /// </summary>
        int ExportId { get; }

        /// <summary>
        /// Gets the File uri, if any.
        /// </summary>
        string FileReference { get; }

        /// <summary>
        /// Gets the id associated with the export error.
        /// </summary>
        new int Id { get; }

        /// <summary>
        /// Gets a short message about the error.
        /// </summary>
        string Message { get; }
    }

    /// <summary>
    /// Provides access to errors that ocurred during an export.
    /// </summary>
    public interface IExportErrorManager
    {
        /// <summary>Returns all errors related to this export and that meet optional filter criteria.</summary>
        /// <param name="filter">Filter to use to find errors to return; if not supplied, all errors for this export will be returned.</param>
        /// <param name="excludeItems">Indication of whether or not to return the errors on excluded (filtered) items.</param>
        /// <returns>An <see cref="IEnumerable{IExportError}"/> that can be used to iterate over the results.</returns>
        IEnumerable<IExportError> All(IExceptionFilter filter = null, bool excludeItems = false);

        /// <summary>
        /// Indicates if there are any errors for this export and that meet optional filter criteria.
        /// </summary>
        /// <param name="filter">Filter to use to find errors to for; if not supplied, test will be over all for all this export.</param>
        /// <param name="excludeItems">Indication of whether or not to include the errors on excluded (filtered) items.</param>
        /// <returns>True if there are any errors meeting the test criteria; otherwise, false.</returns>
        bool Any(IExceptionFilter filter = null, bool excludeItems = false);

        /// <summary>
        /// Returns a value indicating if any of the excluded items have exceptoins for this and export.
        /// </summary>
        bool AnyExcludedItems();

        /// <summary>
        /// Returns an export error by the exception id.
        /// </summary>
        IExportError ById(int exportErrorId);

        /// <summary>
        /// Returns checksum for the exported errors.  This can be a compute intensive opperation.
        /// </summary>
        /// <param name="excludeItems">Indication of whether or not to include the errors on excluded (filtered) items.</param>
        long Checksum(bool excludeItems = false);

        /// <summary>
        /// Returns all errors related to this export and that meet optional filter criteria.
        /// </summary>
        /// <param name="filter">Filter to use to find errors to return; if not supplied, all errors for this export will be returned.</param>
        /// <param name="excludeItems">Indication of whether or not to return the errors on excluded (filtered) items.</param>
        /// <returns>Number of errors that meet the filter criteria.</returns>
        int Count(IExceptionFilter filter = null, bool excludeItems = false);

        /// <summary>
        /// <para>Clears the errors from the export errors with optional filtering criteria.</para>
        /// </summary>
        /// <param name="filter">Filter to use to find errors to clear; if not supplied, all exceptions for this export will be cleared.</param>
        void DismissErrors(IExceptionFilter filter = null);

        /// <summary>
        /// Excludes the specified inventory items and associated items from the results of this export.
        /// </summary>
        /// <param name="inventoryIds">An enumeration of the inventory IDs that indicate the items that will be excluded from results.</param>
        void ExcludeItems(IEnumerable<int> inventoryIds);

        /// <summary>
        /// Returns a collection of filter values.  This value contains the description that can be user facing and the id for filtering.
        /// </summary>
        /// <param name="filterType">The type of filter values to return.</param>
        /// <param name="excludeItems">Indicates whether errors on excluded items should be returned.</param>
        /// <returns>A list of filter values.</returns>
        IEnumerable<IExceptionFilterValue> FilterValues(ExceptionFilterType filterType, bool excludeItems = false);

        /// <summary>
        /// Returns an ExportError Id for the last ExportError in the dataset.  If there are no exceptions, 0 will be returned.
        /// </summary>
        int LastExportErrorId(bool excludeItems = false);

        /// <summary>
        /// Returns the next page of ExportErrors according to the given page size, last ExportError Id in the prior page, and filter.
        /// </summary>
        /// <param name="lastItemId">The last ID in the page; this causes the results to begin after that record.  If 0 is specified
        /// the first page will be returned.</param>
        /// <param name="pageSize">Maximum size of the page to return.</param>
        /// <param name="filter">Filter to apply to the results.  If not specified all results will be returned.</param>
        /// <returns>An <see cref="IEnumerable{IExportError}"/> that can be used to iterate over the next page of results.</returns>
        IEnumerable<IExportError> NextPage(int lastItemId, int pageSize, IExceptionFilter filter = null, bool excludeItems = false);

        /// <summary>
        /// Takes a collection of one or more exports for re-processing.
        /// </summary>
        /// <param name="exportErrors">Collection of exports to retry.</param>
        /// <exception cref="ArgumentNullException"><paramref name="exportErrors"/> is null.</exception>
        /// <exception cref="ArgumentException"><paramref name="exportErrors"/> is zero length.</exception>
        void ReTry(IEnumerable<IExportError> exportErrors);

        /// <summary>
        /// <para>Takes the top level export and all subordinates and reprocesses them.</para>
        /// <strong style="color: red">WARNING!!!</strong>
        /// <para>Using this method Precise Exports can allow Explore to restart items that have previously failed. If
        /// failures were due to unstable software, file corruption or damage, they will reoccur.</para>
        /// </summary>
        /// <param name="filter">Filter to use to find errors to reprocess; if not supplied, all exceptions for this export (but no child exports)
        /// will be reprocessed.</param>
        /// <param name="exportErrorsToExclude"></param>
        /// <param name="excludeItems">Indication of whether or not to return the exceptions on excluded (filtered) items.</param>
        void ReTryAll(IExceptionFilter filter = null, IEnumerable<IExportError> exportErrorsToExclude = null, bool excludeItems = false);

        /// <summary>
        /// Creates a CSV file containing all errors for this export based upon a tailored filter...
        /// </summary>
        /// <param name="filename">Path and file name to be used for file save; if the destination file exists, it will be overwritten.</param>
        /// <param name="filter">Filter to use to find exceptions to export; if not supplied, all exceptions will be retrieved.</param>
        /// <param name="errorIdsToSkip">Specific errors to not include in CSV results.</param>
        /// <param name="excludeItems">Indication of whether or not to include the errors for excluded (filtered) items.</param>
        void SaveAllToCsv(string filename, IExceptionFilter filter, IEnumerable<int> errorIdsToSkip = null, bool excludeItems = false);

        /// <summary>
        /// Saves excluded errors to CSV.
        /// </summary>
        /// <param name="filename">Destination file to save to.</param>
        /// <param name="append">Append to file if file exists.</param>
        void SaveExcludedToCsv(string filename, bool append);

        /// <summary>
        /// Write the export errors to a csv.
        /// </summary>
        /// <param name="filename">Destination file to save to.</param>
        /// <param name="errorIdsToSave">Specfific error ids to save to the document.</param>
        void SaveSelectedToCsv(string filename, IEnumerable<int> errorIdsToSave);
    }

    /// <summary>
    /// Name is read-only and must match a property of IDocument or IExportDocument. Only Alias and
    /// Order can be changed.
    /// </summary>
    public interface IExportField
    {
        /// <summary>
        /// The alias or user friendly name for the field
        /// </summary>
        string Alias { get; set; }

        /// <summary>
        /// The corresponding field name from IDocument or IExportDocument
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The order in which the field will appear
        /// </summary>
        int Order { get; set; }
    }

    /// <summary>
    /// Create requires a unique name. Start with forceStart resets errors, and Resume only applies
    /// to exports that ended with an exception.
    /// </summary>
    public interface IExportManager
    {
        /// <summary>
        /// Gets or sets the active export.
        /// </summary>
        IExport ActiveExport { get; set; }

        /// <summary>
        /// For managing the properties associated with export in EDA.
        /// </summary>
        IExportProperties Properties { get; }

        /// <summary>
        /// Returns all export collections in the case.
        /// </summary>
        /// <param name="includeDeletedExports">If true also returns anexports that have been deleted.</param>
        IEnumerable<IExport> All(bool includeDeletedExports = false);

        /// <summary>
        /// Gets all of the fields available to be exported
        /// </summary>
        IEnumerable<IExportField> AllFields { get; }

        /// <summary>
        /// Returns an export by an exportId.
        /// </summary>
        /// <param name="exportId">The id of the export to retreive.</param>
        IExport ById(int exportId);

        /// <summary>
        /// Returns an export by exportName.
        /// </summary>
        /// <param name="exportName">The name of the export to retreive.</param>
        IExport ByName(string exportName);

        /// <summary>
        /// Creates a new export in the case.
        /// </summary>
        /// <param name="exportName">The name to assign to the export.  Must be unique.</param>
        /// <param name="exportType">The type of export to configure.</param>
        /// <param name="baseDirectory">The base directory for the export.  Optional, will use case default base export directory if not specified.</param>
        IExport Create(string exportName, ExportType exportType, string baseDirectory = null);

        /// <summary>
        /// Delete the given export including all data and metadata related to the export.
        /// </summary>
        void Delete(int exportId);

        /// <summary>
        /// Resumes with an export that terminiated with an exception.
        /// </summary>
        /// <param name="export">The export to be resumed.</param>
        void Resume(IExport export);

        /// <summary>
        /// Attempts to start an export.
        /// </summary>
        /// <param name="exportId">The export to be started.</param>
        /// <param name="forceStart">Indicate if the export should be started with resetting errors.</param>
        void Start(int exportId, bool forceStart = false);

        /// <summary>
        /// Updates an existing export's metadata.
        /// </summary>
        void Update(IExport export);

        /// <summary>
        /// Updates the case with the recent changes made to the Properties property.
        /// </summary>
        void UpdateProperties();
    }

    /// <summary>
    /// Represents the properties of this instance.
    /// </summary>
    public interface IExportProperties
    {
        /// <summary>
        /// An int with no range checked by the contract. Persisted through
        /// IExportManager.UpdateProperties.
        /// </summary>
        int MaxExportAgents { get; set; }

        /// <summary>The custom time zone id that the the user wants <see cref="TimeZoneInfo"/>.</summary>
        string TimeZoneId { get; set; }
    }
}
