using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using IXVARO.EdaData;
using ZalsaRen.Analytics.EmailThreading.Processing.Ingestion;
using ZalsaRen.Analytics.EmailThreading.Processing.MessageThreader;
using ZalsaRen.Analytics.EmailThreading.Processing.Parsing;

namespace IXVARO.Eda.Analytics
{
    internal partial class EmailThreadingProject
    {
        /// <summary>
        /// Threads are current when the schema exists and neither deduplication nor threading is
        /// pending in the threading store.
        /// </summary>
        public bool IsThreadingUpToDate()
        {
            if (!this.IsSchemaInstalled())
            {
                return false;
            }

            var threadRepository = this.GetThreadRepository();
            return !threadRepository.GetDeDuplicationRequired() && !threadRepository.GetThreadingRequired();
        }

        /// <summary>
        /// Loads the case's e-mail content not yet in the threading store (installing the schema
        /// first when absent), marks each loaded item Processed, and returns how many were loaded.
        /// A document that fails is reported through errorLogger with its inventory id.
        /// </summary>
        public int IngestNewDocuments(CancellationToken cancellationToken, Action<int, Exception> errorLogger)
        {
            if (!this.IsSchemaInstalled())
            {
                ZalsaRen.Analytics.EmailThreading.Sql.SchemaManager.InstallThreadingSchema(_database);
            }

            int loaded = 0;
            var engine = new IngestionEngine(new MessageParsingEngine(), this.GetLoadRepository(), this.GetIngestionRepository())
            {
                CancelToken = cancellationToken
            };
            engine.IngestionError += (sender, e) =>
                errorLogger(int.TryParse(e.Value.DocId, out int id) ? id : 0, e.Value);
            engine.DocumentsLoaded += (sender, e) =>
            {
                var ids = e.Value.Select(int.Parse).ToList();
                Interlocked.Add(ref loaded, ids.Count);
                UpdateThreadingStatusAsync(ids, AnalyticsStatus.Processed, errorLogger);
            };

            var retriever = new ThreadingContentRetriever(this.EdaCase, DocumentsPerBatch);
            engine.IngestDocuments(this.RetrieveContents(retriever, cancellationToken), $"Load: {DateTime.UtcNow:O}");
            return loaded;
        }

        /// <summary>
        /// Infers which sender/recipient names stand for the same person; the engine is then used
        /// by deduplication and threading.
        /// </summary>
        private INameMatchingEngine MatchNames(CancellationToken token)
        {
            var nameMatcher = new NameMatchingEngine(this.GetNameRepository())
            {
                CancelToken = token
            };
            nameMatcher.InferNameMatches();
            return nameMatcher;
        }
    }
}
