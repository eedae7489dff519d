/*
 * Exports the documents queued for one export in batches. Execute locks a batch of queue items,
 * reads their document records, and for each document decides whether a native file and a text
 * file must be written. It then extracts, converts, moves or copies those files into the
 * document's export directory and reports the document as processed. A failure on one document is
 * logged as an export error and, when ExportExtractionFailures is on, replaced by a ".err"
 * placeholder; only abortable exceptions fail the whole export. Execute must run first, because it
 * sets _tempDirectory and _fileIdentificationProvider, which the helpers read, while the static
 * Stat counters collect timings for the final log.
 */
using VELMELIA.GenUtils;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Util;
using VELMELIA.GenUtils.Windows;
using VELMELIA.Logging;
using IXVARO.Dps;
using IXVARO.Dps.Decryption;
using IXVARO.Dps.Mail;
using IXVARO.EdaCommon;
using IXVARO.EdaData;
using IXVARO.EdaData.Communication;
using IXVARO.EdaData.Exports;
using IXVARO.EdaData.Queues;
using IXVARO.Eda.Models;
using IXVARO.Eda.Models.CaseModels.Operations;
using IXVARO.Eda.Util;
using IXVARO.FileIdentification;
using QuaroVik.HtmlGeneration;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using static IXVARO.Eda.ExportExtensions;

namespace IXVARO.Eda.Processes.Export
{
    public class ExportProcessor : AgentProcessorBase
    {
        // When exporting the file to an error file, this is the extension that will be added onto the file
        public const string PlaceholderExtension = ".err";
        /// <summary>
        /// Equals int.MaxValue (2^31 − 1 bytes). Only IXVARO exports compare ExportNativeFileSize
        /// with it: a native of 2147483647 bytes passes silently, one of 2147483648 bytes adds a
        /// warning and an error.
        /// </summary>
        private const long TwoGigLimit = 2147483647L;
        /// <summary>
        /// Only DecryptFile uses this, to choose a decryption format for a document's category and
        /// type.
        /// </summary>
        private DecryptionProvider _decryptor = new DecryptionProvider();
        /// <summary>
        /// Assigned only at the start of Execute and read by DecryptFile, so decryption depends on
        /// Execute having run first.
        /// </summary>
        private IFileIdentificationProvider _fileIdentificationProvider;
        /// <summary>
        /// Counts every IOException passed to IsAbortableException over this instance's life.
        /// Nothing resets it, so once MaxExportIoErrors is passed, each later IOException aborts
        /// the export.
        /// </summary>
        private int _ioErrors;

        /// <summary>
        /// Renders communication records to HTML files in GenerateCommunicationHtml.
        /// </summary>
        private readonly HtmlGenerator htmlGenerator = new();
        /// <summary>
        /// Per-agent scratch folder, emptied at the start of Execute. IsPathInTemp compares paths
        /// against it to decide whether a native is moved (consumed) or copied.
        /// </summary>
        private string _tempDirectory;
        /// <summary>
        /// Started only after the export is found and has work, so it stays null on early returns;
        /// the finally block and UpdateProcess read its elapsed time.
        /// </summary>
        private Stopwatch _timer;

        /// <summary>
        /// Number of queue items locked per GetBatch call; SetupExportSetReader also passes it to
        /// the document reader.
        /// </summary>
        public int BatchSize { get; set; }
        public bool ExportWasCancelled { get; private set; }
        /// <summary>
        /// Zero means "take the first pending export for this ProcessType". Execute writes the
        /// chosen id back here, so later code and the finally block use the resolved id.
        /// </summary>
        public int ExportId { get; set; }

        /// <summary>
        /// Cached target folder kept by SetCurrentExportDirectory. CopyNative and CopyText build
        /// destinations from it, so their callers must set it for the current document first.
        /// </summary>
        private string CurrentExportDirectory { get; set; }

