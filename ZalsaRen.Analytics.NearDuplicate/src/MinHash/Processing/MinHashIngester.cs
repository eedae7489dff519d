/*
 * Runs a three-stage pipeline that fingerprints documents, groups the results into batches of a
 * fixed size and stores each batch through the ingestion repository. Indexing progress is reset
 * first. Fingerprinting is set to one worker per processor and inserting to two, and all three
 * stages are started before the call waits for them to finish. Stage failures go to handlers that
 * raise IngestionError, and each stored batch is announced through DocumentsLoaded, minus any IDs
 * the repository reported as duplicates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXVARO.Analytics.Common;
using IXVARO.Analytics.Common.ExtensionMethods;
using IXVARO.Analytics.Common.Processing;
using ZalsaRen.Analytics.NearDuplicate.Controller.Ingest;
using ZalsaRen.Analytics.NearDuplicate.MinHash.Algorithm;
using ZalsaRen.Analytics.NearDuplicate.MinHash.Repositories;
using ZalsaRen.Analytics.NearDuplicate.Project.Database;

namespace ZalsaRen.Analytics.NearDuplicate.MinHash.Processing
{
    public class MinHashIngester : IIngester
    {
        private readonly IIngestionRepository _ingestionRepository;
        private readonly IComparisonMethod _minHash;
        private readonly IMinHashIndexingRepository _indexRepository;
        private readonly int _batchSize;

        public MinHashIngester(IIngestionRepository ingestionRepository, IComparisonMethod minHash, IMinHashIndexingRepository indexRepository, int batchSize)
        {
            if (ingestionRepository == null)
                throw new ArgumentNullException("ingestionRepository");
            if (minHash == null)
                throw new ArgumentNullException("minHash");
            if (indexRepository == null)
                throw new ArgumentNullException("indexRepository");

            _ingestionRepository = ingestionRepository;
            _minHash = minHash;
            _indexRepository = indexRepository;
            _batchSize = batchSize;
        }

        #region Events

        public event EventHandler<EventArgs<IngestionException>> IngestionError;
        public event EventHandler<IXVARO.Analytics.Common.EventArgs<IList<string>>> DocumentsLoaded;

        #endregion

        #region Public Methods

        public void IngestDocuments(IEnumerable<IDocumentInfo> documents, CancellationToken token = default(CancellationToken))
        {
            // Reset indexing progress
            _indexRepository.ResetIndexing();

            Mapper<IDocumentInfo, IngestionRecord> fingerprinter = new Mapper<IDocumentInfo, IngestionRecord>(
                documents,
                FingerprintDocument,
                FingerprintErrorHandler,
                new ConcurrencyOptions { CancellationToken = token, MaxDegreeOfParallelism = Environment.ProcessorCount, OutputBufferCapacity = _batchSize * Environment.ProcessorCount }
            );

            Reducer<IngestionRecord, IList<IngestionRecord>> batcher = new Reducer<IngestionRecord, IList<IngestionRecord>>(fingerprinter.Output,
                x => x.Batch(_batchSize),
                x => (IList<IngestionRecord>)x,
                ErrorHandler,
                token,
                Environment.ProcessorCount);

            Iterator<IList<IngestionRecord>> inserter = new Iterator<IList<IngestionRecord>>(
                batcher.Output,
                InsertDocuments,
                ErrorHandler,
                new ConcurrencyOptions { CancellationToken = token, MaxDegreeOfParallelism = 2 });

            // Execute and wait for processing to complete
            Task[] tasks = new[] { fingerprinter.BeginProcessing(), batcher.BeginProcessing(), inserter.BeginProcessing() };
            try
            {
                Task.WaitAll(tasks);
            }
            catch (AggregateException ex)
            {
                // Cancellation exceptions are dropped so a cancelled run returns normally; any
                // other inner exception is rethrown inside a new AggregateException.
                ex.Handle(x => x is OperationCanceledException);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The failure is reported without a document ID, even though the document is passed in.
        /// </summary>
        private bool FingerprintErrorHandler(IDocumentInfo doc, Exception error)
        {
            RaiseIngestionError(new IngestionException(null, "error occurred while fingerprinting", error));
            return false;
        }

        private bool InputErrorHandler(IDocumentInfo doc, Exception error)
        {
            RaiseIngestionError(new IngestionException(doc.DocumentId, "Error occurred during ingestion", error));
            return false;
        }

        /// <summary>
        /// Used by the batching and inserting stages, which supply only the exception, so no
        /// document ID is attached.
        /// </summary>
        private void ErrorHandler(Exception exception)
        {
            RaiseIngestionError(new IngestionException(null, "Error occurred during ingestion", exception));
        }


        private static IDocumentInfo PassThrough(IDocumentInfo documentInfo)
        {
            return documentInfo;
        }

        /// <summary>
        /// byteCount is filled from text.Length, the number of UTF-16 characters, and no TCode is
        /// attached to the record.
        /// </summary>
        private IngestionRecord FingerprintDocument(IDocumentInfo doc)
        {
            string text = doc.DocumentText;
            byte[] fingerprint = GetBytes(_minHash.GetFingerprint(text));
            return new IngestionRecord(docId: doc.DocumentId, hashCode: fingerprint, byteCount: text.Length);
        }


        /// <summary>
        /// The inserting stage allows two workers, so this may run for two batches at once and
        /// raise events from both.
        /// </summary>
        private void InsertDocuments(IList<IngestionRecord> docs)
        {
            // Insert the documents
            IList<string> dupes = _ingestionRepository.CreateDocSet(docs);

            foreach (string dupe in dupes)
            {
                RaiseIngestionError(new IngestionException(dupe, "Could not insert document: Duplicate ID detected"));
            }

            // Only IDs not reported as duplicates are announced; Contains scans the list, so a
            // batch of n records with d duplicates costs about n times d comparisons.
            RaiseDocumentsLoaded(docs.Select(x => x.DocID).Where(x => !dupes.Contains(x)).ToList());
        }

        private void RaiseDocumentsLoaded(List<string> loadedDocumentIds)
        {
            // Copying the delegate first means a handler removed between the check and the call
            // cannot leave a null to invoke.
            EventHandler<IXVARO.Analytics.Common.EventArgs<IList<string>>> handler = DocumentsLoaded;
            if (handler != null)
                handler(this, new IXVARO.Analytics.Common.EventArgs<IList<string>>(loadedDocumentIds));
        }

        private static byte[] GetBytes(int[] hash)
        {
            byte[] bytes = new byte[hash.Length * 4];
            // BlockCopy copies the ints' raw memory, so the byte order follows the machine's
            // endianness; 128 ints become 512 bytes.
            Buffer.BlockCopy(hash, 0, bytes, 0, bytes.Length);
            return bytes;
        }

        #endregion

        #region Event Invocation

        private void RaiseIngestionError(IngestionException ex)
        {
            EventHandler<EventArgs<IngestionException>> handler = IngestionError;
            if (handler == null)
                return;

            handler(this, new EventArgs<IngestionException>(ex));
        }

        #endregion
    }
}
