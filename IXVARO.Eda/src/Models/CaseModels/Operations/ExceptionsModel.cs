/*
 * Keeps a case's exception records. Most reads and deletes go straight to the exception item
 * repository, while adds, type-specific deletes and OCR deletes also move the case source model's
 * per-source counters. On top of the repository it builds per-type counts and summaries, limits
 * reprocessing queries to fixed or reprocessable types, and writes exception items as UTF-8 CSV in
 * batches of 100 lines. Batch models made here hold a reference back to this instance.
 */
using IXVARO.Eda.Data;
using IXVARO.EdaData;
using IXVARO.EdaData.Exceptions;
using IXVARO.EdaData.Queues;
using IXVARO.EdaRepository.CaseRepos.Operations;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VELMELIA.GenUtils.Extensions;
using System.Text;

namespace IXVARO.Eda.Models.CaseModels.Operations
{
    /// <summary>
    /// Holds no mutable state of its own; all record state lives behind the repository, and counter
    /// state lives behind the case's source model.
    /// </summary>
    sealed internal class ExceptionsModel : IExceptionsModel
    {
        /// <summary>
        /// Used only to reach the source model when exception deletions must lower per-source
        /// counters.
        /// </summary>
        private readonly IEdaCase EdaCase;
        private readonly IExceptionItemRepository ExceptionItemsRepo;
        /// <summary>
        /// Every member of the enum, fetched once per process; GetExceptionSummaryData walks it, so
        /// summary rows follow the order Enum.GetValues returns.
        /// </summary>
        private readonly static EdaExceptionType[] ExceptionTypeValues = (EdaExceptionType[])Enum.GetValues(typeof(EdaExceptionType));

        /// <summary>
        /// Fixed set of types that FindItemsWithReProcessableExceptions checks against; adding or
        /// removing a type here changes which inventory items that method reports.
        /// </summary>
        private readonly static EdaExceptionType[] TurboImportReprocessibleExceptions = {
            EdaExceptionType.CorruptItem,
            EdaExceptionType.InvalidFileType,
            EdaExceptionType.ImageConversionFailed,
            EdaExceptionType.OutlookProblemGettingMetaData,
            EdaExceptionType.CompoundFile,
            EdaExceptionType.CorruptPstFile,
            EdaExceptionType.DocumentationOpenInventoryError,
            EdaExceptionType.DuplicateRelativityControlNumber,
            EdaExceptionType.FileExtractionError,
            EdaExceptionType.FileExtractionNoOutput,
            EdaExceptionType.EmailParserError,
            EdaExceptionType.EmailParserNoOutput,
            EdaExceptionType.EmailParserTagError,
            EdaExceptionType.ImagingTagError,
            EdaExceptionType.ItemTooBigDuringUpdate,
            EdaExceptionType.OutputDestinationAccessError,
            EdaExceptionType.OutputDestinationError,
            EdaExceptionType.InventoryUnknownError
        };

        /// <summary>
        /// Stores both dependencies as given, with no null checks, so a null shows up only on first
        /// use.
        /// </summary>
        internal ExceptionsModel(IExceptionItemRepository exceptionItemsRepo, IEdaCase edaCase)
        {
            ExceptionItemsRepo = exceptionItemsRepo;
            EdaCase = edaCase;
        }

        public void AddException(ExceptionItem item)
        {
            // Wrapped as a one-element batch so a single add also raises the source counters.
            AddExceptions(new[] { item });
        }

        public void AddExceptions(IEnumerable<ExceptionItem> items)
        {
            // Every add from this model also raises the source counters.
            ExceptionItemsRepo.AddExceptions(items, incrementSourceCounters: true);
        }

        /// <summary>
        /// All arguments go to the repository unchanged; this model adjusts no counters for
        /// inventory exceptions itself.
        /// </summary>
        public void AddInventoryException(int sourceId, int agentInstanceId, EdaExceptionCategory category, EdaExceptionType exceptionType, string fileRef, string message, string detail, int procSessId)
        {
            ExceptionItemsRepo.AddInventoryException(sourceId, agentInstanceId, category, exceptionType, fileRef, message, detail, procSessId);
        }

