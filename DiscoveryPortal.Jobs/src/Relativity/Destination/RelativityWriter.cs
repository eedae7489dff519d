/*
 * Uploads batches of documents into a Relativity workspace through the import API, first as
 * document rows and then, when any document carries image paths, as one row per image. Initialize
 * must run before Write: it builds the field-id-to-column-name map, picks the workspace identifier
 * field and root folder, and resets the shared error list. Write splits a batch by where its
 * extracted text lives, fills a DataTable for each group, starts an import job and polls it until
 * complete. Each finished job feeds BatchComplete, which matches error rows to documents, updates
 * the byte and document counters and publishes results and progress on the message bus.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DiscoveryPortal.Common;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Messages;
using DiscoveryPortal.Domain.Relativity;
using static DiscoveryPortal.Domain.Relativity.RelativityEnums;
using VELMELIA.Communicator;
using VELMELIA.Communicator.Fields;
using VELMELIA.Logging;
using VELMELIA.RelativityApi.Common.Enums;
using VELMELIA.RelativityApi.Import;
using RelConfiguration = DiscoveryPortal.Jobs.Relativity.Destination.RelativityDestinationConfiguration;

namespace DiscoveryPortal.Jobs.Relativity.Destination
{
    internal class RelativityWriter : IRelativityWriter
    {
        /// <summary>
        /// Selects how the ExtractedText column is read by the import job: as the text itself
        /// (TextInDatabase) or as a file path to the text (TextOnDisk), matching what
        /// GetDocumentText puts in that column.
        /// </summary>
        private enum BatchType
        {
            TextInDatabase,
            TextOnDisk
        }

        /// <summary>
        /// Column name for the per-image identifier in image tables; the image import settings use
        /// it as the Bates number field, and AddImagesToDataTable fills it.
        /// </summary>
        private const string ImageIdentityField = "PriviDorIxvaroImageIdentity";
        /// <summary>
        /// Byte and document counters are staged with Set and then either Commit or Reset in
        /// BatchComplete; progress messages read Value, and the job-status handlers compare against
        /// DraftValue.
        /// </summary>
        private readonly DraftInt64 bytesUploaded;
        private readonly CancellationToken cancellationToken;
        /// <summary>
        /// Linked to the caller's token and cancelled by the fatal-exception handlers.
        /// </summary>
        private readonly CancellationTokenSource cancellationTokenSource;
        private readonly RelConfiguration configuration;
        /// <summary>
        /// Filled by Initialize; keys are both id-based and name-based FieldIds, and values are the
        /// workspace column names used as DataTable column names.
        /// </summary>
        private readonly Dictionary<FieldId, string> fieldNameMap = new Dictionary<FieldId, string>();
        private readonly DraftInt32 documentsUploaded;
        private readonly RelativityApiFactory factory;
        private readonly JobDefinition jobDefinition;
        private readonly IJsonConvert jsonConvert;
        private readonly IMessageBus messageBus;
        private readonly RelativityManager relativityManager;
        /// <summary>
        /// Collects errors from every batch since Initialize, so BatchComplete can leave any
        /// document that failed earlier out of later success counts.
        /// </summary>
        private List<(RelativityTargetDocument Document, DocumentError Error)> allErrors;
        /// <summary>
        /// Set by AddDocumentToDataTable when any document has a non-empty image path value; Write
        /// reads it after the document batches to decide whether to run the image import.
        /// </summary>
        private bool containsImageFilePaths;
        private RelativityField identityField;
        private RelativityFolder rootFolder;

        public RelativityWriter(JobDefinition jobDefinition, RelConfiguration configuration, RelativityApiFactory factory, RelativityManager relativityManager, IMessageBus messageBus, IJsonConvert jsonConvert, CancellationToken cancellationToken)
        {
            this.jobDefinition = jobDefinition;
            this.factory = factory;
            this.relativityManager = relativityManager;
            this.messageBus = messageBus;
            this.configuration = configuration;
            documentsUploaded = new DraftInt32(jobDefinition.DocumentsUploaded);
            bytesUploaded = new DraftInt64(jobDefinition.BytesUploaded);
            this.jsonConvert = jsonConvert;
            this.cancellationToken = cancellationToken;
            cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        }

        public event FatalFailureDelegate OnFatalFailure;

        /// <summary>
        /// Each workspace field is mapped twice, once by its id-derived FieldId and once by its
        /// name, both to the field name. Static document fields not already present map to their
        /// own id value. The first field flagged IsIdentifier becomes identityField, which the
        /// settings and image tables dereference later, so the workspace needs an identifier field.
        /// </summary>
        public Task Initialize()
        {
            containsImageFilePaths = false;
            var fields = relativityManager.GetFields(configuration.RelativityWorkspaceId);
            allErrors = new List<(RelativityTargetDocument Document, DocumentError Error)>();
            foreach (RelativityField field in fields)
            {
                fieldNameMap.Add(RelativityFieldId.ToFieldId(field.Id), field.Name);
                fieldNameMap.Add(new FieldId(field.Name), field.Name);
            }

            foreach (FieldDefinition field in RelativityTargetDocument.StaticFields)
            {
                if (!fieldNameMap.ContainsKey(field.FieldId))
                {
                    fieldNameMap[field.FieldId] = field.FieldId.Value;
                }
            }

            identityField = fields
                .FirstOrDefault(f => f.IsIdentifier);
            rootFolder = relativityManager.GetRootFolder(configuration.RelativityWorkspaceId);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Every document goes into the image list, but the image import runs only if the flag set
        /// while filling the text tables is true, so the text batches must run first. An unknown
        /// ExtractedText type throws before any upload starts.
        /// </summary>
        public async Task Write(RelativityTargetDocument[] documents)
        {
            var textInDatabase = new List<RelativityTargetDocument>();
            var textOnDisk = new List<RelativityTargetDocument>();
            var imageFileDocuments = new List<RelativityTargetDocument>();

            Log.Info($"Received Documents {documents?.Count()}");

            foreach (RelativityTargetDocument document in documents)
            {
                cancellationToken.ThrowIfCancellationRequested();
                imageFileDocuments.Add(document);
                switch (document.ExtractedText)
                {
                    case ExtractedTextInMemory _:
                        textInDatabase.Add(document);
                        break;

                    case ExtractedTextOnDisk _:
                        textOnDisk.Add(document);
                        break;

                    default:
                        throw new InvalidOperationException("Unsupported file type");
                }
            }

            // In-memory text and on-disk text go to separate import jobs because the job settings
            // say whether the text column holds contents or paths.
            if (textInDatabase.Any())
            {
                Log.Info($"Rel started processing contentDocs {textInDatabase?.Count()}");
                await WriteBatch(textInDatabase, BatchType.TextInDatabase).ConfigureAwait(false);
            }

            if (textOnDisk.Any())
            {
                Log.Info($"Rel started processing fileDocs  {textOnDisk?.Count()}");
                await WriteBatch(textOnDisk, BatchType.TextOnDisk).ConfigureAwait(false);
            }

            if (containsImageFilePaths)
            {
                Log.Info($"Rel started processing imageDocs {imageFileDocuments?.Count()}");
                await WriteImageBatch(imageFileDocuments).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Returns the content for in-memory text, the file path for on-disk text, and an empty
        /// string for anything else, so a document with no text counts as empty in
        /// GetFieldsToExclude.
        /// </summary>
        private static string GetDocumentText(RelativityTargetDocument document)
        {
            switch (document.ExtractedText)
            {
                case ExtractedTextInMemory extractedText:
                    return extractedText.Contents;

                case ExtractedTextOnDisk extractedText:
                    return extractedText.Path;

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// A field is excluded only when every document in the batch leaves it empty or zero. For
        /// example, if one of three documents has a native file path, NativeFilePath stays in. The
        /// result drives both the table columns and the import job settings.
        /// </summary>
        private static IReadOnlyCollection<FieldId> GetFieldsToExclude(IReadOnlyCollection<RelativityTargetDocument> documents)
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

            if (documents.All(d => d.FileSize == 0))
            {
                fieldsToExclude.Add(RelativityFieldId.FileSize);
            }

            if (documents.All(d => string.IsNullOrEmpty(GetDocumentText(d))))
            {
                fieldsToExclude.Add(RelativityFieldId.ExtractedText);
            }

            return fieldsToExclude;
        }

        /// <summary>
        /// Writes each column of the row to the trace log; the extracted text column logs only its
        /// length rather than the text.
        /// </summary>
        private static void LogRow(DataTable dataTable, DataRow row)
        {
            foreach (DataColumn column in dataTable.Columns)
            {
                string logMessage;
                if (!column.ColumnName.Equals(RelativityManager.RelExtractedTextFieldName))
                {
                    logMessage = $"RelVal: RelFld=[{column.ColumnName}] Val=[{row[column]}]";
                }
                else
                {
                    logMessage = $"RelVal: RelFld=[{column.ColumnName}] TextLength=[{row[column].ToString().Length}]";
                }
                Log.Trace(logMessage);
            }
        }

        /// <summary>
        /// Every field of the document must be in fieldNameMap, because GetFieldName throws for an
        /// unmapped FieldId, unlike CreateDataTable, which skips it. Empty values are not written,
        /// leaving the cell DBNull.
        /// </summary>
        private void AddDocumentToDataTable(DataTable dt, RelativityTargetDocument document, IReadOnlyCollection<FieldId> fieldsToExclude)
        {
            var dr = dt.NewRow();
            foreach (FieldDefinition field in document.Fields)
            {
                string fieldName = GetFieldName(field.FieldId);
                // Extracted text is written when it is non-empty or when the column was not
                // excluded; if the column was excluded, every document's text is empty, so nothing
                // is written.
                if (fieldName == RelativityFieldId.ExtractedText.Value)
                {
                    string extractedText = GetDocumentText(document);
                    if (!string.IsNullOrEmpty(extractedText) || !fieldsToExclude.Contains(RelativityFieldId.ExtractedText))
                    {
                        dr[fieldName] = extractedText;
                    }
                }
                else if (fieldName == RelativityFieldId.ImageFilePaths.Value)
                {
                    var value = document.GetValueAsString(field.FieldId, ";");
                    containsImageFilePaths = containsImageFilePaths || !string.IsNullOrEmpty(value);
                }
                else if (fieldName != RelativityFieldId.ImageFileSizes.Value && !fieldsToExclude.Contains(field.FieldId))
                {
                    string? value = document.GetValueAsString(field.FieldId, ";");
                    if (!string.IsNullOrEmpty(value))
                    {
                        // File names longer than 200 characters are replaced by a fresh GUID
                        // string; for example, a 250-character name becomes a random 36-character
                        // value, different on every run.
                        if (RelativityFieldId.FileName == fieldName && value.Length > 200)
                        {
                            dr[fieldName] = Guid.NewGuid().ToString();
                        }
                        else
                        {
                            dr[fieldName] = value;
                        }
                    }
                }
            }

            LogRow(dt, dr);
            dt.Rows.Add(dr);
        }

        /// <summary>
        /// Produces one row per image path, each pointing back to the document's identifier value.
        /// Documents without image paths add no rows and only log, so a batch of such documents
        /// ends with an empty table and the upload is skipped.
        /// </summary>
        private void AddImagesToDataTable(DataTable dt, Document document)
        {
            string identity = document.GetValueAsString(RelativityFieldId.ToFieldId(identityField.Id), ";");
            IEnumerable<string> imageFilePaths = null;
            foreach (FieldDefinition fieldDefinition in document.Fields)
            {
                if (GetFieldName(fieldDefinition.FieldId) == RelativityManager.RelImageFilePathsFieldName)
                {
                    imageFilePaths = document.GetValue<IEnumerable<string>>(fieldDefinition.FieldId);
                    break;
                }
            }

            if (imageFilePaths == null || !imageFilePaths.Any())
            {
                Log.Info($"No image file paths were found for document {identity}");
                return;
            }

            // The first image keeps the plain identity and later ones get a three-digit suffix:
            // with identity ABC1 and three paths the ids are ABC1, ABC1.002 and ABC1.003.
            int index = 1;
            foreach (string filePath in imageFilePaths)
            {
                string id;
                if (index == 1)
                {
                    id = identity;
                }
                else
                {
                    id = $"{identity}.{index:D3}";
                }

                var dr = dt.NewRow();
                dr[ImageIdentityField] = id;
                dr[identityField.Name] = identity;
                dr[RelativityManager.RelImageFilePathsFieldName] = filePath;
                LogRow(dt, dr);
                dt.Rows.Add(dr);
                index++;
            }
        }

        /// <summary>
        /// Error rows from the job reports are matched to batch documents by identifier and
        /// published as document errors. Successes are the batch minus every document in allErrors,
        /// including failures from earlier batches. Counters are then set from the successes and
        /// either committed or reset, and a progress message is sent.
        /// </summary>
        private void BatchComplete(IReadOnlyCollection<RelativityTargetDocument> batch, IEnumerable<JobCompleteReport> jobReports, bool includeImageFiles = false)
        {
            var sw = Stopwatch.StartNew();
            List<(RelativityTargetDocument Document, DocumentError Error)> errors = jobReports.SelectMany(r => r.ErrorRows)
                .Select(e =>
                 {
                     RelativityTargetDocument document = batch.FirstOrDefault(f => f.Identifier == new RelativityTargetDocumentIdentifier(e.Identifier));
                     var error = new DocumentError
                     {
                         TargetDocumentId = document.Identifier,
                         SourceDocumentId = document.SourceIdentifier,
                         Exception = new Exception(e.Message)
                     };

                     return (document, error);
                 })
                .ToList();
            if (errors.Any())
            {
                allErrors.AddRange(errors);
                MessageBusExceptions.DocumentError(messageBus, jobDefinition.Id, errors.Select(d => d.Error));
            }

            List<RelativityTargetDocument> successes = allErrors.Any()
                ? batch.Except(allErrors.Select(d => d.Document)).ToList()
                : batch.ToList();
            // For an image batch the byte total adds every image size to the native file sizes;
            // for a document batch only FileSize counts.
            long docBytes = successes.Sum(d => d.FileSize);
            long imageBytes = includeImageFiles
                ? successes.SelectMany(doc => doc.ImageFileSizes).Sum()
                : 0;
            Log.Trace($"docBytes: {docBytes}; imageBytes: {imageBytes}");
            long bytes = docBytes + imageBytes;

            // Image batches count images: three successful documents with 2, 1 and 0 paths give 3.
            // Document batches count only documents that have a native file path.
            int documents = includeImageFiles
                ? successes.Sum(uploadedDoc => uploadedDoc.ImageFilePaths.Count())
                : successes.Count(d => !string.IsNullOrEmpty(d.NativeFilePath));

            bytesUploaded.Set(bytes);
            documentsUploaded.Set(documents);
            if (successes.Any())
            {
                // When the batch carries images, the document-batch counts stay staged and are
                // committed only after the image batch, so those documents are counted once their
                // images are in.
                if (includeImageFiles || !batch.Any(d => d.ImageFilePaths.Any()))
                {
                    bytesUploaded.Commit();
                    documentsUploaded.Commit();
                }

                // Successes are reported even when the counters stay uncommitted.
                MessageBusExceptions.DocumentsUploaded(messageBus, jobDefinition.Id, successes.Select(d => d.SourceIdentifier));
            }
            else
            {
                bytesUploaded.Reset();
                documentsUploaded.Reset();
            }

            MessageBusExceptions.JobProgress(messageBus, jobDefinition.Id, new JobUploadProgress
            {
                UploadingImages = includeImageFiles,
                BytesUploaded = bytesUploaded.Value,
                DocumentsUploaded = documentsUploaded.Value,
                TotalSizeBytes = bytesUploaded.Value
            });
            Log.Info($"Uploaded Relativity batch with {batch.Count} documents, {successes.Count} successful and {errors.Count} errors");
            Log.Debug($"Relativity batch finalized in {sw.ElapsedMilliseconds}ms");
        }

        /// <summary>
        /// Columns come only from the first document of the batch, so the other documents' fields
        /// must be among them; a DataRow throws on an unknown column name. Fields missing from
        /// fieldNameMap or excluded are skipped.
        /// </summary>
        private DataTable CreateDataTable(RelativityTargetDocument document, IReadOnlyCollection<FieldId> fieldsToExclude)
        {
            var dt = new DataTable();
            foreach (FieldDefinition field in document.Fields)
            {
                if (!fieldNameMap.TryGetValue(field.FieldId, out var fieldName))
                {
                    continue;
                }

                if (fieldsToExclude.Contains(field.FieldId))
                {
                    continue;
                }

                dt.Columns.Add(fieldName);
            }

            // The five standard columns are added even when the first document lacks those fields,
            // unless the batch excluded them, because the job settings name these columns.
            if (!dt.Columns.Contains(RelativityManager.RelNativeFilePathFieldName)
                && !fieldsToExclude.Contains(RelativityFieldId.NativeFilePath))
            {
                dt.Columns.Add(RelativityManager.RelNativeFilePathFieldName);
            }

            if (!dt.Columns.Contains(RelativityManager.RelFileNameFieldName)
                && !fieldsToExclude.Contains(RelativityFieldId.FileName))
            {
                dt.Columns.Add(RelativityManager.RelFileNameFieldName);
            }

            if (!dt.Columns.Contains(RelativityManager.RelFolderPathFieldName)
                && !fieldsToExclude.Contains(RelativityFieldId.FolderPath))
            {
                dt.Columns.Add(RelativityManager.RelFolderPathFieldName);
            }

            if (!dt.Columns.Contains(RelativityManager.RelFileSizeFieldName)
                && !fieldsToExclude.Contains(RelativityFieldId.FileSize))
            {
                dt.Columns.Add(RelativityManager.RelFileSizeFieldName);
            }

            if (!dt.Columns.Contains(RelativityManager.RelExtractedTextFieldName)
                && !fieldsToExclude.Contains(RelativityFieldId.ExtractedText))
            {
                dt.Columns.Add(RelativityManager.RelExtractedTextFieldName);
            }

            return dt;
        }

        /// <summary>
        /// The three columns match the image settings: per-image id, owning document identity, and
        /// image file path.
        /// </summary>
        private DataTable CreateImageDataTable()
        {
            return new DataTable
            {
                Columns =
                {
                    ImageIdentityField,
                    identityField.Name,
                    RelativityManager.RelImageFilePathsFieldName
                }
            };
        }

        /// <summary>
        /// Handlers are attached before the job is returned, so fatal errors and progress from
        /// Execute reach OnFatalFailure and the progress messages.
        /// </summary>
        private RelativityImportImageJob CreateImportImageJob()
        {
            Log.Debug("Creating Relativity Import Image Job.");
            var settings = GetRelImageJobSettings();

            var job = new RelativityImportImageJob(factory.GetImportImageApi(), jsonConvert);
            job.ConfigureJob(settings);

            job.OnFatalException += ImportImageJob_OnFatalException;
            job.OnJobStatus += ImportImageJob_OnJobStatus;

            return job;
        }

        private RelativityImportJob CreateImportJob(BatchType batchType, IReadOnlyCollection<FieldId> fieldsToExclude)
        {
            Log.Debug($"Creating Relativity Import Job with batch type {batchType}");
            var settings = GetRelJobSettings(batchType, fieldsToExclude);

            var job = new RelativityImportJob(factory.GetImportApi(), jsonConvert);
            job.ConfigureJob(settings);

            job.OnFatalException += ImportJob_OnFatalException;
            job.OnJobStatus += ImportJob_OnJobStatus;

            return job;
        }

        /// <summary>
        /// Throws rather than returning a default, so a field without a workspace mapping stops the
        /// batch.
        /// </summary>
        private string GetFieldName(FieldId fieldId)
        {
            if (fieldNameMap.TryGetValue(fieldId, out var fieldName))
            {
                return fieldName;
            }

            throw new ArgumentOutOfRangeException(nameof(fieldId), "Field type is not supported");
        }

        /// <summary>
        /// Images are filed under the workspace root folder and appended to or overlaid on existing
        /// documents matched by the identifier field.
        /// </summary>
        private ImportImageJobSettings GetRelImageJobSettings()
        {
            var settings = new ImportImageJobSettings
            {
                WorkspaceArtifactId = configuration.RelativityWorkspaceId,
                AuditLevel = ImportAuditLevel.FullAudit,
                BatesNumberField = ImageIdentityField,
                DestinationFolderArtifactId = rootFolder.Id,
                IdentityFieldId = identityField.Id,
                SelectedIdentifierFieldName = identityField.Name,
                DocumentIdentifierField = identityField.Name,
                FileLocationField = RelativityManager.RelImageFilePathsFieldName,
                NativeFileCopyMode = NativeFileCopyModeEnum.CopyFiles,
                OverwriteMode = OverwriteModeEnum.AppendOverlay,
                MaximumErrorCount = int.MaxValue - 1,
                DisableImageLocationValidation = true,
                DisableImageTypeValidation = true
            };
            Log.Debug($"Using relativity import configuration {jsonConvert.Serialize(settings)}");
            return settings;
        }

        private ImportJobSettings GetRelJobSettings(BatchType batchType, IReadOnlyCollection<FieldId> fieldsToExclude)
        {
            // With DoNotImportNativeFiles no native path column is named; with Append overwrite
            // mode no folder path column is named, so folders are not set from the data.
            bool forceFileLinks = configuration.NativeFileMode == RelativityNativeFileCopyModeEnum.DoNotImportNativeFiles;
            bool doNotOverwriteFolders = configuration.OverwriteMode == RelativityOverwriteModeEnum.Append;
            var settings = new ImportJobSettings
            {
                WorkspaceArtifactId = configuration.RelativityWorkspaceId,
                AuditLevel = ImportAuditLevel.FullAudit,
                FileNameColumn = RelativityManager.RelFileNameFieldName,
                FileSizeColumn = RelativityManager.RelFileSizeFieldName,
                FileSizeMapped = true,
                IdentityFieldId = identityField.Id,
                DestinationFolderArtifactId = rootFolder.Id,
                SelectedIdentifierFieldName = identityField.Name,
                OverwriteMode = configuration.OverwriteMode.ToRelApi(),
                MaximumErrorCount = int.MaxValue - 1
            };
            // An excluded column must not be named in the settings, since it is absent from the
            // table; the native copy mode is also forced to DoNotImportNativeFiles.
            if (fieldsToExclude.Contains(RelativityFieldId.NativeFilePath))
            {
                settings.NativeFileCopyMode = RelativityNativeFileCopyModeEnum.DoNotImportNativeFiles.ToRelApi();
                settings.NativeFilePathSourceFieldName = string.Empty;
            }
            else
            {
                settings.NativeFileCopyMode = configuration.NativeFileMode.ToRelApi();
                settings.NativeFilePathSourceFieldName = forceFileLinks ? string.Empty : RelativityManager.RelNativeFilePathFieldName;
            }

            if (fieldsToExclude.Contains(RelativityFieldId.FolderPath))
            {
                settings.FolderPathSourceFieldName = string.Empty;
            }
            else
            {
                settings.FolderPathSourceFieldName = doNotOverwriteFolders ? string.Empty : RelativityManager.RelFolderPathFieldName;
            }

            // Text is read as UTF-8 when present; ExtractedTextFieldContainsFilePath is true only
            // for on-disk batches, matching the paths GetDocumentText puts in the column.
            if (fieldsToExclude.Contains(RelativityFieldId.ExtractedText))
            {
                settings.ExtractedTextFieldContainsFilePath = false;
            }
            else
            {
                settings.ExtractedTextEncoding = Encoding.UTF8;
                settings.DisableExtractedTextEncodingCheck = true;
                settings.ExtractedTextFieldContainsFilePath = batchType == BatchType.TextOnDisk;
            }

            Log.Debug($"Using relativity import configuration {jsonConvert.Serialize(settings)}");
            return settings;
        }

        /// <summary>
        /// Raises OnFatalFailure and cancels the linked source; any exception from a subscriber or
        /// the cancel is caught and logged so it does not go back into the import job's event call.
        /// </summary>
        private void ImportImageJob_OnFatalException(object _, JobCompleteReport e)
        {
            try
            {
                OnFatalFailure?.Invoke(new RelativityFatalFailure
                {
                    Exception = e.FatalException
                });
                cancellationTokenSource.Cancel();
            }
            catch (Exception exception)
            {
                Log.Error($"Failed to successfully log fatal exception, error {exception.ToLogMessage()}");
            }
        }

        /// <summary>
        /// The draft document count only moves up, so a lower processed total from the job never
        /// lowers reported progress.
        /// </summary>
        private void ImportImageJob_OnJobStatus(object _, JobStatus e)
        {
            try
            {
                var total = (int)e.TotalRecordsProcessed;
                if (total > documentsUploaded.DraftValue)
                {
                    documentsUploaded.Set(total);
                }

                MessageBusExceptions.JobProgress(messageBus, jobDefinition.Id, new JobUploadProgress
                {
                    UploadingImages = true,
                    DocumentsUploaded = documentsUploaded.Value,
                    BytesUploaded = bytesUploaded.Value
                });
            }
            catch (Exception exception)
            {
                Log.Error($"Failed to update job status, error {exception.ToLogMessage()}");
            }
        }

        /// <summary>
        /// Same handling as the image-job fatal handler, for document import jobs.
        /// </summary>
        private void ImportJob_OnFatalException(object _, JobCompleteReport e)
        {
            try
            {
                OnFatalFailure?.Invoke(new RelativityFatalFailure
                {
                    Exception = e.FatalException
                });
                cancellationTokenSource.Cancel();
            }
            catch (Exception exception)
            {
                Log.Error($"Failed to successfully log fatal exception, error {exception.ToLogMessage()}");
            }
        }

        /// <summary>
        /// Same as the image status handler but reports UploadingImages as false.
        /// </summary>
        private void ImportJob_OnJobStatus(object _, JobStatus e)
        {
            try
            {
                var total = (int)e.TotalRecordsProcessed;
                if (total > documentsUploaded.DraftValue)
                {
                    documentsUploaded.Set(total);
                }

                MessageBusExceptions.JobProgress(messageBus, jobDefinition.Id, new JobUploadProgress
                {
                    UploadingImages = false,
                    DocumentsUploaded = documentsUploaded.Value,
                    BytesUploaded = bytesUploaded.Value
                });
            }
            catch (Exception exception)
            {
                Log.Error($"Failed to update job status, error {exception.ToLogMessage()}");
            }
        }

        /// <summary>
        /// Returns early on an empty collection and skips the upload when no rows were built. Field
        /// exclusion applies only when the source application is Relativity; otherwise every mapped
        /// column is kept.
        /// </summary>
        private async ValueTask WriteBatch(IReadOnlyCollection<RelativityTargetDocument> documents, BatchType batchType)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (!documents.Any())
            {
                return;
            }

            var sw = Stopwatch.StartNew();
            Log.Info($"Writing Relativity batch with {documents.Count} and batch type {batchType}");
            IReadOnlyCollection<FieldId> fieldsToExclude = configuration.Source != SourceApplication.Relativity
                ? new List<FieldId>()
                : GetFieldsToExclude(documents);
            var docForExclusion = documents.First();
            var dataTable = CreateDataTable(docForExclusion, fieldsToExclude);
            foreach (RelativityTargetDocument relTargetDoc in documents)
            {
                cancellationToken.ThrowIfCancellationRequested();
                AddDocumentToDataTable(dataTable, relTargetDoc, fieldsToExclude);
            }

            if (dataTable.Rows.Count == 0)
            {
                Log.Warning("No documents were added from this batch. Skipping upload.");
                return;
            }

            var relJob = CreateImportJob(batchType, fieldsToExclude);
            // Execute starts the job and the loop polls IsComplete every CompletionWait. On
            // cancellation, whether seen before or during the delay, the job is aborted before the
            // exception is passed on.
            relJob.Execute(dataTable);
            while (!relJob.IsComplete)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    relJob.Abort();
                    cancellationToken.ThrowIfCancellationRequested();
                }

                try
                {
                    await Task.Delay(configuration.CompletionWait, cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    relJob.Abort();
                    throw;
                }
            }

            Log.Debug($"Relativity batch completed in {sw.ElapsedMilliseconds}ms");
            // Reports are read only after the job completes, so BatchComplete sees every error
            // row.
            BatchComplete(documents, relJob.GetJobCompleteReportList());
        }

        /// <summary>
        /// Builds image rows for all documents in the Write call, including ones without image
        /// paths, which add no rows, then runs and polls the image job the same way as WriteBatch.
        /// </summary>
        private async ValueTask WriteImageBatch(IReadOnlyCollection<RelativityTargetDocument> documents)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (!documents.Any())
            {
                return;
            }

            var sw = Stopwatch.StartNew();
            Log.Info($"Writing Relativity image file batch for {documents.Count} documents.");
            var dataTable = CreateImageDataTable();
            foreach (RelativityTargetDocument relTargetDoc in documents)
            {
                cancellationToken.ThrowIfCancellationRequested();
                AddImagesToDataTable(dataTable, relTargetDoc);
            }

            if (dataTable.Rows.Count == 0)
            {
                Log.Warning("No images were added from this batch. Skipping upload.");
                return;
            }

            var importImageJob = CreateImportImageJob();
            importImageJob.Execute(dataTable);
            while (!importImageJob.IsComplete)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    importImageJob.Abort();
                    cancellationToken.ThrowIfCancellationRequested();
                }

                try
                {
                    await Task.Delay(configuration.CompletionWait, cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    importImageJob.Abort();
                    throw;
                }
            }

            Log.Debug($"Relativity batch completed in {sw.ElapsedMilliseconds}ms");
            // Passing includeImageFiles makes BatchComplete count images and image bytes and
            // commit the counters staged by the document batch.
            BatchComplete(documents, importImageJob.GetJobCompleteReportList(), includeImageFiles: true);
        }
    }
}