        /// <summary>
        /// Runs one agent pass over the export: pick the export, reset progress if needed, then
        /// loop over locked batches until none remain or the export is failed or cancelled. The
        /// pass ends by marking the export complete when the queue is empty. Any exception that
        /// escapes the loop fails the export and is rethrown as EdaProcessAbortException.
        /// </summary>
        public override void Execute()
        {
            // AgentUid is made safe as a file name so each agent works in its own folder under the
            // export temp root.
            _tempDirectory = Path.Combine(Paths.EdaExportTempDir, AgentUid.ToSafeWindowsFileName("_"));
            _fileIdentificationProvider = FileIdentificationFactory.CreateFileIdentificationProvider();
            var hadFatalErrors = false;
            // EdaId of the document being processed, included in the fatal error message; it is
            // set back to 0 after each batch completes.
            var errorOrignialInventoryId = 0;
            var process = EdaCase.ExportQueue;
            List<ExportQueueItem> queueBatch = null;

            try
            {
                // Removes leftovers from an earlier run of this agent before any extraction writes
                // into the folder.
                TryDeleteDirectory(_tempDirectory, true);

                if (ExportId == 0)
                {
                    // The assignment inside the condition stores the pending export id and tests
                    // it in one step; a result of 0 means there is nothing to do.
                    if ((ExportId = process.GetFirstPendingExportId(ProcessType)) == 0)
                    {
                        Log.Info(NoWorkMessage);
                        return;
                    }
                }

                using (var extractor = new FileExtractor(EdaCase, _tempDirectory))
                {
                    var export = EdaCase.ExportModel.GetExport(ExportId);

                    if (export == null)
                    {
                        Log.Error($"Export not found (Id: {ExportId}). The process will now exit.");
                        return;
                    }

                    // The export can exist but have no queue items left for this process type, for
                    // example when other agents have already claimed them.
                    if (!process.AnyAvailable(ExportId, ProcessType))
                    {
                        Log.Info(NoWorkMessage);
                        return;
                    }

                    var exportConfig = export.GetExportConfig();
                    // Set before any extraction so the extractor knows whether to produce DXL
                    // content, which SaveMessageContent and CopyFiles then write and move.
                    extractor.IncludeLotusNotesDxl = exportConfig.IncludeLotusNotesDxl;
                    LogConfig(export);

                    _timer = Stopwatch.StartNew();
                    // Sentinel -1 means no document seen yet. The first document stores its
                    // InventoryPid, and later changes in that value trigger deletion of the
                    // extractor's temp files.
                    var originalInventoryId = -1;
                    var queueCount = process.GetCountForExport(export.ID);

                    var detail = export.GetExportDetail();
                    var exportTotal = detail.Total;
                    var exportMessage = ExportOperations.Export.GetDescription();

                    // When the stored detail belongs to another operation, progress restarts for
                    // the export step: the total becomes the current queue count and Processed
                    // becomes 0. Otherwise the existing total is kept, so a resumed export keeps
                    // counting against the original figure.
                    if (detail.Operation != ExportOperations.Export)
                    {
                        exportTotal = queueCount;
                        var exportDetail = new ExportDetail
                        {
                            Operation = ExportOperations.Export,
                            Total = exportTotal,
                            Processed = 0,
                            Message = exportMessage,
                        };
                        EdaCase.ExportModel.UpdateDetail(export.ID, exportDetail);
                    }

                    EdaCase.ExportModel.LocationSyncIsComplete(export.ID);
                    // The reader is built once and reused for every batch; its EnabledBehaviors
                    // are later passed to DocumentProcessed and its timings go into Stat.
                    var reader = SetupExportSetReader(export);
                    var exportSetUpdater = new ExportSetUpdater(EdaCase);

                    Log.Info($"{exportTotal:N0} documents will be exported");
                    // Locks up to BatchSize queue items for this agent; the loop below runs while
                    // such a batch is non-empty.
                    queueBatch = process.GetBatch(export.ID, BatchSize, AgentUid, ProcessType).ToList();
                    // Reads the document records for the locked items. A queue item may have no
                    // matching record, which the inner loop handles by dequeuing it.
                    var documents = GetDocumentBatch(reader, process, queueBatch);

                    while (queueBatch.Any())
                    {
                        // Export state is re-read on every batch, so a failure or cancellation set
                        // elsewhere stops this agent at the next batch boundary, not in the middle
                        // of a batch.
                        var state = EdaCase.ExportModel.GetExportState(ExportId);

                        // A Failed export releases the current batch and sets hadFatalErrors, so
                        // the finally block also removes the export's remaining unlocked queue
                        // entries.
                        if (state == ExportState.Failed)
                        {
                            Log.Error("Exiting processing - the export state has been set to [Failed]");
                            ExportWasCancelled = true;

                            hadFatalErrors = true;
                            process.DequeueAll(queueBatch);
                            break;
                        }

                        // Cancellation breaks out without dequeuing the current batch and without
                        // setting hadFatalErrors, so the finally block logs a cancel.
                        if (IsCancelled() || EdaCase.ExportModel.IsExportCancelled(ExportId))
                        {
                            ExportWasCancelled = true;
                            break;
                        }

                        if (state != ExportState.Processing)
                        {
                            EdaCase.ExportModel.UpdateState(export.ID, ExportState.Processing, true);
                        }

                        // Collects the ids of documents whose analysis-time extracted file was
                        // found, so their stored ExtractedNativeFilePath is cleared once the batch
                        // ends.
                        IList<int> inventoryIdWithoutExtrcatedFiles = new List<int>();

                        var batchTimer = Stopwatch.StartNew();

                        // Iterates a copy because queueBatch.Remove is called inside the loop.
                        foreach (var queueItem in queueBatch.ToList())
                        {
                            // The attempt is counted before any work on the item, so an item that
                            // keeps crashing the agent still reaches the MaxAgentAttempts limit.
                            queueItem.Attempts = process.IncrementAttempts(queueItem.Id);
                            // Queue items and documents are matched by InventoryId equal to EdaId;
                            // the first match is used.
                            var doc = documents.FirstOrDefault(d => d.EdaId == queueItem.InventoryId);

                            // The reader returned no record for this item, so it is dequeued and
                            // removed from the batch without being processed further.
                            if (doc == null)
                            {
                                process.Dequeue(queueItem.Id);
                                queueBatch.Remove(queueItem); // remove from the queue so it no longer clutters logs
                                continue;
                            }

                            UpdateProcess(fileName: doc.FileName, fileSize: doc.Size, retryCount: queueItem.Attempts);

                            try
                            {
                                Log.Debug("Exporting EdaId: {0}, FullPath: {1}", doc.EdaId, doc.FullPath);

                                // Kept for the outer catch so a fatal error can name the document
                                // it happened on.
                                errorOrignialInventoryId = doc.EdaId;

                                if (originalInventoryId == -1)
                                {
                                    originalInventoryId = doc.InventoryPid;
                                }

                                // Uses a strict greater-than: with MaxAgentAttempts of 3, attempts
                                // 1 to 3 proceed and attempt 4 throws. The catch below then hands
                                // the document to TooManyAttempts, with the reader's ErrorMessage
                                // appended to the text.
                                if (queueItem.Attempts > EdaCase.Properties.MaxAgentAttempts)
                                {
                                    var message = $"Item exceeded max attempts of {EdaCase.Properties.MaxAgentAttempts} by Agent: [{AgentUid}]. This item will be removed from the processing queue.";
                                    if (!string.IsNullOrWhiteSpace(doc.ErrorMessage))
                                    {
                                        message += Environment.NewLine + doc.ErrorMessage;
                                    }

                                    throw new MaxAttemptsException(message);
                                }

                                // Both decisions come from the export config and the document's
                                // flags; they can be lowered below by UpdateErrors or changed
                                // after a conversion.
                                var exportNative = IsNativeExportRequired(export, doc);
                                var exportText = IsTextExportRequired(export, doc);

                                // Mark the native or text as exported if we're not going to do anything with it
                                doc.NativeFileExported = !exportNative && doc.NativeFileExists;
                                // If an existing native or text is skipped because it doesn't need
                                // re-exporting, it is still marked as exported, so the document's
                                // stored state reflects the file already on disk.
                                doc.TextFileExported = !exportText && doc.TextFileExists;

                                if (exportNative)
                                {
                                    // When the source is missing, IsSourceExists logs a
                                    // FileNotFound error and, if configured, turns the document
                                    // into a ".err" placeholder.
                                    var sourceExists = IsSourceExists(export, extractor, doc);

                                    if (!sourceExists)
                                    {
                                        // skip the file if it's missing, but we still want to write a record for it
                                        Stat.Errors++;
                                        // The native step goes ahead only when
                                        // ExportExtractionFailures is on, which means the
                                        // placeholder made by LogNativeFailure gets written to the
                                        // export folder.
                                        exportNative = exportConfig.ExportExtractionFailures;
                                    }
                                    else
                                    {
                                        // A file left at ExtractedNativeFilePath by the analysis
                                        // step can be reused instead of extracting again.
                                        var documentAlreadyExtracted = IsDocumentAlreadyExtracted(doc);

                                        if (documentAlreadyExtracted)
                                        {
                                            // For documents that don't need conversion, the reused
                                            // file is moved into place. A successful move sets
                                            // exportNative to false because the file is already at
                                            // its destination. A failed move yields the result of
                                            // UpdateErrors, which counts the error and returns
                                            // ExportExtractionFailures.
                                            if (IsConversionRequired(doc))
                                            {
                                                // These document types don't require the skeleton of the email
                                                doc.Extracted = true;
                                            }
                                            else
                                            {
                                                // move it from the temp for extacted during analysis to the export directory
                                                exportNative = !MoveExtractedDocument(export, extractor, doc) && UpdateErrors(exportConfig, doc, ref exportText);
                                            }
                                            
                                            // The id is recorded whenever an analysis-time file
                                            // was found, whether it was moved, kept for conversion
                                            // or later deleted.
                                            inventoryIdWithoutExtrcatedFiles.Add(queueItem.InventoryId);
                                        }

                                        // Only documents that are not yet extracted, have Level
                                        // above 0 and are not communication records go through
                                        // ExtractDocument.
                                        if (!doc.Extracted && IsExtractionRequired(doc))
                                        {
                                            var extracted = ExtractDocument(export, extractor, doc);

                                            if (!extracted)
                                            {
                                                // On failure, UpdateErrors counts the error, may
                                                // clear WriteToTarget and the text export, and
                                                // decides whether a placeholder native is still
                                                // exported.
                                                exportNative = UpdateErrors(exportConfig, doc, ref exportText);
                                            }
                                        }

                                        // IsConversionRequired returns false once doc.Converted is
                                        // set, so a message already converted inside
                                        // ExtractDocument isn't converted twice.
                                        if (IsConversionRequired(doc))
                                        {
                                            var converted = ConvertMessage(export, extractor, doc);

                                            if (!converted)
                                            {
                                                exportNative = UpdateErrors(exportConfig, doc, ref exportText);
                                            }
                                            else
                                            {
                                                // Re-evaluated because SetMessageContentFormat may
                                                // have changed the target extension and
                                                // NativeFileExists during the conversion.
                                                exportNative = IsNativeExportRequired(export, doc);

                                                if (documentAlreadyExtracted)
                                                {
                                                    if (doc.MessageFormat != MessageFormats.Native)
                                                    {
                                                        // We already extracted this document as part of the Analysis process, 
                                                        // but we don't need want it in the export, so delete it
                                                        TryDeleteFile(doc.ExtractedNativeFilePath);

                                                    }
                                                    else
                                                    {
                                                        // we're extracting the native and converting to native message format, 
                                                        // don't re-extract or apply a different file name (so we keep the same location as a manual import with the same source)
                                                        exportNative = !MoveExtractedDocument(export, extractor, doc) && UpdateErrors(exportConfig, doc, ref exportText);
                                                    }

                                                }
                                            }

                                        }
                                    }
                                }

                                // Runs after all the native decisions, so placeholders, moved
                                // files and converted files all end up in CopyFiles with the final
                                // flags.
                                if (exportNative || exportText)
                                {
                                    var copied = CopyFiles(export, doc, exportNative, exportText);
                                    if (!copied)
                                    {
                                        Stat.Errors++;
                                        // A failed copy clears WriteToTarget but still lets the
                                        // document reach DocumentProcessed below.
                                        doc.WriteToTarget = false;
                                    }
                                }

                                //manage e-printing of > 2GB files for 'IXVARO Export' here instead of copy method
                                if (export.Type == ExportType.IxvaroExport)
                                {
                                    // Only IXVARO exports get this warning, and it adds to the error
                                    // count even though the file was still exported.
                                    if (doc.ExportNativeFileSize > TwoGigLimit)
                                    {
                                        var message = "File is larger than 2 GB, and may encounter issues in IXVARO when e-printing, converting to TIFF, or selecting the native.  " + doc.NativeFilePath;
                                        // Logged as a GeneralWarning against the document; the
                                        // native is still written.
                                        LogExportError(export.ID, doc.EdaId, ExportErrorCategory.GeneralWarning, message);
                                        Stat.Errors++;
                                    }
                                }

                                // Counted for every document that reaches this point without an
                                // exception, including ones whose copy failed or that had nothing
                                // to copy.
                                Stat.Exported++;
                                Stat.SizeExported += doc.ExportNativeFileSize;
                            }
                            catch (MaxAttemptsException e)
                            {
                                Stat.Errors++;
                                // Max-attempt failures are routed to TooManyAttempts, which may
                                // still write a placeholder native for the document.
                                TooManyAttempts(export, doc, extractor, e);
                            }
                            catch (Exception e)
                            {
                                Stat.Errors++;
                                // Any other per-document error is recorded and the loop moves on
                                // to the next item, unless IsAbortableException says the whole
                                // export must stop.
                                LogExportError(export.ID, doc.EdaId, ExportErrorCategory.MaxAttemptsExceeded, $"Export failed for \"{doc.FullPath}\". Reason: {e.Message}", e.ToString());

                                if (IsAbortableException(e))
                                {
                                    // A rethrow here leaves the batch loop and lands in the outer
                                    // catch, which fails the export.
                                    throw;
                                }
                            }

                            // Runs for every document that had a record, whether it succeeded,
                            // failed or hit the attempt limit, passing the queue item id and the
                            // reader's enabled behaviors.
                            exportSetUpdater.DocumentProcessed(export, doc, queueItem.Id, reader.EnabledBehaviors);

                            // Temp files are deleted only when the InventoryPid changes, so they
                            // are kept while consecutive documents share one InventoryPid.
                            if (doc.InventoryPid != originalInventoryId)
                            {
                                originalInventoryId = doc.InventoryPid;
                                if (extractor.TempFiles.Count > 0)
                                {
                                    extractor.DeleteTempFiles();
                                }
                            }
                        }

                        if (inventoryIdWithoutExtrcatedFiles.Any())
                        {
                            Log.Debug($"Clearing [ExtractedNativeFilePath] for items with Ids: {string.Join(", ", inventoryIdWithoutExtrcatedFiles)}.");
                            // Done once per batch in a single call, not per document.
                            EdaCase.ExportModel.ClearExtractedNativeFilePaths(inventoryIdWithoutExtrcatedFiles);
                        }

                        errorOrignialInventoryId = 0;

                        // Processed is derived from the queue, not counted locally, so work by
                        // other agents is included. For example, a total of 1,000 with 250 items
                        // still queued gives 750.
                        var exportUpdate = new ExportDetail
                        {
                            Operation = ExportOperations.Export,
                            Total = exportTotal,
                            Processed = exportTotal - process.GetCountForExport(export.ID),
                            Message = exportMessage,
                        };
                        EdaCase.ExportModel.UpdateDetail(export.ID, exportUpdate);

                        Log.Info($"Batch complete: {documents.Count():N0} documents in {batchTimer.Elapsed.ToString()}");

                        // The next batch is fetched at the end of the loop body so the while
                        // condition sees it; an empty result ends the loop.
                        queueBatch = process.GetBatch(export.ID, BatchSize, AgentUid, ProcessType).ToList();
                        documents = GetDocumentBatch(reader, process, queueBatch);
                        Stat.Fetches++;
                    }

                    if (extractor.TempFiles.Count > 0)
                    {
                        extractor.DeleteTempFiles();
                    }

                    var count = process.GetCountForExport(export.ID);

                    // Whichever agent finds no queue items left marks the export Complete.
                    if (count == 0)
                    {
                        EdaCase.ExportModel.UpdateState(export.ID, ExportState.Complete, true);

                        if (!EdaCase.ExportModel.IsExportCancelledOrFailed(export.ID))
                        {
                            // A DatOptWriter job is queued only for Concordance or Opticon exports
                            // that were neither cancelled nor failed.
                            if (export.Type == ExportType.Concordance || export.Type == ExportType.Opticon)
                            {
                                EdaCase.JobsModel.AddJob(Activities.DatOptWriter, export.ID);
                            }
                        }
                    }

                    Stat.FetchTime = reader.TotalFetchTime;
                    Stat.ReaderInitializationTime = reader.InitializationTime;
                }
            }
            catch (Exception e)
            {
                // Marks the pass as fatal so the finally block removes the remaining unlocked
                // entries and logs "failed" or "aborted".
                hadFatalErrors = true;

                Log.Error($"Agent encountered a fatal error @id: {errorOrignialInventoryId} Detail: {e.ToLogMessage()}");
                // Releases the locked batch before the export is marked failed, so those items
                // don't stay locked to this agent.
                process.DequeueAll(queueBatch);

                EdaCase.ExportModel.ExportFailed(ExportId, e);

                throw new EdaProcessAbortException($"Export encountered a fatal error @id: {errorOrignialInventoryId}.", e);
            }
            finally
            {
                // _timer is null when Execute returned before any work started, so elapsed time
                // falls back to zero.
                Stat.Elapsed = _timer?.Elapsed ?? TimeSpan.Zero;
                LogStats();

                // The message depends on whether the run was fatal and whether it was also
                // cancelled; only a fatal run clears the remaining queue entries here.
                if (hadFatalErrors)
                {
                    Log.Info("Removing any remaining unlocked entries from queue");
                    process.DequeueAll(ExportId);
                    Log.Info((IsCancelled() || ExportWasCancelled) ? "Agent processing aborted" : "Agent processing failed");
                }
                else if (IsCancelled() || ExportWasCancelled)
                {
                    Log.Info("Agent processing canceled");
                }
                else
                {
                    Log.Info("Agent processing completed");
                }
            }
        }

