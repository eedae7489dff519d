/*
 * Hands out batches of uningested content items for near-duplicate analysis, paging through them
 * with an inventory-id cursor. Each batch is made smaller until MemoryFailPoint reports room for
 * its total content size times a headroom factor. Moving the cursor happens under a lock, so
 * parallel callers get different pages. Scrubbing happens outside the lock: headers are stripped
 * and excluded phrases removed. Items that fail are recorded as case exceptions rather than
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using IXVARO.EdaData;
using IXVARO.EdaData.Contents;
using IXVARO.EdaData.Exceptions;
using IXVARO.Eda.Models;
using ZalsaRen.Analytics.NearDuplicate;

namespace IXVARO.Eda.Analytics
{
    class NearDupeContentRetriever
    {
        private readonly IEdaCase _edaCase;
        private readonly int _documentsPerBatch;
        private readonly int _headroomFactor;
        /// <summary>
        /// The cursor starts at 0 and moves to the highest inventory id of the last batch. Once a
        /// query comes back empty it is set to int.MaxValue.
        /// </summary>
        private int _startId;
        private readonly EmbeddedMetadataHandler _handler = new EmbeddedMetadataHandler();
        private readonly object _lock = new object();

        internal NearDupeContentRetriever(IEdaCase edaCase, int documentsPerBatch, int headroomFactor)
        {
            _edaCase = edaCase ?? throw new ArgumentNullException("edaCase");
            _documentsPerBatch = documentsPerBatch;
            _headroomFactor = headroomFactor;
        }

        public IList<DocumentInfo> GetBatchOfContent(ExcludedContentStripper stripper)
        {
            ICollection<ContentItem> contents;
            lock(_lock)
            {
                // Sizing and fetching both use the cursor, so they sit inside the lock together
                // with moving it.
                int batchSize = GetBatchSize(_startId, _documentsPerBatch, _headroomFactor);
                contents = _edaCase.ContentItemModel.GetBatchedUningestedContentItemsWithContent(_startId, batchSize);
                if(contents.Any())
                {
                    _startId = contents.Max(x => x.InventoryId);
                }
                else
                {
                    _startId = int.MaxValue; // No more results
                }
            }
            return ScrubContents(contents, stripper);
        }

        private IList<DocumentInfo> ScrubContents(IEnumerable<ContentItem> contents, ExcludedContentStripper stripper)
        {
            IList<DocumentInfo> documents = new List<DocumentInfo>();
            foreach (ContentItem item in contents)
            {
                try
                {
                    string headerlessContent = _handler.StripMetadataHeaders(item.GetTextualContent(_edaCase.HomeDir),
                        item.Headers == null);
                    
                    string processedContent = stripper.StripContent(headerlessContent);
                    documents.Add(new DocumentInfo(item.InventoryId.ToString(), processedContent, true, DateTime.Now));
                }
                catch (Exception ex)
                {
                    _edaCase.ExceptionsModel.AddException(new ExceptionItem()
                    {
                        InventoryId = item.InventoryId,
                        Activity = Activities.NearDupe,
                        Category = EdaExceptionCategory.CorruptFile,
                        ExceptionType = EdaExceptionType.NearDuplicateContentRetrieval,
                        Message = "Failed to prepare data for near duplicate analysis",
                        Detail = ex.ToString(),
                        ProcSessId = 0,
                    });
                }
            }
            return documents;
        }

        private int GetBatchSize(int startingId, int originalBatchSize, int headroomFactor)
        {
            int batchSize = originalBatchSize;
            ICollection<long> sizes = _edaCase.ContentItemModel.GetBatchedUningestedContentSizesWithContent(startingId, batchSize);
            if (!sizes.Any())
            {
                return originalBatchSize;
            }
            long totalSize = sizes.Sum();
            // Each pass halves the batch, rounding to even, and re-totals the first batchSize
            // sizes. For 250 the sizes run 250, 125, 62, 31, 16, 8, 4, 2, 1. The loop stops at 1
            // even if there is still not enough room.
            while (!HasSufficientHeadRoom(totalSize * headroomFactor))
            {
                batchSize = Math.Max(1, (int)Math.Round(batchSize / 2.0));
                totalSize = sizes.Take(batchSize).Sum();
                if (batchSize == 1)
                {
                    break;
                }
            }
            return batchSize;
        }

        private static bool HasSufficientHeadRoom(long bytesRequired)
        {
            try
            {
                // MemoryFailPoint throws InsufficientMemoryException when it cannot promise the
                // requested megabytes. Disposing it at once releases the reservation, so this is
                // only a probe.
                using (var mfp = new System.Runtime.MemoryFailPoint(ConvertBytesToMegabytes(bytesRequired)))
                {
                }
                return true;
            }
            catch (InsufficientMemoryException)
            {
                return false;
            }
        }

        private static int ConvertBytesToMegabytes(long bytes)
        {
            // Rounds up to whole megabytes: for example, 1,500,000 bytes is about 1.43 MB, which
            // becomes 2.
            return (int)Math.Ceiling(bytes / 1024f / 1024f);
        }
    }
}
