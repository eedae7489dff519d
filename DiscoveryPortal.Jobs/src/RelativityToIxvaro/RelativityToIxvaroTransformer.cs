/*
 * Maps each batch of Relativity source documents one to one, in input order, to IXVARO import
 * documents. The result is returned as an already completed task because no step awaits anything.
 * The token is checked before each document, so cancellation throws mid-batch and no partial array
 * is returned. A per-instance counter numbers each call in the debug logs, and each document's
 * mapping time is traced.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using VELMELIA.Logging;

namespace DiscoveryPortal.Jobs.RelativityToIxvaro
{
    using System.Threading.Tasks;
    using DiscoveryPortal.Jobs.Relativity.Source;
    using DiscoveryPortal.Ixvaro.Document;
    using VELMELIA.Communicator;

    internal class RelativityToIxvaroTransformer : IDataProcessor<RelativitySourceDocument[], IxvaroImportDocument[]>
    {
        private readonly CancellationToken cancellationToken;
        private int runCounter;

        public RelativityToIxvaroTransformer(CancellationToken cancellationToken)
        {
            this.cancellationToken = cancellationToken;
        }

        public Task<IxvaroImportDocument[]> Process(RelativitySourceDocument[] documents)
        {
            // The interlocked increment keeps run numbers from being lost if batches overlap,
            // although the job configures the workflow with one thread.
            Interlocked.Add(ref runCounter, 1);
            var runWatch = Stopwatch.StartNew();
            Log.Debug($"Starting transform in {nameof(RelativityToIxvaroTransformer)}, run #{runCounter}");
            var laws = new List<IxvaroImportDocument>();
            foreach (var document in documents)
            {
                var innerWatch = Stopwatch.StartNew();
                // The check runs once per document, so an empty batch returns an empty array
                // without consulting the token.
                cancellationToken.ThrowIfCancellationRequested();

                // Field-by-field mapping; Identifier is used only in the trace message below and
                // IdentityField becomes the IXVARO DocId.
                var ixvaro = new IxvaroImportDocument
                {
                    DocExtension = document.FileExtension,
                    DocId = document.IdentityField,
                    FileName = document.FileName,
                    FileSize = document.NativeFileSize,
                    IsPasswordProtected = document.IsPasswordProtected,
                    SourcePath = document.SourcePath,
                    TimeZoneProc = document.TimeZone,
                };

                laws.Add(ixvaro);
                Log.Trace($"Transformed {nameof(RelativitySourceDocument)} [{document.Identifier}] to {nameof(IxvaroImportDocument)} in {innerWatch.ElapsedMilliseconds}ms");
            }

            Log.Debug($"Completed transform in {nameof(RelativityToIxvaroTransformer)}, run #{runCounter}, in {runWatch.ElapsedMilliseconds}ms");
            // A batch of 1000 source documents yields an array of exactly 1000 import documents in
            // the same order.
            return Task.FromResult(laws.ToArray());
        }
    }
}
