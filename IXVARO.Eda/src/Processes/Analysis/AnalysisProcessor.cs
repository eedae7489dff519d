/*
 * Drains this agent's share of the analyzer queue and runs each claimed inventory item through
 * identification, hashing, decryption, hash filtering, content extraction and expansion. Execute
 * reads one queue item at a time and rebuilds the item and its parents as linked DpsDocument
 * objects. AnalyzeDocument then either expands a whole container, expands a single chunk of one,
 * or calls SubProcessAnalysisItem for a plain file. Expanded children come back through the
 * Expander_ExpandedBatchAvailable callback, which assigns extensions, applies filters and passes
 * them to the AnalyzerWriter; a failure there is stored in _expanderCommitException and rethrown
 * once expansion returns. Configure must run before anything else, because it creates the writer,
 * filters, flags and expander that every later step reads, and retry state is kept in the queue
 * item's attempt count.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using VELMELIA.GenUtils;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Util;
using VELMELIA.GenUtils.Windows;
using VELMELIA.Logging;
using IXVARO.Dps;
using IXVARO.Dps.Content;
using IXVARO.Dps.Mail;
using IXVARO.Eda.Filters;
using IXVARO.Eda.Models;
using IXVARO.Eda.Repositories;
using IXVARO.Eda.Util;
using IXVARO.EdaData;
using IXVARO.EdaData.Emails;
using IXVARO.EdaData.Inventory;
using IXVARO.EdaData.Queues;
using IXVARO.EdaData.Sources;
using IXVARO.FileIdentification;
using IXVARO.IxvaroInterop;
using IXVARO.IxvaroInterop.FileTypeManagement;
using IXVARO.Eda.Models.CaseModels.Operations;
using PriviDor.QuaroVik.FileSystems.Cellebrite;
using Newtonsoft.Json;

namespace IXVARO.Eda.Processes.Analysis
{
    public partial class AnalysisProcessor : AgentProcessorBase, IDisposable
    {
        /// <summary>
        /// Bits for the hash filters that ConfigureFilters managed to initialize; copied into each
        /// new expander and checked by FilterItem before either filter is queried.
        /// </summary>
        private FilterFlags _activeFilters;
        /// <summary>
        /// Reset to None for every item in Execute; AnalyzeDocument sets it when the result needs
        /// an agent of the other bitness, and any value other than None makes Execute defer the
        /// item instead of finalizing it.
        /// </summary>
        private AnalysisActionType _analysisActionType;
        /// <summary>
        /// Copies containers into the case's cache folders; its Pulse event is routed to
        /// Expander_Pulse like the expander's.
        /// </summary>
        private AnalyzerFileCacheController _containerCache;
        /// <summary>
        /// Source of the most recently handled item; a change marks the new source as actively
        /// analyzing, and the value is handed to the writer and to source counter synchronization.
        /// </summary>
        private int _currentSourceId;
        /// <summary>
        /// Holds an exception caught inside the batch callback, which returns false instead of
        /// throwing; Execute clears it before each item and it is rethrown after ExpandAll returns.
        /// </summary>
        private Exception _expanderCommitException;
        /// <summary>
        /// Replaced by ConfigureExpander, which disposes the previous instance; also disposed by
        /// Dispose and by Execute's finally block.
        /// </summary>
        private FileExpander _fileExpander;
        private FileHashFilterProvider _fileHashFilter;
        /// <summary>
        /// Byte limit derived from MaxContentBufferMb and passed to every expander that
        /// ConfigureExpander builds.
        /// </summary>
        private int _maxContentBuffer;
        /// <summary>
        /// Inputs whose size is at most this many bytes are read fully into memory before analysis;
        /// larger ones are processed with a null buffer.
        /// </summary>
        private int _maxInputBuffer;
        private NistHashProvider _nistHashProvider;
        /// <summary>
        /// Sub-steps to run; a Full analysis level adds Extract to the Identify, Hash, Decrypt and
        /// Expand steps used at every level.
        /// </summary>
        private SubProcessFlags _processFlags;
        /// <summary>
        /// Set by the batch callback when a written child carries IsReanalyzedDoc; AnalyzeDocument
        /// returns it in place of the input for nested items and then clears it.
        /// </summary>
        private DpsDocument _reanalyzedDocument;
        private AnalyzerWriter _writer;
        /// <summary>
        /// Assigned from EdaCase.AnalyzerQueue in Configure; every read, dequeue and attempt reset
        /// goes through it.
        /// </summary>
        private Models.CaseModels.Operations.IAnalyzerQueueModel analyzerQueue;
        /// <summary>
        /// Raised either by the writer's DifferentBitnessDataQueued event or by deferred items at
        /// the end of the loop; the finally block in Execute uses it to call
        /// DataRequiresDifferentBitness.
        /// </summary>
        private bool WasDifferentBitnessDataQueued = false;
        /// <summary>
        /// Opened on first use by Ftm and kept for the lifetime of the processor.
        /// </summary>
        private FileTypeManager _fileTypeManager;

        /// <summary>
        /// Releases only the expander; any exception thrown during disposal is swallowed, so
        /// calling this never fails.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _fileExpander?.Dispose();
            }
            catch
            {
                //i don't really care
            }
        }

        /// <summary>
        /// Main loop: it ends when the queue returns no item, on cancellation, after a retryable
        /// file-access wait, or once memory use passes MaxAgentMemoryRetention. Per-item failures
        /// are handled inside the loop, while anything that escapes is wrapped in an
        /// EdaProcessAbortException naming the current item.
        /// </summary>
        public override void Execute()
        {
            Configure();

            // Container id of the previous item, used to keep one expander across consecutive
            // items of the same container.
            int prevContextId = 0;

            // Declared outside the try block so the fatal handler can still name the item that was
            // in progress.
            InventoryItem currentItem = null;

            try
            {
                // The true argument is used once at start-up; after each item the temp area is
                // cleaned with false instead.
                _fileExpander.CleanTemp(true);

                Log.Info("Processing analysis queue.");
                Log.Info("Processing Session Id: {0}", ProcessingSessionId);

                // Items that need the other bitness are collected here and marked in the queue
                // only after the loop finishes.
                IList<ThirtyTwoBitItem> thirtyTwoBitItems = new List<ThirtyTwoBitItem>();
                AnalyzerQueueItem currentQueueItem;
                while ((currentQueueItem = analyzerQueue.ReadNext(AgentUid, ProcessType, ProcessingSessionId)) != null)
                {
                    // A queue item may belong to a different processing session than the agent
                    // started with; the agent adopts it so the logs and the writer use the item's
                    // session.
                    if (currentQueueItem.ProcSessId != ProcessingSessionId)
                    {
                        ProcessingSessionId = currentQueueItem.ProcSessId;
                        Log.Info("Processing Session Id: {0}", ProcessingSessionId);
                    }
                    _writer.ProcessingSessionId = currentQueueItem.ProcSessId;

                    // The item is loaded with its full path so its source file can be located and
                    // logged.
                    currentItem = EdaCase.InventoryItemModel.GetInventoryItemWithFullPath(currentQueueItem.InventoryId);

                    using (Process currentProc = Process.GetCurrentProcess())
                    {
                        Log.Info("Id:{0}     Size:{1:N0}     MemUse:{2,14:N0}     File:{3}", currentItem.Id, currentItem.Size, currentProc.PrivateMemorySize64, currentItem.GetFullPath(EdaCase));
                    }

                    // Shows the original file name and size in the agent's progress before any
                    // analysis begins.
                    UpdateProcess(true, true, currentItem.Filename, currentItem.Size, currentQueueItem.Attempts);

                    var usedOriginalName = string.IsNullOrEmpty(currentItem.Filename) || currentItem.Filename == "[Unknown]" || currentItem.Size == 0; //used to determine if the composite name should be overriden with analyzed name

                    // Checked before any work so that a cancelled agent hands the item back
                    // through HandleCancellation, which also rewrites its attempt count and state.
                    if (IsCancelled())
                    {
                        HandleCancellation(currentItem, currentQueueItem);
                        break;
                    }

                    try
                    {
                        // An item over the limit is removed with a null exception; HandleException
                        // uses greater-or-equal for the same limit, so an item that fails on its
                        // last allowed attempt is removed there first.
                        if (currentQueueItem.Attempts > EdaCase.Properties.MaxAgentAttempts)
                        {
                            TooManyAttempts(currentItem, currentQueueItem, null);
                            continue;
                        }
                        // An item that is already analyzed is simply dequeued; it is neither
                        // finalized nor counted in the progress figures.
                        if (currentItem.Analyzed)
                        {
                            Log.Warning("...Item already analyzed");
                            analyzerQueue.Dequeue(currentQueueItem);
                            continue;
                        }

                        _writer.Reset(currentItem);
                        _analysisActionType = AnalysisActionType.None;
                        // Equivalent to ContainerId <= 0 or ContainerId != prevContextId. For
                        // example, containers 7, 7, 9 rebuild the expander on the first 7, reuse
                        // it for the second 7 and rebuild it again for 9.
                        if ((currentItem.ContainerId <= 0) || (currentItem.ContainerId > 0 && currentItem.ContainerId != prevContextId))
                        {
                            ConfigureExpander();
                        }

                        prevContextId = currentItem.ContainerId;

                        if (currentItem.SourceId != _currentSourceId)
                        {
                            if (Log.IsInfoEnabled)
                            {
                                Log.Info($"Working source changed from {_currentSourceId} to {currentItem.SourceId}");
                            }
                            _currentSourceId = currentItem.SourceId;
                            EdaCase.SourceModel.ChangeAnalysisState(_currentSourceId, AnalysisState.Active);
                        }

                        // Recovery may delete rows written by an earlier attempt, so the item is
                        // reloaded when it reports a rollback.
                        var resumeAtOffset = ResumeFromPriorRun(currentItem, currentQueueItem, _currentSourceId, out bool itemRolledBack);
                        if (itemRolledBack)
                            currentItem = EdaCase.InventoryItemModel.GetInventoryItemWithFullPath(currentQueueItem.InventoryId);

                        // ToDpsDocuments links each entry as the child of the entry before it, so
                        // the current item must be added last.
                        List<InventoryItem> items = new List<InventoryItem>();
                        if (currentItem.Lvl > 0)
                        {
                            items = EdaCase.InventoryItemModel.GetAllParentItems(currentItem).ToList();
                        }
                        items.Add(currentItem);
                        // The attachment manager is primed with the same chain that is about to be
                        // analyzed.
                        _writer.AttachManager.Initialize(items);
                        // Cleared here so that a callback failure from the previous item is never
                        // rethrown for this one.
                        _expanderCommitException = null;
                        var doc = ToDpsDocuments(items);
                        // Queue states that show earlier progress mark the document as reanalyzed,
                        // which changes its originator category and the document that
                        // AnalyzeDocument returns.
                        doc.IsReanalyzedDoc =
                            currentQueueItem.ProcessState == AnalysisProcessState.FullyAnalyzed ||
                            currentQueueItem.ProcessState == AnalysisProcessState.PartiallyAnalyzed;

                        // usedOriginalName, set earlier, decides whether the progress display is
                        // refreshed with the analyzed name and size.
                        var analyzedDoc = AnalyzeDocument(currentItem, currentQueueItem, doc, resumeAtOffset);
                        if (usedOriginalName) //password protected files could have their composite name merged
                        {
                            if (!string.IsNullOrEmpty(analyzedDoc.CompositeName) || analyzedDoc.Size > 0) //if the analyzed doc has a composite name
                            {
                                UpdateProcess(true, true, analyzedDoc.CompositeName, analyzedDoc.Size, currentQueueItem.Attempts); //update it to show the analyzed name and size instead of the original name, useful in the agent logs
                            }
                        }

                        // Runs before the temp cleanup, so any resources the cache needs are
                        // copied while the temp files still exist.
                        _containerCache.CopyResourcesIfRequired(analyzedDoc);
                        _fileExpander.CleanTemp(false);

                        // Deferral only happens for the Process type: the top-level container is
                        // recorded when a cached path exists, and the item is left in the queue
                        // without being finalized.
                        if (_analysisActionType != AnalysisActionType.None && ProcessType == ProcessType.Process)
                        {
                            if (!string.IsNullOrEmpty(analyzedDoc.CachedContainerPath))
                                _writer.InsertTopLevelContainer(analyzedDoc.CachedContainerPath, analyzedDoc.FileCat.IsMailStore());
                            thirtyTwoBitItems.Add(new ThirtyTwoBitItem { ActionType = _analysisActionType, Id = currentItem.Id });
                            continue;
                        }

                        // The temp file is kept when it is the cached container copy, because that
                        // copy still has to be used.
                        if (!string.IsNullOrEmpty(analyzedDoc.TempFile) && analyzedDoc.TempFile != analyzedDoc.CachedContainerPath)
                        {
                            analyzedDoc.DeleteTempFile();
                        }

                        // A second cancellation check, placed after the heavy work but before
                        // anything is committed.
                        if (IsCancelled())
                        {
                            HandleCancellation(currentItem, currentQueueItem);
                            break;
                        }

                        // Another agent now owns the item, so this agent skips finalizing it and
                        // leaves the queue entry alone.
                        if (!analyzerQueue.IsAgentStillOwner(currentItem.Id, AgentUid))
                        {
                            Log.Info("Document id: " + currentItem.Id + " has a new owner, skipping finalize. Moving to next document in queue.");
                            continue;
                        }

                        // Items that carry chunk or container data in AdditionalData skip the
                        // top-level document update.
                        if (string.IsNullOrEmpty(analyzedDoc.AdditionalData))
                        {
                            _writer.UpdateTopLevelDocument(analyzedDoc, currentQueueItem.Id);
                        }

                        // Progress counters for containers are zeroed so the next item starts from
                        // a clean display.
                        _writer.DequeueAndUpdateAsAnalyzed(currentQueueItem.Id, currentItem.Id);
                        AgentProgress.InputSize += currentItem.Size;
                        AgentProgress.ContainerProcessed = 0;
                        AgentProgress.ContainerPreviouslyProcessed = 0;
                        AgentProgress.DocumentCounter++;
                    }
                    catch (RetryableFileAccessException ex)
                    {
                        // The first retryable failure stores a negative count of -(RetryLimit +
                        // 1), for example -4 when RetryLimit is 3. It parks the item as Suspended
                        // if it had no progress, or as PartiallyAnalyzed otherwise, waits, and
                        // then stops this agent.
                        if (ex.RetryLimit > 0 && currentQueueItem.Attempts >= 0)
                        {
                            var processingState = currentQueueItem.ProcessState == AnalysisProcessState.NotAnalyzed || currentQueueItem.ProcessState == AnalysisProcessState.Suspended
                                ? AnalysisProcessState.Suspended
                                : AnalysisProcessState.PartiallyAnalyzed;
                            analyzerQueue.ResetAttempts(currentQueueItem.Id, (ex.RetryLimit + 1) * -1, processingState);

                            Log.Info($"File {currentItem.Filename} (Id: {currentItem.Id}) Another attempt will be made to process this file later.");
                            analyzerQueue?.UpdateErrorMessageOnQueueItem(currentQueueItem.Id, ex.ToString());

                            var r = new Random();
                            // Waits between 5000 and 5999 ms, a fixed delay with a random spread
                            // added to it.
                            Thread.Sleep(5000 + r.Next(1000));
                            break;
                        }

                        // A negative count marks an item already in a retry wait. At -1 its count
                        // is restored to MaxAgentAttempts and the error is passed on; at any lower
                        // value the agent waits and stops again.
                        if (ex.RetryLimit > 0 && currentQueueItem.Attempts < 0)
                        {
                            if (currentQueueItem.Attempts == -1)
                            {
                                analyzerQueue.ResetAttempts(currentQueueItem.Id, EdaCase.Properties.MaxAgentAttempts, currentQueueItem.ProcessState);
                            }
                            else
                            {
                                Log.Info($"File {currentItem.Filename} (Id: {currentItem.Id}) Another attempt will be made to process this file later.");
                                analyzerQueue?.UpdateErrorMessageOnQueueItem(currentQueueItem.Id, ex.ToString());

                                var r = new Random();
                                Thread.Sleep(5000 + r.Next(1000));
                                break;
                            }
                        }
                        // Reached when RetryLimit is zero or less, or when the count was -1;
                        // either way the error is recorded and the agent stops.
                        HandleException(currentItem, currentQueueItem, ex);
                        break;
                    }
                    catch (Exception ex)
                    {
                        // Any other failure is recorded and the loop moves on to the next queue
                        // item.
                        HandleException(currentItem, currentQueueItem, ex);
                    }
                    // Only reached after a successful finalize or a general exception, because the
                    // continue and break paths skip it; a negative retry count is restored to 1.
                    if (currentQueueItem.Attempts < 0)
                    {
                        analyzerQueue.ResetAttempts(currentQueueItem.Id, 1, currentQueueItem.ProcessState);
                    }

                    // A full collection runs before the memory reading, so the limit check
                    // measures retained memory rather than garbage waiting to be collected.
                    GCHelper.PerformFullGC();

                    using (Process currentProc = Process.GetCurrentProcess())
                    {
                        if (currentProc.PrivateMemorySize64 > EdaCase.Properties.MaxAgentMemoryRetention)
                        {
                            Log.Warning(
                                "Memory usage of [{0}] has exceeded the allowable limit of {1}. Stopping this agent to allow other agents to continue.",
                                currentProc.PrivateMemorySize64, EdaCase.Properties.MaxAgentMemoryRetention);
                            break;
                        }
                    }
                }


                // Each deferred id is re-marked with its recorded action, so an agent of the other
                // bitness can take it.
                if (thirtyTwoBitItems.Any())
                {
                    foreach (var item in thirtyTwoBitItems)
                    {
                        analyzerQueue.UpdateDocumentFor32BitAnalysis(item.Id, item.ActionType);
                    }

                    WasDifferentBitnessDataQueued = true;
                }
            }
            catch (Exception ex)
            {
                // The null checks keep this message usable when the failure happens before any
                // item is loaded.
                var msg = $"Fatal exception in Analyzer - Id:[{currentItem?.Id.ToString() ?? "<null>"}], Filename:[{currentItem?.GetFullPath(EdaCase) ?? "<null>"}]";
                throw new EdaProcessAbortException(msg, ex);
            }
            finally
            {
                // Runs even after a fatal error, so any bitness requests already made are still
                // announced.
                if (WasDifferentBitnessDataQueued)
                {
                    DataRequiresDifferentBitness();
                }

                _fileExpander?.Dispose();
                _nistHashProvider?.Dispose();
                UpdateProcess(true, false, string.Empty, null);
                Log.Info(AgentProgress.DocumentCounter + " documents processed.");

                if (AgentProgress.DocumentCounter > 0)
                {
                    Log.Info("Analysis Throughput: " + AgentProgress.FormatThroughput());
                    Log.Info($"Average Write Time: {_writer.AverageWriteTime} ms");
                }

                using (Process currentProc = Process.GetCurrentProcess())
                {
                    Log.Info("Remaining memory use:" + currentProc.PrivateMemorySize64.ToString("N0").PadLeft(14));
                }

                Log.Info(IsCancelled() ? "Analysis session was canceled." : "Analysis session completed.");

                // Recorded on every exit path, including cancellation and failure.
                new TimeStampRepository(EdaCase).SetTimeStamp(TimeStampRepository.TimeStampKeys.HACK_Inventory_LastUpdated);
            }
        }

        /// <summary>
        /// Returns the whole-number square root of the queued count with a minimum of 1: 50 queued
        /// items give 7, and 0 items give 1. A failure while counting also yields 1.
        /// </summary>
        public int GetNumberOfDesiredInstances()
        {
            try
            {

                return Math.Max((int)Math.Sqrt(EdaCase.AnalyzerQueue.GetCountOfQueuedItems(ProcessType)), 1);
            }
            catch (Exception ex)
            {
                Log.Warning($"Error getting number of items queued for NumberOfDesiredInstances.  Returning 1. Error: {ex.ToLogMessage()}");
                return 1;
            }
        }

        /// <summary>
        /// Returning true lets the expander continue; false stops expansion when ownership is lost,
        /// when the agent is cancelled, or when any step here throws. The input is materialized
        /// once so that it can be counted, walked and written.
        /// </summary>
        public bool Expander_ExpandedBatchAvailable(IEnumerable<DpsDocument> expandedDocs, DpsDocument rootItem)
        {
            var docsToWrite = expandedDocs.ToList();

            Log.Debug($"... Expander_ExpandedBatchAvailable - Root:{rootItem.CompositeName}     NumItems:{docsToWrite.Count}");

            try
            {
                // The ownership check is made per batch, so an item reassigned during a long
                // expansion stops at the next batch boundary.
                if (!analyzerQueue.IsAgentStillOwner(_writer.Rootdocument.Id, AgentUid))
                {
                    Log.Info("Document id: " + _writer.Rootdocument.Id + " has a new owner, canceling expansion.");
                    return false;
                }

                foreach (var docToWrite in docsToWrite)
                {
                    AssignDocExtension(docToWrite);

                    // The last reanalyzed document in the batch wins; AnalyzeDocument later picks
                    // it up as its result.
                    if (docToWrite.IsReanalyzedDoc)
                    {
                        _reanalyzedDocument = docToWrite;
                    }

                    // Filtering here only covers children taken from archives and forensic images;
                    // other children are written without a hash-filter check.
                    if (docToWrite.OriginatorCat.IsArchive() || docToWrite.OriginatorCat.IsForensicImage())
                    {
                        // Don't filter emails found in archives.
                        if (!docToWrite.FileCat.IsEmail())
                        {
                            FilterItem(docToWrite);
                        }
                    }
                }

                // All documents are written after the loop, so each one already has its extension
                // and filter flags.
                _writer.WriteExpandedDocuments(AgentInstanceId, _currentSourceId, docsToWrite, rootItem, _containerCache);

                UpdateProcess();
                return !IsCancelled();
            }
            catch (Exception ex)
            {
                _expanderCommitException = ex;
            }
            return false;
        }

        /// <summary>
        /// A document that has hit either hash filter is never expanded, even when the expander
        /// could open it.
        /// </summary>
        public bool IsEligibleForExpansion(DpsDocument doc)
        {
            if (!_processFlags.HasFlag(SubProcessFlags.Expand))
            {
                return false;
            }

            // Blocked
            if (doc.FiltersHit.HasFlag(FilterFlags.DeNist))
            {
                return false;
            }

            // Blocked
            if (doc.FiltersHit.HasFlag(FilterFlags.CustomFileHash))
            {
                return false;
            }

            return _fileExpander.IsExpandable(doc);
        }

        /// <summary>
        /// Chooses one of three modes: a whole container when ContainerId equals the item id, a
        /// single chunk when CfgId is positive and equals Pid, or SubProcessAnalysisItem for
        /// anything else. A null input document is rejected at the start.
        /// </summary>
        private DpsDocument AnalyzeDocument(InventoryItem item, AnalyzerQueueItem queueItem, DpsDocument inputDoc, int resumeAtOffset)
        {
            Log.Debug($"ANALYZE_DOCUMENT - Id:{item.Id}     Pid:{item.Pid}     Container:{item.ContainerId}");

            if (inputDoc == null)
            {
                throw new NotSupportedException("The analyzer was unable to create DpsDocument for item " + item.Id);
            }

            // For example, CfgId 12 with Pid 12 is a chunk, while CfgId 0 never is.
            var processingChunk = (queueItem.CfgId > 0) && (queueItem.CfgId == item.Pid);
            var processingContainer = item.ContainerId == item.Id;

            if (item.Lvl > 0)
            {
                var isPartOfContainer = false;
                if (processingContainer)
                {
                    isPartOfContainer = true;
                }
                else if (processingChunk)
                {
                    // In this case, we are simply matching with a previous top-level.  Do not reprocess.
                    inputDoc = inputDoc.Parent;
                    isPartOfContainer = true; // A chunk can't happen on non-containers
                }
                else
                {
                    // A nested item that is not a container or chunk has its bytes extracted from
                    // its parent into a file of its own.
                    inputDoc.OriginalFile = Util.Dps.ExtractFile(EdaCase, item.Id, inputDoc);
                }

                // If this is a mailstore, check if the mailstore has already been cached.
                // If it has, we need to set the OriginalFile to the cache's path.
                // If it hasn't, it will be handled later by inputDoc.OriginalFile || inputDoc.TempFile
                if (isPartOfContainer)
                {
                    var mailStoreCacheData = EdaCase.MailStoreModel.GetMailStoreCacheData(item.ContainerId);
                    // The cache path is applied only when the store is marked cached and has a
                    // non-blank path; otherwise the existing OriginalFile is kept.
                    if (mailStoreCacheData != null && mailStoreCacheData.IsCached && !string.IsNullOrWhiteSpace(mailStoreCacheData.CachePath))
                        inputDoc.OriginalFile = EdaCase.HomeDir.CombinePathSafe(mailStoreCacheData.CachePath);
                }
            }

            // A missing file becomes a normal per-item failure in Execute, counted against the
            // item's attempts.
            if (!inputDoc.OriginalFile.Exists())
            {
                throw new FileNotFoundException("Unable to find originating input file.", inputDoc.OriginalFile);
            }

            byte[] inputBuffer = null;
            if (inputDoc.Size <= _maxInputBuffer)
            {
                // A failed read returns null here, so analysis then continues from the file path
                // alone.
                inputBuffer = BufferInputFile(inputDoc.OriginalFile);
            }

            // The originator category is taken from the outermost parent's file category, found by
            // walking the Parent links.
            if (inputDoc.IsReanalyzedDoc && inputDoc.Depth > 0)
            {
                // Start root window with depth 0.
                var rootWindow = inputDoc;
                while (rootWindow.Parent != null)
                {
                    rootWindow = rootWindow.Parent;
                }
                inputDoc.OriginatorCat = rootWindow.FileCat;
            }

            inputDoc.SourceId = item.SourceId;
            SetUfdrData(inputDoc);

            DpsDocument analyzedDocument;
            // The queue's chunk or container data travels on the document, and the input document
            // itself is the result.
            if (processingContainer)
            {
                inputDoc.AdditionalData = queueItem.AdditionalData;
                _fileExpander.ExpandAll(inputDoc, inputBuffer, resumeAtOffset);
                analyzedDocument = inputDoc;

            }
            else if (processingChunk)
            {
                var currentNavigator = UriNavigator.CreateNavigator(item.CompositeUri, item.CompositeName);
                // The last navigation point is chosen, and it receives the chunk data and resume
                // offset for the single expansion.
                currentNavigator.CurrentPointIndex = currentNavigator.Count - 1;
                currentNavigator.CurrentPoint.AdditionalData = queueItem.AdditionalData;
                currentNavigator.CurrentPoint.ResumeAtOffset = resumeAtOffset;

                var password = inputDoc.Password;

                analyzedDocument = _fileExpander.ExpandSingle(inputDoc, inputBuffer, currentNavigator.CurrentPoint);

                // Expansion can change the password, for example when decryption succeeds, so the
                // attachment node is refreshed only when it changed.
                if (password != inputDoc.Password)
                    _writer.AttachManager.UpdateNode(inputDoc);
            }
            else
            {
                analyzedDocument = SubProcessAnalysisItem(item, inputDoc, inputBuffer, resumeAtOffset);
            }

            // Execute later sees this and defers the item to an agent of the other bitness.
            if (analyzedDocument.IsIncorrectBitness)
            {
                _analysisActionType = AnalysisActionType.QueueFor32BitAgent;
            }

            if (item.Lvl > 0)
            {
                // For nested items, a reanalyzed document captured by the batch callback replaces
                // the expander's result.
                if (_reanalyzedDocument != null)
                {
                    analyzedDocument = _reanalyzedDocument;
                    _reanalyzedDocument = null;
                }

                // The inventory Uuid is stamped on whichever document is returned, so the result
                // matches its inventory row.
                analyzedDocument.Uuid = item.Uuid;
            }

            // Surfaces a failure from the batch callback as an item error after expansion has
            // returned.
            if (_expanderCommitException != null)
            {
                throw new Exception("Fatal error occurred committing expanded items to the store.", _expanderCommitException);
            }

            return analyzedDocument;
        }

        /// <summary>
        /// Only UFDR and communication documents are filled, and only when they have no phone
        /// numbers yet; the numbers and custodian come from the source, keyed by SourceId.
        /// </summary>
        private void SetUfdrData(DpsDocument doc)
        {
            if (!doc.FileCat.IsUfdr() && !doc.FileCat.IsCommunication())
                return;

            if (!doc.UfdrPhoneNumbers.IsNullOrEmpty())
                return;

            var ufdrData = EdaCase.SourceModel.GetSourceUfdrData(doc.SourceId);
            doc.UfdrPhoneNumbers = ufdrData.UfdrPhoneNumbers;
            doc.Custodian = ufdrData.CustodianName;
        }

        /// <summary>
        /// Any read error gives null instead of throwing, so callers must accept a missing buffer.
        /// </summary>
        private byte[] BufferInputFile(string inputFile)
        {
            try
            {
                return inputFile.ReadAllBytes();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The order matters: filters and flags are set before ConfigureExpander copies them, and
        /// the buffer limits are read before the expander is built. Any failure is logged and
        /// rethrown, so Execute never runs with a half-built processor.
        /// </summary>
        private void Configure()
        {
            try
            {
                DpsDateTimeExtensions.MaxValidDateTime = DpsDateTimeExtensions.MaxValidDateTime;

                analyzerQueue = EdaCase.AnalyzerQueue;

                Log.Info("Reader Initialized: " + EdaCase.Connector.GenerateConnectionString().RemovePassword());
                Log.Info("Reader Command Timeout: " + EdaCase.Properties.CommandTimeout);
                Log.Info("Reader Long Command Timeout: " + EdaCase.Properties.LongCommandTimeout);

                _writer =
                    new AnalyzerWriter(EdaCase, AgentInstanceId, ProcessType)
                    {
                        CommandTimeout = EdaCase.Properties.CommandTimeout,
                        LongCommandTimeout = EdaCase.Properties.LongCommandTimeout
                    };
                // Both writer events are subscribed before any item is written, so deadlocks and
                // bitness requests are reported from the first item onward.
                _writer.DeadlockEncountered += DeadlockEncountered;
                _writer.DifferentBitnessDataQueued += DifferentBitnessDataQueued;

                Log.Info("Writer Initialized: " + _writer.ConnectionString.RemovePassword());
                Log.Info("Writer Command Timeout: " + _writer.CommandTimeout);
                Log.Info("Writer Long Command Timeout: " + _writer.LongCommandTimeout);

                if (EdaCase.Properties.QueueForOcrDuringAnalysis)
                    Log.Info("File Types To OCR: " + string.Join(",", EdaCase.Properties.AnalysisOcrFileTypes));

                Log.Info("Deduplication Enabled: " + EdaCase.Properties.DeduplicationEnabled);
                if (EdaCase.Properties.DeduplicationEnabled)
                {
                    Log.Info("Deduplication Method : " + EdaCase.Properties.DeduplicationMethod);
                }

                ConfigureFilters();
                Log.Info("Filters Initialized. Active Filters: " + _activeFilters);

                Log.Info("Language Recognition Enabled: " + EdaCase.Properties.LanguageRecognitionEnabled);
                if (EdaCase.Properties.LanguageRecognitionEnabled)
                {
                    Log.Info("Language Recognition Bytes To Analyze " + EdaCase.Properties.LanguageRecognitionBytesToAnalyze);
                }

                // The only difference between analysis levels is whether content extraction runs.
                _processFlags = EdaCase.Properties.AnalysisLevel == AnalysisLevels.Full
                    ? SubProcessFlags.Identify | SubProcessFlags.Hash | SubProcessFlags.Decrypt | SubProcessFlags.Extract | SubProcessFlags.Expand
                    :
                      SubProcessFlags.Identify | SubProcessFlags.Hash | SubProcessFlags.Decrypt | SubProcessFlags.Expand;

                _maxContentBuffer = EdaCase.Properties.MaxContentBufferMb.MegaBytesToBytes();
                _maxInputBuffer = EdaCase.Properties.MaxInputBufferMb.MegaBytesToBytes();

                ConfigureExpander();
                // Both cache paths are lowercased when they are built.
                _containerCache =
                    new AnalyzerFileCacheController()
                    {
                        ContainerStorageLocation = EdaCaseInfo
                            .GetCaseDirectory(EdaCase.HomeDir, CaseDirectories.EmbeddedMailStores).ToLower(),
                        ContentStorageLoc = EdaCaseInfo
                            .GetCaseDirectory(EdaCase.HomeDir, CaseDirectories.ContentStore).ToLower(),
                        NumDocsPerFolder = EdaCase.Properties.CacheFilesMaxCount
                    };
                _containerCache.Pulse += Expander_Pulse;

                if (Log.IsInfoEnabled)
                {
                    Log.Info($"Analysis level set to: {EdaCase.Properties.AnalysisLevel}. Using processing flags: {_processFlags}");
                }

                Log.Info("Content storage initialized to: " + _containerCache.ContentStorageLoc);
                Log.Info("Embedded container storage initialized to: " + _containerCache.ContainerStorageLocation);

                if (_fileExpander.ContentProvider is DtSearchFileConverter)
                {
                    if (Log.IsInfoEnabled)
                    {
                        Log.Info($"Using version {DtSearchFileConverter.DtEngineVersion} of DtEngine.");
                    }
                }
                Log.Info("Temp directory set to: " + _fileExpander.TempDirectoryRoot);
                Log.Info("DtConfigDir : " + Path.GetFullPath(EdaCase.Properties.DtConfigDir));

                Log.Info("Max Input Buffer MB: " + EdaCase.Properties.MaxInputBufferMb);
                Log.Info("Max Listing Buffer MB: " + _fileExpander.MaxBuffer);
                Log.Info("Max Content Buffer MB: " + _fileExpander.MaxContentBuffer);
                Log.Info("Max Foreground Action Size: " + _fileExpander.MaxForegroundActionSize);
                Log.Info("Background Action Timeout (seconds): " + _fileExpander.BackgroundActionTimeout);
                Log.Info("Listing Batch Size: " + _fileExpander.ExpanderBatchSize);
                Log.Info("Expand Email Attachments: " + _fileExpander.ExpandEmailAttachments);
                Log.Info("Expand Compound Documents: " + _fileExpander.ExpandCompoundDocuments);
                Log.Info("Inventory Containers: " + _fileExpander.InventoryContainers);
                Log.Info("Hash Email Attachments: " + _fileExpander.HashEmailAttachments);

                Log.Info("Email Processing Engine: " + _fileExpander.PstExpanderOptions.PstIngestionTool);
                Log.Info("Pst Favor Content Conversion (Mime): " + _fileExpander.PstExpanderOptions.PstFavorContentConversionForMime);
                Log.Info("Pst Favor Content Conversion (Msg): " + _fileExpander.PstExpanderOptions.PstFavorContentConversionForMsg);
                Log.Info("Pst Favor Content Conversion (Pst): " + _fileExpander.PstExpanderOptions.PstFavorContentConversionForPst);
                Log.Info("Pst Favor Content Conversion (Ansi): " + _fileExpander.PstExpanderOptions.PstFavorContentConversionForAnsi);
                Log.Info("Pst Open Timeout (seconds): " + _fileExpander.PstExpanderOptions.PstOpenTimeout); //used for pst and msg way later on
                Log.Info("Capture LastMod From Archives: " + _fileExpander.ArchiveExpanderOptions.CaptureLastModFromArchive);

                Log.Info("Include metadata in content: " + _fileExpander.IncludeMetadataInContent);
                Log.Info("Include extended metadata: " + _fileExpander.ExtractExtendedMetadata);
                Log.Info("Include custom metadata for PDF: " + _fileExpander.ExtractCustomMetadataForPdf);
                Log.Info("Include custom metadata for Office files: " + _fileExpander.ExtractCustomMetadataOffice);
                Log.Info("Include EXIF metadata for Image documents: " + _fileExpander.ExtractExifMetadata);

                Log.Info("Exclude PDF documents with images from OCR: " + !_fileExpander.CheckForImages);
                Log.Info("Email hashing version: " + _fileExpander.EmailHashingVersion);
                Log.Info("Max agent RAM retention: " + EdaCase.Properties.MaxAgentMemoryRetention);

                Log.Info("Initialization complete");
            }
            catch (Exception ex)
            {
                Log.Error("Failed to initialize Analyzer. Details: " + ex.ToLogMessage());
                throw;
            }
        }

        /// <summary>
        /// Returns null when suspect extensions are disabled. It throws when file type management
        /// is not configured, or when the opened manager is not working; the non-working instance
        /// stays cached, so later reads return it without throwing and callers check IsWorking.
        /// </summary>
        private FileTypeManager Ftm
        {
            get
            {
                if (!EdaCase.Properties.AssignSuspectExtensions)
                {
                    return null;
                }

                if (_fileTypeManager != null)
                {
                    return _fileTypeManager;
                }

                var sharedProperties = EdaCase.EdaEnvironment.SharedProperties;
                if (!sharedProperties.IsSqlFileTypeManagementConfigured())
                {
                    throw new FileTypeManagerException(
                        "File Type Management (FTM) database has not been configured. It is required to assign suspect extensions.");
                }

                var dbRaw = sharedProperties.IxvaroFileTypeDatabaseRaw;
                _fileTypeManager = new IxvaroIntegration().FileTypeManagement.Open(dbRaw);

                if (!_fileTypeManager.IsWorking)
                {
                    throw new FileTypeManagerException(
                        $"Error getting File Type Manager (FTM) from {dbRaw}. Reason: {_fileTypeManager.Error}");
                }

                return _fileTypeManager;
            }
        }

        /// <summary>
        /// DocExt starts as the title's extension, without its dot and made safe with "_". When a
        /// known type's extension list lacks it, the type's active extension replaces it: a file
        /// titled report.txt identified as a type listing only pdf becomes suspect, with DocExt
        /// pdf.
        /// </summary>
        private void AssignDocExtension(DpsDocument doc)
        {
            var originalExt = doc.FileTitle.GetFileExtensionSafe()?.Trim('.');
            doc.DocExt = originalExt.ToSafeWindowsFileName("_");
            if (!EdaCase.Properties.AssignSuspectExtensions || doc.FileType == WellKnownFileType.Unknown)
            {
                return;
            }

            string[] extensions;
            string activeExt;

            if (WellKnownFileType.IsExtendedFileType(doc.FileType))
            {
                // Extended file types take their extension list from the identity provider, with
                // its first entry as the active extension.
                extensions = _fileExpander.FileIdentityProvider.GetAllExtensions()[doc.FileType];
                activeExt = extensions[0];
            }
            else
            {
                // The first Ftm read for a type can throw when file type management is
                // misconfigured; inside the batch callback, that error becomes
                // _expanderCommitException.
                if (Ftm == null || !Ftm.IsWorking)
                {
                    doc.Exceptions.Add(
                        new DpsFileIdentificationException(
                            "Error assigning suspect extension. File Type Manager (FTM) is not configured."));
                    Log.Error("Error assigning suspect extension. File Type Manager (FTM) is not configured.");
                    return;
                }

                var fileType = Ftm.GetFileTypeForId(doc.FileType);
                if (fileType == null)
                {
                    var msg =
                        $"Error assigning suspect extension. File Type Manager (FTM) is missing type id: {doc.FileType}, description: {doc.FileTypeDesc}. File Type Manager needs to be updated with the latest file type data.";
                    doc.Exceptions.Add(new DpsFileIdentificationException(msg));
                    Log.Error(msg);
                    return;
                }

                extensions = fileType.Extensions.Split(FileTypeManager.ExtensionSeparator, StringSplitOptions.RemoveEmptyEntries);
                activeExt = fileType.ActiveExtension;
            }

            // Without an active extension the document keeps its original DocExt, and IsSuspectExt
            // is not set.
            if (string.IsNullOrWhiteSpace(activeExt))
            {
                return;
            }

            // The match ignores case, so an original extension of PDF matches pdf.
            if (string.IsNullOrWhiteSpace(originalExt) || !extensions.Contains(originalExt, StringComparer.OrdinalIgnoreCase))
            {
                doc.IsSuspectExt = true;
                doc.DocExt = activeExt;
            }
            else
            {
                doc.IsSuspectExt = false;
            }

        }

        /// <summary>
        /// Builds a fresh expander from the case settings (the previous one, if any, is disposed),
        /// with the processing flags and filters Configure worked out, and hooks its batch, pulse
        /// and cancel callbacks to this processor.
        /// </summary>
        private void ConfigureExpander()
        {
            _fileExpander?.Dispose();

            var properties = EdaCase.Properties;
            // The 32-bit setting follows the running process, and CheckForImages is the opposite
            // of the OCR limit setting.
            _fileExpander = new FileExpander
            {
                ListingSubProcesses = _processFlags,
                ActiveFilters = _activeFilters,
                AnalysisPerformsAllHashing = properties.AnalysisPerformsAllHashing,
                ExpanderBatchSize = properties.ListingBatchSize,
                ExpanderProgressSize = properties.ExpanderProgressSize,
                MaxBuffer = properties.MaxListingBufferMb.MegaBytesToBytes(),
                MaxContentBuffer = _maxContentBuffer,
                MaxForegroundActionSize = properties.MaxForegroundActionSize,
                BackgroundActionTimeout = properties.BackgroundActionTimeout,
                MaxContainerIngestionAgents = properties.MaxContainerIngestionAgents,
                ExpandEmailAttachments = properties.ExpandEmailAttachments,
                ExpandCompoundDocuments = properties.ExpandCompoundDocuments,
                InventoryContainers = properties.InventoryContainers,
                MinContainerInventoryEntries = properties.MinContainerInventoryEntries,
                MinMailstoreInventoryEntries = properties.MinMailstoreInventoryEntries,
                IsArchiveCachingEnabled = properties.CacheArchiveFiles,
                IsMailStoreCachingEnabled = properties.CacheMailStores,
                HashEmailAttachments = properties.HashEmailAttachments,
                EmailHashingVersion = properties.EmailHashingVersion,
                ParseHeadersForSmtpAddresses = properties.ParseHeadersForSmtpAddresses,
                IncludeMetadataInContent = properties.IncludeMetadataInContent,
                ExtractExtendedMetadata = properties.ExtractExtendedMetadata,
                ExtractCustomMetadataForPdf = properties.ExtractCustomMetadataPDF,
                ExtractCustomMetadataOffice = properties.ExtractCustomMetadataOffice,
                ExtractExifMetadata = properties.ExtractExifMetadata,
                IdentifyHiddenText = properties.IdentifyHiddenText,
                CheckForImages = !properties.OcrLimitOcrWithTextAndImages,
                IsProcessThirtyTwoBit = !Environment.Is64BitProcess
            };
            _fileExpander.PstExpanderOptions.PstIngestionTool = properties.PstIngestionTool;
            _fileExpander.PstExpanderOptions.PstOpenTimeout = properties.PstOpenTimeoutSeconds;
            _fileExpander.PstExpanderOptions.PstFavorContentConversionForPst = properties.PstFavorContentConversionForPst;
            _fileExpander.PstExpanderOptions.PstFavorContentConversionForMsg = properties.PstFavorContentConversionForMsg;
            _fileExpander.PstExpanderOptions.PstFavorContentConversionForAnsi = properties.PstFavorContentConversionForAnsi;
            _fileExpander.PstExpanderOptions.PstFavorContentConversionForMime = properties.PstFavorContentConversionForMime;
            _fileExpander.ArchiveExpanderOptions.CaptureLastModFromArchive = properties.CaptureLastModFromArchives;
            if (_fileExpander.ContentProvider is DtSearchFileConverter converter)
                converter.ConfigDir = properties.DtConfigDir;

            // The handlers are attached to the new instance only; the previous one was disposed
            // above.
            _fileExpander.ExpandedBatchAvailable += Expander_ExpandedBatchAvailable;
            _fileExpander.Pulse += Expander_Pulse;
            _fileExpander.CheckForCancel += IsCancelled;
        }

        /// <summary>
        /// filterName follows the current stage, so a failure log names the filter being built. The
        /// NIST flag is set only when its provider is both enabled and configured, and the custom
        /// hash filter is built only when at least one hash exists.
        /// </summary>
        private void ConfigureFilters()
        {
            var filterName = string.Empty;

            try
            {
                filterName = "NIST filter";
                _nistHashProvider = new NistHashProvider(EdaCase);

                if (_nistHashProvider.IsEnabled && _nistHashProvider.IsConfigured)
                {
                    _activeFilters |= FilterFlags.DeNist;
                    Log.Info($"{filterName} initialized and ready.");
                }
                else
                {
                    Log.Info("{0} is not enabled for this case.", filterName);
                }

                filterName = "Custom hash filter";
                var hashFilterManager = new FileHashFilterManager(EdaCase);
                if (hashFilterManager.TotalHashCount > 0)
                {
                    filterName = "File hash";

                    if (Log.IsInfoEnabled)
                    {
                        Log.Info($"Initializing filter [{filterName}]. # of hashes: {hashFilterManager.TotalHashCount.ToString("N0")}");
                    }
                    
                    _fileHashFilter = new FileHashFilterProvider(EdaCase);
                    // The cache size must be set before InitializeCache, which is the call that
                    // fills it.
                    _fileHashFilter.MaximumCacheSize = EdaCase.Properties.FileHashFilterCacheSize;
                    _fileHashFilter.InitializeCache();
                    if (Log.IsInfoEnabled)
                    {
                        Log.Info($"Cache initialized with a maximum size of {_fileHashFilter.MaximumCacheSize.ToString("N0")}");
                    }

                    if (_fileHashFilter.IsCacheCovering)
                    {
                        Log.Info("Cache covers entire table.");
                    }

                    _activeFilters |= FilterFlags.CustomFileHash;
                    Log.Info($"{filterName} initialized and ready.");
                }
                else
                {
                    Log.Info("{0} is not enabled for this case.", filterName);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Filter initialization failure. Filter: [{0}]. Details: {1}", filterName, ex.ToLogMessage());
                throw;
            }
        }

        /// <summary>
        /// Raised by the writer; the flag is acted on only in Execute's finally block.
        /// </summary>
        private void DifferentBitnessDataQueued()
        {
            WasDifferentBitnessDataQueued = true;
        }

        /// <summary>
        /// Refreshes progress so the agent still shows activity while the writer retries after a
        /// deadlock.
        /// </summary>
        private void DeadlockEncountered(int attempts)
        {
            UpdateProcess();
            Log.Warning(
                $"SQL deadlock detected (Attempt: {attempts.ToString()}) Root Id: {_writer.Rootdocument.Id.ToString()}, Document: {_writer.CurrentDocumentName} [{_writer.CurrentDocumentUri}]");
        }

        /// <summary>
        /// Copies container progress from a depth-0 document, or from the parent of a depth-1
        /// document, into the agent's progress. A pending cancellation is also passed on so that a
        /// long expansion stops.
        /// </summary>
        private void Expander_Pulse(DpsDocument doc)
        {
            string srcDocName = null;
            long? srcDocSize = null;

            if (doc != null)
            {
                srcDocName = doc.CompositeName;
                srcDocSize = doc.Size;

                if (doc.Depth == 0 && doc.ContainerProgress != null)
                {
                    AgentProgress.ContainerProcessed = doc.ContainerProgress.ContainerProcessed;
                    AgentProgress.ContainerPreviouslyProcessed = doc.ContainerProgress.ContainerPreviouslyProcessed;
                }
                else if (doc.Depth == 1 && doc.Parent.ContainerProgress != null)
                {
                    AgentProgress.ContainerProcessed = doc.Parent.ContainerProgress.ContainerProcessed;
                    AgentProgress.ContainerPreviouslyProcessed = doc.Parent.ContainerProgress.ContainerPreviouslyProcessed;
                }
            }

            UpdateProcess(false, false, srcDocName, srcDocSize);

            if (IsCancelled())
            {
                _fileExpander?.RequestCancel();
            }
        }

        /// <summary>
        /// A document without a SHA-1 is skipped. A match sets both the applied and hit bits, and a
        /// document that does not match gets neither.
        /// </summary>
        private void FilterItem(DpsDocument document)
        {
            if (string.IsNullOrEmpty(document.Sha1))
            {
                return;
            }

            if (_activeFilters.HasFlag(FilterFlags.DeNist) && _nistHashProvider.IsNist(document.Sha1))
            {
                document.FiltersApplied |= FilterFlags.DeNist;
                document.FiltersHit |= FilterFlags.DeNist;
            }

            if (_activeFilters.HasFlag(FilterFlags.CustomFileHash) && _fileHashFilter.Filter(document.Sha1))
            {
                document.FiltersApplied |= FilterFlags.CustomFileHash;
                document.FiltersHit |= FilterFlags.CustomFileHash;
            }
        }
        /// <summary>
        /// Writes back one less than the current attempt count, so 3 becomes 2. The state becomes
        /// Suspended when there was no progress and PartiallyAnalyzed otherwise.
        /// </summary>
        private void HandleCancellation(InventoryItem currentItem, AnalyzerQueueItem queueItem)
        {
            Log.Info("Cancellation detected, resetting attempt counter for item and exiting");
            _fileExpander?.RequestCancel();


            var processingState = queueItem.ProcessState == AnalysisProcessState.NotAnalyzed || queueItem.ProcessState == AnalysisProcessState.Suspended
                ? AnalysisProcessState.Suspended
                : AnalysisProcessState.PartiallyAnalyzed;
            analyzerQueue.ResetAttempts(queueItem.Id, queueItem.Attempts - 1, processingState);
        }

        /// <summary>
        /// At or above MaxAgentAttempts the item is removed from the queue; below it, the error
        /// text is stored on the queue item and the item stays queued.
        /// </summary>
        private void HandleException(InventoryItem currentItem, AnalyzerQueueItem queueItem, Exception ex)
        {
            Log.Error($"Error processing document - Id:[{currentItem.Id}], Filename:[{currentItem.GetFullPath(EdaCase)}].{Environment.NewLine} {ex.ToLogMessage()}.");

            if (queueItem.Attempts >= EdaCase.Properties.MaxAgentAttempts)
            {
                TooManyAttempts(currentItem, queueItem, ex);
            }
            else
            {
                Log.Info("File " + currentItem.Filename + " (Id: " + currentItem.Id + ") Another attempt will be made to process this file later.");
                analyzerQueue?.UpdateErrorMessageOnQueueItem(queueItem.Id, ex.ToString());
            }
        }

        /// <summary>
        /// Returns the offset at which expansion should resume. NotAnalyzed or FullyAnalyzed items
        /// on fewer than 2 attempts skip recovery; every other case rolls back earlier output, as a
        /// container when it is a mail store, archive, forensic image or UFDR, or else as a single
        /// item.
        /// </summary>
        private int ResumeFromPriorRun(InventoryItem currentItem, AnalyzerQueueItem queueItem, int workingSourceId, out bool itemRolledBack)
        {
            itemRolledBack = false;

            var rollbackContainer = queueItem.ProcessState == AnalysisProcessState.NotAnalyzed || queueItem.ProcessState == AnalysisProcessState.FullyAnalyzed;
            var resumeAtOffset = 0;

            // For example, a NotAnalyzed item on attempt 1 starts at offset 0, while a Suspended
            // item always goes through recovery.
            if (rollbackContainer && queueItem.Attempts < 2)
            {
                return resumeAtOffset;
            }

            var currentCategory = (FileCategory)currentItem.FileCat;

            Log.Info("Attempting recovery of current document. Id: " + currentItem.Id.ToString());
            if (currentCategory.IsMailStore() || currentCategory.IsArchiveOrForensicImage() || currentCategory.IsUfdr())
            {
                if (rollbackContainer)
                {
                    Log.Info("Rolling back a partially analyzed container. Id: " + currentItem.Id.ToString());
                }
                else
                {
                    Log.Info("Resetting container to resume from Suspend. Id: " + currentItem.Id.ToString());
                }

                // Only the writer decides whether rows were rolled back and where the container
                // resumes.
                resumeAtOffset = _writer.RollbackContainer(currentItem, queueItem, out itemRolledBack);
            }
            else
            {
                Log.Info("Rolling back item. Id: " + currentItem.Id.ToString());
                var exMgr = new ExceptionManager(EdaCase);
                exMgr.RollbackItem(currentItem, ProcessingSessionId);
                itemRolledBack = true;
            }

            Log.Info("Synchronizing source counters for recovery. SourceId: " + workingSourceId.ToString());
            // Counters are resynchronized after any rollback so that source totals reflect the
            // removed rows.
            EdaCase.SourceModel.SynchronizeAnalysisCounters(new int[] {workingSourceId});

            Log.Info("Recovery complete. Resume at offset: " + resumeAtOffset.ToString());
            return resumeAtOffset;
        }

       
        /// <summary>
        /// Runs identify, category mapping, hashing, decryption, filtering, extraction, caching and
        /// expansion in that order. Steps already marked in AppliedProcesses are skipped, and
        /// hashing comes before FilterItem because filtering needs the SHA-1.
        /// </summary>
        private DpsDocument SubProcessAnalysisItem(InventoryItem item, DpsDocument document, byte[] buffer, int resumeAtOffset)
        {
            if (_processFlags.HasFlag(SubProcessFlags.Identify) && !document.AppliedProcesses.HasFlag(SubProcessFlags.Identify))
            {
                _fileExpander.IdentifyFiletype(document, buffer);
            }

            //file identification might have changed the category in the file identify step
            if (!document.Mapped)
            {
                _fileExpander.MapCategory(document, buffer);
            }

            // Notes container, can't process any further on non compat bitness
            if (ProcessType == ProcessType.Process && document.FileCat.IsNotesStore())
            {
                // Returned unprocessed so AnalyzeDocument flags the item for the other bitness.
                document.IsIncorrectBitness = true;
                return document;
            }

            //fix up file category with conversion category after file identification
            if (document.FileCat.IsLooseEmail())
            {
                // The conversion returns a new DpsEmail object, and the non-email steps below are
                // skipped for it.
                document = document.NewEmailFromFile();
            }

            if (!(document is DpsEmail))
            {
                SetUfdrData(document);

                // Mail stores, forensic images, their segment files and UFDR files are not hashed
                // here.
                if (_processFlags.HasFlag(SubProcessFlags.Hash) && !document.FileCat.IsMailStore() && !document.FileCat.IsForensicImage()
                    && !document.FileCat.IsForensicImageSegmentFile() && !document.FileCat.IsUfdr())
                {
                    _fileExpander.HashDocument(document, buffer);
                }

                if (_processFlags.HasFlag(SubProcessFlags.Decrypt))
                {
                    _fileExpander.ExtractMetadata(document, buffer);
                    if (document.IsEncrypted.GetValueOrDefault())
                    {
                        // The buffer is passed by reference and may be replaced, so metadata is
                        // read again from the decrypted bytes.
                        _fileExpander.Decrypt(document, ref buffer, true);
                        _fileExpander.ExtractMetadata(document, buffer);
                    }
                }
                else if (_fileExpander.IsEncrypted(document, buffer))
                {
                    _fileExpander.Decrypt(document, ref buffer, true);
                }

                FilterItem(document);

                // Documents that hit either hash filter get no content extraction.
                if (!document.FiltersHit.HasFlag(FilterFlags.DeNist) && !document.FiltersHit.HasFlag(FilterFlags.CustomFileHash) && _processFlags.HasFlag(SubProcessFlags.Extract)
                    && _fileExpander.IsEligibleForContentExtraction(document, buffer))
                {
                    _fileExpander.ExtractContent(document, buffer, false);
                }
            }

            AssignDocExtension(document);

            // Because && binds tighter than ||, UFDR documents enter this branch whatever the
            // cache settings are.
            if (((EdaCase.Properties.CacheMailStores && document.FileCat.IsMailStore()) ||
                (EdaCase.Properties.CacheArchiveFiles && document.FileCat.IsArchiveOrForensicImage() || document.FileCat.IsUfdr())))
            {
                if (document.Depth == 0)
                {
                    if (document.IsDecrypted && document.FileCat == FileCategory.Ufdr)
                    {
                        _fileExpander.StageContainerForCaching(document, buffer);
                    }
                    else
                    {
                        // Files with long paths are not copied to the cache, but the top-level
                        // container is still inserted.
                        if (!document.WorkingFile.IsLongPath())
                        {
                            var cachedContainerPath = _containerCache.CopyToContainerCache(document, document.WorkingFile, false);
                            document.CachedContainerPath = cachedContainerPath;
                        }

                        _writer.InsertTopLevelContainer(document.CachedContainerPath, document.FileCat.IsMailStore());
                    }
                }
                else
                {
                    // Nested containers use their working file in place of a cached copy.
                    document.CachedContainerPath = document.WorkingFile;
                }
            }

            _writer.AttachManager.UpdateNode(document);
            // The node and the parent info are written before expansion, so the children can link
            // to them.
            _writer.UpdateParentInfoForMultiProcessing(item.Id, document);

            if (IsEligibleForExpansion(document))
            {
                document.AppliedProcesses |= SubProcessFlags.Expand;
                _fileExpander.ExpandAll(document, buffer, resumeAtOffset);

                if (_expanderCommitException != null)
                {
                    throw new Exception("Fatal error occurred committing expanded items to the store.", _expanderCommitException);
                }
            }
            return document;
        }

        /// <summary>
        /// MetaType 1 becomes an email, 0 an edoc and 2 a communication; any other value throws.
        /// Each positive status column marks its step as already applied, and stored filter hits
        /// are restored so that expansion and extraction respect them.
        /// </summary>
        private DpsDocument ToDpsDocument(InventoryItem item)
        {
            DpsDocument doc;
            switch (item.MetaType)
            {
                case 1:
                    doc = new DpsEmail
                    {
                        SuperType = DpsItemSuperTypes.Email
                    };
                    break;
                case 0:
                    doc = new DpsDocument
                    {
                        SuperType = DpsItemSuperTypes.Edoc
                    };
                    break;
                case 2:
                    doc = new DpsCommunication
                    {
                        SuperType = DpsItemSuperTypes.Communication
                    };
                    break;
                default:
                    throw new NotSupportedException($"Unsupported MetaType value {item.MetaType} on InventoryItem Id {item.Id}");
            }

            doc.EmbedOffset = item.EmbedOffset;
            doc.OriginatorCat = (FileCategory)item.Originator;
            doc.FileTitle = item.Filename;
            doc.FileType = item.FileType;
            doc.FileTypeDesc = item.FileTypeDesc;
            doc.OriginalFile = item.GetFullPath(EdaCase);
            doc.Size = item.Size;
            doc.Uuid = item.Uuid.Trim();
            doc.Depth = item.Lvl;
            doc.CompositeName = item.CompositeName;
            doc.CompositeUri = item.CompositeUri;
            doc.IsCompound = item.IsCompound.GetValueOrDefault();
            doc.IsCompoundChild = item.IsCompoundChild.GetValueOrDefault();

            if (item.DigestStatus > 0)
            {
                doc.AppliedProcesses |= SubProcessFlags.Hash;
                doc.Md5 = item.Md5Hash;
                doc.Sha1 = item.Sha1Hash;
            }

            if (item.IdentStatus > 0)
            {
                doc.AppliedProcesses |= SubProcessFlags.Identify;
                // The category is mapped without a buffer, using the stored identification only.
                _fileExpander.MapCategory(doc, null);
            }

            if (item.ListingStatus > 0)
            {
                doc.AppliedProcesses |= SubProcessFlags.Expand;
            }

            if (item.MetaStatus > 0)
            {
                doc.AppliedProcesses |= SubProcessFlags.Decrypt;
                doc.IsEncrypted = item.Encrypted;
                doc.IsDecrypted = item.Decrypted;
                doc.Password = item.Password;
            }

            if (item.ContentStatus > 0)
            {
                doc.AppliedProcesses |= SubProcessFlags.Extract;
                doc.HasValidContent = item.ContentPresent;
            }

            doc.PlatformFlags = (uint)item.Platform;
            doc.StorageFlags = (uint)item.StorageMethod;
            doc.ContentFlags = (uint)item.ContentType;

            if (item.Nist > 0)
            {
                doc.FiltersHit |= FilterFlags.DeNist;
            }

            if (item.CustomFileHash > 0)
            {
                doc.FiltersHit |= FilterFlags.CustomFileHash;
            }

            return doc;
        }

        /// <summary>
        /// Returns the last entry, with its Parent links running back to the first entry; dates are
        /// filled from the last inventory item.
        /// </summary>
        private DpsDocument ToDpsDocuments(List<InventoryItem> items)
        {
            DpsDocument rootDoc = null;
            DpsDocument prevParentDoc = null;
            foreach (var item in items)
            {
                rootDoc = ToDpsDocument(item);
                if (prevParentDoc != null)
                {
                    rootDoc.Parent = prevParentDoc;
                }

                prevParentDoc = rootDoc;
            }

            InitializeDocDates(rootDoc, items.Last());

            return rootDoc;
        }

        /// <summary>
        /// Depth 0 takes the file-system dates. Deeper documents use the dates of the parent's
        /// eDocument, or else the parent email's Sent time or communication's DateSent for both
        /// dates, and keep their dates when none of these exist.
        /// </summary>
        private void InitializeDocDates(DpsDocument doc, InventoryItem item)
        {
            if (doc.Depth == 0)
            {
                doc.Created = item.FsCreated.GetValueOrDefault().SanitizeDateTime();
                doc.LastMod = item.FsLastMod.GetValueOrDefault().SanitizeDateTime();
                doc.DateSource = DocDateSource.FileSystem;
            }
            else
            {
                var eDocument = EdaCase.EDocumentModel.GetEDocForInventoryItem(item.Pid);
                if (eDocument != null)
                {
                    doc.UpdateDates(eDocument.DocCreated.GetValueOrDefault(), eDocument.DocLastMod.GetValueOrDefault(), DocDateSource.EmbeddedMetadata);
                }
                else
                {
                    var email = EdaCase.EmailModel.GetEmailForInventoryItem(item.Pid);
                    if (email != null)
                    {
                        var date = email.Sent.GetValueOrDefault();
                        doc.UpdateDates(date, date, DocDateSource.EmbeddedMetadata);
                    }
                    else
                    {
                        var communicationItem = EdaCase.CommunicationItemModel.GetCommunicationItemForInventoryId(item.Pid);

                        if (communicationItem != null)
                        {
                            var date = communicationItem.DateSent.GetValueOrDefault();
                            doc.UpdateDates(date, date, DocDateSource.EmbeddedMetadata);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds an optional chunk description from AdditionalData, as a ChunkInfo for mail stores
        /// or JSON for UFDR. It then removes the item and logs the exception, which is null when
        /// called from Execute's attempt check.
        /// </summary>
        private void TooManyAttempts(InventoryItem currentItem, AnalyzerQueueItem queueItem, Exception ex)
        {
            string chunkString = string.Empty;
            FileCategory category = (FileCategory)currentItem.FileCat;

            if (!string.IsNullOrEmpty(queueItem.AdditionalData))
            {
                try
                {
                    chunkString = "Chunk: [Offset: {0}, Count: {1}]";

                    if (category.IsMailStore())
                    {
                        var chunkInfo = ChunkInfo.GetDeserializedChunkInfo(queueItem.AdditionalData);
                        chunkString = string.Format(chunkString, chunkInfo.Offset, chunkInfo.Count);
                    }
                    else if (category.IsUfdr())
                    {
                        var ufdrFile = JsonConvert.DeserializeObject<CellebriteChunkFile>(queueItem.AdditionalData);
                        chunkString = string.Format(chunkString, ufdrFile.Chunk.UfdrItemStart, ufdrFile.Chunk.ItemCount);
                    }
                }
                catch
                {
                    // A parse failure only changes the log text; the item is still removed.
                    chunkString = "Chunk: Unable to read chunk data";
                }
            }


            var idString = $"Id: [{currentItem.Id}], Filename: [{currentItem.GetFullPath(EdaCase)}]";
            var chunkDataString = string.IsNullOrEmpty(chunkString) ? "" : ", " + chunkString;

            Log.Info(idString + chunkDataString + $") has exceeded max Analysis attempts of {EdaCase.Properties.MaxAgentAttempts} and will be removed from the processing queue.");

            analyzerQueue.DequeueAndLogException(queueItem, currentItem.GetFullPath(EdaCase), AgentInstanceId, ex);
        }

        /// <summary>
        /// Pairs an inventory id with the action recorded for it, until the loop ends and the queue
        /// is updated.
        /// </summary>
        private class ThirtyTwoBitItem
        {
            public AnalysisActionType ActionType { get; set; }
            public int Id { get; set; }
        }
    }
}