        /// <summary>
        /// Adds throughput to the progress report once any bytes are exported, as bytes divided by
        /// seconds since _timer started. For example, 500 MB after 100 seconds reports 5 MB per
        /// second. It then defers to the base class.
        /// </summary>
        public override void UpdateProcess(bool ignoreInterval = false, bool checkMaxAgents = false, string fileName = null,
            long? fileSize = null, int? retryCount = null)
        {
            if (Stat.SizeExported > 0)
            {
                AgentProgress.InputSize = Stat.SizeExported;
                AgentProgress.Throughput = AgentProgress.InputSize / _timer.Elapsed.TotalSeconds;
            }

            base.UpdateProcess(ignoreInterval, checkMaxAgents, fileName, fileSize, retryCount);
        }

        /// <summary>
        /// Lists the fields in their configured order, adding the alias in parentheses only when it
        /// differs from the name ignoring case, e.g. "Custodian (Owner), DateSent".
        /// </summary>
        private static string GetExportFieldsForLog(EdaData.Exports.Export export)
        {
            var fields = new List<string>();

            foreach (var field in export.GetExportConfig().ExportFields.OrderBy(f => f.Order))
            {
                if (string.Compare(field.Name, field.Alias, true) != 0)
                {
                    fields.Add(field.Name + " (" + field.Alias + ")");
                }
                else
                {
                    fields.Add(field.Name);
                }
            }

            return string.Join(", ", fields);
        }

        /// <summary>
        /// A document already converted never needs conversion again. Lotus Notes items from a
        /// Notes store and every communication record always do. Other documents need it only when
        /// they are Outlook or MIME mail items whose target MessageFormat is not Native; for
        /// example, an Outlook item set to Html returns true and one set to Native returns false.
        /// </summary>
        private static bool IsConversionRequired(ExportDocument document)
        {
            if (document.Converted)
            {
                return false;
            }

            // We don't need an extracted native file for Notes documents, gets exprorted from temp in SaveMessageContent
            if (document.FileCat == FileCategory.LotusNotesItem && document.ParentCat == FileCategory.LotusNotesStore)
            {
                return true;
            }

            // Communication records are always rendered to HTML by ConvertMessage rather than
            // extracted.
            if(document.IsCommunication)
            {
                return true;
            }

            return document.MessageFormat != MessageFormats.Native &&
                   (document.FileCat == FileCategory.OutlookItem ||
                    document.FileCat == FileCategory.MailFileMime ||
                    document.FileCat == FileCategory.StoreBasedMime);
        }