        public void AddQueueException(int agentInstanceId, IEnumerable<ProcessQueueItem> items, Activities activity, EdaExceptionCategory category, EdaExceptionType type, Exception ex, int procSessId)
        {
            // Only each queue item's InventoryId reaches the repository; a null items sequence
            // makes Select throw ArgumentNullException before the repository is called.
            ExceptionItemsRepo.AddQueueException(agentInstanceId, items.Select(x => x.InventoryId), activity, category, type, ex, procSessId);
        }

        public bool AnyExcludedItems()
        {
            return ExceptionItemsRepo.AnyExcludedItems();
        }

        public bool AnyFilteredExceptions(IEnumerable<EdaExceptionType> types = null, IEnumerable<ExceptionFilter> exceptionFilters = null, bool includeFilteredDocuments = true, bool excludeItems = false)
        {
            return ExceptionItemsRepo.AnyFilteredExceptions(types, exceptionFilters, includeFilteredDocuments, excludeItems);
        }

        public int CountFilteredExceptions(IEnumerable<EdaExceptionType> types = null, IEnumerable<ExceptionFilter> exceptionFilters = null, bool includeFilteredDocuments = true, bool excludeItems = false)
        {
            return ExceptionItemsRepo.CountFilteredExceptions(types, exceptionFilters, includeFilteredDocuments, excludeItems);
        }

        public void DeleteException(int exceptionId)
        {
            ExceptionItemsRepo.DeleteException(exceptionId);
        }

        public void DeleteException(int inventoryId, Activities activity)
        {
            ExceptionItemsRepo.DeleteException(inventoryId, activity);
        }

        public void DeleteExceptions(EdaExceptionType exceptionType, int inventoryId)
        {
            // Goes through the enumerable overload below, so the source counters are lowered too.
            DeleteExceptions(exceptionType, new[] { inventoryId });
        }

        /// <summary>
        /// Per-source counts are read before the delete because the matching rows are gone
        /// afterwards; each source's analysis counter drops by its count, e.g. source 7 with 3
        /// matching rows gets -3, and only then are the rows removed.
        /// </summary>
        public void DeleteExceptions(EdaExceptionType exceptionType, IEnumerable<int> inventoryIds)
        {
            var itemCounts = ExceptionItemsRepo.GetSourceIdInformation(exceptionType, inventoryIds);
            foreach (var item in itemCounts)
            {
                EdaCase.SourceModel.AdjustAnalysisExceptionCounter(item.SourceId, -1 * item.SourceIdCount);
            }
            ExceptionItemsRepo.DeleteExceptions(exceptionType, inventoryIds);
        }

        /// <summary>
        /// Delete all exceptions of the specified types.
        /// </summary>
        /// <returns>Return the number of exceptions having been deleted</returns>
        public int DeleteExceptions(ICollection<EdaExceptionType> exceptionTypes, string config = null)
        {
            // Unlike the enumerable-id overload, this path leaves source counters untouched.
            return ExceptionItemsRepo.DeleteExceptions(exceptionTypes, config);
        }

        public int DeleteIndexExceptions(EdaExceptionType exceptionType, Activities activity, int indexStorageID = -1)
        {
            // The default of -1 for indexStorageID is forwarded as is; this model puts no meaning
            // on it.
            return ExceptionItemsRepo.DeleteIndexExceptions(exceptionType, activity, indexStorageID);
        }

        public void DeleteOcrExceptions(int inventoryId, bool includeNoContentException)
        {
            // One repository call both reads and deletes the matching OCR exceptions, so the
            // returned list is the only record of what was removed.
            var ocrExceptionInfo = ExceptionItemsRepo.GetAndDeleteOcrExceptions(inventoryId, includeNoContentException);
            // Nothing was deleted, so no counters move and First() below never runs on an empty
            // list.
            if (ocrExceptionInfo.Count == 0)
            {
                return;
            }
            // Each counter drops by how many deleted rows match it: NonTextDocument category feeds
            // the total, Information feeds too-large, and the two types feed OCR-skipped and
            // no-content. E.g. two NonTextDocument rows, one of type NoContent, give total -2 and
            // no-content -1.
            var totalExceptionCountAdjustment = -1 * ocrExceptionInfo.Count(e => e.Category == EdaExceptionCategory.NonTextDocument);
            var tooLargeExceptionCountAdjustment = -1 * ocrExceptionInfo.Count(e => e.Category == EdaExceptionCategory.Information);
            var ocrSkippedExceptionCountAdjustment = -1 * ocrExceptionInfo.Count(e => e.Type == EdaExceptionType.ImageNotOCRedNoImage);
            var noContentExceptionCountAdjustment = -1 * ocrExceptionInfo.Count(e => e.Type == EdaExceptionType.NoContent);
            // The source is taken from the first deleted row and all adjustments are charged to
            // it; a null SourceId becomes 0.
            var sourceId = ocrExceptionInfo.First().SourceId.GetValueOrDefault();
            EdaCase.SourceModel.AdjustOcrExceptionCounters(sourceId, noContentExceptionCountAdjustment,
                                                                     ocrSkippedExceptionCountAdjustment,
                                                                     tooLargeExceptionCountAdjustment,
                                                                     totalExceptionCountAdjustment);
        }

