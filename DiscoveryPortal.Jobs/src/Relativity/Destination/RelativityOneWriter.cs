/*
 * Uploads batches of RelativityTargetDocument records to a RelativityOne workspace by writing
 * delimited load files and running one import job per batch. Write collects incoming arrays in a
 * locked buffer and hands off combined batches once they reach TargetBatchSize. The
 * IxvaroExportComplete message supplies the expected document total, which triggers the last,
 * smaller flush. Each combined batch is split by extracted-text kind, turned into a DataTable, and
 * written as a .DAT file, plus an .OPT file when image paths are present; WriteBatch then polls
 * its import job until it finishes. Results, errors and progress go back out on the message bus.
 * Initialize must run before Write, because it builds the field-name map and identity field that
 * every later step reads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using VELMELIA.Communicator;
using VELMELIA.Communicator.Fields;
using VELMELIA.Logging;
using VELMELIA.RelativityOneApi;
using VELMELIA.RelativityOneApi.Import;
using VELMELIA.RelativityOneApi.ProgressHandler;
using Microsoft.Extensions.DependencyInjection;
using Relativity.Import.V1.Models.Errors;
using Relativity.Import.V1.Models.Settings;
using DiscoveryPortal.Common;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Messages;
using DiscoveryPortal.Domain.Relativity;
using DiscoveryPortal.Domain.RelativityOne;
using System.Text.Json;

namespace  DiscoveryPortal.Jobs.Relativity.Destination
{
    /// <summary>
    /// Listens on the message bus for the export's total file count and its completion signal.
    /// Those two values drive progress percentages and the final buffer flush.
    /// </summary>
    class RelativityOneWriter : IRelativityOneWriter, IMessageListener<IxvaroExportComplete>, IMessageListener<IxvaroExportTotalFilesExpected>
    {
        /// <summary>
        /// Column name for the per-page image key in the image DataTable. CreateOptFile reads it
        /// back as the first OPT field.
        /// </summary>
        private const string ImageIdentityField = "PriviDorIxvaroImageIdentity";
        /// <summary>
        /// Draft counter for uploaded bytes, seeded from the job definition. BatchComplete calls
        /// Set each batch, then Commit or Reset depending on the outcome; progress reports read
        /// Value.
        /// </summary>
        private readonly DraftInt64 bytesUploaded;
        private readonly CancellationToken cancellationToken;
        private readonly CancellationTokenSource cancellationTokenSource;
        private readonly RelativityOneDestinationConfiguration configuration;
        /// <summary>
        /// Draft counter for uploaded documents, seeded from the job definition.
        /// ImportJob_OnJobStatus moves it forward from job status, and BatchComplete sets it from
        /// the batch result.
        /// </summary>
        private readonly DraftInt32 documentsUploaded;
        /// <summary>
        /// Holds two keys per workspace field, one from its Relativity id and one built from its
        /// name, so that lookups work with either form. Static fields missing from the workspace
        /// map to their own FieldId value.
        /// </summary>
        private readonly Dictionary<FieldId, string> fieldNameMap = new Dictionary<FieldId, string>();
        private readonly RelativityOneApiFactory factory;
        private readonly JobDefinition jobDefinition;
        private readonly IJsonConvert jsonConvert;
        private readonly IMessageBus messageBus;
        private readonly RelativityOneManager relativityManager;

        /// <summary>
        /// Collects import errors across every batch of this writer. BatchComplete excludes any
        /// document that appears here from the uploaded set, including documents from earlier
        /// batches.
        /// </summary>
        private List<(RelativityTargetDocument, DocumentError)> allErrors;
        /// <summary>
        /// Set while rows are built when any document carries image paths, and reset at the start
        /// of each WriteBatch. GetRelJobSettings and WriteBatch read it afterwards to decide
        /// whether images are imported.
        /// </summary>
        private bool containsImageFilePaths;
        private RelativityField identityField;
        private RelativityFolder rootFolder;

        /// <summary>
        /// Separates columns in the .DAT file. FormatValue wraps each cell in QuoteDelimiter and
        /// replaces line breaks with NewLineDelimiter, so one row stays on one line.
        /// </summary>
        private const char ColumnDelimiter = '\u0014';
        private const char QuoteDelimiter = 'þ';
        private const char NewLineDelimiter = '®';
        /// <summary>
        /// Incremented with Interlocked, so each combined batch gets a distinct number even when
        /// flushes from Write and Handle overlap.
        /// </summary>
        private int processedBatchCount = 0;
        /// <summary>
        /// Starts at 1 so the percent-complete division in getNewProgress never divides by zero
        /// before IxvaroExportTotalFilesExpected arrives.
        /// </summary>
        private int totalfilesExpected = 1;
        private readonly int totalBatches;
        /// <summary>
        /// Counts documents received by Write, not documents uploaded. It is compared against
        /// _totalExpectedDocuments to detect the final chunk.
        /// </summary>
        private int _totalDocumentsProcessed = 0;
        /// <summary>
        /// Stays null until IxvaroExportComplete arrives. Until then, Write can only flush on size and
        /// never does the final flush.
        /// </summary>
        private int? _totalExpectedDocuments = null;
        /// <summary>
        /// Set under _bufferLock by the completion handler. Write needs it, together with
        /// _totalExpectedDocuments, before it flushes a buffer smaller than TargetBatchSize.
        /// </summary>
        private bool _isJobCompleteSignaled = false;
        /// <summary>
        /// Holds the arrays passed to Write until their combined length reaches TargetBatchSize or
        /// the job is complete. It is read and cleared only under _bufferLock.
        /// </summary>
        private readonly List<RelativityTargetDocument[]> _chunkBuffer = new List<RelativityTargetDocument[]>();
        private readonly object _bufferLock = new object();
        /// <summary>
        /// The flush threshold counts documents across all buffered chunks. For example, chunks of
        /// 400, 400 and 300 flush together as 1100 documents on the third Write.
        /// </summary>
        private const int TargetBatchSize = 1000;
        /// <summary>
        /// Keyed by job id, with only this writer's job id ever used. It keeps the last progress so
        /// that a null update can republish it and phase changes can roll counts forward.
        /// </summary>
        IDictionary<JobDefinitionId, JobUploadProgress> _jobProgressMap = new Dictionary<JobDefinitionId, JobUploadProgress>();
        /// <summary>
        /// The linked token source lets ImportJob_OnFatalException cancel this writer's work
        /// without cancelling the caller's token. Both message subscriptions start here, so either
        /// message can arrive before Initialize.
        /// </summary>
        public RelativityOneWriter(JobDefinition jobDefinition, RelativityOneDestinationConfiguration configuration, RelativityOneApiFactory factory, RelativityOneManager relativityManager, IMessageBus messageBus, IJsonConvert jsonConvert, CancellationToken cancellationToken)
        {
            this.jobDefinition = jobDefinition;
            this.factory = factory;
            this.relativityManager = relativityManager;
            this.messageBus = messageBus;
            this.configuration = configuration;
            documentsUploaded = new DraftInt32(jobDefinition.DocumentsUploaded);
            bytesUploaded = new DraftInt64(jobDefinition.BytesUploaded);
            this.jsonConvert = jsonConvert;
            cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            this.cancellationToken = cancellationTokenSource.Token;
            this.messageBus.Subscribe<IxvaroExportComplete>(this);
            this.messageBus.Subscribe<IxvaroExportTotalFilesExpected>(this);
        }
        /// <summary>
        /// Replaces the initial denominator of 1 with the export's file count. It then
        /// unsubscribes, so only the first such message is used.
        /// </summary>
        public void Handle(IxvaroExportTotalFilesExpected message)
        {
            this.totalfilesExpected = message.TotalFiles;
            this.messageBus.Unsubscribe<IxvaroExportTotalFilesExpected>(this);
        }
        /// <summary>
        /// Records completion under the same lock as Write, so the expected count and the buffer
        /// are seen consistently. When buffered documents remain and fewer than expected have
        /// arrived, the listener stays subscribed and Write does the final flush later.
        /// </summary>
        public void Handle(IxvaroExportComplete message)
        {
            lock (_bufferLock)
            {
                _isJobCompleteSignaled = true;
                // The job definition's DocumentCount is used when the message is null or carries
                // no exported count.
                _totalExpectedDocuments = message?.ExportedDocumentCount ?? jobDefinition.DocumentCount;

                Log.Info($"Received completion event. Expected: {_totalExpectedDocuments}, Processed so far: {_totalDocumentsProcessed}");

                // Flush remaining buffer if no more write() calls are coming, or if we've already crossed the mark
                if (!_chunkBuffer.Any() || (_totalExpectedDocuments.HasValue && _totalDocumentsProcessed >= _totalExpectedDocuments.Value))
                {
                    // Runs inside the lock. Concurrent Write calls therefore wait until the
                    // remaining documents have been imported.
                    FlushRemainingBufferNoLock();
                    messageBus.Unsubscribe<IxvaroExportComplete>(this);
                }
            }
        }

        // Private helper to clear data out of the memory buffer and process it
        private void FlushRemainingBufferNoLock()
        {
            // The caller must already hold _bufferLock, since this method reads and clears
            // _chunkBuffer without locking. When the buffer is empty, it does nothing.
            if (_chunkBuffer.Any())
            {
                var remaining = _chunkBuffer.SelectMany(chunk => chunk).ToArray();
                _chunkBuffer.Clear();

                Log.Info($"Flushing final remainder batch of {remaining.Length} documents inside event trigger.");

                // Execute synchronously here since we are inside an async event layout safe-wrapped loop
                ProcessLargeCombinedBatch(remaining, true).GetAwaiter().GetResult();
            }
        }
        #region IDataWriter<IDocument>
        /// <summary>
        /// Raised from ImportJob_OnFatalException when an import job reports a fatal exception.
        /// </summary>
        public event FatalFailureDelegate OnFatalFailure;

        /// <summary>
        /// Fills fieldNameMap, identityField and rootFolder from the workspace. The map is never
        /// cleared and Dictionary.Add throws on a repeated key, so a second call, or a field id
        /// whose key equals another field's name key, raises an ArgumentException.
        /// </summary>
        public Task Initialize()
        {
            containsImageFilePaths = false;

            var fields = this.relativityManager.GetFields(this.configuration.RelativityWorkspaceId);
            this.allErrors = new List<(RelativityTargetDocument, DocumentError)>();
            foreach (var field in fields)
            {
                this.fieldNameMap.Add(field.Id.ToFieldId(), field.Name);
                this.fieldNameMap.Add(new FieldId(field.Name), field.Name);
            }

            // Static target fields that the workspace does not list still need names. GetFieldName
            // throws for any unmapped id, and AddDocumentToDataTable calls it for every document
            // field.
            foreach (FieldDefinition field in RelativityTargetDocument.StaticFields)
            {
                if (!fieldNameMap.ContainsKey(field.FieldId))
                {
                    // Map FieldId back to State string property name using the FieldId value payload
                    fieldNameMap[field.FieldId] = field.FieldId.Value;
                }
            }
            // Picks the first identifier field, or null when the workspace has none.
            // AddImagesToDataTable reads its id to build page keys.
            this.identityField = (from f in fields where f.IsIdentifier select f).FirstOrDefault();
            this.rootFolder = this.relativityManager.GetRootFolder((RelativityWorkspaceId)this.configuration.RelativityWorkspaceId);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Buffers the incoming array and decides under the lock whether to flush. The import
        /// itself runs outside the lock, so other callers can keep buffering meanwhile. Null or
        /// empty arrays are ignored and do not count toward the processed total.
        /// </summary>
        public async Task Write(RelativityTargetDocument[] documents)
        {
            if (documents == null || !documents.Any()) return;

            bool flushTrigger = false;
            RelativityTargetDocument[]? batchToProcess = null;
            bool shouldFinalCleanup = false;

            lock (_bufferLock)
            {
                _chunkBuffer.Add(documents);
                _totalDocumentsProcessed += documents.Length;

                // The buffered total is recomputed on every call. The size flush takes priority,
                // so a Write that crosses both the size mark and the expected count flushes
                // without final cleanup.
                if (_chunkBuffer.Sum(chunk => chunk.Length) >= TargetBatchSize)
                {
                    batchToProcess = _chunkBuffer.SelectMany(chunk => chunk).ToArray();
                    _chunkBuffer.Clear();
                    flushTrigger = true;
                }
                else if (_isJobCompleteSignaled && _totalExpectedDocuments.HasValue && _totalDocumentsProcessed >= _totalExpectedDocuments.Value)
                {
                    // All records accounted for; run final buffer handoff
                    batchToProcess = _chunkBuffer.SelectMany(chunk => chunk).ToArray();
                    _chunkBuffer.Clear();
                    flushTrigger = true;
                    shouldFinalCleanup = true;
                }
            }

            if (flushTrigger && batchToProcess != null)
            {
                // Exceptions from the import propagate to the caller of Write after the buffer has
                // already been cleared. The documents in that batch are not re-buffered.
                await ProcessLargeCombinedBatch(batchToProcess, shouldFinalCleanup);
            }

            // Unsubscribes only after the final batch has finished. The completion handler
            // therefore cannot flush the same buffer again.
            if (shouldFinalCleanup)
            {
                lock (_bufferLock)
                {
                    messageBus.Unsubscribe<IxvaroExportComplete>(this);
                }
                Log.Info($"Lagging pipeline records caught up completely ({_totalDocumentsProcessed} records). Disposed MessageBus listener.");
            }
        }
        /// <summary>
        /// Splits the combined batch into documents with in-memory text and documents with text on
        /// disk, and imports each group as its own batch under one batch number. lastBatch goes to
        /// the in-memory group only when no on-disk group follows, so the final progress report is
        /// sent once, after the last import.
        /// </summary>
        private async Task ProcessLargeCombinedBatch(RelativityTargetDocument[] documents, bool lastBatch = false)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                

                List<RelativityTargetDocument> contentExtractedDocs = new List<RelativityTargetDocument>();
                List<RelativityTargetDocument> fileBasedDocs = new List<RelativityTargetDocument>();
                List<RelativityTargetDocument> documentsList = new List<RelativityTargetDocument>();

                Log.Info($"Processing Unified Large Batch Block. Total Documents: {documents?.Length ?? 0}");

                // Both WriteBatch calls below share this number.
                int batchNumber = Interlocked.Increment(ref processedBatchCount);

                // ==========================================
                // PRE-FILTERING PASS
                // ==========================================
                foreach (var doc in documents)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    documentsList.Add(doc);

                    // A null ExtractedText matches neither type pattern, so it falls to the
                    // default case. That throws and aborts the whole combined batch.
                    switch (doc.ExtractedText)
                    {
                        case ExtractedTextInMemory _:
                            contentExtractedDocs.Add(doc);
                            break;

                        case ExtractedTextOnDisk _:
                            fileBasedDocs.Add(doc);
                            break;

                        default:
                            throw new InvalidOperationException("Unsupported file type");
                        
                    }
                }
               


                // ==========================================
                // TASK SUBMISSION (AWAITED INDIVIDUALLY)
                // ==========================================
                if (contentExtractedDocs.Any())
                {
                    Log.Info($"Rel started processing contentDocs {contentExtractedDocs?.Count()}");
                    // The in-memory group is imported first and awaited before the on-disk group
                    // starts. At most one import job runs per combined batch at a time.
                    await WriteBatch(contentExtractedDocs, BatchType.TextInDatabase, batchNumber,
                        (!fileBasedDocs.Any() && lastBatch));
                }

                if (fileBasedDocs.Any())
                {
                    Log.Info($"Rel started processing fileDocs  {fileBasedDocs?.Count()}");
                    await WriteBatch(fileBasedDocs, BatchType.TextOnDisk,
                        batchNumber, lastBatch);
                }
            }
            catch (Exception ex)
            {
                // The error is logged here and then rethrown, so Write or the completion handler
                // still sees the failure.
                Log.Error("Critical error processing combined batch block: ", ex);
                throw;
            }
           
        }

        /// <summary>
        /// Returns the text itself for in-memory text and the file path for on-disk text. Callers
        /// tell the two apart by checking the ExtractedText type.
        /// </summary>
        private static string GetDocumentText(RelativityTargetDocument document)
        {
            switch (document.ExtractedText)
            {
                case ExtractedTextInMemory inMemory:
                    return inMemory.Contents;

                case ExtractedTextOnDisk onDisk:
                    return onDisk.Path;

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// A column is dropped only when every document in the batch lacks a value. One document
        /// with a native path keeps the NativeFilePath column for the whole batch. Overlay mode
        /// also drops FolderPath regardless of content; a duplicate entry is harmless because
        /// callers only use Contains.
        /// </summary>
        private IReadOnlyCollection<FieldId> GetFieldsToExclude(IReadOnlyCollection<RelativityTargetDocument> documents)
        {
            var fieldsToExclude = new List<FieldId>();
            if (documents.All(d => string.IsNullOrEmpty(d.NativeFilePath)))
            {
                fieldsToExclude.Add(RelativityFieldId.NativeFilePath);
            }

            if (documents.All(d => string.IsNullOrEmpty(d.FileName)))
            {
                fieldsToExclude.Add(RelativityFieldId.FileName);
            }

            if (documents.All(d => string.IsNullOrEmpty(d.FolderPath)))
            {
                fieldsToExclude.Add(RelativityFieldId.FolderPath);
            }

            // File size counts as empty only when it is exactly zero for all documents.
            if (documents.All(d => d.FileSize == 0L))
            {
                fieldsToExclude.Add(RelativityFieldId.FileSize);
            }

            if (documents.All(d => string.IsNullOrEmpty(GetDocumentText(d))))
            {
                fieldsToExclude.Add(RelativityFieldId.ExtractedText);
            }

            if (this.configuration.OverwriteMode == RelativityEnums.RelativityOverwriteModeEnum.Overlay)
            {
                fieldsToExclude.Add(RelativityFieldId.FolderPath);
            }

            return fieldsToExclude;
        }

        /// <summary>
        /// For extracted text, only the length is traced, since the cell may hold a document's full
        /// contents. Every other column logs its value.
        /// </summary>
        private static void LogRow(DataTable dataTable, DataRow row)
        {
            foreach (DataColumn column in dataTable.Columns)
            {
                string message = column.ColumnName.Equals(RelativityManager.RelExtractedTextFieldName)
                    ? $"RelVal: RelFld=[{column.ColumnName}] TextLength=[{row[column].ToString().Length}]"
                    : $"RelVal: RelFld=[{column.ColumnName}] Val=[{row[column]}]";
                Log.Trace(message);
            }
        }

        // Utility to definitively identify if a text string is an absolute local file path
        public static bool IsAbsoluteFullFilePath(string value)
        {
            // Examples: a drive-letter path ending in a file with an extension, such as
            // C:\data\a.pdf, returns true. The values 12.5 and C:\data\ return false, and so does
            // C:\data\readme, which has no extension. Forward-slash and UNC paths fail the
            // drive-letter pattern.
            if (string.IsNullOrWhiteSpace(value))
                return false;

            // 1. Real filesystem paths do not contain pure numbers or raw date strings
            if (double.TryParse(value, out _) || DateTime.TryParse(value, out _))
                return false;

            // 2. Must contain the formal Windows structure start (e.g. C:\)
            if (!Regex.IsMatch(value, @"^[a-zA-Z]:\\"))
                return false;

            // 3. Absolute files cannot end directly on a directory slash
            if (value.EndsWith(Path.DirectorySeparatorChar.ToString()) ||
                value.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                return false;

            // 4. Ensure a valid extension pattern exists at the end
            if (string.IsNullOrWhiteSpace(Path.GetExtension(value)))
                return false;

            // 5. Native verification using the system engine
            try
            {
                // GetFullPath exceptions for malformed paths are caught below and reported as
                // false.
                string resolvedPath = Path.GetFullPath(value);
                return !string.IsNullOrWhiteSpace(Path.GetFileName(resolvedPath));
            }
            catch (ArgumentException) { return false; }
            catch (NotSupportedException) { return false; }
            catch (PathTooLongException) { return false; }
        }
        

        /// <summary>
        /// Builds one row per document, from columns that CreateDataTable derived from the first
        /// document. A field mapped to a name with no column in the table makes the DataRow indexer
        /// throw. Empty or whitespace values leave the cell null, which FormatValue writes as an
        /// empty quoted cell.
        /// </summary>
        private void AddDocumentToDataTable(DataTable dt, RelativityTargetDocument document, IReadOnlyCollection<FieldId> fieldsToExclude)
        {
            var row = dt.NewRow();
            foreach (FieldDefinition field in document.Fields)
            {
                string fieldName = GetFieldName(field.FieldId);
                // This comparison relies on ExtractedText's mapped name matching its FieldId
                // value, as the static-field fallback in Initialize provides when the workspace
                // lacks that field.
                if (fieldName == RelativityFieldId.ExtractedText.Value)
                {
                     var extractedTextPath = GetDocumentText(document);
                    // For text on disk the cell holds the file name relative to the load file. For
                    // in-memory text it holds the contents, because GetDocumentText returns the
                    // contents in that case.
                    if (!string.IsNullOrWhiteSpace(extractedTextPath) && !fieldsToExclude.Contains(RelativityFieldId.ExtractedText))
                    {
                        row[fieldName] = document.ExtractedText is ExtractedTextInMemory ? extractedTextPath : GetRelativePathForLoadFile(extractedTextPath);
                    }
                }
                else if (fieldName == RelativityFieldId.ImageFilePaths.Value)
                {
                    // Image paths are never written to the .DAT row. They only set a flag, which
                    // WriteBatch resets at the start of each batch.
                    this.containsImageFilePaths |= !string.IsNullOrWhiteSpace(document.GetValueAsString(field.FieldId, ";")) ;
                }
                else if (fieldName != RelativityFieldId.ImageFileSizes.Value)
                {
                    if (!fieldsToExclude.Contains(field.FieldId))
                    {
                        var fieldValue = document.GetValueAsString(field.FieldId,";");
                        if (!string.IsNullOrWhiteSpace(fieldValue))
                        {
                           
                            // A file name longer than 200 characters becomes a fresh GUID string,
                            // so the same document gets a different name on each run. A
                            // 250-character name, for example, becomes a 36-character GUID.
                            if ((string)RelativityFieldId.FileName == fieldName && fieldValue.Length > 200)
                            {
                                row[fieldName] = Guid.NewGuid().ToString();
                            }
                            else if (IsAbsoluteFullFilePath(fieldValue))
                            {
                                row[fieldName] = GetRelativePathForLoadFile(fieldValue);
                            }
                            else
                            {
                                row[fieldName] = fieldValue;
                            }
                        }

                       
                    }
                }
            }

            // The row is traced before it is added.
            LogRow(dt, row);
            dt.Rows.Add(row);
        }

        /// <summary>
        /// Adds one row per image page. Exceptions are logged and swallowed, so a failing document
        /// loses only its own image rows while the rest of the batch continues.
        /// </summary>
        private void AddImagesToDataTable(DataTable dt, Document document)
        {
            try
            {
                // 1. Resolve the primary document identity key value (e.g. db5_DOCUMENTID_)
                string documentIdentityValue = document.GetValueAsString(this.identityField.Id.ToFieldId(), (";"));

                // 2. Locate the fields object associated with image file path properties
                IEnumerable<string>? imagePaths = null;
                foreach (FieldDefinition field in document.Fields)
                {
                    // Takes the first document field whose mapped name is the image-paths field.
                    // Later matching fields are ignored.
                    if (GetFieldName(field.FieldId) != RelativityManager.RelImageFilePathsFieldName)
                        continue;

                    imagePaths = document.GetValue<IEnumerable<string>>(field.FieldId);
                    break;
                }

                if (imagePaths == null || !imagePaths.Any())
                {
                    Log.Info($"No image file paths were found for document {documentIdentityValue}");
                    return;
                }

                // 3. Process paths and assign sequence slots (Page 1, Page 2, etc.)
                int pageNumber = 1;
                // Example: three paths for key K give rows K, K.002 and K.003. Only the first row
                // carries PageCount 3, which CreateOptFile uses to mark the document break.
                foreach (var imagePath in imagePaths)
                {
                    // Format: First page uses the raw key; subsequent pages get a sequence suffix
                    // Example: db5_7_DOCUMENTID, then db5_7_DOCUMENTID.002, then db5_7_DOCUMENTID.003
                    string pageIdentityKey = pageNumber == 1
                        ? documentIdentityValue
                        : $"{documentIdentityValue}.{pageNumber:D3}";

                    var imgRow = dt.NewRow();

                    // Bind values to explicit schema column names defined in your image template
                    imgRow[ImageIdentityField] = pageIdentityKey;
                    imgRow[RelativityManager.RelImageFilePathsFieldName] = GetRelativePathForLoadFile(imagePath);
                    imgRow["PageCount"] = pageNumber == 1 ? imagePaths.Count().ToString() : "";
                    LogRow(dt, imgRow);
                    dt.Rows.Add(imgRow);
                    pageNumber++;
                }

            }
            catch (Exception ex)
            {
                string docId = document.GetValueAsString(this.identityField.Id.ToFieldId(), (";"));
                Log.Error($"Failed to add images for document {docId}, error ", ex);
            }
        }

        /// <summary>
        /// Keeps only the file name, so the load file assumes the file sits in the same folder. On
        /// Windows, C:\exp\vol\doc1.txt becomes .\doc1.txt.
        /// </summary>
        private string GetRelativePathForLoadFile(string filepath)
        {

            return Path.Combine(".", Path.GetFileName(filepath));
        }
        /// <summary>
        /// Matches each import error to a batch document by identifier, adds the errors to
        /// allErrors and publishes them. It then counts bytes and files for the documents not in
        /// allErrors and commits or resets the draft counters. Failures here are logged and not
        /// rethrown, so a reporting error does not fail the batch.
        /// </summary>
        private void BatchComplete(IReadOnlyCollection<RelativityTargetDocument> batch, List<ImportError> errorReports, bool includeImageFiles = false, bool lastBatch = false)
        {

            try
            {
                Stopwatch stopWatch = Stopwatch.StartNew();
                var importErrors = errorReports.Select(e =>
                {
                    // targetDocument is null when no document in the batch matches the error's
                    // identifier. The error is still reported, with null document ids. Only the
                    // first error detail's message is kept.
                    RelativityTargetDocument targetDocument = batch.FirstOrDefault(f => f.Identifier == new RelativityTargetDocumentIdentifier(e.ObjectIdentifier));
                    DocumentError documentError = new DocumentError
                    {
                        TargetDocumentId = targetDocument?.Identifier,
                        SourceDocumentId = targetDocument?.SourceIdentifier,
                        Exception = new Exception(e.ErrorDetails[0].ErrorMessage)
                    };

                    return (targetDocument, documentError);

                }).ToList();
                if (importErrors.Any())
                {
                    allErrors.AddRange(importErrors);
                    MessageBusExceptions.DocumentError(messageBus, jobDefinition.Id, importErrors.Select(d => d.Item2));
                }

                // Excludes failures from this and all earlier batches. Excluding earlier ones
                // removes nothing, since those documents are not in this batch.
                var uploadedDocs = allErrors.Any()? batch.Except(allErrors.Select(d=>d.Item1)).ToList(): batch.ToList();
                var docBytes = uploadedDocs.Sum(d => d.FileSize);
                var imageBytes = includeImageFiles ? uploadedDocs.SelectMany(doc => doc.ImageFileSizes).Sum() : 0L;
                Log.Trace($"docBytes: {docBytes}; imageBytes: {imageBytes}");
                var uploadedBytes = docBytes + imageBytes;
                // With images, the count is image pages. Otherwise it is documents that have a
                // native file path, so documents carrying only metadata or text add nothing.
                var uploadedCount = includeImageFiles ? uploadedDocs.Sum(uploadedDoc => uploadedDoc.ImageFilePaths.Count()) : uploadedDocs.Count(d => !string.IsNullOrWhiteSpace(d.NativeFilePath));
                this.bytesUploaded.Set(uploadedBytes);
                this.documentsUploaded.Set(uploadedCount);
                if (uploadedDocs.Any())
                {
                    // A text-only batch containing documents with image paths sets the draft
                    // values but does not commit them.
                    if (includeImageFiles || !batch.Any(d => d.ImageFilePaths.Any()))
                    {
                        this.bytesUploaded.Commit();
                        this.documentsUploaded.Commit();
                    }

                    MessageBusExceptions.DocumentsUploaded(messageBus, jobDefinition.Id, uploadedDocs.Select(d => d.SourceIdentifier));
                }
                else
                {
                    this.bytesUploaded.Reset();
                    this.documentsUploaded.Reset();
                }

                if (lastBatch)
                {
                    // The final report sets DocumentsUploaded to the expected total rather than
                    // the counted uploads. It also uses the uploaded bytes as the total size.
                    MessageBusExceptions.JobProgress(messageBus, jobDefinition.Id, new JobUploadProgress
                    {
                        UploadingImages = includeImageFiles,
                        BytesUploaded = this.bytesUploaded.Value,
                        DocumentsUploaded = this.totalfilesExpected,
                        TotalSizeBytes = this.bytesUploaded.Value
                    });
                }

                Log.Debug($"Relativity One batch finalized in {stopWatch.ElapsedMilliseconds}ms");
            }
            catch (Exception ex)
            {
                Log.Error("Failed to finalize Relativity One batch, error ", ex);
            }
        }
        #endregion

        /// <summary>
        /// Overwrites any existing file and writes UTF-8 without a byte-order mark. The header row
        /// holds the column names, and each data row follows the same column order.
        /// </summary>
        public static void CreateDatFile(DataTable table, string datFilePath, bool includeHeader = true)
        {
            using (StreamWriter writer = new StreamWriter(datFilePath, false, new UTF8Encoding(false)))
            {
                // Always opt for UTF-8 without BOM
                if (includeHeader)
                {
                    // Write header with field names
                    WriteRow(writer, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                }

                // Write data rows
                foreach (DataRow row in table.Rows)
                {
                    WriteRow(writer, table.Columns.Cast<DataColumn>().Select(c => row[c]));
                }
            }
        }

        /// <summary>
        /// WriteLine ends each row with Environment.NewLine. Line breaks inside cells have already
        /// been replaced, so one row is one line.
        /// </summary>
        private static void WriteRow(StreamWriter writer, IEnumerable<object> values)
        {
            string joinedData = string.Join(ColumnDelimiter.ToString(), values.Select(FormatValue));
            writer.WriteLine(joinedData);
        }

        /// <summary>
        /// Nulls become an empty quoted cell. The combined CR LF pair is replaced first, so it
        /// turns into a single marker rather than two. Example: a, CR LF, b, þ becomes þa®bþþþ,
        /// because the embedded þ is doubled before wrapping.
        /// </summary>
        private static string FormatValue(object value)
        {
            if (value == null || value == DBNull.Value)
            {
                return $"{QuoteDelimiter}{QuoteDelimiter}";
            }
            else
            {
                var cellValue = value.ToString() ?? string.Empty;

                cellValue = cellValue.Replace("\r\n", NewLineDelimiter.ToString());
                cellValue = cellValue.Replace("\r", NewLineDelimiter.ToString());
                cellValue = cellValue.Replace("\n", NewLineDelimiter.ToString());
                cellValue = cellValue.Replace(QuoteDelimiter.ToString(), $"{QuoteDelimiter}{QuoteDelimiter}");
                return $"{QuoteDelimiter}{cellValue}{QuoteDelimiter}";
            }
        }

        /// <summary>
        /// Creates a new import job for every batch and attaches both event handlers to it. The
        /// settings read containsImageFilePaths, so this must run after the rows have been added.
        /// </summary>
        private RelativityOneImportJob CreateImportJob(IEnumerable<FieldDefinition> mappedFields, BatchType batchType, IReadOnlyCollection<FieldId> fieldsToExclude, string exportFolderPath, string loadFileFileName)
        {
            Log.Debug($"Creating Relativity One Import Job with batch type {batchType}");
            var settings = GetRelJobSettings(mappedFields, batchType, fieldsToExclude, exportFolderPath, loadFileFileName);
            var job = new RelativityOneImportJob(this.factory.GetImportApi(),this.jsonConvert);
            job.ConfigureJob(settings);
            job.OnFatalException += ImportJob_OnFatalException;
            job.OnJobStatus += ImportJob_OnJobStatus;

            return job;
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException for ids that Initialize did not map. CreateDataTable
        /// avoids the throw by using TryGetValue instead.
        /// </summary>
        private string GetFieldName(FieldId fieldId)
        {
            if (this.fieldNameMap.TryGetValue(fieldId, out string? fieldName))
            {
                return fieldName;
            }

            throw new ArgumentOutOfRangeException(nameof(fieldId), "Field type is not supported");
        }

        /// <summary>
        /// Non-static fields get mapping indexes numbered from 0, in the order they remain after
        /// exclusion. The static-field index settings are positions in the filtered list, and
        /// FindIndex yields -1 when a field is absent.
        /// </summary>
        private ImportJobSettings GetRelJobSettings(IEnumerable<FieldDefinition> mappedFields, BatchType batchType, IReadOnlyCollection<FieldId> fieldsToExclude, string exportFolderPath, string loadFileFileName)
        {
            var nativeFileCopyMode = this.configuration.NativeFileMode;
            int columnIndex = 0;
            var fields = mappedFields.Where(f => !fieldsToExclude.Contains(f.FieldId));
            // columnIndex advances only when this lazy query is enumerated. That happens once, in
            // the Concat(...).ToList() below.
            var mappings = fields.Except(RelativityTargetDocument.StaticFields).Select(field => new global::Relativity.Import.V1.Models.Settings.FieldMapping
            {
                ColumnIndex = columnIndex++ ,
                Field = GetFieldName(field.FieldId),
                ContainsID = false
            });
            var extractedTextIndex = fields.ToList().FindIndex(f => f.FieldId == RelativityFieldId.ExtractedText);
            // In-memory text sits in its own cell, so it is mapped like any other field instead of
            // as a column of text file paths.
            var textMapping = batchType == BatchType.TextInDatabase && extractedTextIndex >= 0
                ? new[] { new global::Relativity.Import.V1.Models.Settings.FieldMapping { ColumnIndex = extractedTextIndex, Field = GetFieldName(RelativityFieldId.ExtractedText), ContainsID = false } }
                : new global::Relativity.Import.V1.Models.Settings.FieldMapping[0];
            var rOConfig = factory.GetRelativityOneConfiguration();
            ImportJobSettings settings = new ImportJobSettings
            {
                WorkspaceId = this.configuration.RelativityWorkspaceId,
                ClientName = $"{this.configuration.RelativityWorkspaceId}-ApiCall",
                FileShareRelativePath = Path.GetFileName(rOConfig.StagingURL),
                FileShareRoot = Path.GetDirectoryName(rOConfig.StagingURL),
                SourceDATFilePath = Path.Combine(exportFolderPath, loadFileFileName + ".DAT"),
                SourceOPTFilePath = Path.Combine(exportFolderPath, loadFileFileName + ".OPT"),
                NativeFileNameIndex = fields.ToList().FindIndex(f => f.FieldId == RelativityFieldId.FileName),
                NativeFilePathIndex = fields.ToList().FindIndex(f => f.FieldId == RelativityFieldId.NativeFilePath),
                ExtractedTextFileIndex = batchType == BatchType.TextInDatabase ? -1 : extractedTextIndex,
                RelativityFolderNameIndex = fields.ToList().FindIndex(f => f.FieldId == RelativityFieldId.FolderPath),
                FieldMappings = mappings.Concat(textMapping).ToList(),
                OverwriteModeEnum = this.configuration.OverwriteMode.ToRelApi(),
                IncludeExtractedText = !fieldsToExclude.Contains(RelativityFieldId.ExtractedText),
                IncludeNatives = !fieldsToExclude.Contains(RelativityFieldId.NativeFilePath) && nativeFileCopyMode != RelativityEnums.RelativityNativeFileCopyModeEnum.DoNotImportNativeFiles,
                IncludeImages = this.containsImageFilePaths
            };
            Log.Debug($"Using relativity One import configuration {this.jsonConvert.Serialize(settings)}");
            return settings;
        }
        /// <summary>
        /// Raises OnFatalFailure and then cancels the linked token. The polling loop in WriteBatch
        /// notices the cancellation, aborts its job and throws. Errors while notifying are logged
        /// only.
        /// </summary>
        private void ImportJob_OnFatalException(object sender, JobCompleteReportRelOne e)
        {
            try
            {
                this.OnFatalFailure?.Invoke(new RelativityFatalFailure
                {
                    Exception = e.FatalException
                });
                this.cancellationTokenSource.Cancel();
            }
            catch (Exception ex)
            {
                Log.Error("Failed to successfully log fatal exception, error ", ex);
            }
        }

        /// <summary>
        /// The job's processed count only ever raises the draft document count, never lowers it.
        /// The count is cast from its reported type to int before comparison.
        /// </summary>
        private void ImportJob_OnJobStatus(object sender, JobStatus e)
        {
            try
            {
                int recordsProcessed = (int)e.TotalRecordsProcessed;
                if (recordsProcessed > this.documentsUploaded.DraftValue)
                {
                    this.documentsUploaded.Set(recordsProcessed);
                }
                MessageBusExceptions.JobProgress(this.messageBus, this.jobDefinition.Id,
                         new JobUploadProgress { UploadingImages = false, DocumentsUploaded = this.documentsUploaded.Value, BytesUploaded = this.bytesUploaded.Value });

            }
            catch (Exception ex)
            {
                Log.Error("Failed to update job status, error ", ex);
            }
        }

        /// <summary>
        /// Picks the folder of the first native path, then of the first extracted text's string
        /// form, then of the first image path. If none of these applies, it uses the configured
        /// export folder. WriteBatch names the .DAT and .OPT files after this folder.
        /// </summary>
        private string getUploadPath(IReadOnlyCollection<RelativityTargetDocument> documents, IReadOnlyCollection<FieldId> fieldsToExclude)
        {
            var uploadPath = this.configuration.IxvaroExportFolder;
            if (!fieldsToExclude.Contains(RelativityFieldId.NativeFilePath) && this.configuration.NativeFileMode != RelativityEnums.RelativityNativeFileCopyModeEnum.DoNotImportNativeFiles)
            {
                var filePath = documents.FirstOrDefault(doc => !string.IsNullOrWhiteSpace(doc.NativeFilePath));

                if (filePath != null)
                {
                    // Example: a native file at D:\exp\VOL1\NATIVES\a.pdf gives
                    // D:\exp\VOL1\NATIVES, and the load file becomes NATIVES.DAT in that folder.
                    return Path.GetDirectoryName(filePath.NativeFilePath);
                }


            }


            if (!fieldsToExclude.Contains(RelativityFieldId.ExtractedText))
            {
                var textFilePath = documents.FirstOrDefault(doc => !string.IsNullOrWhiteSpace(doc.ExtractedText.ToString()));
                if (textFilePath != null)
                {
                    return Path.GetDirectoryName(textFilePath.ExtractedText.ToString());
                }

            }

            if (this.containsImageFilePaths)
            {

                var imageFilePath = documents.FirstOrDefault(doc => !string.IsNullOrWhiteSpace(doc.ImageFilePaths.FirstOrDefault()));

                if (imageFilePath != null)
                {
                    return Path.GetDirectoryName(imageFilePath.ImageFilePaths.FirstOrDefault());
                }

            }

            return uploadPath;
        }

        /// <summary>
        /// Runs one import for a batch. The steps are: choose excluded columns, build the table
        /// from the first document, write the .DAT file, create the job, write the .OPT file if
        /// there are images, start the job and poll until it completes. Finally, BatchComplete
        /// reports the results.
        /// </summary>
        private async ValueTask WriteBatch(IReadOnlyCollection<RelativityTargetDocument> documents, BatchType batchType, int batchNumber, bool lastBatch = false)
        {
            this.cancellationToken.ThrowIfCancellationRequested();

            if (documents.Any())
            {
                Stopwatch stopWatch = Stopwatch.StartNew();
                Log.Info($"Writing Relativity batch with {documents.Count} and batch type {batchType}");
                // Empty columns are excluded only for documents from Ixvaro. Other sources keep every
                // mapped column.
                IReadOnlyCollection<FieldId> fieldsToExclude = this.configuration.Source != SourceApplication.IXVARO ? new List<FieldId>() : GetFieldsToExclude(documents);
                var first = documents.First();
                // Columns come from the first document only. Every document in the batch must
                // therefore carry a subset of the first document's mapped fields.
                var dataTable = CreateDataTable(first, fieldsToExclude);
                // The flag is reset before rows are added, because AddDocumentToDataTable sets it
                // for each document with image paths.
                this.containsImageFilePaths = false;
                foreach (var document in documents)
                {
                    this.cancellationToken.ThrowIfCancellationRequested();
                    AddDocumentToDataTable(dataTable, document, fieldsToExclude);
                }
                if (dataTable.Rows.Count == 0)
                {
                    Log.Warning("No documents were added from this batch. Skipping upload.");
                    return;
                }

                var exportFolderPath = this.getUploadPath(documents, fieldsToExclude);
                // The .DAT base name is the folder's own name, or empty when the path has no final
                // segment.
                var loadFileFileName = Path.GetFileName(exportFolderPath) ?? "";

                var datFilePath = Path.Combine(exportFolderPath, loadFileFileName + ".DAT");
                CreateDatFile(dataTable, datFilePath);
                var job = CreateImportJob(first.Fields, batchType, fieldsToExclude, exportFolderPath, loadFileFileName);

                if (this.containsImageFilePaths)
                {
                    await AddImageBatch(documents, exportFolderPath);
                }
                var timeElapsed = Stopwatch.StartNew();
                var timeToCheck = TimeSpan.FromMinutes(2);
                
                // Execute starts the job, and this loop polls until it reports complete. The delay
                // takes the token, and cancellation during the wait aborts the job before it throws.
                job.Execute(HandleImportJobProgress);
                do
                {
                    if (this.cancellationToken.IsCancellationRequested)
                    {
                        job.Abort();
                        this.cancellationToken.ThrowIfCancellationRequested();
                    }
                    // Every two minutes, a null progress republishes the last known progress, so
                    // listeners keep hearing from a long job.
                    if (timeElapsed.Elapsed >= timeToCheck)
                    {
                        HandleImportJobProgress(null);
                        timeElapsed.Restart();
                    }
                    try
                    {
                        // Each pass waits CompletionWait before checking IsComplete again. The
                        // first check only happens after one wait.
                        await Task.Delay(this.configuration.CompletionWait, this.cancellationToken);
                    }
                    catch (OperationCanceledException)
                    {
                        job.Abort();
                        throw;
                    }
                } while (!job.IsComplete);

                Log.Debug($"Relativity One batch completed in {stopWatch.ElapsedMilliseconds}ms");

                
                // containsImageFilePaths still holds this batch's value here, since it is reset
                // only by the next WriteBatch.
                BatchComplete(documents, job.ImportErrors, this.containsImageFilePaths, lastBatch);
                
            }
        }
        /// <summary>
        /// Accepts job progress callbacks and the null heartbeat from WriteBatch. A null heartbeat
        /// before any real progress publishes nothing. Each publish blocks the calling thread for
        /// 100 ms first. Errors are logged and swallowed.
        /// </summary>
        public void HandleImportJobProgress(RelOneJobProgress? progress = null) {

            try
            {

                if (progress == null && !_jobProgressMap.ContainsKey(this.jobDefinition.Id))
                {
                    return;
                }
                _jobProgressMap[this.jobDefinition.Id] = getNewProgress(progress);
                Thread.Sleep(100);
                MessageBusExceptions.JobProgress(this.messageBus, this.jobDefinition.Id, _jobProgressMap[this.jobDefinition.Id]);

            }
            catch (Exception ex)
            {
                Log.Error("Failed to update job status, error ", ex);
            }

        }

        /// <summary>
        /// A null progress returns the stored entry unchanged. The early return in
        /// HandleImportJobProgress ensures progress is non-null past this point.
        /// </summary>
        private JobUploadProgress getNewProgress(RelOneJobProgress? progress)
        {
            if (progress == null && _jobProgressMap.ContainsKey(this.jobDefinition.Id))
            {
                //maintaing obejct
                return _jobProgressMap[this.jobDefinition.Id];
            }
            // During the native/metadata and image-load phases, the current-batch count is 0. In
            // other phases it is the job's processed item count.
            var docCountFor2 = progress.Phase.Equals("Native/Metadata Importing", StringComparison.OrdinalIgnoreCase)
                                   || progress.Phase.Equals("Image Load", StringComparison.OrdinalIgnoreCase)
                               ? 0
                               : (int)(progress?.ProcessedItems ?? 0);
            var docCountFor100 = 0;
            // When the previous state was Importing and the new one is not, the previous batch
            // count is rolled into the completed total. Example: completed 1000 plus current 300
            // gives 1300.
            if (_jobProgressMap.ContainsKey(this.jobDefinition.Id) && _jobProgressMap[this.jobDefinition.Id].State == JobState.Importing &&
                progress.State != JobState.Importing)
            {
                //batch import is completed.. keeping same count
                docCountFor100 =(_jobProgressMap.ContainsKey(this.jobDefinition.Id) ? _jobProgressMap[this.jobDefinition.Id].CompletedBatchesUploadedDocumentsCount : 0) +
                                (_jobProgressMap.ContainsKey(this.jobDefinition.Id) ? _jobProgressMap[this.jobDefinition.Id].DocumentsUploadedInCurrentBatch : 0);
            }
            else
            {
                docCountFor100 =
                    (_jobProgressMap.ContainsKey(this.jobDefinition.Id) ? _jobProgressMap[this.jobDefinition.Id].CompletedBatchesUploadedDocumentsCount : 0);
            }
            // This is a fraction, not a percentage. Completed 1000 plus current 250, out of 5000
            // expected, gives 0.25. The denominator is at least the initial 1 until the
            // total-files message arrives.
            var completedCountPerc = (1.0 * (docCountFor100 + docCountFor2)) / this.totalfilesExpected;
            return new JobUploadProgress
            {
                UploadingImages = false,
                DocumentsUploaded = docCountFor100 + docCountFor2,
                DocumentsUploadedInCurrentBatch = docCountFor2, //batch
                BytesUploaded = this.bytesUploaded.Value,
                PercentComplete = completedCountPerc,
                Status = progress.Phase.Equals("Image Load", StringComparison.OrdinalIgnoreCase) ? $"{progress.Phase}-{progress?.State.ToString()}"  
                  :  (progress?.PercentComplete > 99 ? "" : "Importing To Relativity"),
                State = (progress?.State)??JobState.Aborted,
                CompletedBatchesUploadedDocumentsCount= docCountFor100,
                DocumentCount =this.totalfilesExpected
            };
        }

        /// <summary>
        /// Adds a column, in field order, for each mapped and non-excluded field of the given
        /// document. It then appends any missing native path, file name, folder path, file size and
        /// extracted text columns. Two fields mapping to the same name make Add throw a
        /// DuplicateNameException.
        /// </summary>
        private DataTable CreateDataTable(RelativityTargetDocument document, IReadOnlyCollection<FieldId> fieldsToExclude)
        {
            var dt = new DataTable();
            foreach (FieldDefinition field in document.Fields)
            {
                if (!this.fieldNameMap.TryGetValue(field.FieldId, out var fieldName))
                {
                    continue;
                }

                if (!fieldsToExclude.Contains(field.FieldId))
                {
                    dt.Columns.Add(fieldName);
                }
            }

            if (!dt.Columns.Contains(RelativityManager.RelNativeFilePathFieldName) && !fieldsToExclude.Contains(RelativityFieldId.NativeFilePath))
            {
                dt.Columns.Add(RelativityManager.RelNativeFilePathFieldName);
            }

            if (!dt.Columns.Contains(RelativityManager.RelFileNameFieldName) && !fieldsToExclude.Contains(RelativityFieldId.FileName))
            {
                dt.Columns.Add(RelativityManager.RelFileNameFieldName);
            }

            if (!dt.Columns.Contains(RelativityManager.RelFolderPathFieldName) && !fieldsToExclude.Contains(RelativityFieldId.FolderPath))
            {
                dt.Columns.Add(RelativityManager.RelFolderPathFieldName);
            }

            if (!dt.Columns.Contains(RelativityManager.RelFileSizeFieldName) && !fieldsToExclude.Contains(RelativityFieldId.FileSize))
            {
                dt.Columns.Add(RelativityManager.RelFileSizeFieldName);
            }

            if (!dt.Columns.Contains(RelativityManager.RelExtractedTextFieldName) && !fieldsToExclude.Contains(RelativityFieldId.ExtractedText))
            {
                dt.Columns.Add(RelativityManager.RelExtractedTextFieldName);
            }

            return dt;
        }

        /// <summary>
        /// The three columns that AddImagesToDataTable fills and CreateOptFile reads back by name.
        /// </summary>
        private DataTable CreateImageDataTable()
        {
            return new DataTable()
            {
                Columns =
            {
                ImageIdentityField,
                RelativityManager.RelImageFilePathsFieldName,
                "PageCount",
               
            }
            };
        }

        /// <summary>
        /// Writes the .OPT file beside the .DAT file, with the same folder-derived base name.
        /// Nothing is awaited inside, so it completes synchronously.
        /// </summary>
        private async ValueTask AddImageBatch(IReadOnlyCollection<RelativityTargetDocument> documents, string exportFolderPath)
        {
            this.cancellationToken.ThrowIfCancellationRequested();
            if (documents.Any())
            {
                var dataTable = CreateImageDataTable();
                var sw = Stopwatch.StartNew();
                Log.Info($"Writing Relativity image file batch for {documents.Count} documents.");
                
                foreach (var document in documents)
                {
                    this.cancellationToken.ThrowIfCancellationRequested();
                    AddImagesToDataTable(dataTable, document);
                }
                if (dataTable.Rows.Count == 0)
                {
                    Log.Warning("No images were added from this batch. Skipping upload.");
                    return;
                }

                var folderName = Path.GetFileName(exportFolderPath) ?? "";
                var optFile = Path.Combine(exportFolderPath, folderName + ".OPT");
                CreateOptFile(dataTable, optFile, ImageIdentityField, RelativityManager.RelImageFilePathsFieldName, "PageCount", "VOL001");
               
            }
        }

        /// <summary>
        /// Encoding.UTF8 writes a byte-order mark, unlike the .DAT file. Rows must arrive grouped
        /// by document, with the page-count row first, because the countdown in remainingPages
        /// marks where each document begins.
        /// </summary>
        public static void CreateOptFile(DataTable table,
                              string optFilePath,
                              string imageKeyColumn,
                              string imagePathColumn,
                              string pageCountColumn,
                              string volumeName = "VOL001")
        {
            using (var writer = new StreamWriter(optFilePath, false, Encoding.UTF8))
            {
                int remainingPages = 0;

                foreach (DataRow row in table.Rows)
                {
                    bool isNewDocument = (remainingPages == 0);

                    // Extract pagecount only when a new document starts
                    int pageCount = 1;
                    // Reads the page count only on a document's first row. The later rows of that
                    // document just count the countdown down.
                    if (isNewDocument)
                    {
                        int.TryParse(
                            row[pageCountColumn]?.ToString(),
                            out pageCount);

                        remainingPages = pageCount;
                    }

                    string imageKey =
                        row[imageKeyColumn]?.ToString() ?? "";

                    string imagePath =
                        row[imagePathColumn]?.ToString() ?? "";

                    // Example: a three-page document gives the first line K,VOL001,.\p1.tif,Y,,,3,
                    // and the next two lines carry no break flag and no count.
                    string line = CreateOptLine(
                        imageKey,
                        volumeName,
                        imagePath,
                        isNewDocument ? "Y" : "",
                        "",
                        "",
                        isNewDocument ? pageCount.ToString() : ""
                    );

                    writer.WriteLine(line);

                    remainingPages--;
                }
            }
        }

        /// <summary>
        /// Joins the seven OPT fields in order: image key, volume, path, document break, folder
        /// break, box break and page count.
        /// </summary>
        private static string CreateOptLine(
        string imageKey,
        string volume,
        string imageFilePath,
        string documentBreak,
        string folderBreak,
        string boxBreak,
        string pageCount)
        {
            return string.Join(",",
                EscapeOptValue(imageKey),
                EscapeOptValue(volume),
                EscapeOptValue(imageFilePath),
                EscapeOptValue(documentBreak),
                EscapeOptValue(folderBreak),
                EscapeOptValue(boxBreak),
                EscapeOptValue(pageCount)
            );
        }
        /// <summary>
        /// Empty values stay empty. Quotes are doubled, and a value containing a comma or quote is
        /// wrapped in quotes, so a,b becomes "a,b".
        /// </summary>
        private static string EscapeOptValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return "";

            // Escape embedded CSV quotes
            value = value.Replace("\"", "\"\"");

            // Wrap value in quotes if required
            if (value.Contains(",") || value.Contains("\""))
                return $"\"{value}\"";

            return value;
        }
        /// <summary>
        /// Selects how extracted text is mapped. TextInDatabase maps the text cell as a field,
        /// while TextOnDisk imports files from the extracted-text column.
        /// </summary>
        private enum BatchType
        {
            TextInDatabase,
            TextOnDisk
        }
    }
   
}
