/*
 * Looks documents up by Guid or inventory id and queues deletions against one case. The plural
 * lookups remove duplicate ids, then pull results from an ApiDocumentProvider in batches of 100,
 * yielding them lazily until an empty batch comes back; the single lookups wrap those and throw
 * EdaApiException when nothing is found. Guid deletes are turned into inventory ids and routed
 * through the inventory-id delete.
 */
using EdaIntegrationContract;
using EdaIntegrationContract.Document;
using Ixvaro.EdaIntegration.Exports;
using IXVARO.Eda;
using IXVARO.Eda.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixvaro.EdaIntegration.Document
{
    public class DocumentManager : IDocumentManager
    {
        private readonly IEdaCase EdaCase;

        internal DocumentManager(IEdaCase edaCase)
        {
            this.EdaCase = edaCase;
        }

        public IDocument ById(Guid id)
        {
            // ToArray forces the lazy lookup to run now, so a missing id throws here rather than
            // later.
            var results = this.ById(new[] { id }).ToArray();

            if (results.Length == 0)
            {
                throw new EdaApiException($"A document with the specified Id does not exist - {id}");
            }

            return results[0];
        }

        public IEnumerable<IDocument> ById(IEnumerable<Guid> documentIds)
        {
            // As an iterator this body runs only when the result is enumerated, so a null sequence
            // throws then, not at the call; Distinct makes ids {a, a, b} request two documents.
            Guid[] ids = documentIds.Distinct().ToArray();

            var reader = new ApiDocumentProvider(this.EdaCase, ids);
            IDocument[] batch = reader.GetBatch(100).ToArray();

            // The first empty batch ends enumeration.
            while (batch.Any())
            {
                foreach (IDocument document in batch)
                {
                    yield return document;
                }

                batch = reader.GetBatch(100).ToArray();
            }
        }

        public IDocument ByInventoryId(int inventoryId)
        {
            // Same pattern as ById: the lookup runs immediately and an empty result throws.
            var results = this.ByInventoryId(new[] { inventoryId }).ToArray();

            if (results.Length == 0)
            {
                throw new EdaApiException($"A document with the specified InventoryId does not exist - {inventoryId}");
            }

            return results[0];
        }

        public IEnumerable<IDocument> ByInventoryId(IEnumerable<int> documentIds)
        {
            int[] ids = documentIds.Distinct().ToArray();

            var reader = new ApiDocumentProvider(this.EdaCase, ids);
            IDocument[] batch = reader.GetBatch(100).ToArray();

            while (batch.Any())
            {
                foreach (IDocument document in batch)
                {
                    yield return document;
                }

                batch = reader.GetBatch(100).ToArray();
            }
        }

        public void Delete(IEnumerable<int> inventoryIds)
        {
            var deleteManager = new DeleteManager(this.EdaCase);
            deleteManager.QueueDocumentsForDelete(inventoryIds);
        }

        public void Delete(IEnumerable<Guid> documentIds)
        {
            // Guids are converted through the case's inventory model, then handed to the
            // inventory-id overload for queueing.
            IEnumerable<int> inventoryIds = this.EdaCase.InventoryItemModel.InventoryIdsFromGuids(documentIds);
            this.Delete(inventoryIds);
        }
    }
}
