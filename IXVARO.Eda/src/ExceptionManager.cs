/*
 * Turns recorded processing exceptions back into queued work. ReProcess walks the exception list,
 * picks a recovery path by exception type and activity, and deletes each exception record it
 * handles. Recovery either writes directly to the inventory, analyzer, process or indexer queues
 * or, when a workflow cannot take queued work, records processing-session items and jobs instead.
 * GetWorkflow hands out one workflow per exception type from the WFLookup cache, which ReProcess
 * resets at the start of every call. After the loop, each collected workflow that can execute is
 * queued, source reprocessing counters are synced and the case is flagged as having pending work.
 * Reanalysis first rolls an item back: its attachments and derived data are removed, and its index
 * entry and cached files are queued for deletion.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using VELMELIA.Logging;
using IXVARO.Eda.Filters;
using IXVARO.Eda.Data;
using IXVARO.Eda.Models;
using IXVARO.Eda.Models.Management;
using IXVARO.EdaData;
using IXVARO.EdaData.Exceptions;
using IXVARO.EdaData.Inventory;
using IXVARO.EdaData.Sources;
using IXVARO.FileIdentification;

namespace IXVARO.Eda
{
    public class ExceptionManager : DataManagerBase
    {
        /// <summary>
        /// Built once from the same case in the constructor; it creates the per-type workflows in
        /// GetWorkflow and queues the executable ones at the end of ReProcess.
        /// </summary>
        private readonly WorkflowManager WFManager;
        /// <summary>
        /// Per-run cache from exception type to workflow. It is null until the first ReProcess call
        /// and is replaced with an empty dictionary at the start of each run, and GetWorkflow reads
        /// it directly.
        /// </summary>
        private Dictionary<EdaExceptionType, WorkflowModel> WFLookup; 

        public ExceptionManager(IEdaCase edaCase) : base(edaCase)
        {
            WFManager = new WorkflowManager(edaCase);
        }

        /// <summary>
        ///     Queues the exceptions provided for re processing
        /// </summary>
        /// <param name="exceptions"></param>
        /// <param name="exceptionIdsToExclude">IDs of exceptions to be excluded from re-processing</param>
        /// <param name="canceler"></param>
        /// <param name="progress"></param>
        public void ReProcess(IEnumerable<ExceptionItem> exceptions, IEnumerable<int> exceptionIdsToExclude = null, Func<bool> canceler = null, Action<int> progress = null)
        {
            // Materializes the input once, so it is not enumerated again when its length is read
            // for the log count and for progress.
            var exceptionList = exceptions as ExceptionItem[] ?? exceptions.ToArray();
            // A null exclusion list is treated as empty, so the Contains check in the loop needs
            // no null guard.
            List<int> excludedExceptionIds = (exceptionIdsToExclude != null) ? exceptionIdsToExclude.ToList() : null;

            if (excludedExceptionIds == null)
            {
                excludedExceptionIds = new List<int>();
            }
            // Used only for the log: list length minus exclusion count, so 10 exceptions with 2
            // excluded ids logs 8.
            int exceptionsToBeReprocessed = exceptionList.Length - excludedExceptionIds.Count;
            Log.Info("Queuing re-processing for {0:N0} exceptions", exceptionsToBeReprocessed);

            var isCanceled = false;
            var processedExceptionsCount = 0;
            // Counts handled exceptions whether they were queued directly or turned into jobs. A
            // non-zero count flags the case as having pending work.
            var numReProcessed = 0;
            // Source ids of items sent to reanalysis. They are passed to
            // SynchronizeReprocessingCounters after the loop, including when the run was canceled.
            var updateSrcReprocessingSet = new HashSet<int>();

            try
            {
                // A fresh cache per call, so workflows are never shared between ReProcess runs.
                // edaWorkflows collects the workflows that get queued after the loop.
                WFLookup = new Dictionary<EdaExceptionType, WorkflowModel>();
                var edaWorkflows = new HashSet<WorkflowModel>();
           
                foreach (var ex in exceptionList)
                {
                    // Canceling stops the loop but not the method: workflows and source ids
                    // gathered so far are still queued and synced below, and exceptions already
                    // handled stay deleted.
                    if (canceler != null)
                    {
                        isCanceled = canceler();
                        if (isCanceled)
                        {
                            break;
                        }
                    }

                    // Report our status to our caller
                    if (progress != null)
                    {
                        // The percentage is computed before the exclusion check, so excluded
                        // exceptions still advance progress. Integer math gives 300 / 8 = 37 for
                        // the 3rd of 8. An empty list never enters the loop, so there is no
                        // division by zero.
                        progress(++processedExceptionsCount * 100 / exceptionList.Length);
                    }

                    // Excluded exceptions are skipped before any work and without deletion, so
                    // their records remain.
                    if (excludedExceptionIds.Contains(ex.Id))
                    {
                        continue;
                    }

                    InventoryItem inputItem = null;
                    // An exception pointing at an inventory item that no longer exists is skipped
                    // and kept. An exception with no inventory id goes on with inputItem null,
                    // which only some branches accept.
                    if (ex.InventoryId != null)
                    {
                        inputItem = EdaCase.InventoryItemModel.GetInventoryItem(ex.InventoryId.Value);

                        if (inputItem == null)
                            continue;
                    }

                    // Declared per iteration, so it starts false for each exception. Only the
                    // TextBased and LangIdError branches change it.
                    var shouldQueueForReAnalysis = false;
                    // Branches that end in continue leave the exception record in place. Branches
                    // that end in break reach DeleteException below.
                    switch (ex.ExceptionType)
                    {
                        case EdaExceptionType.DeleteOnly: //Delete source items only, no reinventory or reanalyze required
                        case EdaExceptionType.IeFileNotFound:
                            {

                                // A null SourceId becomes 0 here, and a source that is not found
                                // skips the exception.
                                Source src = EdaCase.SourceModel.GetSource(ex.SourceId.GetValueOrDefault());
                                if (src == null)
                                    continue;

                                var wfModel = GetWorkflow(DefinedWorkflowType.Analysis, ex);

                                // Every branch uses the same two recovery styles. When the
                                // workflow can take queued work, the work goes straight into a
                                // queue. Otherwise the same work is recorded as processing-session
                                // items and jobs under the workflow's session.
                                if (wfModel.CanQueueWork)
                                {
                                    EdaCase.InventoryQueueModel.EnqueueSource(src, wfModel.ProcessingSessionId, InventoryProcessState.Ready); 
                                    edaWorkflows.Add(wfModel);
                                }
                                else
                                {
                                    // Registers the source with the session, adds a
                                    // source-inventory job, and marks the source's inventory state
                                    // as queued with analysis not queued.
                                    EdaCase.ProcessingSessionModel.AddProcessingSessionItem(new ProcessingSessionItem { ProcSessId = wfModel.ProcessingSessionId, SourceId = src.Id });
                                    EdaCase.JobsModel.AddJob(Activities.Inventory, src.Id, WorkType.SourceInventory.ToString(), wfModel.ProcessingSessionId);
                                    EdaCase.SourceModel.SetSourceStates(new[] { src.Id }, AnalysisState.NotQueued, SourceState.Inventoried, InventoryState.Queued);
                                }

                                ++numReProcessed;
                            }
                            break;

                        case EdaExceptionType.FileNotFound:
                        case EdaExceptionType.Invalid:
                        case EdaExceptionType.ProcessError:
                        case EdaExceptionType.ExtractException:
                        case EdaExceptionType.MailBox:
                        case EdaExceptionType.Splitter:
                        case EdaExceptionType.BlankDoc:
                        case EdaExceptionType.UnsupportedCommType:
                        case EdaExceptionType.OleError:
                        case EdaExceptionType.PstCorrupt:
                        case EdaExceptionType.PstError:
                        case EdaExceptionType.Compound:
                        case EdaExceptionType.GenericFileError:
                        case EdaExceptionType.PasswordProtected:
                        case EdaExceptionType.Timeout:
                        case EdaExceptionType.EmbeddedError:
                        case EdaExceptionType.CorruptFile:

                            // These types need the inventory item, which is rolled back and
                            // reanalyzed.
                            if (inputItem == null)
                                continue;

                            // shouldQueueForReAnalysis is still false here, so in Eda mode the
                            // workflow is named after the exception type, for example
                            // "Reprocessing Timeout".
                            var wfModelA = GetWorkflow(DefinedWorkflowType.Analysis, ex, shouldQueueForReAnalysis);
                            if (wfModelA.CanQueueWork)
                            {
                                QueueForReAnalysis(inputItem, wfModelA.ProcessingSessionId);
                                edaWorkflows.Add(wfModelA);
                                // Only items with a positive source id feed the counter sync, and
                                // the set keeps each source once.
                                if (inputItem.SourceId > 0 && updateSrcReprocessingSet.Contains(inputItem.SourceId) == false)
                                {
                                    updateSrcReprocessingSet.Add(inputItem.SourceId);
                                }
                            }
                            else
                            {
                                // Registers the item with the session and adds an item-inventory
                                // job in place of the direct reanalysis.
                                EdaCase.ProcessingSessionModel.AddProcessingSessionItem(new ProcessingSessionItem { ProcSessId = wfModelA.ProcessingSessionId, InventoryItemId = inputItem.Id });
                                EdaCase.JobsModel.AddJob(Activities.Inventory, inputItem.Id, WorkType.ItemInventory.ToString(), wfModelA.ProcessingSessionId);
                            }

                            ++numReProcessed;
                            break;


                        case EdaExceptionType.Deduplication:
                            // Config holds the dedupe mode name and defaults to Incremental when
                            // null. Text that names no mode makes Enum.Parse throw, which the
                            // catch below logs and rethrows, ending the run.
                            var dedupeMode = (DeduplicationMode) Enum.Parse(typeof(DeduplicationMode), ex.Config ?? DeduplicationMode.Incremental.ToString()); 

                            var wfModelD = GetWorkflow(DefinedWorkflowType.Analysis, ex);
                            if (wfModelD.CanQueueWork)
                            {
                                // isReprocess true labels the dedupe job "ReProcess", and a
                                // word-indexer job is added after it.
                                QueueForReDeduplication(dedupeMode, true, wfModelD.ProcessingSessionId);
                                edaWorkflows.Add(wfModelD);
                            }
                            else
                            {
                                // Moves the failed session's dedupe items to the new session
                                // before the job is added. The job carries the mode as its item id
                                // and the type name "Deduplicate|ReProcess".
                                AddDedupeProcessingSessionItems(ex.ProcSessId, wfModelD.ProcessingSessionId);

                                var thisWorkTypeName = WorkType.Deduplicate + "|ReProcess";
                                EdaCase.JobsModel.AddJob(Activities.Inventory, (int) dedupeMode, thisWorkTypeName, wfModelD.ProcessingSessionId);
                            }

                            ++numReProcessed;
                            break;
                        
                        case EdaExceptionType.TextBased:
                            if (inputItem == null)
                                continue;
                                var fileCat = (FileCategory)inputItem.FileCat;
                                // Email and communication items are reanalyzed only if they also
                                // carry one of the listed exception types. Every other file
                                // category is always reanalyzed. When reanalysis is not chosen,
                                // only the hash is redone.
                                shouldQueueForReAnalysis = fileCat.IsEmail() || fileCat.IsCommunication() ? EdaCase.ExceptionsModel.DoesInventoryItemHaveExceptionTypes(inputItem.Id, new List<EdaExceptionType>
                                {
                                    EdaExceptionType.ProcessError, EdaExceptionType.ExtractException,
                                    EdaExceptionType.MailBox, EdaExceptionType.BlankDoc, EdaExceptionType.Splitter,
                                    EdaExceptionType.PstError, EdaExceptionType.PstCorrupt
                                }) : true;

                            var wfModelTb = GetWorkflow(DefinedWorkflowType.Analysis, ex, shouldQueueForReAnalysis);

                            if (wfModelTb.CanQueueWork)
                            {
                                if (shouldQueueForReAnalysis)
                                {
                                    QueueForReAnalysis(inputItem, wfModelTb.ProcessingSessionId);
                                    if (inputItem.SourceId > 0 && updateSrcReprocessingSet.Contains(inputItem.SourceId) == false)
                                    {
                                        updateSrcReprocessingSet.Add(inputItem.SourceId);
                                    }
                                }
                                else
                                {
                                    // The rehash process comes from the failed activity, followed
                                    // by a dedupe job and a word-indexer job under the same
                                    // session.
                                    QueueForReHashing(inputItem.Id, ex.Activity.ToProcess(), wfModelTb.ProcessingSessionId);
                                }

                                edaWorkflows.Add(wfModelTb);
                            }
                            else
                            {
                                // The session item is added for both the reanalysis job and the
                                // rehash job.
                                EdaCase.ProcessingSessionModel.AddProcessingSessionItem(new ProcessingSessionItem { ProcSessId = wfModelTb.ProcessingSessionId, InventoryItemId = inputItem.Id });

                                if (shouldQueueForReAnalysis)
                                {
                                    EdaCase.JobsModel.AddJob(Activities.Inventory, inputItem.Id, WorkType.ItemInventory.ToString(), wfModelTb.ProcessingSessionId);
                                }
                                else
                                {
                                    // ItemHashE01 failures get the E01 rehash work type, and every
                                    // other activity gets the plain one.
                                    var wt = ex.Activity == Activities.ItemHashE01 ? WorkType.ReItemHashE01 : WorkType.ReItemHash;
                                    EdaCase.JobsModel.AddJob(Activities.Inventory, inputItem.Id, wt.ToString(), wfModelTb.ProcessingSessionId);
                                }
                            }

                            ++numReProcessed;
                            break;

                        case EdaExceptionType.LangIdError:
                            if (inputItem == null)
                                continue;

                            // Uses the TextBased rule for every file category, with a list that
                            // leaves out PstCorrupt. Without a match, only language identification
                            // is redone.
                            shouldQueueForReAnalysis = EdaCase.ExceptionsModel.DoesInventoryItemHaveExceptionTypes(inputItem.Id, new List<EdaExceptionType>
                                {
                                    EdaExceptionType.ProcessError, EdaExceptionType.ExtractException,
                                    EdaExceptionType.MailBox, EdaExceptionType.BlankDoc, EdaExceptionType.Splitter,
                                    EdaExceptionType.PstError
                                });

                            var wfModelLI = GetWorkflow(DefinedWorkflowType.Analysis, ex, shouldQueueForReAnalysis);
                            if (wfModelLI.CanQueueWork)
                            {
                                if (shouldQueueForReAnalysis)
                                {
                                    QueueForReAnalysis(inputItem, wfModelLI.ProcessingSessionId);
                                    if (inputItem.SourceId > 0 && updateSrcReprocessingSet.Contains(inputItem.SourceId) == false)
                                    {
                                        updateSrcReprocessingSet.Add(inputItem.SourceId);
                                    }
                                }
                                else
                                {
                                    QueueForReLanguageId(inputItem.Id, wfModelLI.ProcessingSessionId);
                                }

                                edaWorkflows.Add(wfModelLI);
                            }
                            else
                            {
                                EdaCase.ProcessingSessionModel.AddProcessingSessionItem(new ProcessingSessionItem { ProcSessId = wfModelLI.ProcessingSessionId, InventoryItemId = inputItem.Id });

                                if (shouldQueueForReAnalysis)
                                {
                                    EdaCase.JobsModel.AddJob(Activities.Inventory, inputItem.Id, WorkType.ItemInventory.ToString(), wfModelLI.ProcessingSessionId);

                                }
                                else
                                {
                                    EdaCase.JobsModel.AddJob(Activities.Inventory, inputItem.Id, WorkType.LangId.ToString(), wfModelLI.ProcessingSessionId);
                                }
                            }

                            ++numReProcessed;
                            break;

                        case EdaExceptionType.Filter:
                            // A continue inside these inner switches continues the outer foreach,
                            // so an unlisted activity skips the exception without deleting it.
                            switch (ex.Activity)
                            {
                                case Activities.NistDeNist:
                                {
                                    var wfModelF = GetWorkflow(DefinedWorkflowType.Analysis, ex);
                                    if (wfModelF.CanQueueWork)
                                    {
                                        // NIST filtering gets its own job, queued before the
                                        // word-indexer job.
                                        QueueForReFiltering(queueNist: true, procSessId: wfModelF.ProcessingSessionId);
                                        edaWorkflows.Add(wfModelF);
                                    }
                                    else
                                    {
                                        AddFilterProcessingSessionItems(ex.ProcSessId, wfModelF.ProcessingSessionId);
                                        // Item id 1 here pairs with queueNist: true above, while
                                        // the Filter case uses 0.
                                        EdaCase.JobsModel.AddJob(Activities.Inventory, 1, WorkType.AllRuleFilter.ToString(), wfModelF.ProcessingSessionId);
                                    }

                                    ++numReProcessed;
                                    break;
                                }
                                case Activities.Filter:
                                {
                                    var wfModelF = GetWorkflow(DefinedWorkflowType.Analysis, ex);
                                    if (wfModelF.CanQueueWork)
                                    {
                                        QueueForReFiltering(queueNist: false, procSessId: wfModelF.ProcessingSessionId);
                                        edaWorkflows.Add(wfModelF);
                                    }
                                    else
                                    {
                                        AddFilterProcessingSessionItems(ex.ProcSessId, wfModelF.ProcessingSessionId);
                                        EdaCase.JobsModel.AddJob(Activities.Inventory, 0, WorkType.AllRuleFilter.ToString(), wfModelF.ProcessingSessionId);
                                    }

                                    ++numReProcessed;
                                    break;
                                }
                                case Activities.TextRecFilter:
                                {
                                    var wfModelF = GetWorkflow(DefinedWorkflowType.Analysis, ex);
                                    // When work can be queued, nothing is enqueued beyond the
                                    // workflow itself. Otherwise a job is added with session 0
                                    // rather than the workflow's session.
                                    if (wfModelF.CanQueueWork)
                                    {
                                        edaWorkflows.Add(wfModelF);
                                    }
                                    else
                                    {
                                        EdaCase.JobsModel.AddJob(Activities.TextRecFilter, 0, "", 0);
                                    }

                                    ++numReProcessed;
                                    break;
                                }
                                default:
                                    continue;
                            }
                            break;

                        case EdaExceptionType.IndexingError:
                            var index = 0;
                            // Config must parse as an integer index for the append, remove,
                            // rebuild and supplement operations. A failed parse leaves index at 0
                            // and skips the exception.
                            var success = Int32.TryParse(ex.Config, out index);

                            WorkflowModel wfModelI = null;

                            switch (ex.Activity)
                            {
                                case Activities.IndexAppend:
                                    // The workflow is fetched, and so created and cached for this
                                    // exception type, before the parse check, so a later
                                    // IndexingError in the same run reuses it. These four
                                    // operations enqueue without checking CanQueueWork.
                                    wfModelI = GetWorkflow(DefinedWorkflowType.Indexing, ex);

                                    if (success == false)
                                        continue;

                                    EdaCase.IndexerQueueModel.EnqueueOperationSingle(IndexOperation.Append, index, wfModelI.ProcessingSessionId);
                                    edaWorkflows.Add(wfModelI);
                                    ++numReProcessed;
                                    break;

                                case Activities.IndexRemove:
                                    wfModelI = GetWorkflow(DefinedWorkflowType.Indexing, ex);
                                    if (success == false)
                                        continue;

                                    EdaCase.IndexerQueueModel.EnqueueOperationSingle(IndexOperation.Remove, index, wfModelI.ProcessingSessionId);
                                    edaWorkflows.Add(wfModelI);
                                    ++numReProcessed;
                                    break;

                                case Activities.IndexRebuild:
                                    // Rebuild and supplement ask for their own workflow types, but
                                    // the cache is keyed by exception type. Whichever
                                    // IndexingError comes first fixes the workflow for the rest of
                                    // the run.
                                    wfModelI = GetWorkflow(DefinedWorkflowType.Rebuild, ex);
                                    if (success == false)
                                        continue;

                                    EdaCase.IndexerQueueModel.EnqueueOperationSingle(IndexOperation.Rebuild, index, wfModelI.ProcessingSessionId);
                                    edaWorkflows.Add(wfModelI);
                                    ++numReProcessed;
                                    break;

                                case Activities.IndexSupplement:
                                    wfModelI = GetWorkflow(DefinedWorkflowType.Supplement, ex);
                                    if (success == false)
                                        continue;

                                    EdaCase.IndexerQueueModel.EnqueueOperationSingle(IndexOperation.Supplement, index, wfModelI.ProcessingSessionId);
                                    edaWorkflows.Add(wfModelI);
                                    ++numReProcessed;
                                    break;

                                // Optimize and search-mode updates need no index number. Like
                                // TextRecFilter, they add a job only when the workflow cannot take
                                // queued work.
                                case Activities.IndexOptimize:
                                    wfModelI = GetWorkflow(DefinedWorkflowType.Indexing, ex);
                                    if (wfModelI.CanQueueWork)
                                    {
                                        edaWorkflows.Add(wfModelI);
                                    }
                                    else
                                    {
                                        EdaCase.JobsModel.AddJob(Activities.IndexOptimize, 0, "", wfModelI.ProcessingSessionId);
                                    }

                                    ++numReProcessed;
                                    break;

                                case Activities.UpdateIndexSearchMode:
                                    wfModelI = GetWorkflow(DefinedWorkflowType.Indexing, ex);
                                    if (wfModelI.CanQueueWork)
                                    {
                                        edaWorkflows.Add(wfModelI);
                                    }
                                    else
                                    {
                                        EdaCase.JobsModel.AddJob(Activities.UpdateIndexSearchMode, 0, "", wfModelI.ProcessingSessionId);
                                    }

                                    ++numReProcessed;
                                    break;

                                default:
                                    continue;
                            }
                            break;

                        case EdaExceptionType.Ocr:
                        case EdaExceptionType.ImageConversion:
                            // A non-null InventoryId means inputItem was found, since a missing
                            // item already skipped the exception above.
                            if (ex.InventoryId == null)
                                continue;

                            // Reuses the wfModelI variable declared in the IndexingError section.
                            // The item goes to the indexer queue without a CanQueueWork check.
                            wfModelI = GetWorkflow(DefinedWorkflowType.Indexing, ex);
                            EdaCase.IndexerQueueModel.QueueItemsForIndexer(inputItem, wfModelI.ProcessingSessionId);

                            edaWorkflows.Add(wfModelI);

                            ++numReProcessed;
                            break;

                        default:
                            continue;
                    }

                    // Reached only through a break, so every deleted exception had its recovery
                    // queued or recorded first.
                    EdaCase.ExceptionsModel.DeleteException(ex.Id);
                }

                // A cached workflow serves all exceptions of its type, so the set queues each
                // workflow at most once. Workflows that cannot execute are left unqueued.
                foreach (var wfm in edaWorkflows)
                {
                    if (wfm.CanExecute)
                        WFManager.QueueWorkflow(wfm);
                }

                // Make sure the source table's # reprocessed count is up-to-date
                EdaCase.SourceModel.SynchronizeReprocessingCounters(updateSrcReprocessingSet);

                if (numReProcessed > 0)
                {
                    // put the case in to a state that indicates work is queued
                    EdaCase.EdaEnvironment.CaseListings.SetWorkPendingState(EdaCase, true);
                }

                // Reports the count of handled exceptions and whether the loop stopped early.
                Log.Info("{0:N0} items were re-queued for re-processing", numReProcessed);
                Log.Info(isCanceled ? "Process was canceled by the user" : "Process completed successfully");
            }
            catch (Exception ex)
            {
                // Logs and rethrows. Exceptions already deleted and work already queued before the
                // failure stay as they are, and the collected workflows are not queued.
                Log.Error("Queue for re-processing failed. Details: " + ex.ToLogMessage());
                throw;
            }
        }

        /// <summary>
        /// Moves dedupe bookkeeping from the exception's original session to the new workflow
        /// session: the old session's items are added to the new one, then the dedupe records are
        /// repointed. Nothing happens when both ids match, when the new id is 0, or when the old
        /// session has no items.
        /// </summary>
        private void AddDedupeProcessingSessionItems(int oldProcSessId, int newProcSessId)
        {
            if (oldProcSessId == newProcSessId || newProcSessId == 0)
                return;

            // The provider's mode is fixed at Incremental here, whatever mode the exception's
            // Config named.
            var dedupe = new DeduplicationProvider(EdaCase, DeduplicationMode.Incremental);
            var itemList = dedupe.GetDedupeSessionItems(oldProcSessId);
            if (itemList.Any() == false)
                return;

            EdaCase.ProcessingSessionModel.AddProcessingSessionInventoryIds(newProcSessId, itemList);

            dedupe.UpdateDedupeProcessingSessionId(oldProcSessId, newProcSessId);
        }

        /// <summary>
        /// Same steps as AddDedupeProcessingSessionItems, applied to the old session's filter
        /// results through FiltersModel.
        /// </summary>
        private void AddFilterProcessingSessionItems(int oldProcSessId, int newProcSessId)
        {
            if (oldProcSessId == newProcSessId || newProcSessId == 0)
                return;

            var filterItemList = EdaCase.FiltersModel.GetFilterSessionItems(oldProcSessId);
            if (filterItemList.Any() == false)
                return;

            EdaCase.ProcessingSessionModel.AddProcessingSessionInventoryIds(newProcSessId, filterItemList);

            EdaCase.FiltersModel.UpdateProcessingSessionId(oldProcSessId, newProcSessId);
        }

        /// <summary>
        /// Looks the item up by id. An unknown id yields null, which the private overload turns
        /// into a return of 0 with nothing queued. Otherwise the item's source id is returned.
        /// </summary>
        internal int QueueForReAnalysis(int inventoryId, int procSessId)
        {
            var inputItem = EdaCase.InventoryItemModel.GetInventoryItem(inventoryId);
            return QueueForReAnalysis(inputItem, procSessId);
        }

        /// <summary>
        /// Adds a dedupe job carrying the mode as its item id, labelled "ReProcess" when
        /// isReprocess, and then a word-indexer job in the same session.
        /// </summary>
        internal void QueueForReDeduplication(DeduplicationMode dedupeMode, bool isReprocess, int procSessId)
        {
            var jObj = EdaCase.JobsModel;

            jObj.AddJob(Activities.Deduplication, (int)dedupeMode, isReprocess ? "ReProcess" : String.Empty, procSessId);

            jObj.AddJob(Activities.WordIndexer, 0, "", procSessId);
        }

        /// <summary>
        /// Queues the single item for the given process, then adds a dedupe job with item id 0 and
        /// a word-indexer job under the same session.
        /// </summary>
        internal void QueueForReHashing(int inventoryId, IXVARO.EdaData.Processes process, int procSessId)
        {
            EdaCase.ProcessQueueModel.EnqueueSingle(inventoryId, process, procSessId);
            var jObj = EdaCase.JobsModel;

            jObj.AddJob(Activities.Deduplication, 0, "", procSessId);
            jObj.AddJob(Activities.WordIndexer, 0, "", procSessId);
        }

        /// <summary>
        /// The NIST filter job is optional, and the word-indexer job is always added.
        /// </summary>
        internal void QueueForReFiltering(bool queueNist, int procSessId)
        {
            var jObj = EdaCase.JobsModel;
            if (queueNist)
            {
                jObj.AddJob(Activities.NistFilter, 0, String.Empty, procSessId);
            }
            jObj.AddJob(Activities.WordIndexer, 0, String.Empty, procSessId);
        }

        /// <summary>
        /// Queues language identification for one item, followed by a word-indexer job in the same
        /// session.
        /// </summary>
        internal void QueueForReLanguageId(int inventoryId, int procSessId)
        {
            EdaCase.ProcessQueueModel.EnqueueSingle(inventoryId, IXVARO.EdaData.Processes.LanguageIdentification, procSessId);
            EdaCase.JobsModel.AddJob(Activities.WordIndexer, 0, "", procSessId);
        }

        /// <summary>
        /// Undoes an item's processing ahead of reanalysis. It deletes descendant documents, clears
        /// any duplicate reference, queues index removal when the item has an index id, resets the
        /// item's database data, and queues its cached files for physical deletion, all under
        /// procSessId. A null item does nothing.
        /// </summary>
        internal void RollbackItem(InventoryItem inputItem, int procSessId)
        {
            if (inputItem == null)
            {
                return;
            }
            Log.Info("Target document details; Id:{0}, FileName:{1}, CustodianId:{2}, SourceId:{3}, CompositeName:{4}", inputItem.Id, inputItem.Filename, inputItem.CustodianId, inputItem.SourceId, inputItem.CompositeName);

            var dedupeProv = new DeduplicationProvider(EdaCase, DeduplicationMode.Incremental);
            var delMgr = new DeleteManager(EdaCase);

            // remove attachments
            var children = EdaCase.InventoryItemModel.GetDescendantDocIds(new[] { inputItem.Id });
            // Descendants are looked up for the item id, and their bulk delete runs under the long
            // command timeout.
            if (children.Count > 0)
            {
                Log.Info("Deleting {0:N0} attachments from target document", children.Count);
                CommandTimeout = LongCommandTimeout;
                delMgr.DeleteDocuments(children, false, false, true, procSessId);
            }
            else
            {
                Log.Info("Target document does not require removal of any records");
            }

            // may need to remove reference if this item was a dupe duplicator
            dedupeProv.UnDuplicateItem(inputItem);

            // Only an IndexId above 0 is queued for removal from the index.
            if (inputItem.IndexId > 0)
            {
                Log.Info("Queueing target record for removal from the index");
                // remove from index
                EdaCase.IndexerQueueModel.QueueItemForDelete(inputItem, procSessId);
            }

            Log.Info("Removing any cached files");
            // The cached-file list is read before ResetItemData runs, so it is gathered while the
            // item's database records still exist. The files are queued for deletion afterwards.
            var files = EdaCase.InventoryItemModel.GetCachedFilesForDocument(inputItem.Id);

            // cleanup db
            Log.Info("Deleting database dependencies and resetting metadata for target record.");
            EdaCase.InventoryItemModel.ResetItemData(inputItem.Id);
            EdaCase.FileDeleteQueueModel.Enqueue(files, FileDeleteType.PhysicalFile, procSessId);
        }

        /// <summary>
        /// Returns a Workflow (new or cached) for rebuilding a processing session that was associated with exceptions.
        /// </summary>
        /// <param name="workflowType">EDA or TURBO</param>
        /// <param name="exception">EdaException marked for reprocessing.</param>
        /// <param name="shouldQueueForReAnalysis">ProcSess is returned based on if the item for reanalysis or rollback.</param>
        private WorkflowModel GetWorkflow(DefinedWorkflowType workflowType, ExceptionItem exception, bool shouldQueueForReAnalysis = false)
        {
            // Default the workflow name to generic
            var defaultWorkflowName = "Reprocessing errors";
            // These are local copies that TurboImport mode overrides. They become the cache key
            // and the new workflow's session.
            var exceptionType = exception.ExceptionType;
            var procSessId = exception.ProcSessId;

            // Set the workflow name according to the type of reprocessing we're doing.
            // NOTE: Make sure to keep prefix "Reprocessing" to make it easier to locate successfully re-processed work.
            switch (EdaCase.Properties.ProcessingType)
            {
                // In Eda mode, reanalysis always uses an Analysis workflow named "Reprocessing
                // analysis failures". Otherwise the name carries the type, so Timeout gives
                // "Reprocessing Timeout".
                case ProcessingType.Eda:
                    if (shouldQueueForReAnalysis)
                    {
                        workflowType = DefinedWorkflowType.Analysis;
                        defaultWorkflowName = "Reprocessing analysis failures";
                    }
                    else
                    {
                        defaultWorkflowName = $"Reprocessing {exceptionType}";
                    }
                    break;
                // Every exception maps to the FileNotFound key, so a TurboImport run shares a
                // single workflow, created with session 0.
                case ProcessingType.TurboImport:
                    workflowType = DefinedWorkflowType.TurboImport;
                    exceptionType = EdaExceptionType.FileNotFound;
                    procSessId = 0;
                    break;
                // DalveVan keeps the generic name and the real key. Other processing types also
                // keep the caller's workflow type.
                case ProcessingType.DalveVan:
                    workflowType = DefinedWorkflowType.DalveVan;
                    break;
            }

            WorkflowModel newWorkflow;
            // Keyed by exception type alone, so the first call for a type fixes the workflow's
            // kind, name and session for the rest of the run. For example, a TextBased item
            // needing reanalysis makes later TextBased rehashes share the "Reprocessing analysis
            // failures" workflow.
            var exists = WFLookup.TryGetValue(exceptionType, out newWorkflow);

            if (exists == false)
            {
                newWorkflow = WFManager.CreateWorkflow(workflowType, defaultWorkflowName, procSessId);
                WFLookup.Add(exceptionType, newWorkflow);
            }

            return newWorkflow;
        }

        #region subroutines
        /// <summary>
        /// Rolls the item back before queueing it for reanalysis, so analysis starts from a reset
        /// item. Returns the item's source id, or 0 for a null item.
        /// </summary>
        private int QueueForReAnalysis(InventoryItem inputItem, int procSessId)
        {
            if (inputItem == null)
                return 0;

            RollbackItem(inputItem, procSessId);

            EdaCase.AnalyzerQueue.EnqueueSingle(inputItem, AnalysisProcessState.ReadyReanalyze, procSessId);

            return inputItem.SourceId;
        }
        #endregion
    }
}
