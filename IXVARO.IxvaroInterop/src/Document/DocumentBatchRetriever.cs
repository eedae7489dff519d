using System.Collections.Generic;
using IXVARO.IxvaroInterop.Repositories;
using System.Collections;
using IXVARO.IxvaroInterop.Fields;
using System;

namespace IXVARO.IxvaroInterop.Document
{
    /// <summary>
    /// Retrieve documents in batches by ID.  Each call to GetEnumerator retrieves
    /// the next batch of documents, descreasing the batch queue until
    /// no more documents are left to be retrieved.
    /// </summary>
    internal class DocumentBatchRetriever : IDocumentBatchRetriever
    {
        /// <summary>
        /// The queue is drained as batches are read, so an instance can be enumerated only once; a
        /// second enumeration yields nothing.
        /// </summary>
        private readonly Queue<int[]> _batchQueue;
        private readonly IDocumentRepository _repository;
        private readonly Func<FieldCollection> _getFieldCollection;

        /// <summary>
        /// Construct a Document Batch Retriever.
        /// </summary>
        /// <param name="repository">The document repository.</param>
        /// <param name="batches">Batches of documents to be batch loaded, by repository GetDocuments.</param>
        /// <param name="getFieldCollection">Field collection maker.</param>
        public DocumentBatchRetriever(IDocumentRepository repository, IEnumerable<int[]> batches, Func<FieldCollection> getFieldCollection)
        {
            if (repository == null)
                throw new ArgumentNullException("repository");

            if (getFieldCollection == null)
                throw new ArgumentNullException("getFieldCollection");

            _repository = repository;
            _getFieldCollection = getFieldCollection;
            // Batches are copied into the queue here, so a lazy sequence of batches is enumerated
            // at construction time, not on first read.
            _batchQueue = new Queue<int[]>(batches);
        }

        /// <see cref="IEnumerable{T}.GetEnumerator" />
        public IEnumerator<IList<ConcreteIxvaroDocument>> GetEnumerator()
        {
            // Each batch hits the repository only when the caller moves to it, so abandoning the
            // loop early skips the remaining queries.
            while (_batchQueue.Count > 0)
            {
                yield return _repository.GetDocuments
                    (_batchQueue.Dequeue(), _getFieldCollection);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