        /// <summary>
        /// Only checks that the file exists; a null or empty ExtractedNativeFilePath gives false
        /// from File.Exists.
        /// </summary>
        private static bool IsDocumentAlreadyExtracted(ExportDocument document)
        {
            return File.Exists(document.ExtractedNativeFilePath);
        }

        /// <summary>
        /// Documents at Level 0 and communication records are never extracted; their NativeFilePath
        /// is used as it is.
        /// </summary>
        private static bool IsExtractionRequired(ExportDocument document)
        {
            return document.Level > 0 && !document.IsCommunication;
        }

        /// <summary>
        /// True for a Notes item inside a Notes store, an Outlook item inside an Outlook store, or
        /// a MIME item inside a parent category that IsMimeMailStore accepts.
        /// </summary>
        private static bool IsMailStoreMessage(ExportDocument doc)
        {
            return doc.FileCat == FileCategory.LotusNotesItem && doc.ParentCat == FileCategory.LotusNotesStore ||
                   doc.FileCat == FileCategory.OutlookItem && doc.ParentCat == FileCategory.OutlookStore ||
                   doc.FileCat == FileCategory.StoreBasedMime && doc.ParentCat.IsMimeMailStore();
        }

        /// <summary>
        /// ReExportDupData wins over everything, then IncludeNativeFiles, then a native is needed
        /// when none exists yet or overwriting is forced per document or by config. For example, an
        /// existing native with no force and overwrite off returns false.
        /// </summary>
        private static bool IsNativeExportRequired(EdaData.Exports.Export export, ExportDocument document)
        {
            var exportConfig = export.GetExportConfig();

            if (document.ReExportDupData)
            {
                return false;
            }

            if (!exportConfig.IncludeNativeFiles)
            {
                return false;
            }

            return !document.NativeFileExists
                || document.ForceOverwrite
                || exportConfig.OverwriteExportedFiles;
        }

        /// <summary>
        /// Same rule as the native check, without the ReExportDupData test.
        /// </summary>
        private static bool IsTextExportRequired(EdaData.Exports.Export export, ExportDocument document)
        {
            var exportConfig = export.GetExportConfig();

            return exportConfig.IncludeTextFiles
                   && (!document.TextFileExists
                       || document.ForceOverwrite
                       || exportConfig.OverwriteExportedFiles);
        }