        public bool DoesInventoryItemHaveExceptionTypes(int inventoryItemId, ICollection<EdaExceptionType> exceptionTypes)
        {
            return ExceptionItemsRepo.DoesInventoryItemHaveExceptionTypes(inventoryItemId, exceptionTypes);
        }

        public void ExcludeItems(IEnumerable<int> ids)
        {
            ExceptionItemsRepo.ExcludeItems(ids);
        }

        public ICollection<int> FindItemsWithReProcessableExceptions(IEnumerable<int> inventoryIds)
        {
            // Always checks against the fixed reprocessable list above, never a caller-supplied
            // one.
            return ExceptionItemsRepo.FindItemsWithReProcessableExceptions(inventoryIds, TurboImportReprocessibleExceptions);
        }

        public long GetChecksum(bool excludeItems = false)
        {
            return ExceptionItemsRepo.GetChecksum(excludeItems);
        }

        public IDictionary<EdaExceptionType, int> GetCountsByType(ExceptionFilter exceptionFilter)
        {
            // Passes false as the second argument, so excluded items are not left out here.
            return ExceptionItemsRepo.GetCountsByType(exceptionFilter, false);
        }

        public IDictionary<EdaExceptionType, int> GetCountsByType(IEnumerable<EdaExceptionType> types, IEnumerable<ExceptionFilter> filters, bool includeFilteredDocuments, bool excludeItems = false)
        {
            // With neither types nor filters, one grouped repository query serves; the overload
            // chosen depends on whether filtered documents count.
            if ((types == null || !types.Any()) && (filters == null || !filters.Any()))
            {
                return (includeFilteredDocuments) ? ExceptionItemsRepo.GetCountsByType(null, excludeItems) : ExceptionItemsRepo.GetCountsByType(excludeItems);
            }
            var results = new Dictionary<EdaExceptionType, int>();
            // One count query per requested type; zero counts are left out, so a missing key means
            // zero. E.g. types {A, B} with counts 4 and 0 give {A: 4}.
            foreach (var exceptionType in types)
            {
                var exceptionCount = ExceptionItemsRepo.CountFilteredExceptions(new List<EdaExceptionType>() { exceptionType }, filters, includeFilteredDocuments, excludeItems);
                if (exceptionCount > 0)
                {
                    results.Add(exceptionType, exceptionCount);
                }
            }
            return results;
        }

        public ICollection<ExceptionDetailData> GetExceptionDetailData()
        {
            return ExceptionItemsRepo.GetExceptionDetailData();
        }

        public ICollection<ExceptionFilterValue> GetExceptionFilterValues(int filterType, bool excludeItems = false)
        {
            // The int is cast to the enum without a range check and handed on unchanged.
            return GetExceptionFilterValues((ExceptionFilterType)filterType, excludeItems);
        }

        public ICollection<ExceptionFilterValue> GetExceptionFilterValues(ExceptionFilterType filterType, bool excludeItems = false)
        {
            return ExceptionItemsRepo.GetExceptionFilterValues(filterType, excludeItems);
        }

        public ExceptionItem GetExceptionItem(int inventoryId, EdaExceptionType exceptionType)
        {
            return ExceptionItemsRepo.GetExceptionItem(inventoryId, exceptionType);
        }

