using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZalsaRen.Analytics.NearDuplicate.MinHash.Repositories;
using ZalsaRen.Analytics.NearDuplicate.MinHash.Algorithm;

namespace ZalsaRen.Analytics.NearDuplicate.Project.Database.MinHash
{
    /// <summary>
    /// Performs indexing using the MinHash algorithm.
    /// </summary>
    public class MinHashIndexEngine : IIndexEngine
    {
        private readonly IComparisonMethod _comparison;
        private readonly IWorkDispatcher _dispatcher;

        private readonly float _threshold;

        /// <summary>
        /// Create an index engine.
        /// </summary>
        /// <param name="comparison">The <see cref="IComparisonMethod"/> to use.</param>
        /// <param name="dispatcher">The <see cref="IWorkDispatcher"/> to use.</param>
        /// <param name="threshold">The minimum similarity score that must be met in order to generate a <see cref="SimilarityResult"/>.</param>
        public MinHashIndexEngine(IComparisonMethod comparison, IWorkDispatcher dispatcher, float threshold)
        {
            _comparison = comparison;
            _threshold = threshold;
            _dispatcher = dispatcher;
        }

        /// <inheritdoc />
        public event EventHandler<ProcessingErrorEventArgs> IndexError;

        /// <inheritdoc />
        public void Index(CancellationToken token = default(CancellationToken))
        {
            // One long-running loop is started per processor. Each loop pulls work units until the
            // dispatcher returns null.
            var indexLoopCount = Environment.ProcessorCount;

            Task[] loops = Enumerable.Range(1, indexLoopCount)
                .Select(i => Task.Factory.StartNew(() => IndexLoop(token), TaskCreationOptions.LongRunning))
                .ToArray();

            // Fire up as many long running threads as we have cores. Each loop runs until it couldn't get a work unit.
            try
            {
                while (loops.Any())
                {
                    // Passing the token lets cancellation end the wait. The resulting
                    // OperationCanceledException is caught below.
                    var completedTaskIndex = Task.WaitAny(loops, token);
                    token.ThrowIfCancellationRequested();

                    var finishedTask = loops[completedTaskIndex];

                    // A faulted loop is reported and then replaced, so the number of workers stays
                    // the same. The unit that was in progress when it failed is not retried.
                    if (finishedTask.IsFaulted)
                    {
                        RaiseError(finishedTask.Exception);
                        loops[completedTaskIndex] = Task.Factory.StartNew(() => IndexLoop(token), TaskCreationOptions.LongRunning);

                        continue;
                    }

                    // Remove the finished task.
                    loops = loops.Where(x => x != finishedTask).ToArray(); 
                }
            }
            catch (AggregateException exception)
            {
                // Cancellation exceptions are absorbed. Any other inner exception is rethrown by
                // Handle.
                exception.Handle(x =>
                {
                    return x is OperationCanceledException;
                });
            }
            catch (OperationCanceledException) { }
        }

        private void RaiseError(AggregateException exception)
        {
            IndexError?.Invoke(this, new ProcessingErrorEventArgs(exception.Flatten()));
        }

        private void IndexLoop(CancellationToken token)
        {
            ComparisonSet set = null;
            while ((set = _dispatcher.GetUnitOfWork()) != null)
            {
                token.ThrowIfCancellationRequested();

                var results = new List<ComparisonResult>(set.BaseFingerprints.Count);

                // For each fingerprint in the base set
                foreach (var baseFingerprint in set.BaseFingerprints)
                {
                    var baseId = baseFingerprint.Id;
                    var baseMinhash = baseFingerprint.Fingerprint;

                    var thresholdedResults = new List<SimilarityResult>();

                    // Compare to all the documents in the larger set
                    foreach (var targetDocument in set.AllFingerprints)
                    {
                        // A fingerprint is always in its own window, so it is skipped to avoid
                        // matching itself.
                        if (targetDocument.Id == baseId) continue; 
                        var similarity = _comparison.Compare(baseMinhash, targetDocument.Fingerprint);
                        if (similarity >= _threshold) thresholdedResults.Add(new SimilarityResult(targetDocument.Id, similarity));
                    }

                    results.Add(new ComparisonResult(baseFingerprint.Id, thresholdedResults));
                }

                _dispatcher.SubmitResults(results);
            }
        }
    }
}