        /// <summary>
        /// Clears the read-only flag first, because exported files are set read-only and a
        /// re-export has to replace them; any failure is swallowed and reported only as false.
        /// </summary>
        private static bool TryDeleteFile(string filePath)
        {
            try
            {
                filePath.RemoveReadOnlyAttribute();
                File.Delete(filePath);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Counts one error and applies ExportExtractionFailures: WriteToTarget and exportText can
        /// only be lowered, never raised, and the return value tells the caller whether a
        /// placeholder native should still be exported.
        /// </summary>
        private static bool UpdateErrors(ExportConfig exportConfig, ExportDocument document, ref bool exportText)
        {
            Stat.Errors++;

            if (document.WriteToTarget)
            {
                document.WriteToTarget = exportConfig.ExportExtractionFailures;
            }

            if (exportText)
            {
                exportText = exportConfig.ExportExtractionFailures;
            }

            return exportConfig.ExportExtractionFailures;
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, this is false for emails with a non-native
        /// MessageFormat and for decrypted documents. Those are extracted to temp and moved or
        /// converted later; all others go straight to the export folder.
        /// </summary>
        private bool CanBeExtractedToExportLocation(ExportDocument document)
        {
            return !(document.IsEmail &&
                     document.MessageFormat != MessageFormats.Native ||
                     document.Decrypted);
        }

        /// <summary>
        /// Returns true when the document was rendered or converted. Non-abortable failures are
        /// logged, may create a placeholder, and return false so the caller can apply UpdateErrors.
        /// </summary>
        private bool ConvertMessage(EdaData.Exports.Export export, FileExtractor extractor, ExportDocument document)
        {
            try
            {
                var timer = Stopwatch.StartNew();

                if (document.IsCommunication)
                {
                    GenerateCommunicationHtml(export, extractor, document);
                }
                else
                {
                    // The analysis-time ExtractedNativeFilePath is passed along with the source
                    // details when reading the message content.
                    var messageContent = extractor.ExtractMessageContent(document.NativeFilePath, document.FileCat,
                            document.FileUri, document.CompositeName, document.MailStoreId, document.ExtractedNativeFilePath);

                    // May change the target extension and MessageFormat before the
                    // native/converted decision below.
                    SetMessageContentFormat(document, messageContent);

                    if (IsNativeExportRequired(export, document))
                    {
                        // A message kept in Native format only needs extraction of the raw item;
                        // other formats are written from the parsed content and marked Converted.
                        if (document.MessageFormat == MessageFormats.Native)
                        {
                            if (IsExtractionRequired(document) && !document.Extracted)
                            {
                                ExtractNative(export, extractor, document);
                            }
                        }
                        else
                        {
                            SaveMessageContent(export, extractor, document, messageContent, export.Type == ExportType.IxvaroExport);
                            document.Converted = true;
                        }
                    }
                }

                // Measured across the whole conversion, including the HTML rendering for
                // communication records.
                Stat.ConversionTime += timer.Elapsed;
                Stat.Converted++;

                return true;
            }
            catch (Exception e)
            {
                if (IsAbortableException(e))
                {
                    throw;
                }

                LogNativeFailure(export, extractor, document, e, ExportErrorCategory.Conversion);
                return false;
            }
        }

        /// <summary>
        /// Writes one HTML file per communication record straight into the export folder and points
        /// the document at it. It throws ConversionException for a record with no CommunicationType
        /// or when the output file is missing or empty.
        /// </summary>
        private void GenerateCommunicationHtml(EdaData.Exports.Export export, FileExtractor extractor, ExportDocument document)
        {
            if (document.CommunicationType is CommunicationType.None)
            {
                throw new ConversionException($"Invalid communication record type for Eda Id: {document.EdaId}, Entry Id: {document.EntryId}, Full Path: {document.FullPath}");
            }

            Log.Debug("Generating HTML for communication record Eda Id: {0}, Entry Id: {1}, Full Path: {2}", document.EdaId, document.EntryId, document.FullPath);

            var targetFileRootDirectory = Path.Combine(document.ExportRootDirectory, document.ExportSubDirectory);
            SetCurrentExportDirectory(targetFileRootDirectory);
            var outputFile = Path.Combine(CurrentExportDirectory, document.ExportNativeFileTitle);
            // Removes any earlier output so the existence and size check below can't pass on a
            // stale file.
            TryDeleteFile(outputFile);

            // Gather the data to generate the HTML from the document and any attachments, passed to the generator as Json
            var dateTimeString = document.Sent is not null ? document.Sent.Value.UtcToTimeZone(EdaCase.Properties.TimeZoneId).ToString("G") : string.Empty;
            // Sent is converted from UTC to the case time zone and formatted with "G", or left
            // empty when absent. Contact names are preferred over the raw From and To values when
            // present.
            var data = new MessageData()
            {
                CommunicationType = document.CommunicationType.ToString().ToUpper(),
                SentDate = dateTimeString,
                Status = document.CommunicationStatus,
                From = !string.IsNullOrEmpty(document.ContactFrom) ? document.ContactFrom : document.From,
                To = !string.IsNullOrEmpty(document.ContactTo) ? document.ContactTo : document.To,
                MessageBody = document.Text,
            };

            if (document.HasAttachments)
            {
                // Attachments are passed to the generator by file name and native path only.
                var attachments = EdaCase.CommunicationItemModel.GetCommunicationAttachments(document.EdaId);
                data.Attachments = new List<QuaroVik.HtmlGeneration.Attachment>();
                foreach (var attachment in attachments)
                {
                    data.Attachments.Add(new QuaroVik.HtmlGeneration.Attachment()
                    {
                        AttachmentFileName = attachment.FileName,
                        NativeFilePath = attachment.NativeFilePath
                    });
                }
            }

            // The generator takes the message data as a JSON string and writes the HTML to
            // outputFile.
            var dataJson = System.Text.Json.JsonSerializer.Serialize(data);
            htmlGenerator.GenerateHtmlFromMessageData(dataJson, outputFile);

            var fileInfo = new FileInfo(outputFile);
            if (!fileInfo.Exists || fileInfo.Length == 0)
            {
                throw new ConversionException($"Failed to generate HTML file for communication record Eda Id: {document.EdaId}, Entry Id: {document.EntryId}, Full Path: {document.FullPath}");
            }

            // NativeFilePath now equals the export destination, so when the native is copied
            // afterwards CopyNative takes the "extracted directly" branch and only records size
            // and sets read-only.
            document.Converted = true;
            document.NativeFileExported = true;
            document.NativeFilePath = outputFile;
            document.ExportNativeFileSize = fileInfo.Length;
        }

        /// <summary>
        /// Sets the document's export folder, then writes the native and/or text. A
        /// FileNotFoundException is logged as FileNotFound; other non-abortable errors are logged
        /// as Copy errors; both return false.
        /// </summary>
        private bool CopyFiles(EdaData.Exports.Export export, ExportDocument document, bool copyNative, bool copyText)
        {
            try
            {
                var targetFileRootDirectory = Path.Combine(document.ExportRootDirectory, document.ExportSubDirectory);
                SetCurrentExportDirectory(targetFileRootDirectory);

                if (copyNative)
                {
                    var timer = Stopwatch.StartNew();
                    CopyNative(export, document);

                    // A DXL sidecar written beside the native (see SaveMessageContent) is moved
                    // next to the exported native with ".dxl" appended to its title.
                    if (export.GetExportConfig().IncludeLotusNotesDxl)
                    {
                        var dxlExistingLocation = document.NativeFilePath + ".dxl";

                        if (File.Exists(dxlExistingLocation))
                        {
                            var dxlExportLocation = Path.Combine(CurrentExportDirectory, document.ExportNativeFileTitle + ".dxl");

                            if (File.Exists(dxlExportLocation))
                            {
                                TryDeleteFile(dxlExportLocation);
                            }

                            File.Move(dxlExistingLocation, dxlExportLocation);
                        }

                        // Incremented whenever DXL is enabled, whether or not a sidecar file
                        // existed.
                        Stat.Copied++;
                    }

                    Stat.CopyTime += timer.Elapsed;
                    Stat.Copied++;
                }

                if (copyText)
                {
                    var timer = Stopwatch.StartNew();

                    CopyText(document);

                    Stat.CopyTime += timer.Elapsed;
                    Stat.Copied++;
                }

                return true;
            }
            catch (FileNotFoundException e)
            {
                LogExportError(export.ID, document.EdaId, ExportErrorCategory.FileNotFound, $"{e.Message} ({e.FileName})", e.ToString());
                return false;
            }
            catch (Exception e)
            {
                if (IsAbortableException(e))
                {
                    throw;
                }

                LogExportError(export.ID, document.EdaId, ExportErrorCategory.Copy,
                    $"{e.Message}. File Name: {document.FileName}", e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Places the native at the destination by one of four routes: a placeholder is moved, a
        /// temp file is moved together with its folder, a file elsewhere is copied, or a file
        /// already at the destination is left in place. It then records the size and sets the file
        /// read-only.
        /// </summary>
        private void CopyNative(EdaData.Exports.Export export, ExportDocument document)
        {
            // Running total of the folder files moved with the native, added to
            // ExportNativeFileSize at the end.
            long extacdteded = 0;
            var destination = Path.Combine(CurrentExportDirectory, $"{document.ExportNativeFileTitle}");

            if (document.IsPlaceholder)
            {
                if (File.Exists(destination))
                {
                    TryDeleteFile(destination);
                }

                Log.Debug("CopyNative: Moving file for EdaId {0} from {1} to {2}", document.EdaId, document.NativeFilePath, destination);
                // Placeholders live in the extractor's temp folder and are consumed by the move.
                File.Move(document.NativeFilePath, destination);
            }
            else
            {
                // Removes a ".err" placeholder left by an earlier failed attempt, now that a real
                // native is being written under the same title.
                if (export.GetExportConfig().ExportExtractionFailures)
                {
                    var errFilePath = destination + PlaceholderExtension;

                    if (File.Exists(errFilePath))
                    {
                        TryDeleteFile(errFilePath);
                    }
                }

                if (document.Decrypted)
                {
                    // The decrypted copy goes under _tempDirectory, so IsPathInTemp sends it down
                    // the move branch below. If decryption fails or writes nothing, the original
                    // path is kept.
                    var outputFile = $"{Path.Combine(_tempDirectory, document.EdaId.ToString())}-decrypted";

                    if (DecryptFile(document, outputFile))
                    {
                        if (File.Exists(outputFile))
                        {
                            document.NativeFilePath = outputFile;
                        }
                    }
                }

                // Files under this agent's temp folder are moved rather than copied; a missing one
                // becomes an ExtractionException.
                if (IsPathInTemp(document.NativeFilePath))
                {
                    if (!File.Exists(document.NativeFilePath))
                    {
                        throw new ExtractionException($"Extracted file not found at [{document.NativeFilePath}]. This file was likely a virus removed by your virus scanner and will not be exported.");
                    }

                    if (File.Exists(destination))
                    {
                        TryDeleteFile(destination);
                    }

                    Log.Debug("CopyNative: Moving file for EdaId {0} from {1} to {2}", document.EdaId, document.NativeFilePath, destination);
                    document.NativeFilePath.Move(destination);

                    // Non-native message formats can have a companion folder beside the temp file,
                    // named from the file name via StripExtension. It is recreated under the
                    // destination's folder with the same last folder name, its files are moved and
                    // set read-only, and the source folder is then deleted.
                    if (document.MessageFormat != MessageFormats.Native)
                    {
                        // The string extension Move doesn't change document.NativeFilePath, so
                        // this still resolves against the temp location.
                        var sourceMetaDataFolder = Path.Combine(
                            Path.GetDirectoryName(document.NativeFilePath),
                            Path.GetFileName(document.NativeFilePath).StripExtension());

                        if (Directory.Exists(sourceMetaDataFolder))
                        {
                            var destinationMetaDataFolder = Path.Combine(Path.GetDirectoryName(destination), sourceMetaDataFolder.LastDirectoryName());

                            if (!Directory.Exists(destinationMetaDataFolder))
                            {
                                Directory.CreateDirectory(destinationMetaDataFolder);
                            }

                            var metaDataFolder = new DirectoryInfo(sourceMetaDataFolder);

                            // Missing folders will be logged while extracting files
                            foreach (var file in metaDataFolder.GetFiles())
                            {
                                var newLocation = Path.Combine(destinationMetaDataFolder, file.Name);
                                if (File.Exists(newLocation))
                                {
                                    TryDeleteFile(newLocation);
                                }

                                file.MoveTo(newLocation);
                                extacdteded = extacdteded + file.Length;
                                // set read only
                                File.SetAttributes(newLocation, FileAttributes.ReadOnly);
                            }

                            // clean up empty meta data folder
                            Directory.Delete(sourceMetaDataFolder, true);
                        }
                    }
                }
                else if (string.Compare(document.NativeFilePath, destination, true) != 0)
                {
                    if (!document.NativeFilePath.Exists())
                    {
                        // Raised as FileNotFoundException so CopyFiles logs it under the
                        // FileNotFound category.
                        throw new FileNotFoundException("Native file not found", document.NativeFilePath);
                    }

                    if (File.Exists(destination))
                    {
                        TryDeleteFile(destination);
                    }

                    Log.Debug("CopyNative: Copying file for EdaId {0} from {1} to {2}", document.EdaId, document.NativeFilePath, destination);
                    document.NativeFilePath.Copy(destination, true);

                    // additional conversion meta data should already be in export directory
                }
                else
                {
                    // Source and destination are the same, as after ExtractNative into the export
                    // location or GenerateCommunicationHtml, so nothing is moved.
                    Log.Debug("CopyNative: File for EdaId {0} extracted directly into {1}", document.EdaId, destination);
                }
            }

            document.NativeFileExported = true;
            // For example, a 10 KB native plus three 2 KB companion files gives 16 KB.
            document.ExportNativeFileSize = new FileInfo(destination).Length + extacdteded;
            // set read only
            File.SetAttributes(destination, FileAttributes.ReadOnly);
        }

        /// <summary>
        /// Writes the text file for the document and sets TextFileExported. An empty title or empty
        /// inline text results in no file.
        /// </summary>
        private void CopyText(ExportDocument document)
        {
            if (string.IsNullOrWhiteSpace(document.ExportTextFileTitle))
            {
                document.TextFileExported = false;
                return;
            }

            var destination = Path.Combine(CurrentExportDirectory, $"{document.ExportTextFileTitle}");

            // The old file is deleted before the source is checked, so a document whose text is
            // now empty loses its earlier text file.
            if (File.Exists(destination))
            {
                TryDeleteFile(destination);
            }

            if (document.TextIsFile)
            {
                // Text with ContentHeaders is stored under _tempDirectory and moved; otherwise the
                // text path is relative to the case home directory and copied, overwriting.
                if (!string.IsNullOrEmpty(document.ContentHeaders))
                {
                    var filePath = Path.Combine(_tempDirectory, document.Text);
                    Log.Debug("CopyText: Moving file for EdaId {0} from {1} to {2}", document.EdaId, filePath, destination);
                    File.Move(filePath, destination);
                }
                else
                {
                    var filePath = Path.Combine(EdaCase.HomeDir, document.Text);
                    Log.Debug("CopyText: Copying file for EdaId {0} from {1} to {2}", document.EdaId, filePath, destination);
                    File.Copy(filePath, destination, true);
                }

                document.TextFileExported = true;
            }
            else if (!string.IsNullOrWhiteSpace(document.Text))
            {
                Log.Debug("CopyText: Writing document text for EdaId {0} into {1}", document.EdaId, destination);
                // Inline text is written as UTF-8.
                File.WriteAllText(destination, document.Text, Encoding.UTF8);
                document.TextFileExported = true;
            }
            else
            {
                document.TextFileExported = false;
            }

            if (document.TextFileExported)
            {
                // set read only
                File.SetAttributes(destination, FileAttributes.ReadOnly);
            }
        }

        /// <summary>
        /// Only when ExportExtractionFailures is on: writes an explanatory file with a GUID name
        /// into the extractor's temp folder and redirects the document to it. It appends ".err" to
        /// the target title and sets IsPlaceholder so CopyNative moves it; "ABC0001.pdf" becomes
        /// "ABC0001.pdf.err".
        /// </summary>
        private void CreateErrorPlaceholder(EdaData.Exports.Export export, FileExtractor extractor, ExportDocument document, Exception ex)
        {
            if (export.GetExportConfig().ExportExtractionFailures)
            {
                var fileName = Path.Combine(extractor.TempDirectory, Guid.NewGuid().ToString());

                CreateErrorPlaceHolderFile(fileName, document, ex);

                document.NativeFilePath = fileName;
                document.ExportNativeFileTitle += PlaceholderExtension;
                document.IsPlaceholder = true;
            }
        }

        /// <summary>
        /// With a null exception the placeholder is written empty; otherwise it lists the document
        /// identifiers, including the source path, and the full exception text.
        /// </summary>
        private void CreateErrorPlaceHolderFile(string fileName, ExportDocument document, Exception ex)
        {
            var contents = new StringBuilder();

            if (ex != null)
            {
                contents.AppendLine("-----------------------------------------------");
                contents.AppendLine("Native extraction failed for this document");
                contents.AppendLine("-----------------------------------------------");
                contents.AppendLine(string.Format("Eda Id: {0}", document.EdaId));
                contents.AppendLine(string.Format("Filename: {0}", document.FileName));
                contents.AppendLine(string.Format("SourceFile: {0}", document.NativeFilePath));
                contents.AppendLine(string.Format("CompUri: {0}", document.FileUri));
                contents.AppendLine("Details:");
                contents.AppendLine(ex.ToString());
            }

            File.WriteAllText(fileName, contents.ToString());
        }

        /// <summary>
        /// Returns false when no decryption format matches the document's category, type and
        /// identified Office category; otherwise returns whatever TryDecryptToFile reports.
        /// </summary>
        private bool DecryptFile(ExportDocument document, string outputFile)
        {
            var office = _fileIdentificationProvider.IdentifyFileType(document.FileType).OfficeCategory;
            var decryptionFormat = _decryptor.GetDecryptionFormat(document.FileCat, document.FileType, office);

            if (decryptionFormat == null)
            {
                return false;
            }

            return decryptionFormat.TryDecryptToFile(document.NativeFilePath, document.Password, outputFile);
        }

        /// <summary>
        /// Mail-store messages that need conversion are converted instead of extracted, and that
        /// result is returned without setting Extracted. Other documents are extracted and marked
        /// Extracted. Non-abortable failures are logged, may create a placeholder, and return
        /// false.
        /// </summary>
        private bool ExtractDocument(EdaData.Exports.Export export, FileExtractor extractor, ExportDocument document)
        {
            try
            {
                if (IsMailStoreMessage(document) && IsConversionRequired(document))
                {
                    return ConvertMessage(export, extractor, document);
                }

                ExtractNative(export, extractor, document);

                document.Extracted = true;

                return true;
            }
            catch (Exception e)
            {
                // HandlePPtDecryptionIssue may supply a replacement exception, used for the abort
                // check and the log; null means the original is used. The bare throw rethrows the
                // originally caught exception.
                var exception = IXVARO.Eda.Util.Dps.HandlePPtDecryptionIssue(EdaCase, document.EdaId, e);
                if (exception == null)
                {
                    exception = e;
                }

                if (IsAbortableException(exception))
                {
                    throw;
                }

                LogNativeFailure(export, extractor, document, exception, ExportErrorCategory.Conversion);
            }

            return false;
        }

        /// <summary>
        /// Extracts the document from its source into the export folder when allowed, otherwise
        /// into the extractor's temp output, and updates NativeFilePath to the result.
        /// </summary>
        private void ExtractNative(EdaData.Exports.Export export, FileExtractor extractor, ExportDocument document)
        {
            var timer = Stopwatch.StartNew();
            // A document that is its own container is passed with container id 0.
            var containerId = document.ContainerId == document.EdaId ? 0 : document.ContainerId;

            if (CanBeExtractedToExportLocation(document))
            {
                var targetFileRootDirectory = Path.Combine(document.ExportRootDirectory, document.ExportSubDirectory);

                SetCurrentExportDirectory(targetFileRootDirectory);

                var outputFile = Path.Combine(CurrentExportDirectory, $"{document.ExportNativeFileTitle}");
                TryDeleteFile(outputFile);
                document.NativeFilePath = extractor.ExtractFile(document.NativeFilePath, document.FileUri, document.CompositeName, containerId, outputFile);
            }
            else
            {
                // Temp output is named from the EdaId, e.g. EdaId 42 gives "42-extracted".
                extractor.OutputFileTitle = document.EdaId + "-extracted";
                document.NativeFilePath = extractor.ExtractFile(document.NativeFilePath, document.FileUri, document.CompositeName, containerId);
            }

            if (string.IsNullOrEmpty(document.NativeFilePath))
            {
                // | This should never happen if the CA content & file extraction are working correctly, just FYI as an extra safety check.
                throw new ExtractionException("No output location was specified for the file.");
            }

            if (!File.Exists(document.NativeFilePath))
            {
                // A zero-size document with no output gets an empty file so it still exports; a
                // missing output for a document with any size throws.
                if (document.Size == 0)
                {
                    File.Create(document.NativeFilePath).Dispose();
                }
                else
                {
                    throw new ExtractionException($"Unable to find extracted native file at [{document.NativeFilePath}]");
                }
            }

            Stat.ExtractionTime += timer.Elapsed;
            Stat.Extracted++;
        }

        /// <summary>
        /// Fetches records for the batch, retrying on out-of-memory failures. Each retry calls
        /// UnlockHalfOfBatch and a full GC, then reads queueBatch again. Non-memory errors, or a
        /// memory error with one item or fewer, are rethrown.
        /// </summary>
        private IEnumerable<ExportDocument> GetDocumentBatch(ExportDocumentReader reader,
                                                             IExportQueueModel exportQueue,
                                                             List<ExportQueueItem> queueBatch)
        {
            IEnumerable<ExportDocument> documents = null;
            var success = false;

            while (!success)
            {
                try
                {
                    documents = reader.GetBatch(queueBatch.Select(q => q.InventoryId), _tempDirectory);
                    success = true;
                }
                catch (Exception e)
                {
                    if (!IsMemoryException(e))
                    {
                        throw;
                    }

                    // Nothing smaller than one item can be tried, so the error is rethrown to fail
                    // the export.
                    if (queueBatch.Count <= 1) // can't reduce
                    {
                        throw;
                    }

                    Log.Error($"This batch of {queueBatch.Count.ToString()} documents caused an OutOfMemoryException. Will reduce batch size and try again." + Environment.NewLine + " " + e.ToLogMessage());
                    // reduce batch size and try again
                    exportQueue.UnlockHalfOfBatch(queueBatch);
                    // Runs a full collection before retrying so the smaller batch starts with
                    // freed memory.
                    GCHelper.PerformFullGC();
                }
            }

            return documents;
        }

        /// <summary>
        /// Reads a Base64-serialized exception from a job's ErrorMessage; returns null when the
        /// text is empty or can't be deserialized.
        /// </summary>
        private Exception GetExceptionFromJob(Job job)
        {
            if (string.IsNullOrWhiteSpace(job.ErrorMessage))
            {
                return null;
            }

            try
            {
                return SerializationHelper.DeSerializeExceptionFromBase64(job.ErrorMessage);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Poison and disk-full errors always abort. Each IOException increments _ioErrors and
        /// aborts once the count passes MaxExportIoErrors; with a limit of 5, the sixth aborts.
        /// FileNotFoundException is an IOException, but CopyFiles catches it first, so those don't
        /// reach this counter there.
        /// </summary>
        private bool IsAbortableException(Exception ex)
        {
            if (ex is PoisonException || ex.IsDiskFullException())
            {
                return true;
            }

            if (ex is System.IO.IOException)
            {
                if (++_ioErrors > EdaCase.Properties.MaxExportIoErrors)
                {
                    Log.Warning($"MaxExportIoErrors of {EdaCase.Properties.MaxExportIoErrors} is reached. ");
                    return true;
                }
            }

            return false;
        }

        private bool IsMemoryException(Exception exception)
        {
            // Matches on the whole exception text, so an OutOfMemoryException nested as an inner
            // exception also counts.
            return exception.ToString().Contains("OutOfMemoryException");
        }

        private bool IsPathInTemp(string path)
        {
            // Case-insensitive prefix test; a sibling folder whose name starts with the same text
            // also matches.
            return path.StartsWith(_tempDirectory, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A missing source is logged as FileNotFound and may become a placeholder before false is
        /// returned.
        /// </summary>
        private bool IsSourceExists(EdaData.Exports.Export export, FileExtractor extractor, ExportDocument document)
        {
            if (document.NativeFilePath.Exists())
            {
                return true;
            }

            LogNativeFailure(export, extractor, document, new FileNotFoundException("Source file not found", document.NativeFilePath), ExportErrorCategory.FileNotFound);
            return false;
        }

        /// <summary>
        /// Logs the export settings once per run, adding tag lists only for tagged scope and
        /// delimiter settings only when DAT output is a target.
        /// </summary>
        private void LogConfig(EdaData.Exports.Export export)
        {
            var exportConfig = export.GetExportConfig();

            Log.Info("Active Export: {0} ({1})", export.Name, export.ID);
            Log.Info($"Export Directory: [{exportConfig.ExportDirectory}]");
            Log.Info("Scope: " + exportConfig.ExportScope.ToString());

            if (exportConfig.ExportScope == ExportScopes.Tagged)
            {
                Log.Info($"Included Tags: " + string.Join(", ", exportConfig.IncludedTagIds));
                if (exportConfig.ExcludedTagIds.Any())
                {
                    Log.Info($"Excluded Tags: " + string.Join(", ", exportConfig.ExcludedTagIds));
                }
            }

            Log.Info("Include Emails In Thread: " + exportConfig.IncludeEmailsInThread.ToString());
            Log.Info($"Fields ({exportConfig.ExportFields.Count}): " + GetExportFieldsForLog(export));
            Log.Info("Include Native Files: " + exportConfig.IncludeNativeFiles.ToString());
            Log.Info("Include Text Files: " + exportConfig.IncludeTextFiles.ToString());
            Log.Info("Targets: " + string.Join(",", new[] { exportConfig.ExportTargets.ToString() }));
            if (exportConfig.ExportTargets.HasFlag(ExportTargets.Dat))
            {
                Log.Info("Include Field Names: " + exportConfig.DatIncludeFieldNames.ToString());
                Log.Info("Generate Opt: " + (exportConfig.DatGenerateOpt).ToString());
                var comma = exportConfig.DatCommaDelimiter.ToString();
                var quote = exportConfig.DatQuoteDelimiter.ToString();
                var newline = exportConfig.DatNewline.ToString();
                Log.Info($"Dat Delimiters (Ascii): Comma: , {comma}, Quote: {quote}, NewLine: {newline}");
            }
        }

        /// <summary>
        /// Stores the error against the export and document, then writes the same details to the
        /// agent log.
        /// </summary>
        private void LogExportError(int exportId, int inventoryId, ExportErrorCategory category, string message, string detail = "", string data = "")
        {
            EdaCase.ExportModel.LogExportError(exportId, inventoryId, category, message, detail, data);

            Log.Error($"{category.GetDescription()}. inventoryId: {inventoryId}. {message}.\n{detail}\n{data}");
        }

        /// <summary>
        /// Every native failure is both logged and, when ExportExtractionFailures is on, turned
        /// into a ".err" placeholder for the document.
        /// </summary>
        private void LogNativeFailure(EdaData.Exports.Export export, FileExtractor extractor, ExportDocument document, Exception ex, ExportErrorCategory errCategory)
        {
            var msg = $"Native extraction failed for \"{document.FullPath}\" Reason: {ex.Message}";
            LogExportError(export.ID, document.EdaId, errCategory, msg, ex.ToString());

            CreateErrorPlaceholder(export, extractor, document, ex);
        }

        private void LogStats()
        {
            Log.Info("Total time: " + Stat.Elapsed);
            Log.Info("Throughput: " + Stat.Throughput);
            Log.Info($"Documents exported by this agent: {Stat.Exported:N0}");

            Log.Info("Reader initialization Time: " + Stat.ReaderInitializationTime);
            Log.Info("Total fetch time: " + Stat.FetchTime);
            Log.Info("Average fetch time: " + Stat.AverageFetchTime);
            Log.Info("Total copy time: " + Stat.CopyTime);
            Log.Info("Average copy time: " + Stat.AverageCopyTime);
            Log.Info("Total extraction time: " + Stat.ExtractionTime);
            Log.Info("Average extraction time: " + Stat.AverageExtractionTime);
            Log.Info("Total conversion time: " + Stat.ConversionTime);
            Log.Info("Average conversion time: " + Stat.AverageConversionTime);
        }

        /// <summary>
        /// Moves a file extracted during analysis into the export folder. Poison and disk-full
        /// errors are rethrown. An IOException returns false with only a warning so the caller can
        /// re-extract, and other errors log a native failure and return false. This path bypasses
        /// IsAbortableException, so _ioErrors is not incremented.
        /// </summary>
        private bool MoveExtractedDocument(EdaData.Exports.Export export, FileExtractor extractor, ExportDocument document)
        {
            try
            {
                var targetFileRootDirectory = Path.Combine(document.ExportRootDirectory, document.ExportSubDirectory);

                SetCurrentExportDirectory(targetFileRootDirectory);

                var outputFile = Path.Combine(CurrentExportDirectory, $"{document.ExportNativeFileTitle}");
                TryDeleteFile(outputFile);
                Log.Debug("Moving already-extracted document for EdaId {0} from {1} to {2}", document.EdaId, document.ExtractedNativeFilePath, outputFile);
                // A failed move leaves the file at ExtractedNativeFilePath for the re-extraction
                // attempt.
                File.Move(document.ExtractedNativeFilePath, outputFile);

                document.Extracted = true;
                document.NativeFileExported = true;
                document.ExportNativeFileSize = new FileInfo(outputFile).Length;
                return true;
            }
            catch (Exception e)
            {
                if (e is PoisonException || e.IsDiskFullException())
                {
                    throw;
                }

                if (e is System.IO.IOException)
                {
                    Log.Warning($"Unable to move the document '{document.ExtractedNativeFilePath}' with EdaId {document.EdaId} extracted during Analysis. The document will be re-extracted. Error: {e.ToLogMessage()}");
                    return false;
                }

                LogNativeFailure(export, extractor, document, e, ExportErrorCategory.Conversion);
                return false;
            }
        }

        /// <summary>
        /// Writes the converted message into the extractor's temp output, named from the safe
        /// ExportNumber plus the document's FileExtension. For example, "ABC0001" with "msg" gives
        /// "ABC0001.msg". It then removes the previous temp native and optionally writes a DXL
        /// sidecar.
        /// </summary>
        private void SaveMessageContent(EdaData.Exports.Export export, FileExtractor extractor, ExportDocument document, MessageContent messageContent, bool useStandardHeaders)
        {
            var timer = Stopwatch.StartNew();

            extractor.OutputFileTitle = $"{document.ExportNumber.ToSafeWindowsFileName("_")}";

            if (!string.IsNullOrWhiteSpace(document.FileExtension))
            {
                extractor.OutputFileTitle += $".{document.FileExtension}";
            }

            var extractedPath = extractor.SaveMessageContent(document, messageContent, document.MessageFormat, useStandardHeaders);

            // Only a previous native under this agent's temp folder is deleted; source files
            // elsewhere are left alone.
            if (IsPathInTemp(document.NativeFilePath))
            {
                TryDeleteFile(document.NativeFilePath);
            }

            document.NativeFilePath = extractedPath;

            if (export.GetExportConfig().IncludeLotusNotesDxl && !string.IsNullOrEmpty(messageContent.Dxl))
            {
                // The sidecar sits beside the new native so CopyFiles can find it by appending
                // ".dxl".
                File.WriteAllText(document.NativeFilePath + ".dxl", messageContent.Dxl);
            }

            Stat.ConversionTime += timer.Elapsed;
            Stat.Converted++;
        }

        /// <summary>
        /// Checks for and creates the folder only when the path differs from the cached one;
        /// repeated calls for the same folder do no disk work.
        /// </summary>
        private void SetCurrentExportDirectory(string directory)
        {
            if (directory != CurrentExportDirectory)
            {
                CurrentExportDirectory = directory;

                if (!Directory.Exists(CurrentExportDirectory))
                {
                    Directory.CreateDirectory(CurrentExportDirectory);
                }
            }
        }

        /// <summary>
        /// Messages with OLE embedded objects are forced to Native with a "msg" extension.
        /// HtmlOrMhtml becomes Mhtml ("mht") when there are RTF body images or any extracted
        /// images, and Html ("htm") otherwise; for example, two images give "mht". Any change
        /// re-checks whether a native already exists under the new title.
        /// </summary>
        private void SetMessageContentFormat(ExportDocument document, MessageContent messageContent)
        {
            var fileChanged = false;

            if (document.MessageFormat != MessageFormats.Native && messageContent.HasOleEmbeddedObjects)
            {
                fileChanged = true;

                document.ChangeTargetExtension("msg");

                document.MessageFormat = MessageFormats.Native;
            }
            else if (document.MessageFormat == MessageFormats.HtmlOrMhtml)
            {
                if (document.MessageFormat != MessageFormats.Mhtml && (messageContent.RtfBodyHasImages || messageContent.Images.Count > 0))
                {
                    fileChanged = true;

                    document.ChangeTargetExtension("mht");

                    document.MessageFormat = MessageFormats.Mhtml;
                }
                else if (document.MessageFormat != MessageFormats.Html)
                {
                    fileChanged = true;

                    document.ChangeTargetExtension("htm");

                    document.MessageFormat = MessageFormats.Html;
                }
            }

            if (fileChanged)
            {
                // For some reason, the original export extension isn't trusted elsewhere (which overrides the ChangeXFileExtension methods), so we're back to ExportNativeFileTitle
                document.NativeFileExists = File.Exists(Path.Combine(document.ExportRootDirectory, document.ExportSubDirectory, document.ExportNativeFileTitle));
            }
        }

        private ExportDocumentReader SetupExportSetReader(EdaData.Exports.Export export)
        {
            // The reader uses the same BatchSize as the queue fetches.
            var reader = new ExportDocumentReader(EdaCase, export)
            {
                BatchSize = BatchSize
            };

            reader.ClearTaggingBehaviors();

            Log.Info("Export set reader initialized. Default batch size: " + BatchSize.ToString("N0"));
            Log.Info($"Required Field Categories: {reader.EnabledBehaviors}");

            return reader;
        }

        /// <summary>
        /// When natives are expected but none exists or was exported, the failure is treated as a
        /// native failure, and any placeholder created is written to the export folder at once.
        /// Otherwise a plain MaxAttemptsExceeded error is logged.
        /// </summary>
        private void TooManyAttempts(EdaData.Exports.Export export, ExportDocument document, FileExtractor extractor, MaxAttemptsException exception)
        {
            if (export.GetExportConfig().IncludeNativeFiles && !document.NativeFileExists && !document.NativeFileExported)
            {
                LogNativeFailure(export, extractor, document, exception, ExportErrorCategory.MaxAttemptsExceeded);
                if (document.IsPlaceholder)
                {
                    var targetFileRootDirectory = Path.Combine(document.ExportRootDirectory, document.ExportSubDirectory);

                    SetCurrentExportDirectory(targetFileRootDirectory);
                    CopyNative(export, document);
                }
            }
            else
            {
                LogExportError(export.ID, document.EdaId, ExportErrorCategory.MaxAttemptsExceeded,
                    $"Export failed for \"{document.FullPath}\". Reason: {exception.Message}", exception.ToString());
            }
        }

        /// <summary>
        /// Static, so all counters are shared by every ExportProcessor in the process; no code in
        /// this class resets them between runs.
        /// </summary>
        private static class Stat
        {
            /// <summary>
            /// Each average divides a total time by its matching count, e.g. FetchTime by Fetches.
            /// </summary>
            public static TimeSpan AverageConversionTime => AverageTime(ConversionTime, Converted);
            public static TimeSpan AverageCopyTime => AverageTime(CopyTime, Copied);
            public static TimeSpan AverageExtractionTime => AverageTime(ExtractionTime, Extracted);
            public static TimeSpan AverageFetchTime => AverageTime(FetchTime, Fetches);

            public static TimeSpan ConversionTime { get; set; }
            public static int Converted { get; set; }
            public static int Copied { get; set; }
            public static TimeSpan CopyTime { get; set; }
            public static TimeSpan Elapsed { get; set; }
            public static int Errors { get; set; }
            public static int Exported { get; set; }
            public static int Extracted { get; set; }
            public static TimeSpan ExtractionTime { get; set; }
            public static int Fetches { get; set; }
            public static TimeSpan FetchTime { get; set; }
            public static TimeSpan ReaderInitializationTime { get; set; }
            public static long SizeExported { get; set; }

            /// <summary>
            /// Bytes exported per hour of elapsed time, formatted by FileSizeFormatProvider with
            /// "fs"; for example, 10 GB over 2 hours gives 5 GB/HR. It reports 0 when no time has
            /// elapsed.
            /// </summary>
            public static string Throughput
            {
                get
                {
                    var hours = Elapsed.TotalHours;
                    var rawBytesPerHour = 0.0;
                    if (hours > 0)
                    {
                        rawBytesPerHour = SizeExported / hours;
                    }

                    return string.Format(new FileSizeFormatProvider(), "{0:fs}/HR", rawBytesPerHour);
                }
            }

            /// <summary>
            /// A count of zero or less returns the total unchanged instead of dividing by zero; 10
            /// seconds over 4 occurrences gives 2.5 seconds.
            /// </summary>
            private static TimeSpan AverageTime(TimeSpan time, long occurences)
            {
                long ticks;

                if (occurences <= 0)
                {
                    ticks = time.Ticks;
                }
                else
                {
                    ticks = (time.Ticks / occurences);
                }

                return TimeSpan.FromTicks(ticks);
            }
        }
    }
}