        public ICollection<ExceptionItem> GetExceptionItems(IEnumerable<int> exceptionItemIds)
        {
            return ExceptionItemsRepo.GetExceptionItems(exceptionItemIds);
        }

        public LazySqlQuery<ExceptionItem> GetExceptionItemTypeQuery(IEnumerable<EdaExceptionType> exceptionTypes, ExceptionFilter filter, int itemCount)
        {
            // Nothing is queried here; the lambda captures the types and filter and runs one paged
            // repository query each time a page (p, n) is fetched, while itemCount is handed to
            // the query as given.
            return new LazySqlQuery<ExceptionItem>((p, n) => ExceptionItemsRepo.GetPagedFilterableExceptionItems(exceptionTypes, filter, p, n), itemCount);
        }

        public IExceptionsBatchModel GetExceptionsBatchModel(EdaExceptionType exceptionType)
        {
            // Each call builds a new batch model bound to this instance and the given type.
            return new ExceptionsBatchModel(this, exceptionType);
        }

        public ICollection<ExceptionTypeSummaryData> GetExceptionSummaryData()
        {
            // Counts for all types with no filter; the summary then keeps only types that have a
            // count and drops InvalidExceptionType.
            var counts = GetCountsByType(null);
            return ExceptionTypeValues.Where(x => x != EdaExceptionType.InvalidExceptionType).Where(y => counts.ContainsKey(y))
                                      .Select(e => new ExceptionTypeSummaryData()
                                      {
                                          ExceptionType = e.ToString(),
                                          ExceptionGroup = e.ToExceptionCategoryType().ToString(),
                                          Description = e.GetDescription(),
                                          Count = (counts.ContainsKey(e) ? counts[e] : 0)
                                      }).ToList();
        }

        public IEnumerable<ExceptionItem> GetFilteredExceptions(IEnumerable<EdaExceptionType> types = null, IEnumerable<ExceptionFilter> exceptionFilters = null, bool includeFilteredDocuments = true, bool excludeItems = false)
        {
            return ExceptionItemsRepo.GetFilteredExceptions(types, exceptionFilters, includeFilteredDocuments, excludeItems);
        }

        public IEnumerable<ExceptionItem> GetFilteredExceptions(int lastReturnedId, int pageSize, IEnumerable<EdaExceptionType> types = null, IEnumerable<ExceptionFilter> exceptionFilters = null, bool includeFilteredDocuments = true, bool excludeItems = false)
        {
            return ExceptionItemsRepo.GetFilteredExceptions(lastReturnedId, pageSize, types, exceptionFilters, includeFilteredDocuments, excludeItems);
        }

        public int GetFilteredLastExceptionId(IEnumerable<EdaExceptionType> types, IEnumerable<ExceptionFilter> exceptionFilters, bool includeFilteredDocuments, bool excludeItems = false)
        {
            return ExceptionItemsRepo.GetFilteredLastExceptionId(types, exceptionFilters, includeFilteredDocuments, excludeItems);
        }

        public ICollection<int> GetInventoryIDsForExceptionType(EdaExceptionType exceptionType)
        {
            return ExceptionItemsRepo.GetInventoryIDsForExceptionType(exceptionType);
        }

        public ICollection<ExceptionItem> GetProcessableExceptionItems(IEnumerable<EdaExceptionType> types, ExceptionFilter exceptionFilter = null)
        {
            // Only the first requested type is tested, so a list starting with a non-reprocessable
            // type returns nothing. Otherwise each returned row is filtered again, so rows of
            // non-reprocessable types in the list are dropped.
            if ((!types.Any()) || (!types.First().IsReprocessable()))
            {
                return Array.Empty<ExceptionItem>();
            }
            return (from p in ExceptionItemsRepo.GetProcessableExceptionItems(types, exceptionFilter)
                    where p.ExceptionType.IsReprocessable()
                    select p).ToList();
        }

        public bool InventoryItemHasException(int inventoryId)
        {
            return ExceptionItemsRepo.InventoryItemHasException(inventoryId);
        }

        public void SaveExceptionsToFile(string filename, IEnumerable<int> itemIdsToSave)
        {
            // Loads the items by exception id and writes them with append off, so an existing file
            // is overwritten.
            var exceptions = GetExceptionItems(itemIdsToSave);
            SaveExceptionsToFile(filename, exceptions);
        }

