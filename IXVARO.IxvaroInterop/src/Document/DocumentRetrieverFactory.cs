using System.Collections.Generic;
using System.Linq;
using IXVARO.IxvaroInterop.Fields;
using IXVARO.IxvaroInterop.Repositories;

using VELMELIA.GenUtils.Extensions;
using System;

namespace IXVARO.IxvaroInterop.Document
{
    /// <summary>
    /// Creates IEnumerabls for easy batch retrieval of documents from ids.  The function
    /// used can be changed to get specific fields.
    /// </summary>
    internal class DocumentRetrieverFactory
    {
        private readonly IDocumentRepository _documentRepository;

        public DocumentRetrieverFactory(IDocumentRepository documentRepository)
        {
            if (documentRepository == null)
                throw new ArgumentNullException("documentRepository");
            _documentRepository = documentRepository;
        }

        /// <summary>
        /// Allows for retrieving documents in batches from a list of ids.
        /// </summary>
        /// <param name="ids">Document Id's</param>
        /// <param name="getFieldCollection">Field collection to be used.</param>
        /// <param name="batchSize">Number to return in each iteration, null returns all documents at once</param>
        /// <returns>An IEnumberable, allowing the use of a foreach loop.</returns>
        public IEnumerable<ConcreteIxvaroDocument> GetDocumentRetriever(IEnumerable<int> ids,
            Func<FieldCollection> getFieldCollection, int? batchSize = 1000)
        {
            if (batchSize.HasValue && batchSize.Value <= 0)
            {
                throw new ArgumentOutOfRangeException("batchSize", "Batch size must be greater than zero, or null to retrieve all documents at once.");
            }

            // Example: 2500 ids with the default size give batches of 1000, 1000 and 500.
            IEnumerable<int[]> batches = batchSize.HasValue ? ids.Batch(batchSize.Value) : GetSingleBatch(ids);
            return new BatchedDocumentRetriever(new DocumentBatchRetriever(_documentRepository, batches, getFieldCollection));
        }

        /// <summary>
        /// An empty id list yields no batch at all, so the repository is never called with an empty
        /// array.
        /// </summary>
        private static IEnumerable<int[]> GetSingleBatch(IEnumerable<int> ids)
        {
            // Materialises the ids once so the repository receives a single fixed array.
            int[] batch = ids.ToArray();
            if (batch.Length != 0)
            {
                yield return batch;
            }
        }
    }
}
