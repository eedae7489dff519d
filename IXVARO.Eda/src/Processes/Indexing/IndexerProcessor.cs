/*
 * Runs queued maintenance work on dtSearch indexes: compacting, partitioning pending documents,
 * adding documents, removing documents, rebuilding, verifying and finalizing a session. The
 * queue-driven operations share one pattern. Each pulls items for this agent, operation and
 * session from the indexer queue model and works on one index per item inside a try. Every failure
 * is recorded as an exception item, and a finally marks the item canceled, failed or completed
 * from IsCancelled and a success flag. ProcessAdds feeds an IndexerDataSource to an IndexJob and
 * keeps it in a field so Cancel can reach it. VerifyIndex compares inventory rows with index
 * contents, removes extra index documents and resets inventory rows so they are queued again.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Microsoft.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using dtSearch.Engine;
using VELMELIA.Logging;
using IXVARO.Eda.Search;
using IXVARO.Eda.Util;
using IXVARO.EdaData;
using IXVARO.EdaData.Exceptions;
using IXVARO.EdaData.Inventory;
using IXVARO.EdaData.Queues;
using IXVARO.EdaData.Search;
using IXVARO.EdaData.Indexing;

namespace IXVARO.Eda.Processes.Indexing
{
    /// <summary>
    /// Relies on inherited members (EdaCase, AgentUid, AgentInstanceId, ProcessingSessionId,
    /// IsCancelled, LastException, SendNotifications) for case data, queue identity and
    /// cancellation checks. Each public operation handles its own errors and logs a summary line,
    /// so callers get no exception back from it.
    /// </summary>
    public class IndexerProcessor : AgentProcessorBase
    {
        /// <summary>
        /// Largest number of delete-queue rows taken per pass in ProcessDeletes; each pass writes
        /// one removal list and runs one IndexJob. For example, 1,200 queued deletes run as passes
        /// of 500, 500 and 200, and the next fetch comes back empty and ends the loop.
        /// </summary>
        private const int DeleteBatchSize = 500;

        /// <summary>
        /// Indicates whether Cancel has been called on
        /// this processor.
        /// </summary>
        public bool IsCancelling { get; private set; }

        /// <summary>
        /// Set by each ProcessAdds call to the source for the index being added, and left in place
        /// after the job ends. It stays null until the first ProcessAdds on this instance, which is
        /// why Cancel checks it.
        /// </summary>
        private IndexerDataSource _indexerDataSource;

        /// <summary>
        /// Cancels any current indexing being done
        /// </summary>
        public void Cancel()
        {
            // The flag is raised before the data source is told to stop, so the flag is already
            // set by the time the source reacts.
            IsCancelling = true;

            // Null when no add job has run yet on this processor; the flag alone then records the
            // cancel.
            if (_indexerDataSource != null)
            {
                _indexerDataSource.Cancel();
            }
        }

        /// <summary>
        /// Compacts each index queued for the Compact operation in this session and logs its
        /// fragmentation before and after. A failure on one index is recorded and the loop moves on
        /// to the next queue item. A failure outside the per-index block, such as in the queue
        /// iteration itself, is recorded as fatal and ends the run.
        /// </summary>
        public void CompactIndexes()
        {
            VELMELIA.Logging.Log.Info("Beginning compact of indexes ");
            Stopwatch compactOperationStopWatch = Stopwatch.StartNew();
            var errors = 0;

            var indexerQueueModel = EdaCase.IndexerQueueModel;
            try
            {
                // Clears earlier compact exceptions with -1 once before any queue item is taken;
                // each item then clears the ones stored under its own storage id.
                EdaCase.ExceptionsModel.DeleteIndexExceptions(EdaExceptionType.Indexer, Activities.Indexer_Compact, -1);
                var indexModel = EdaCase.IndexModel;

                // The session id is read once, when the iterator is created. Every item taken from
                // it is settled in the inner finally.
                foreach (IndexOperationQueueItem queueItem in indexerQueueModel.IterateQueue(this.AgentUid, IndexOperation.Compact, this.ProcessingSessionId))
                {
                    VELMELIA.Logging.Log.Info($"Compacting index: [{queueItem.IndexStorageId.ToString()}]");

                    // When cancelled, old exceptions for this index are kept, and the return just
                    // below exits before any compact work.
                    if (!this.IsCancelled())
                    {
                        EdaCase.ExceptionsModel.DeleteIndexExceptions(
                            EdaExceptionType.Indexer, Activities.Indexer_Compact, queueItem.IndexStorageId);
                    }

                    var success = false;

                    try
                    {
                        // Returning here still runs both finally blocks: this item is marked
                        // canceled and the session summary is logged. The iterator is not advanced
                        // again, so later queue items are left untouched by this call.
                        if (IsCancelled()) return;
                        var compactStopWatch = Stopwatch.StartNew();
                        // Fragmentation is read before and after Compact so the log shows what the
                        // compact achieved for this index.
                        VELMELIA.Logging.Log.Info($"Index fragmentation (before): [{indexModel.Fragmentation(queueItem.IndexStorageId).ToString()}]");
                        indexModel.Compact(queueItem.IndexStorageId);
                        compactStopWatch.Stop();
                        VELMELIA.Logging.Log.Info($"Index fragmentation (after): [{indexModel.Fragmentation(queueItem.IndexStorageId).ToString()}], Elapsed time: [{compactStopWatch.Elapsed.ToString()}]");

                        // Set only when Compact returned without throwing; the finally reads it to
                        // choose between failed and completed.
                        success = true;
                    }
                    catch (Exception ex)
                    {
                        // Per-index failures use the System category and put the storage id in
                        // Config. The loop then continues with the next item.
                        VELMELIA.Logging.Log.Error(ex.ToLogMessage());
                        errors++;
                        var exceptionItem = new ExceptionItem()
                        {
                            AgentInstanceId = this.AgentInstanceId,
                            Activity = Activities.Indexer_Compact,
                            Category = EdaExceptionCategory.System,
                            ExceptionType = EdaExceptionType.Indexer,
                            Message = $"Unable to compact index [{queueItem.IndexStorageId.ToString()}]",
                            Detail = ex.ToLogMessage(),
                            Config = queueItem.IndexStorageId.ToString(),
                            ProcSessId = ProcessingSessionId
                        };
                        EdaCase.ExceptionsModel.AddException(exceptionItem);
                    }
                    finally
                    {
                        // Cancellation wins over failure: an item whose compact threw is still
                        // marked canceled if cancellation is seen when the finally runs.
                        if (IsCancelled())
                        {
                            indexerQueueModel.OperationCanceled(queueItem);
                        }
                        else if (!success)
                        {
                            indexerQueueModel.OperationFailed(queueItem);
                        }
                        else
                        {
                            indexerQueueModel.OperationCompleted(queueItem);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached for errors outside the per-item try, such as the initial exception
                // cleanup or the queue iteration. The error is stored in LastException and
                // recorded with the Fatal category, and no further items are processed.
                VELMELIA.Logging.Log.Error(ex.ToLogMessage());
                this.LastException = ex;
                errors++;

                var exceptionItem = new ExceptionItem()
                {
                    AgentInstanceId = this.AgentInstanceId,
                    Activity = Activities.Indexer_Compact,
                    Category = EdaExceptionCategory.Fatal,
                    ExceptionType = EdaExceptionType.Indexer,
                    Message = "Fatal error attempting to compact indexes",
                    Detail = ex.ToLogMessage(),
                    ProcSessId = ProcessingSessionId
                };
                EdaCase.ExceptionsModel.AddException(exceptionItem);
            }
            finally
            {
                // Runs on every exit path, including the early return on cancel, so the total time
                // and outcome are always logged.
                compactOperationStopWatch.Stop();

                VELMELIA.Logging.Log.Info("------------------");
                VELMELIA.Logging.Log.Info($"Total time for compact operations: {compactOperationStopWatch.Elapsed.ToString()}");

                // With zero errors the line reads "Compact session completed " with a trailing
                // space; otherwise "with errors" is appended.
                VELMELIA.Logging.Log.Info(IsCancelled() ? "Compact session was canceled"
                    : "Compact session completed " + ((errors == 0) ? "" : "with errors"));
            }
        }

        /// <summary>
        /// Closes an indexing session in one fixed sequence: remove unused indexes, send a
        /// notification, log a statistics table, synchronize source counters, and mark the session
        /// complete. A throw at any step skips all later steps, including MarkComplete, and is
        /// recorded as one System exception.
        /// </summary>
        public void FinalizeIndexing()
        {
            var errors = 0;

            try
            {
                // Only the run-wide (-1) finalize exceptions are cleared; this method does not
                // read the queue, so it has no per-index clearing.
                EdaCase.ExceptionsModel.DeleteIndexExceptions(EdaExceptionType.Indexer, Activities.Indexer_Finalize, -1);
                VELMELIA.Logging.Log.Info("Checking for any empty indexes:");
                // Runs before statistics are gathered, so the table below reflects the indexes
                // left after this step.
                EdaCase.IndexModel.RemoveUnusedIndexes();

                var note = new NotificationData
                {
                    Activity = Activities.Indexer
                };
                SendNotifications(note);

                VELMELIA.Logging.Log.Info("Current state of indexes:");
                // Column widths here (15, 12, 15, 15, 15, 15, 25) match the alignment in the
                // format string below, so headers line up with the values.
                VELMELIA.Logging.Log.Info("Index ID".PadLeft(15, ' ') + "State".PadLeft(12, ' ')
                    + "DocCount".PadLeft(15, ' ') + "WordCount".PadLeft(15, ' ') + "Fragmentation".PadLeft(15, ' ')
                    + "IndexSize".PadLeft(15, ' ') + "LastUpdated".PadLeft(25, ' '));

                foreach (var stats in EdaCase.IndexModel.GetIndexStatistics())
                {
                    // Statistics entries whose index does not exist are skipped, so GetIndexInfo
                    // only reads index folders that exist.
                    if (EdaCase.IndexModel.Exists(stats.Index))
                    {
                        var info = IndexJob.GetIndexInfo(stats.Index.Path);
                        // The counts use the "N" numeric format, which adds group separators and
                        // two decimals; for example 12345 becomes "12,345.00" under an en-US
                        // culture.
                        VELMELIA.Logging.Log.Info("{0,15}{1,12}{2,15}{3,15}{4,15}{5,15}{6,25}",
                            stats.Index.StorageId.ToString("N"),
                            stats.Index.State,
                            info.DocCount.ToString("N"),
                            info.WordCount.ToString("N"),
                            info.Fragmentation.ToString("N"),
                            info.IndexSize.ToString("N"),
                            info.UpdatedDate.ToString());
                    }
                }

                VELMELIA.Logging.Log.Info("Synchronizing source counters");
                // Runs after the statistics table and before MarkComplete, so a failure here also
                // leaves the session incomplete.
                EdaCase.SourceModel.SynchronizeExceptionCounters();

                // Mark session as complete
                VELMELIA.Logging.Log.Info($"Finalizing the indexing session");
                // The last step of the try, reached only when every earlier step succeeded.
                EdaCase.ProcessingSessionModel.MarkComplete(this.ProcessingSessionId);
            }
            catch (Exception ex)
            {
                // Any throw leaves the try at once, so errors is 0 or 1 here, and the summary says
                // "with errors" only in the second case.
                errors++;
                VELMELIA.Logging.Log.Error(ex.ToLogMessage());
                var exceptionItem = new ExceptionItem()
                {
                    AgentInstanceId = this.AgentInstanceId,
                    Activity = Activities.Indexer_Finalize,
                    Category = EdaExceptionCategory.System,
                    ExceptionType = EdaExceptionType.Indexer,
                    Message = "Fatal error finalizing indexing counts",
                    Detail = ex.ToLogMessage(),
                    ProcSessId = ProcessingSessionId
                };
                EdaCase.ExceptionsModel.AddException(exceptionItem);
            }
            finally
            {
                VELMELIA.Logging.Log.Info(IsCancelled() ? "Finalize indexing was canceled"
                    : "Finalize indexing completed " + ((errors == 0) ? "" : "with errors"));
            }
        }

        /// <summary>
        /// Partitions pending documents into indexes for the current session through
        /// IndexModel.PrepareIndexes. When index work was queued, it may also add a finalize job. A
        /// throw is recorded as one Fatal exception, and the summary is logged in the finally.
        /// </summary>
        public void PrepareIndexes()
        {
            var errors = 0;

            try
            {
                // Earlier prep exceptions are cleared only when not cancelled, but partitioning
                // below still runs either way.
                if (!this.IsCancelled())
                {
                    EdaCase.ExceptionsModel.DeleteIndexExceptions(EdaExceptionType.Indexer, Activities.Indexer_Prep, -1);
                }
                VELMELIA.Logging.Log.Info("Partitioning documents to be indexed");
                var prepIndexOpsStopWatch = Stopwatch.StartNew();
                // The returned value is the number of indexes that got pending work, and it is
                // only logged.
                var queuedIndexes = EdaCase.IndexModel.PrepareIndexes(ProcessingSessionId);
                prepIndexOpsStopWatch.Stop();
                VELMELIA.Logging.Log.Info($"Indexes with pending work queued: {queuedIndexes.ToString()}");
                VELMELIA.Logging.Log.Info($"Total elapsed time: {prepIndexOpsStopWatch.Elapsed.ToString()}");

                // A finalize job is added here only when Index work exists for this session and
                // WFEServiceControlEnabled is false. With that flag set, or with nothing queued,
                // no finalize job is added by this method.
                if (EdaCase.IndexerQueueModel.AnyInQueue(IndexOperation.Index, ProcessingSessionId) && 
                    !EdaCase.EdaEnvironment.SharedProperties.WFEServiceControlEnabled)
                {
                    EdaCase.JobsModel.AddJob(Activities.Indexer_Finalize, 0, "", this.ProcessingSessionId);
                }
            }
            catch (Exception ex)
            {
                errors++;
                VELMELIA.Logging.Log.Error($"Exception thrown during the Prepare Indexing Process: {ex.ToLogMessage()}");
                var exceptionItem = new ExceptionItem()
                {
                    AgentInstanceId = this.AgentInstanceId,
                    Activity = Activities.Indexer_Prep,
                    Category = EdaExceptionCategory.Fatal,
                    ExceptionType = EdaExceptionType.Indexer,
                    Message = "Fatal error preparing documents to be indexed",
                    ProcSessId = ProcessingSessionId,
                    Detail = ex.ToLogMessage()
                };
                EdaCase.ExceptionsModel.AddException(exceptionItem);
            }
            finally
            {
                VELMELIA.Logging.Log.Info(IsCancelled() ? "Prepare indexing was canceled"
                    : "Prepare indexing completed " + ((errors == 0) ? "" : "with errors"));
            }
        }

        /// <summary>
        /// Removes queued documents from each index that has a Delete queue item, batch by batch
        /// through ProcessDeletes. dtSearch options are configured and the configuration is logged
        /// before any work starts. Failure handling and item settling follow the same pattern as
        /// the compact run, with the Indexer_Delete activity.
        /// </summary>
        public void ProcessIndexDeletes()
        {
            int numForIndexerDeleteResults = 0;
            int errors = 0;
            var indexOpsStopWatch = System.Diagnostics.Stopwatch.StartNew();
            var indexerQueueModel = EdaCase.IndexerQueueModel;
            var indexModel = EdaCase.IndexModel;

            // Applies the case's dtSearch settings before any IndexJob is created in this run.
            DtSearchUtil.ConfigureOptions(EdaCase);
            LogIndexerConfig();

            try
            {
                EdaCase.ExceptionsModel.DeleteIndexExceptions(EdaExceptionType.Indexer, Activities.Indexer_Delete, -1);
                // Exceptions recorded for this run carry the current ProcessingSessionId, which
                // the check below can change.
                foreach (IndexOperationQueueItem queueItem in indexerQueueModel.IterateQueue(AgentUid, IndexOperation.Delete, this.ProcessingSessionId))
                {
                    // A queue item can belong to another session. The processor then adopts that
                    // session id, so later log lines and exception items report it.
                    if (queueItem.ProcSessId != ProcessingSessionId)
                    {
                        ProcessingSessionId = queueItem.ProcSessId;
                        VELMELIA.Logging.Log.Info("Processing Session Id: {0}", ProcessingSessionId);
                    }

                    VELMELIA.Logging.Log.Info($"Processing index [{queueItem.IndexStorageId.ToString()}]");
                    // This call lies outside the per-item try. A throw here goes to the outer
                    // catch, is recorded as fatal and ends the run without settling this item.
                    var index = indexModel.GetIndex(queueItem.IndexStorageId);

                    var success = false;
                    try
                    {
                        if (!this.IsCancelled())
                        {
                            EdaCase.ExceptionsModel.DeleteIndexExceptions(
                                EdaExceptionType.Indexer, Activities.Indexer_Delete, index.StorageId); 
                        }
                        if (!this.IsCancelled())
                        {
                            // Removes this index's queued documents in batches and returns how
                            // many queue rows it handled.
                            numForIndexerDeleteResults = ProcessDeletes(index);
                        }
                        
                        // An early return still settles the item as canceled in the finally and
                        // logs the summary in the outer finally.
                        if (IsCancelled()) return;

                        success = true;
                    }
                    catch (Exception ex)
                    {
                        VELMELIA.Logging.Log.Error(ex.ToLogMessage());
                        errors++;
                        var exceptionItem = new ExceptionItem()
                        {
                            AgentInstanceId = this.AgentInstanceId,
                            Activity = Activities.Indexer_Delete,
                            Category = EdaExceptionCategory.System,
                            ExceptionType = EdaExceptionType.Indexer,
                            Message = $"Error indexing documents for index [{index.StorageId.ToString()}]",
                            Detail = ex.ToLogMessage(),
                            Config = index.StorageId.ToString(),
                            ProcSessId = ProcessingSessionId
                        };
                        EdaCase.ExceptionsModel.AddException(exceptionItem);
                    }
                    finally
                    {
                        // Same precedence as the other runs: cancellation first, then failure,
                        // otherwise completed.
                        if (IsCancelled())
                        {
                            indexerQueueModel.OperationCanceled(queueItem);
                        }
                        else if (!success)
                        {
                            indexerQueueModel.OperationFailed(queueItem);
                        }
                        else //success
                        {
                            indexerQueueModel.OperationCompleted(queueItem);
                        }
                    }
                }                
            }
            catch (Exception ex)
            {
                // Errors outside the per-item block are stored in LastException and recorded as
                // fatal.
                VELMELIA.Logging.Log.Error(ex.ToLogMessage());
                this.LastException = ex;
                errors++;

                var exceptionItem = new ExceptionItem()
                {
                    AgentInstanceId = this.AgentInstanceId,
                    Activity = Activities.Indexer_Delete,
                    Category = EdaExceptionCategory.Fatal,
                    ExceptionType = EdaExceptionType.Indexer,
                    Message = "Fatal error attempting to process updates to indexes",
                    Detail = ex.ToLogMessage(),
                    ProcSessId = ProcessingSessionId
                };
                EdaCase.ExceptionsModel.AddException(exceptionItem);
            }
            finally
            {
                indexOpsStopWatch.Stop();
                VELMELIA.Logging.Log.Info("------------------");
                VELMELIA.Logging.Log.Info($"Elapsed time for indexer operations: {indexOpsStopWatch.Elapsed.ToString()}");
                // The "N0" format gives whole numbers with group separators; for example 1234 is
                // logged as "1,234" under an en-US culture.
                VELMELIA.Logging.Log.Info($"Total documents removed: {numForIndexerDeleteResults.ToString("N0")}");
                VELMELIA.Logging.Log.Info(IsCancelled() ? "Indexer session was canceled" :
                    "Indexer session completed " + ((errors == 0) ? "" : "with errors"));
            }
        }

        /// <summary>
        /// Adds pending documents to each index queued for the Index operation, then checks each
        /// index against the inventory with VerifyIndex. A verification timer logs an error each
        /// time the configured timeout passes. Item settling, error recording and the final
        /// throughput summary follow the shared pattern.
        /// </summary>
        public void ProcessIndexAdditions()
        {
            int numIndexedResult = 0;
            int errors = 0;
            var indexOpsStopWatch = System.Diagnostics.Stopwatch.StartNew();
            var indexerQueueModel = EdaCase.IndexerQueueModel;
            var indexModel = EdaCase.IndexModel;

            DtSearchUtil.ConfigureOptions(EdaCase);
            LogIndexerConfig();

            try
            {
                // Clears earlier run-wide exceptions for the Indexer activity before the queue is
                // read.
                EdaCase.ExceptionsModel.DeleteIndexExceptions(EdaExceptionType.Indexer, Activities.Indexer, -1);
                foreach (IndexOperationQueueItem queueItem in indexerQueueModel.IterateQueue(AgentUid, IndexOperation.Index, this.ProcessingSessionId))
                {
                    // Adopts the session id of an item from another session, so later exception
                    // items and ProcessAdds use it.
                    if (queueItem.ProcSessId != this.ProcessingSessionId)
                    {
                        ProcessingSessionId = queueItem.ProcSessId;
                        VELMELIA.Logging.Log.Info("Processing Session Id: {0}", ProcessingSessionId);
                    }

                    VELMELIA.Logging.Log.Info($"Processing index [{queueItem.IndexStorageId.ToString()}]");
                    // Outside the per-item try, so a throw here is handled by the outer catch as
                    // fatal.
                    var index = indexModel.GetIndex(queueItem.IndexStorageId);

                    var success = false;
                    try
                    {
                        if (!IsCancelled())
                        {
                            EdaCase.ExceptionsModel.DeleteIndexExceptions(
                                EdaExceptionType.Indexer, Activities.Indexer, index.StorageId);
                        }

                        // Indexes flagged IsIxvaroIndex are neither added to nor verified here. Their
                        // queue item still completes as a success.
                        if (!IsCancelled() && !index.IsIxvaroIndex)
                        {
                            // Writes the column header for the performance lines logged during the
                            // add job.
                            VELMELIA.Logging.Log.Info(PerformanceMetric.Header);
                            // Builds a new data source for this index and returns the number of
                            // documents it reports indexed. A dtSearch job error is thrown from
                            // inside and handled by the per-item catch.
                            numIndexedResult = ProcessAdds(index, AgentInstanceId);
                        }

                        // Cancellation is checked again between adding and verifying, so a cancel
                        // during the add job skips verification.
                        if (!IsCancelled() && !index.IsIxvaroIndex)
                        {
                            // The timeout is used as both the due time and the period, so the
                            // error repeats while verification runs. For example, with 30 it is
                            // logged at 30, 60 and 90 minutes. A value of 0 makes the timer fire
                            // once, right away.
                            var verifyIndexTimeoutMinutes = EdaCase.Properties.VerifyIndexTimeoutMinutes;

                            // The timer fires on a thread-pool thread. Its callback logs an error there,
                            // not on this thread, so VerifyIndex itself is not interrupted by it.
                            // The timer is disposed as soon as VerifyIndex returns.
                            using (Timer verifyIndexTimer = new Timer(IndexVerificationTimerCallback, verifyIndexTimeoutMinutes,
                                TimeSpan.FromMinutes(verifyIndexTimeoutMinutes),
                                TimeSpan.FromMinutes(verifyIndexTimeoutMinutes)))
                            {
                                // VerifyIndex runs on this thread inside the using block, so the
                                // timer is disposed when verification returns or throws.
                                VerifyIndex(index);
                            }
                        }

                        // An early return still marks the item canceled in the finally.
                        if (IsCancelled()) return;

                        success = true;
                    }
                    catch (Exception ex)
                    {
                        VELMELIA.Logging.Log.Error(ex.ToLogMessage());
                        errors++;
                        var exceptionItem = new ExceptionItem()
                        {
                            AgentInstanceId = this.AgentInstanceId,
                            Activity = Activities.Indexer,
                            Category = EdaExceptionCategory.System,
                            ExceptionType = EdaExceptionType.Indexer,
                            Message = $"Error indexing documents for index [{index.StorageId.ToString()}]",
                            Detail = ex.ToLogMessage(),
                            Config = index.StorageId.ToString(),
                            ProcSessId = ProcessingSessionId
                        };
                        EdaCase.ExceptionsModel.AddException(exceptionItem);
                    }
                    finally
                    {
                        // Cancellation takes precedence over failure when the item is settled.
                        if (IsCancelled())
                        {
                            indexerQueueModel.OperationCanceled(queueItem);
                        }
                        else if (!success)
                        {
                            indexerQueueModel.OperationFailed(queueItem);
                        }
                        else //success
                        {
                            indexerQueueModel.OperationCompleted(queueItem);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors outside the per-item block are stored in LastException and recorded as
                // fatal.
                VELMELIA.Logging.Log.Error(ex.ToLogMessage());
                this.LastException = ex;
                errors++;

                var exceptionItem = new ExceptionItem()
                {
                    AgentInstanceId = this.AgentInstanceId,
                    Activity = Activities.Indexer,
                    Category = EdaExceptionCategory.Fatal,
                    ExceptionType = EdaExceptionType.Indexer,
                    Message = "Fatal error attempting to process updates to indexes",
                    Detail = ex.ToLogMessage(),
                    ProcSessId = ProcessingSessionId
                };
                EdaCase.ExceptionsModel.AddException(exceptionItem);
            }
            finally
            {
                indexOpsStopWatch.Stop();
                // Elapsed time is cut to whole seconds. For example, 90,500 ms gives 90 s, and
                // 45,000 documents then give 500 per second. Under one second, the rate is logged
                // as 0 instead of dividing by zero.
                int elapsedSec = Convert.ToInt32(indexOpsStopWatch.ElapsedMilliseconds / 1000);
                int docsPerSec = elapsedSec > 0 ? Convert.ToInt32(numIndexedResult / elapsedSec) : 0;
                VELMELIA.Logging.Log.Info("------------------");
                VELMELIA.Logging.Log.Info($"Elapsed time for indexer operations: {indexOpsStopWatch.Elapsed.ToString()}");
                VELMELIA.Logging.Log.Info($"Total documents indexed: {numIndexedResult.ToString("N0")}");
                VELMELIA.Logging.Log.Info($"Documents indexed/second: {docsPerSec.ToString("N0")}");
                VELMELIA.Logging.Log.Info(IsCancelled() ? "Indexer session was canceled" :
                    $"Indexer session completed {((errors == 0) ? "" : "with errors")}");
            }
        }

        /// <summary>
        /// Rebuilds each index queued for Rebuild: it resets the items assigned to the index,
        /// deletes the index, then queues items for indexing so they are indexed again. The reset
        /// and delete are settled like other queue items. The requeue step has its own try and runs
        /// after each item unless the run was cancelled. Errors in it are recorded as fatal but do
        /// not stop the loop.
        /// </summary>
        public void RebuildIndexes()
        {
            VELMELIA.Logging.Log.Info("Beginning rebuild index process");
            var errors = 0;
            var success = false;
            var indexerQueueModel = EdaCase.IndexerQueueModel;
            var indexModel = EdaCase.IndexModel;

            try
            {
                EdaCase.ExceptionsModel.DeleteIndexExceptions(EdaExceptionType.Indexer, Activities.Indexer_Rebuild, -1);
                // The session id is read once for the iterator; an item from another session
                // changes ProcessingSessionId for the steps that follow.
                foreach (var queueItem in indexerQueueModel.IterateQueue(AgentUid, IndexOperation.Rebuild, this.ProcessingSessionId))
                {
                    if (queueItem.ProcSessId != ProcessingSessionId)
                    {
                        ProcessingSessionId = queueItem.ProcSessId;
                        VELMELIA.Logging.Log.Info("Processing Session Id: {0}", ProcessingSessionId);
                    }

                    VELMELIA.Logging.Log.Info($"Rebuilding index {queueItem.IndexStorageId.ToString()}");
                        
                    // One success flag is shared by the rebuild block and the requeue block, so it
                    // is reset before each of them.
                    success = false;
                    var indexRebuildTimer = Stopwatch.StartNew();
                    // Fetched outside the inner try, so a throw here is handled by the outer catch
                    // and ends the run.
                    var index = indexModel.GetIndex(queueItem.IndexStorageId);
                    try
                    {
                        if (!IsCancelled())
                        {
                            EdaCase.ExceptionsModel.DeleteIndexExceptions(
                                EdaExceptionType.Indexer, Activities.Indexer_Rebuild, index.StorageId);
                        }

                        if (!IsCancelled())
                        {
                            VELMELIA.Logging.Log.Info("...Resetting items for index");
                            // Items are reset before the index is deleted, so once the index is
                            // gone no inventory rows are still tied to it.
                            EdaCase.IndexerQueueModel.ResetItemsInIndex(index.StorageId);
                        }
                   
                        if (!IsCancelled())
                        {
                            VELMELIA.Logging.Log.Info("... Deleting index");
                            // Deleting the index lets the next add job create it again, because
                            // ProcessAdds sets ActionCreate when the index does not exist.
                            indexModel.Delete(index);
                        }

                        // An early return skips the requeue below; both finally blocks still run.
                        if (IsCancelled()) return;

                        success = true;
                    }
                    catch (Exception ex)
                    {
                        VELMELIA.Logging.Log.Error(ex.ToString());
                        errors++;
                        var exceptionItem = new ExceptionItem()
                        {
                            AgentInstanceId = this.AgentInstanceId,
                            Activity = Activities.Indexer_Rebuild,
                            Category = EdaExceptionCategory.System,
                            ExceptionType = EdaExceptionType.Indexer,
                            Message = $"Unable to rebuild index [{index.StorageId.ToString()}]",
                            Detail = ex.ToLogMessage(),
                            Config = index.StorageId.ToString(),
                            ProcSessId = ProcessingSessionId
                        };
                        EdaCase.ExceptionsModel.AddException(exceptionItem);
                    }
                    finally
                    {
                        // Cancellation takes precedence over failure when the rebuild item is
                        // settled.
                        if (IsCancelled())
                        {
                            indexerQueueModel.OperationCanceled(queueItem);
                        }
                        else if (!success)
                        {
                            indexerQueueModel.OperationFailed(queueItem);
                        }
                        else
                        {
                            indexerQueueModel.OperationCompleted(queueItem);
                        }

                        // Stopped in the finally, so the rebuild time is logged whether the steps
                        // succeeded, failed or were cancelled.
                        indexRebuildTimer.Stop();
                        VELMELIA.Logging.Log.Info($"...Elapsed time for rebuild: {indexRebuildTimer.Elapsed.ToString()}");
                    }

                    // Requeueing runs even when this index's reset or delete failed. With several
                    // rebuild items it runs once per item.
                    success = false;
                    try
                    {
                        VELMELIA.Logging.Log.Info("Queuing items for indexing");
                        // Uses the current ProcessingSessionId, which may have been taken from
                        // this queue item.
                        EdaCase.IndexerQueueModel.QueueItemsForIndexer(this.ProcessingSessionId);
                        success = true;
                    }
                    catch (Exception ex)
                    {
                        VELMELIA.Logging.Log.Error(ex.ToString());
                        // A requeue failure is recorded as fatal and stored in LastException, but
                        // the loop still continues with the next rebuild item.
                        this.LastException = ex;
                        errors++;
                        var exceptionItem = new ExceptionItem()
                        {
                            AgentInstanceId = this.AgentInstanceId,
                            Activity = Activities.Indexer_Rebuild,
                            Category = EdaExceptionCategory.Fatal,
                            ExceptionType = EdaExceptionType.Indexer,
                            Message = "Unable to requeue items for rebuilding indexes",
                            Detail = ex.ToLogMessage(),
                            ProcSessId = ProcessingSessionId
                        };
                        EdaCase.ExceptionsModel.AddException(exceptionItem);
                    }
                    finally
                    {
                        // Logs only whether this requeue succeeded; the overall result is logged
                        // in the outer finally.
                        VELMELIA.Logging.Log.Info($"Queuing documents completed {(success ? "" : "with errors")}");
                    }
                }
            }
            catch (Exception ex)
            {
                VELMELIA.Logging.Log.Error(ex.ToString());
                this.LastException = ex;
                errors++;
                var exceptionItem = new ExceptionItem()
                {
                    AgentInstanceId = this.AgentInstanceId,
                    Activity = Activities.Indexer_Rebuild,
                    Category = EdaExceptionCategory.Fatal,
                    ExceptionType = EdaExceptionType.Indexer,
                    Message = "Fatal error attempting to rebuild indexes",
                    Detail = ex.ToLogMessage(),
                    ProcSessId = ProcessingSessionId
                };
                EdaCase.ExceptionsModel.AddException(exceptionItem);
            }
            finally
            {
                VELMELIA.Logging.Log.Info(IsCancelled() ? "Index Rebuild was canceled" : 
                    $"Index Rebuild completed {(errors == 0 ? "" : "with errors")}");
            }
        }

        /// <summary>
        /// Checks one index by comparing the inventory's item count for its storage id with the
        /// document count in the dtSearch index. Equal counts end the check. Otherwise it resets
        /// inventory rows that share an index document id, removes index documents with no
        /// inventory row, and resets inventory rows with no index document. It then requeues items
        /// and flags the case as having pending work. Exceptions are not caught here; they go to
        /// the caller.
        /// </summary>
        public void VerifyIndex(Index idx)
        {
            VELMELIA.Logging.Log.Info("Verifying index contents...");

            var indexModel = EdaCase.IndexModel;

            // Index counts from database
            var numIndexedDocuments = EdaCase.InventoryItemModel.GetCountOfItemsByIndexStorage(idx.StorageId);
            // The count read from the dtSearch index itself, compared with the inventory count
            // above.
            var numDtSearchDocuments = indexModel.DocumentCount(idx);

            if (numDtSearchDocuments == numIndexedDocuments) // The indexes appear to be ok - log success.
            {
                VELMELIA.Logging.Log.Info("Index verification completed successfully");
            }
            else // Something is wrong - counts don't match - Fix it!
            {
                VELMELIA.Logging.Log.Error($"Item counts in index {idx.StorageId} did not match." +
                    $" Index: {numDtSearchDocuments}, InventoryItems: {numIndexedDocuments}");

                VELMELIA.Logging.Log.Info("Protocol to find lost items has been initiated.");

                // check if duplicate dtSearchIndexIds has been entered into the xrefs table
                VELMELIA.Logging.Log.Info("Duplicate dtSearchID Protocol commencing.");
                var allDBItems = GetAllItemsFromInventory(idx);
                // Finds index document ids shared by more than one inventory row. For example,
                // rows (inventory 10, index 7), (11, 7) and (12, 8) give [7].
                var duplicateDtSearchIndexIDs =
                    allDBItems
                    .GroupBy(x => x.IndexID)
                    .Where(y => y.Count() > 1)
                    .Select(y => y.Key)
                    .ToArray();

                // Every inventory row that carries a duplicated index id is collected, including
                // the first one, so all of them are reset.
                var duplicateInventories = new List<int>();
                foreach (var duplicateDtSearchIndexID in duplicateDtSearchIndexIDs)
                {
                    var arrDuplicateInventory = allDBItems
                        .Where(x => x.IndexID == duplicateDtSearchIndexID)
                        .Select(x => x.InventoryID)
                        .ToArray();
                    duplicateInventories.AddRange(arrDuplicateInventory);
                }

                if (duplicateInventories.Count > 0)
                {
                    // reset the items in batch to be 'pending'
                    VELMELIA.Logging.Log.Info($"Resetting {duplicateInventories.Count} items to be re-indexed");
                    // Resets run in batches of 1,000. For example, 2,350 rows run as 1,000, 1,000
                    // and 350, and then Skip returns nothing and the loop ends. Skip gets the
                    // value of skip when the batch is built, so the increment does not shift the
                    // current batch.
                    int skip = 0;
                    IEnumerable<int> batch;
                    while((batch = duplicateInventories.Skip(skip).Take(1000)).Count() > 0)
                    {
                        skip += batch.Count();
                        ResetIndexInfo(batch);
                    }
                }

                // get all the documents currently in InventoryItem
                allDBItems = GetAllItemsFromInventory(idx);

                // retrieve whether documents are in InventoryItems
                var stopWatch = Stopwatch.StartNew();
                // The inventory list is re-read just above, so the rows reset in the duplicate
                // step are reflected before the two lists are compared.
                var allIndexedItems = GetAllItemsFromIndex(idx);
                VELMELIA.Logging.Log.Info($"Time to GetAllItemsFromIndex(): {stopWatch.Elapsed}");

                // get list of items in dtSearch, but not InventoryItems
                VELMELIA.Logging.Log.Info("Searching for zombie documents in indexes.");
                // Index entries with no equal entry in the inventory list, using the equality
                // defined by IndexItem. Except also drops repeated entries from the result.
                var index = allIndexedItems.Except(new HashSet<IndexItem>(allDBItems)).ToArray();

                // delete them from dtSearch
                if (index.Length > 0)
                {
                    VELMELIA.Logging.Log.Info($"Found {index.Length} zombie documents in the index -- eliminating zombies from index.");
                    // The same file name in the index folder is used by ProcessDeletes; each use
                    // writes the file and deletes it after the job.
                    string deleteListPath = Path.Combine(idx.Path, "deletes.txt");
                    using (var job = new IndexJob())
                    {
                        // One line per document, made of its index document id with a leading '>',
                        // the same form ProcessDeletes writes.
                        File.WriteAllLines(deleteListPath, index.Select(x => $">{x.IndexID}"));

                        job.IndexPath = idx.Path;
                        // ActionRemoveListed with ToRemoveListName tells the job to remove the
                        // documents named in the list file.
                        job.ActionRemoveListed = true;
                        job.ToRemoveListName = deleteListPath;
                        job.Execute();
                    }
                    File.Delete(deleteListPath);
                }

                // get list of Items in InventoryItems but not in dtSearch
                VELMELIA.Logging.Log.Info("Searching for zombie documents in InventoryItems.");
                // Inventory entries with no equal entry in the index. Resetting them below makes
                // them pending again so they are re-indexed.
                var orphans = allDBItems.Except(new HashSet<IndexItem>(allIndexedItems)).ToArray();

                // for items in InventoryItems that aren't in indexes..., set the status to pending so they will get re-indexed
                if (orphans.Length != 0)
                {
                    VELMELIA.Logging.Log.Info("Found {0} zombie documents in the inventory -- eliminating zombies from inventory.", orphans.Length.ToString());

                    var skip = 0;
                    IEnumerable<int> batch;
                    // Batches of 1,000 orphans, each mapped to its inventory id before the reset.
                    while ((batch = orphans.Skip(skip).Take(1000).Select(x => x.InventoryID)).Count() > 0)
                    {
                        skip += batch.Count();
                        ResetIndexInfo(batch);
                    }
                }

                VELMELIA.Logging.Log.Info("Re-queuing items.");
                // Queues the reset rows so the next indexer pass picks them up, under the current
                // session id.
                EdaCase.IndexerQueueModel.QueueItemsForIndexer(ProcessingSessionId);
                VELMELIA.Logging.Log.Info("Indexer will attempt to re-index lost items in next go around.");

                // Setup for next run - force indexer process
                EdaCase.EdaEnvironment.CaseListings.SetWorkPendingState(EdaCase, true);
            }
        }

        /// <summary>
        /// Turns a dtSearch error list into text, one line per error as "message (code)". An empty
        /// list gives an empty string.
        /// </summary>
        private string DtJobErrorInfoString(JobErrorInfo errorInfo)
        {
            var str = new StringBuilder();

            for (int i = 0; i < errorInfo.Count; i++)
            {
                str.AppendLine(string.Format($"{errorInfo.Message(i)} ({errorInfo.Code(i)})"));
            }

            return str.ToString();
        }

        /// <summary>
        /// Searches one index and returns an entry per result whose display name parses as an
        /// integer inventory id, paired with the result's document id. Names that do not parse are
        /// logged and skipped. A failed search throws with the error arguments as its message,
        /// except for the single expected error code.
        /// </summary>
        private IndexItem[] GetAllItemsFromIndex(Index idx)
        {
            var allIndexItems = new List<IndexItem>();

            // SearchJob takes the index folders to search as a StringCollection; here it holds
            // just this index.
            var ss = new StringCollection { idx.Path };

            using (var s = new SearchJob())
            {
                s.Request = "xlastword";
                s.IndexesToSearch = ss;
                s.SearchFlags = (SearchFlags)4096;
                // Results come back as a list read by position with GetNthDoc, not as a search
                // filter.
                s.WantResultsAsFilter = false;

                try
                {
                    if (s.Execute())
                    {
                        for (var i = 0; i < s.Results.Count; i++)
                        {
                            // Results for which GetNthDoc returns false are skipped without
                            // logging.
                            if (s.Results.GetNthDoc(i))
                            {
                                var inventoryID = s.Results.CurrentItem.DisplayName;

                                var result = -1;

                                if (int.TryParse(inventoryID, out result))
                                {
                                    var ii = new IndexItem
                                    {
                                        IndexStorageID = idx.StorageId,
                                        IndexID = s.Results.CurrentItem.DocId,
                                        InventoryID = result,
                                    };
                                    allIndexItems.Add(ii);
                                }
                                else
                                {
                                    VELMELIA.Logging.Log.Error($"Could not parse InventoryItemID for: {inventoryID}");
                                }
                            }
                        }
                    }
                    else
                    {
                        // There will be no results if the index is empty.... an error of 122 is expected.
                        if (s.Errors.Count == 1 && s.Errors.Code(0) == 122)
                        {
                            // Ignore
                        }
                        else
                        {
                            var errorMessage = new StringBuilder();
                            for (int i = 0; i < s.Errors.Count; i++)
                            {
                                errorMessage.AppendLine(s.Errors.Arg1(i));
                                if (!string.IsNullOrWhiteSpace(s.Errors.Arg2(i)))
                                {
                                    errorMessage.AppendLine(s.Errors.Arg2(i));
                                }
                            }
                            // The exception text is built from Arg1 of each error, plus Arg2 when
                            // it is not blank.
                            throw new Exception(errorMessage.ToString());
                        }
                    }
                }
                finally
                {
                    // The search results are disposed in this finally on every path, including
                    // after the throw above.
                    if (s.Results != null)
                    {
                        s.Results.Dispose();
                    }
                    if (s.Errors != null)
                    {
                        s.Results.Dispose();
                    }
                }
            }

            return allIndexItems.ToArray();
        }

        /// <summary>
        /// Maps the inventory rows assigned to this index's storage id to IndexItem values. The
        /// list is built once with ToList, so VerifyIndex can enumerate it several times without
        /// another database read.
        /// </summary>
        private ICollection<IndexItem> GetAllItemsFromInventory(Index idx)
        {
            return EdaCase.InventoryItemModel
                .GetIndexInfoForIndexStorageId(idx.StorageId)
                .Select(x => new IndexItem
                {
                    InventoryID = x.InventoryId,
                    IndexID = x.IndexId,
                    IndexStorageID = x.IndexStorageId
                })
                .ToList();

        }

        /// <summary>
        /// The state is the timeout passed as the timer's state object, unboxed so the log names
        /// the configured number of minutes.
        /// </summary>
        private void IndexVerificationTimerCallback(object state)
        {
            int timeoutMinutes = (int)state;
            VELMELIA.Logging.Log.Error($"Verifying the index exceeded the [{timeoutMinutes.ToString()}] minutes set in the [VerifyIndexTimeoutMinutes] case property.");
        }

        /// <summary>
        /// Logs to the file a summary of the settings controlling the process of the index operations
        /// </summary>
        private void LogIndexerConfig()
        {
            // GetFullPath below resolves relative config paths against the process's current
            // directory, so the log shows the folders actually used.
            VELMELIA.Logging.Log.Info($"HomeDir: {EdaCase.HomeDir}");
            VELMELIA.Logging.Log.Info($"PrivateDir: {EdaCase.Properties.PrivateDir}");
            VELMELIA.Logging.Log.Info($"DtConfig: {Path.GetFullPath(EdaCase.Properties.DtConfigDir)}");
            VELMELIA.Logging.Log.Info($"Use Case AlphabetFile: {EdaCase.Properties.UseCaseAlphabetFile}");
            VELMELIA.Logging.Log.Info($"AlphabetFile: {Path.GetFullPath(EdaCase.Properties.AlphabetFile)}");
            VELMELIA.Logging.Log.Info($"Use Case NoiseWordFile: {EdaCase.Properties.UseCaseNoiseWordFile}");
            VELMELIA.Logging.Log.Info($"NoiseWordFile: {Path.GetFullPath(EdaCase.Properties.NoiseWordFile)}");
            VELMELIA.Logging.Log.Info($"UseLocalTempFolder: {EdaCase.Properties.UseLocalTempFolder}");
            VELMELIA.Logging.Log.Info($"AutoCommittIntervalMB: {EdaCase.Properties.AutoCommitIntervalMB}");
            VELMELIA.Logging.Log.Info($"MaxMemToUseMb: {EdaCase.Properties.MaxMemToUseMB}");
            VELMELIA.Logging.Log.Info($"CreateAccentSensitive: {EdaCase.Properties.CreateAccentSensitive}");
            VELMELIA.Logging.Log.Info($"CreateCaseSensitive: {EdaCase.Properties.CreateCaseSensitive}");
            VELMELIA.Logging.Log.Info($"CreateRelativePaths: {EdaCase.Properties.CreateRelativePaths}");
            VELMELIA.Logging.Log.Info($"IndexerBatchSize: {EdaCase.Properties.IndexerBatchSize}");
            // A dtSearch Server object supplies the engine version written to the log.
            var dtServer = new Server();
            VELMELIA.Logging.Log.Info($"DtSearchVersion: {dtServer.MajorVersion}.{dtServer.MinorVersion}.{dtServer.Build}");
            VELMELIA.Logging.Log.Info($"AgentVersion: {Assembly.GetExecutingAssembly().GetName().Version.ToString()}");
            VELMELIA.Logging.Log.Info($"StoredFields: {String.Join(";", EdaCase.Properties.StoredFields)}");
            VELMELIA.Logging.Log.Info($"Hyphens: {EdaCase.Properties.Hyphens.ToString()}");
            VELMELIA.Logging.Log.Info($"FieldFlags: {EdaCase.Properties.FieldFlags.ToString()}");
            VELMELIA.Logging.Log.Info($"TextFlags: {EdaCase.Properties.TextFlags.ToString()}");
            VELMELIA.Logging.Log.Info($"BinaryFields: {EdaCase.Properties.BinaryFiles.ToString()}");
            VELMELIA.Logging.Log.Info($"MaxWordLength: {EdaCase.Properties.MaxWordLength.ToString()}");
        }

        /// <summary>
        /// Adds the pending documents for one index with a dtSearch IndexJob fed by a new
        /// IndexerDataSource. It returns the number of documents the source reports indexed, or
        /// throws when the job reports errors.
        /// </summary>
        private int ProcessAdds(Index idx, int agentInstanceId)
        {
            var indexModel = EdaCase.IndexModel;

            // A new source is built for every index and stored in the field, so Cancel reaches the
            // source of the current add job.
            _indexerDataSource = new IndexerDataSource(EdaCase, idx.StorageId, agentInstanceId, this.ProcessingSessionId);

            int numIndex = 0;

            using (IndexJob job = new IndexJob())
            {
                job.IndexPath = idx.Path;
                job.ActionAdd = true;
                // The index is created by this job only when it does not exist yet; otherwise
                // documents are added to the existing index.
                job.ActionCreate = !indexModel.Exists(idx);
                job.DataSourceToIndex = _indexerDataSource;
                job.StoredFields = IndexerItem.GetStoredFields();
                job.EnumerableFields = IndexerItem.GetEnumerableFields();
                
                // When UseLocalTempFolder is false, TempFileDir is not set and the job keeps its
                // own default temp folder.
                if (EdaCase.Properties.UseLocalTempFolder)
                    job.TempFileDir = EdaCase.Properties.PrivateDir;

                job.AutoCommitIntervalMB = EdaCase.Properties.AutoCommitIntervalMB;
                job.MaxMemToUseMB = EdaCase.Properties.MaxMemToUseMB;
                job.CreateAccentSensitive = EdaCase.Properties.CreateAccentSensitive;
                job.CreateCaseSensitive = EdaCase.Properties.CreateCaseSensitive;

                // Execute reads documents from the data source until it is exhausted or the job
                // stops; errors are read afterwards from job.Errors.
                job.Execute();

                // One last time to be sure we clean up the nonconformant files after the job aborts
                _indexerDataSource.Cleanup();

                // We are done.
                if (job.Errors.Count > 0)
                {
                    // The thrown message lists every job error, and the count below is not read
                    // when this happens.
                    throw new Exception($"Indexer[{idx.StorageId}] failed to complete. Details: " + DtJobErrorInfoString(job.Errors));
                }

                numIndex = _indexerDataSource.DocumentsIndexed;
            }

            return numIndex;
        }

        // Batch the deletes for index to reduce memory pressure
        private int ProcessDeletes(Index idx)
        {
            // Deletes run in batches of DeleteBatchSize. Each pass writes a removal list, runs a
            // job, then removes the handled rows from the delete queue and fetches the next batch.
            var indexerQueueModel = EdaCase.IndexerQueueModel;
            var total = 0;

            var queueItems = indexerQueueModel.GetIndexerDeleteQueueItems(idx.StorageId, DeleteBatchSize);

            // Cancellation is checked only between batches, so a batch that has started is
            // finished and dequeued.
            while(queueItems.Any() && !IsCancelled())
            {
                var deleteListPath = Path.Combine(idx.Path, "deletes.txt");

                // Each line uses the row's IndexedFile when present, otherwise its IndexId. For
                // example, a null IndexedFile with IndexId 42 gives ">42".
                File.WriteAllLines(deleteListPath, queueItems.Select(x => $">{x.IndexedFile ?? x.IndexId.ToString()}"));
                using (var job = new IndexJob())
                {
                    job.IndexPath = idx.Path;
                    job.ActionRemoveListed = true;
                    job.ToRemoveListName = deleteListPath;
                    job.Execute();
                }
                File.Delete(deleteListPath);

                // Queue rows are removed only after the job returns, so a throw in Execute leaves
                // this batch queued.
                indexerQueueModel.RemoveFromIndexerDeleteQueue(queueItems.Select(x => x.Id));
                // Counts queue rows handled, not documents confirmed as removed by dtSearch.
                total += queueItems.Count;
                queueItems = indexerQueueModel.GetIndexerDeleteQueueItems(idx.StorageId, DeleteBatchSize);
            }

            return total;
        }

        /// <summary>
        /// Sets IndexStatus to 0, IndexId to 0 and IndexStorageID to -1 for the given inventory
        /// ids, clearing their index assignment. Callers pass only non-empty batches of at most
        /// 1,000 ids, and each batch opens its own connection.
        /// </summary>
        private void ResetIndexInfo(IEnumerable<int> inventoryItemIDs)
        {
            using (var conn = new SqlConnection(EdaCase.Connector.GenerateConnectionString(false, 5)))
            {
                conn.Open();

                using (var cmd = conn.CreateCommand())
                {
                    // The ids are joined with commas into the IN list. For example, 10, 11 and 12
                    // give "IN ( 10,11,12 )".
                    cmd.CommandText = "UPDATE [dbo].[InventoryItems] SET [IndexStatus]=0, [IndexId]=0, [IndexStorageID]=-1 WHERE ID IN ( " + String.Join(",", inventoryItemIDs) + " )";
                    cmd.ExecuteNonQuery();
                }
            }
        }
    }
}
