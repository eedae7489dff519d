/*
 * Pages through case content for email threading and turns each item into a ThreadingContentRecord
 * with prepared text. Each GetBatchOfContent call queries up to documentsPerBatch items from a
 * moving start id, also passing the highest already-threaded inventory id, which is fetched once
 * and cached. The cursor moves to the batch's largest inventory id, or to int.MaxValue when a
 * batch is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXVARO.Eda.Models;
using IXVARO.EdaData.Contents;

namespace IXVARO.Eda.Analytics
{
    internal class ThreadingContentRetriever
    {
        // Locking object
        private readonly object _lock = new object();

        private readonly IEdaCase _edaCase;
        private readonly EmbeddedMetadataHandler _handler = new EmbeddedMetadataHandler();
        private readonly int _documentsPerBatch;

        private int _startId;
        /// <summary>
        /// -1 means not loaded yet; a non-negative value from the model is kept for the object's
        /// lifetime.
        /// </summary>
        private int _previousEndpoint = -1;

        internal ThreadingContentRetriever(IEdaCase edaCase, int documentsPerBatch)
        {
            if (edaCase == null)
            {
                throw new ArgumentNullException(nameof(edaCase));
            }

            _edaCase = edaCase;
            _documentsPerBatch = documentsPerBatch;
        }

        public IList<ThreadingContentRecord> GetBatchOfContent()
        {
            if (_previousEndpoint < 0)
            {
                _previousEndpoint = GetPreviousProcessEndPoint();
            }

            ICollection<EmailThreadingProcessingData> dataItems;

            // The query and the cursor move share the lock, so concurrent callers get successive
            // batches rather than the same one.
            lock (_lock)
            {
                dataItems = _edaCase.ContentItemModel.GetContentForEmailThreading(_startId, _previousEndpoint, _documentsPerBatch);

                if (dataItems.Any())
                {
                    // Example: a batch with ids 101, 105 and 103 sets the next start id to 105.
                    _startId = dataItems.Max(x => x.InventoryId);
                }
                else
                {
                    _startId = int.MaxValue;
                }
            }

            // Text is built in parallel and unordered, so list order need not match query order; a
            // null Content gives empty text.
            return dataItems
                    .AsParallel()
                    .AsUnordered()
                    .Select(item => new { item, conversationIndex = item.Email?.ConversationIndex })
                    .Select(a => new
                                 {
                                     a,
                                     text = a.item.Content == null
                                                ? string.Empty
                                                : _handler.AppendEmailHeaders(
                                                    _handler.StripMetadataHeaders(
                                                        a.item.Content.GetTextualContent(_edaCase.HomeDir),
                                                        a.item.Content.Headers == null),
                                                    a.item.Email)
                                 })
                    .Select(b => new ThreadingContentRecord(b.a.item.InventoryId, b.a.item.FamilyPid, b.a.conversationIndex, b.a.item.Md5Hash, b.text))
                    .ToList();
        }

        private int GetPreviousProcessEndPoint()
        {
            return _edaCase.ContentItemModel.GetHighestEmailThreadProcessedInventoryId();
        }
    }
}
