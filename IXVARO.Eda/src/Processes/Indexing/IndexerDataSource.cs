/*
 * Feeds queued inventory items to the dtSearch engine one document at a time and writes each
 * item's outcome back to the case database. GetNextDoc pulls batches from the indexer queue
 * through GetBatch, which fills in custodian, source, import session, directory and language
 * metadata and shrinks the batch size under memory pressure. Each GetNextDoc call first records
 * the engine's result for the previous document on that item, then hands over the next item's text
 * or bytes and fields. When a batch runs out or the source is cancelled, CommitBatch turns the
 * recorded results into SQL that ExecuteBatch runs, and a PerformanceMetric per batch logs
 * timings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using VELMELIA.GenUtils.Sql;
using VELMELIA.Logging;
using IXVARO.EdaData;
using IXVARO.EdaData.Exceptions;
using IXVARO.EdaData.Indexing;
using IXVARO.EdaData.Inventory;
using IXVARO.Eda.Models;
using IXVARO.Eda.Models.CaseModels.Operations;
using IXVARO.Eda.Util;
using Microsoft.Data.SqlClient;

namespace IXVARO.Eda.Processes.Indexing;

public class IndexerDataSource : dtSearch.Engine.DataSource
{
    /// <summary>
    /// Each lookup has its own lock, so loading one never blocks the others; after loading they are
    /// only read.
    /// </summary>
    private readonly object _custodianLookupLock = new object();
    private readonly object _importSessionLookupLock = new object();
    private readonly object _sourceLookupLock = new object();

    private readonly IndexItemFields _excludedIndexItemFields;
    /// <summary>
    /// _idealBatchSize is the cap; _workingBatchSize starts there, drops tenfold on each
    /// out-of-memory failure and climbs back by 10 per batch.
    /// </summary>
    private readonly int _idealBatchSize;
    private readonly int _indexId;
    private readonly int _agentInstanceId;
    private readonly IEdaCase _parentCase;
    /// <summary>
    /// Item last handed to the engine whose result has not been recorded yet; null once that result
    /// is read.
    /// </summary>
    private IndexerItem _currentIndexerQueueItem;
    private SortedList<int, string> _custodiansLookup;
    private SortedList<int, string> _importSessionLookup;
    /// <summary>
    /// Enumerator over the current batch; null makes GetNextDoc load a new batch, and CommitBatch
    /// and Rewind both rewind it with Reset.
    /// </summary>
    private IEnumerator<IndexerItem> _indexerQueueBatch;
    /// <summary>
    /// Set when the batch size was just cut after an out-of-memory error, so the next GetBatch
    /// skips one growth step.
    /// </summary>
    private bool _lastBatchWasMemoryConstrained;
    private PerformanceMetric _performanceMetrics;
    private SortedList<int, string> _sourceLookup;
    private int _workingBatchSize;
    private int _procSessId;

    public IndexerDataSource(IEdaCase parentCase, int indexId, int agentInstanceId, int procSessId)
    {
        _parentCase = parentCase;
        _agentInstanceId = agentInstanceId;
        _idealBatchSize = _parentCase.Properties.IndexerBatchSize;
        _excludedIndexItemFields = _parentCase.Properties.ExcludedIndexFields;
        _workingBatchSize = _parentCase.Properties.IndexerBatchSize;
        _indexId = indexId;
        _procSessId = procSessId;
    }

    /// <summary>
    /// Counts items committed as indexed (status 1) across every batch of this data source.
    /// </summary>
    public int DocumentsIndexed { get; private set; }

    private bool IsCancelled { get; set; }

    /// <summary>
    /// Loaded on first use with double-checked locking and kept for the life of this data source,
    /// so custodians added later are not seen.
    /// </summary>
    private SortedList<int, string> CustodiansLookup
    {
        get
        {
            if (_custodiansLookup == null)
            {
                lock (_custodianLookupLock)
                {
                    if (_custodiansLookup == null)
                    {
                        _custodiansLookup = _parentCase.CustodianModel.GetAllCustodianNamesWithId();
                    }
                }
            }

            return _custodiansLookup;
        }
    }

    /// <summary>
    /// Labels are keyed by source id, which is why GetBatch looks them up with the item's SourceId.
    /// </summary>
    private SortedList<int, string> ImportSessionLookup
    {
        get
        {
            if (_importSessionLookup == null)
            {
                lock (_importSessionLookupLock)
                {
                    if (_importSessionLookup == null)
                    {
                        _importSessionLookup = _parentCase.ImportSessionsModel.GetSessionLabelsBySource();
                    }
                }
            }

            return _importSessionLookup;
        }
    }

    private SortedList<int, string> SourceLookup
    {
        get
        {
            if (_sourceLookup == null)
            {
                lock (_sourceLookupLock)
                {
                    if (_sourceLookup == null)
                    {
                        _sourceLookup = _parentCase.SourceModel.GetAllSourceLabels();
                    }
                }
            }

            return _sourceLookup;
        }
    }

    /// <summary>
    /// Only sets a flag; GetNextDoc checks it on its next call and GetBatch checks it between
    /// out-of-memory retries.
    /// </summary>
    public void Cancel()
    {
        IsCancelled = true;
    }

    /// <summary>
    /// Nothing is committed here, so results recorded since the last CommitBatch are not written.
    /// </summary>
    public void Cleanup()
    {
        _indexerQueueBatch = null;
        _currentIndexerQueueItem = null;
    }

    /// <summary>
    /// The engine calls this for each document; true means the Doc properties describe a new
    /// document, false ends the run. The engine's result for the document handed over on the
    /// previous call is read first from WasDocError, DocError and DocId.
    /// </summary>
    public override bool GetNextDoc()
    {
        try
        {
            bool result;
            if (_currentIndexerQueueItem != null)
            {
                // The error message and the extra attempt stay in memory until CommitBatch
                // compares the attempt count against the limit.
                if (WasDocError)
                {
                    if (!string.IsNullOrEmpty(_currentIndexerQueueItem.ErrorMessages))
                    {
                        _currentIndexerQueueItem.ErrorMessages += Environment.NewLine;
                    }

                    _currentIndexerQueueItem.ErrorMessages += DocError;
                    _currentIndexerQueueItem.Attempts++;
                }
                else
                {
                    // CommitBatch treats a positive IndexId as indexed.
                    _currentIndexerQueueItem.IndexId = DocId;
                }

                _currentIndexerQueueItem = null;
            }

            // Cancellation is checked only after the previous result is recorded, so the last
            // handed item's outcome is part of the partial commit.
            if (IsCancelled)
            {
                if (_indexerQueueBatch != null)
                {
                    // The partial batch is committed up to the item last handed to the engine, so
                    // documents already indexed are not re-queued and the rest stay queued untouched.
                    CommitBatch(_indexerQueueBatch.Current);
                }

                Log.Info("Indexer [" + _indexId + "] is cancelling");
                return false;
            }

            // Loops until a usable item is handed over or the queue is empty; result is false
            // whenever the current item has to be skipped.
            do
            {
                if (_indexerQueueBatch == null)
                {
                    _indexerQueueBatch = GetBatch();
                }

                result = _indexerQueueBatch.MoveNext();

                // Items flagged in GetBatch are never handed to the engine, but CommitBatch still
                // walks them along with the messages GetBatch appended.
                if (result && _indexerQueueBatch.Current.HasDataError)
                {
                    result = false;
                    // continue jumps to the while test, and because result is false the loop runs
                    // again for the next item.
                    continue;
                }

                // The batch is committed before GetBatch replaces the enumerator, since
                // CommitBatch walks that same enumerator.
                if (!result)
                {
                    CommitBatch();
                    _performanceMetrics.Commit();

                    _indexerQueueBatch = GetBatch();
                    _indexerQueueBatch.Reset();
                    result = _indexerQueueBatch.MoveNext();
                    // An empty batch leaves the loop through break with result false, so the
                    // engine is told there are no more documents.
                    if (!result)
                    {
                        Log.Info("Indexer [" + _indexId + "] has no more documents");

                        break;
                    }

                    if (_indexerQueueBatch.Current.HasDataError)
                    {
                        result = false;
                        continue;
                    }
                }

                try
                {
                    _currentIndexerQueueItem = _indexerQueueBatch.Current;
                    DocDisplayName = _currentIndexerQueueItem.InventoryId.ToString();
                    // Example: with MaxContentSize 1,000,000 and ContentSize 1,500,000,
                    // IndexTextUpToMax hands over the first 1,000,000 bytes and logs a
                    // partial-document warning. Without that setting, the engine gets empty text
                    // with the metadata fields, and a failed-document warning is logged.
                    if (_currentIndexerQueueItem.ContentSize > _parentCase.Properties.MaxContentSize)
                    {
                        if (_parentCase.Properties.IndexTextUpToMax)
                        {
                            this.LogFileTooLargeException(true);

                            // Truncated content is handed over as bytes rather than text, so
                            // DocText is cleared and HaveDocBytes set.
                            this.DocIsFile = false;
                            this.DocText = string.Empty;
                            this.HaveDocBytes = true;

                            if (this._currentIndexerQueueItem.IsFileStorage)
                            {
                                this.DocName = "FileOnDiskIndexTruncated" + _currentIndexerQueueItem.InventoryId;
                                // For file storage, Content holds a path relative to the case home
                                // directory.
                                this.DocBytes = GetDocBytesUpToLimit(Path.Combine(_parentCase.HomeDir, _currentIndexerQueueItem.Content), _parentCase.Properties.MaxContentSize);
                            }
                            else
                            {
                                this.DocName = "FileInDBIndexTruncated" + _currentIndexerQueueItem.InventoryId;
                                // Database content is UTF-8 encoded and cut to the byte limit.
                                this.DocBytes = Encoding.UTF8.GetBytes(_currentIndexerQueueItem.Content).Take(_parentCase.Properties.MaxContentSize).ToArray();
                            }

                            // Content is cleared once handed over, so the batch no longer holds
                            // the text until commit.
                            _currentIndexerQueueItem.Content = null;
                        }
                        else
                        {
                            LogFileTooLargeException();

                            DocIsFile = false;

                            DocName = "FileTooLargeForIndex" + _currentIndexerQueueItem.InventoryId;
                            HaveDocBytes = false;
                            DocBytes = null;
                            DocText = "";
                            _currentIndexerQueueItem.Content = null;
                        }
                    }
                    else if (_currentIndexerQueueItem.IsFileStorage)
                    {
                        DocIsFile = false;
                        DocName = "FileOnDisk" + _currentIndexerQueueItem.InventoryId;
                        HaveDocBytes = false;
                        DocBytes = null;
                        // The whole file is read as text because its ContentSize is within the
                        // limit.
                        DocText = File.ReadAllText(Path.Combine(_parentCase.HomeDir, _currentIndexerQueueItem.Content));
                        _currentIndexerQueueItem.Content = null;
                    }
                    else
                    {
                        DocIsFile = false;
                        DocName = "FileInDB" + _currentIndexerQueueItem.InventoryId;
                        HaveDocBytes = false;
                        DocBytes = null;
                        DocText = _currentIndexerQueueItem.Content;
                        _currentIndexerQueueItem.Content = null;
                    }

                    // Fields come from the item's metadata, minus the fields the case excludes.
                    DocFields = _currentIndexerQueueItem.GetMetaData(_excludedIndexItemFields);
                }
                catch (Exception ex)
                {
                    // A failure loading one item is recorded on it and the loop moves to the next
                    // item instead of ending the run; no IndexId is set for it, so CommitBatch
                    // retries it or fails it.
                    Log.Error($"Error in GetNextDoc(). Detail: ", ex.ToLogMessage());
                    _currentIndexerQueueItem.ErrorMessages +=
                        $"{ex.Message}{Environment.NewLine}{ex.StackTrace}{Environment.NewLine}";
                    result = false;
                }
            } while (!result);

            return result;
        }
        catch (Exception ex)
        {
            // Any error is rethrown with its type, message and stack trace in the text and kept as
            // the inner exception.
            throw new Exception($"Type: {ex.GetType()}\nMessage: {ex.Message}\n{ex.StackTrace}", ex);
        }
    }

    /// <summary>
    /// Fills a buffer of exactly fileSizeLimit bytes, looping because one Read may return fewer
    /// bytes than asked, and stops early at end of file.
    /// </summary>
    private byte[] GetDocBytesUpToLimit(string filePath, int fileSizeLimit)
    {
        using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
        {
            var buffer = new byte[fileSizeLimit];
            int bytesRemainingToGet = fileSizeLimit;
            int bufferOffset = 0;

            while (bytesRemainingToGet > 0)
            {
                int bytesRead = stream.Read(buffer, bufferOffset, bytesRemainingToGet);
                if (bytesRead == 0)
                {
                    break; // End of file reached before fileSizeLimit bytes read
                }

                bufferOffset += bytesRead;
                bytesRemainingToGet -= bytesRead;
            }

            return buffer;
        }
    }

    private void LogFileTooLargeException(bool partialIndex = false)
    {
        var contentSizeBytes = _currentIndexerQueueItem.ContentSize;
        Log.Error(
            $"InventoryItemID {_currentIndexerQueueItem.InventoryId} has content too large for the index, content has been excluded.");
        // The inventory item is loaded only for its source id and composite name; the warning is
        // written right away rather than with the batch's exceptions.
        var item = _parentCase.InventoryItemModel.GetInventoryItem(_currentIndexerQueueItem.InventoryId);

        _parentCase.ExceptionsModel.AddException(new ExceptionItem
        {
            InventoryId = _currentIndexerQueueItem.InventoryId,
            SourceId = item.SourceId,
            FileRef = item.CompositeName,
            AgentInstanceId = _agentInstanceId,
            ExceptionType = partialIndex
                ? EdaExceptionType.IndexingPartialDocument
                : EdaExceptionType.IndexingFailedForDocument,
            Activity = Activities.EmailThread,
            Category = EdaExceptionCategory.Warning,
            Message = $"Item content is too large {(partialIndex ? "for complete indexing" : "to index")}",
            Detail = partialIndex
                ? $"Document size of [{contentSizeBytes.ToString()}] bytes is too large to completely index. Only content up to [{_parentCase.Properties.MaxContentSize.ToString()}] bytes was indexed."
                : $"Item content was not indexed because it's size of [{contentSizeBytes.ToString()}] bytes exceeds the maximum indexable content size of [{_parentCase.Properties.MaxContentSize.ToString()}] bytes.",
            ProcSessId = _procSessId
        });
    }

    /// <summary>
    /// Lets the engine restart the current batch from its first item; with no batch loaded there is
    /// nothing to rewind.
    /// </summary>
    public override bool Rewind()
    {
        _indexerQueueBatch?.Reset();
        return true;
    }

    /// <summary>
    /// A newline is added only when text is already present, so a blank message is replaced rather
    /// than extended.
    /// </summary>
    private static void AppendError(IndexerItem indexerItem, string errorMessage)
    {
        if (string.IsNullOrWhiteSpace(indexerItem.ErrorMessages))
        {
            indexerItem.ErrorMessages = errorMessage;
        }
        else
        {
            indexerItem.ErrorMessages = indexerItem.ErrorMessages + Environment.NewLine + errorMessage;
        }
    }

    /// <summary>
    /// Each item in the batch gets exactly one of three outcomes: indexed (status 1, removed from
    /// the queue), retried (attempt count increased in the queue), or failed permanently (status 3,
    /// exception logged, removed from the queue). Given the item last handed to the engine, the
    /// items after it are left in the queue as they are.
    /// </summary>
    private void CommitBatch(IndexerItem lastHandedItem = null)
    {
        _performanceMetrics.CommitBatchSW.Start();
        var updateInventoryItemSB = new StringBuilder();
        var deleteFromQueueSB = new StringBuilder();
        var updateQueueSB = new StringBuilder();
        var exceptions = new List<ExceptionItem>();
        // Example: MaxIndexerAttempts 3 gives maxAttempt 2. An item loaded with Attempts 0 that
        // fails has 1 in memory and is retried; one loaded with Attempts 1 that fails reaches 2
        // and is marked failed.
        var maxAttempt = _parentCase.Properties.MaxIndexerAttempts - 1;

        // The enumerator is rewound so every item handed out in this batch is walked from the
        // start.
        _indexerQueueBatch.Reset();
        while (_indexerQueueBatch.MoveNext())
        {
            var current = _indexerQueueBatch.Current;
            var delete = false;

            if (current.IndexId > 0)
            {
                updateInventoryItemSB.AppendLine(
                    $"UPDATE [dbo].[InventoryItems] SET [IndexId]={current.IndexId}, [IndexStorageID]={_indexId}, [IndexStatus]=1 WHERE [Id]={current.InventoryId};");

                DocumentsIndexed++;

                delete = true;
            }
            else if (current.Attempts < maxAttempt)
            {
                // A retry keeps the row in the queue, stores the accumulated messages with quotes
                // escaped, and increments Attempts in the database.
                updateQueueSB.AppendLine(
                    $"UPDATE [dbo].[IndexerQueueItems] SET ErrorMessages=N'{current.ErrorMessages.EscapeSqlString()}', Attempts=Attempts+1 WHERE [InventoryId]={current.InventoryId};");
            }
            else
            {
                exceptions.Add(new ExceptionItem
                {
                    InventoryId = current.InventoryId,
                    ExceptionType = EdaExceptionType.IndexingFailedForDocument,
                    Activity = Activities.EmailThread,
                    Category = EdaExceptionCategory.StandardEx,
                    Message = "Indexing failed for document", Detail = current.ErrorMessages
                });

                updateInventoryItemSB.AppendLine(
                    $"UPDATE [dbo].[InventoryItems] SET [IndexStatus]=3 WHERE [Id]={current.InventoryId};");

                delete = true;
            }

            if (delete)
                deleteFromQueueSB.AppendLine(
                    $"DELETE FROM [dbo].[IndexerQueueItems] WHERE [InventoryId]={current.InventoryId};");

            // The check is by reference; with no lastHandedItem it never matches, so the whole
            // batch is walked.
            if (current == lastHandedItem)
                break;
        }

        // Commit exceptions first in case of failure
        exceptions.ForEach(x => x.ProcSessId = _procSessId);
        _parentCase.ExceptionsModel.AddExceptions(exceptions);

        // These are three separate transactions, so a failure in a later one leaves the earlier
        // ones committed.
        ExecuteBatch(updateInventoryItemSB.ToString());
        ExecuteBatch(deleteFromQueueSB.ToString());
        ExecuteBatch(updateQueueSB.ToString());

        _performanceMetrics.CommitBatchSW.Stop();
    }

    /// <summary>
    /// An empty script returns 0 without opening a connection.
    /// </summary>
    private int ExecuteBatch(string commandText)
    {
        if (string.IsNullOrWhiteSpace(commandText))
        {
            return 0;
        }

        using (var connection = new SqlConnection(_parentCase.Connector.GenerateConnectionString()))
        {
            connection.Open();
            using (var sqlCommand = connection.CreateCommand())
            {
                // A timeout of 0 lets a large batch run without a time limit.
                sqlCommand.CommandTimeout = 0;
                // Each appended statement ends with a newline, so COMMIT starts its own line and
                // the whole script runs as one transaction.
                sqlCommand.CommandText =
                    "BEGIN TRANSACTION" + Environment.NewLine + commandText + "COMMIT" + Environment.NewLine;
                return sqlCommand.ExecuteNonQuery();
            }
        }
    }

    /// <summary>
    /// Loads the next batch for this index and session and attaches the lookup names, directory and
    /// language text. The enumerator is empty when the queue has nothing left or when cancellation
    /// stops an out-of-memory retry.
    /// </summary>
    private IEnumerator<IndexerItem> GetBatch()
    {
        var _started = DateTime.Now;
        // A new metric for each batch; its total timer runs until GetNextDoc commits the batch.
        _performanceMetrics = new PerformanceMetric(_indexId);
        _performanceMetrics.GetBatchSW.Start();

        // Growth example: with ideal 100, working 95 becomes 105 and is capped at 100. A size just
        // cut after an out-of-memory error is kept for one more batch.
        if (!_lastBatchWasMemoryConstrained && _workingBatchSize < _idealBatchSize)
        {
            _workingBatchSize += 10;
            // Adjust to not exceed the max batch size
            if (_workingBatchSize > _idealBatchSize)
            {
                _workingBatchSize = _idealBatchSize;
            }

            Log.Info($"Increasing working batch size to: {_workingBatchSize.ToString()} (IndexId: {_indexId.ToString()})");
        }

        _lastBatchWasMemoryConstrained = false;

        _indexerQueueBatch = null;
        ICollection<IndexerItem> indexerItems = null;

        // If an OutOfMemoryException is thrown, loop back and try again with a smaller batch size
        while (indexerItems == null)
        {
            try
            {
                indexerItems = _parentCase.IndexerQueueModel.GetItemDataToBeIndexed(_indexId, _procSessId,
                    _parentCase.Properties.MaxIndexerAttempts, _workingBatchSize);

                // An empty queue leaves the loop with an empty collection.
                if (indexerItems.Count == 0)
                {
                    break;
                }

                foreach (var indexerItem in indexerItems)
                {
                    // All three lookups run for every item, so one item can collect several
                    // messages before it is skipped.
                    if (CustodiansLookup.ContainsKey(indexerItem.CustodianID))
                    {
                        indexerItem.Custodian = CustodiansLookup[indexerItem.CustodianID];
                    }
                    else
                    {
                        AppendError(indexerItem, "Could not locate custodian for inventory item.");
                        indexerItem.HasDataError = true;
                    }

                    if (SourceLookup.ContainsKey(indexerItem.SourceId))
                    {
                        indexerItem.Source = SourceLookup[indexerItem.SourceId];
                    }
                    else
                    {
                        AppendError(indexerItem, "Could not locate source for inventory item.");
                        indexerItem.HasDataError = true;
                    }

                    if (ImportSessionLookup.ContainsKey(indexerItem.SourceId))
                    {
                        indexerItem.ImportSession = ImportSessionLookup[indexerItem.SourceId];
                    }
                    else
                    {
                        AppendError(indexerItem, "Could not locate import session for inventory item.");
                        indexerItem.HasDataError = true;
                    }

                    // ContainerPath is derived from CompositeName for every item, flagged or not.
                    indexerItem.ContainerPath =
                        InventoryItemExtensions.ContainerPathFromCompositeName(
                            indexerItem.CompositeName);
                }

                // This query is deferred and is evaluated twice, for the language call and for the
                // directory ids, each time reflecting the flags set so far.
                var itemWithValidMetadata =
                    indexerItems.Where(x => !x.HasDataError);

                var languages = _parentCase.InventoryItemLanguageModel.GetLanguagesForDocuments(
                    itemWithValidMetadata.Select(x => x.InventoryId));

                // Directories are fetched only for unflagged items' ids, so a flagged item whose
                // directory no valid item shares also gets the directory message.
                var directoryIds =
                    itemWithValidMetadata.Select(x => x.DirectoryID).Distinct();

                var directories =
                    _parentCase.DirectoryEntryModel.GetDirectoryEntries(directoryIds)
                        .ToDictionary(k => k.Id, v => v.Path);
                foreach (var indexItem in indexerItems)
                {
                    if (directories.ContainsKey(indexItem.DirectoryID))
                    {
                        indexItem.Directory = directories[indexItem.DirectoryID];
                    }
                    else
                    {
                        AppendError(indexItem, "Could not locate directory for inventory item.");
                        indexItem.HasDataError = true;
                        // An item without a directory gets no language text.
                        continue;
                    }

                    // Language ids become names joined with semicolons, so two languages give
                    // "A;B".
                    var documentLanguages = languages.Where(x => x.InventoryID == indexItem.InventoryId);
                    var documentLanguageText =
                        string.Join(";", documentLanguages.Select(x => IXVARO.Eda.Util.Dps.GetLanguageFromLanguageId(x.LanguageID)));
                    indexItem.Languages = documentLanguageText;
                }
            }
            catch (OutOfMemoryException outOfMemory)
            {
                _lastBatchWasMemoryConstrained = true;
                // Example: 500 drops to 50, then 5, then 0, which is raised to 1. Above 1 it
                // retries after one second, and at 1 after a random 3 to 10 seconds.
                _workingBatchSize /= 10;
                indexerItems = null;
                _indexerQueueBatch = null;

                if (_workingBatchSize > 1)
                {
                    VELMELIA.Logging.Log.Info($"Out of memory exception (IndexId: {_indexId.ToString()}). Reducing working batch size to: {_workingBatchSize.ToString()}");
                    Thread.Sleep(1000);
                }
                else
                {
                    if (_workingBatchSize < 1)
                    {
                        _workingBatchSize = 1;
                    }

                    // If memory constrained for 3 minutes, abort
                    if (DateTime.Now.Subtract(_started).Minutes >= 3)
                    {
                        // _started is set when this call begins, so only this call's retries count
                        // toward the limit.
                        throw new OutOfMemoryException(
                            "Indexing thread aborted due to the maximum amount of time in a memory constrained state being exceeded",
                            outOfMemory);
                    }

                    Thread.Sleep(new Random().Next(3000, 10000));
                }

                // Cancellation during retries stops retrying and yields an empty batch.
                if (IsCancelled)
                {
                    indexerItems =
                        new List<IndexerItem>();
                    break;
                }
            }
            catch (AggregateException e)
            {
                // Errors other than out-of-memory are logged, each inner exception separately, and
                // rethrown, ending the batch load.
                foreach (var x in e.InnerExceptions)
                {
                    Log.Error("Failure in GetBatch() - From Aggregate Exception - Details: " + x.ToLogMessage());
                }

                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Failure in GetBatch() Details: " + ex.ToLogMessage());
                throw;
            }
        }

        // DocumentCount holds the loaded batch size for the throughput figure.
        _performanceMetrics.DocumentCount = indexerItems.Count;
        _performanceMetrics.GetBatchSW.Stop();
        return indexerItems.GetEnumerator();
    }
}