        /// <summary>
        /// Writes one header line per call, even when appending, so each appended call adds another
        /// header. Rows are numbered from 1 within the call.
        /// </summary>
        public void SaveExceptionsToFile(string filename, IEnumerable<ExceptionItem> exceptionItems, bool append = false)
        {
            var csvHeader = string.Join(','.ToString(), new[] {"Number", "Created", "InventoryId", "SourceId", "Activity", "Category", "Type",
                                                                "FileRef", "Message", "Detail"});
            var outputCount = 0;
            var singleLineOutput = new StringBuilder();
            var outputBatch = new StringBuilder();
            using (TextWriter writer = new StreamWriter(filename, append, Encoding.UTF8))
            {
                //header
                writer.WriteLine(csvHeader);
                //Squash things together
                foreach (var exceptionItem in exceptionItems)
                {
                    outputCount++;
                    singleLineOutput.Append(outputCount).Append(',');
                    // Converted to local time and written with the general short pattern,
                    // unquoted, so the text depends on the current culture.
                    singleLineOutput.Append(exceptionItem.Created.ToLocalTime().ToString("g")).Append(',');
                    singleLineOutput.Append(exceptionItem.InventoryId).Append(',');
                    singleLineOutput.Append(exceptionItem.SourceId).Append(',');
                    // Enum names and the type description are quoted without doubling inner
                    // quotes; only FileRef, Message and Detail get quote escaping below.
                    singleLineOutput.Append('"').Append(exceptionItem.Activity.ToString()).Append('"').Append(',');
                    singleLineOutput.Append('"').Append(exceptionItem.Category.ToString()).Append('"').Append(',');
                    singleLineOutput.Append('"').Append(exceptionItem.ExceptionType.GetDescription()).Append('"').Append(',');
                    // A null field becomes an empty quoted value, and each embedded double quote
                    // is doubled, as CSV quoting needs.
                    singleLineOutput.Append('"').Append((exceptionItem.FileRef ?? "").Replace("\"", "\"\"")).Append('"').Append(',');
                    singleLineOutput.Append('"').Append((exceptionItem.Message ?? "").Replace("\"", "\"\"")).Append('"').Append(',');
                    singleLineOutput.Append('"').Append((exceptionItem.Detail ?? "").Replace("\"", "\"\"")).Append('"');
                    outputBatch.AppendLine(singleLineOutput.ToString());
                    // The line builder is reused across items, so it must be cleared before the
                    // next row.
                    singleLineOutput.Clear();
                    // Rows are written in groups of 100 to limit write calls; e.g. 250 items are
                    // written as 100, 100, then the last 50 after the loop.
                    if (outputCount % 100 == 0)
                    {
                        writer.Write(outputBatch.ToString());
                        outputBatch.Clear();
                    }
                }
                // Flushes the partial last batch; with no items only the header is written.
                if (outputBatch.Length > 0)
                {
                    writer.Write(outputBatch.ToString());
                }
            }
        }

        public void SaveExcludedExceptionsToFile(string filename, bool append = false)
        {
            // Excluded items come from their own repository query, and append is passed through.
            var exceptions = ExceptionItemsRepo.GetExcludedExceptionItems();
            SaveExceptionsToFile(filename, exceptions, append);
        }

        public void SaveFilteredExceptionsToFile(string filename, IEnumerable<int> itemIdsToSkip = null, IEnumerable<EdaExceptionType> types = null,
                                                 IEnumerable<ExceptionFilter> exceptionFilters = null, bool includeFilteredDocuments = true, bool append = true, bool excludeItems = false)
        {
            // Sorted newest first. Skip ids are compared with each exception's own Id, not its
            // inventory id, and each row scans the whole skip list. The query stays lazy until the
            // writer enumerates it.
            var exceptions = ExceptionItemsRepo.GetFilteredExceptions(types, exceptionFilters, includeFilteredDocuments, excludeItems)
                                               .OrderByDescending(x => x.Created)
                                               .Where(ex => itemIdsToSkip == null || !itemIdsToSkip.Any(skipItemId => ex.Id == skipItemId));
            // Append defaults to true here, unlike the other save methods, so repeated calls add
            // to the same file.
            SaveExceptionsToFile(filename, exceptions, append);
        }
    }
}
