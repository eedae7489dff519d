/*
 * Runs one indexing loop on the calling thread, claiming work units from the controller in turn
 * and comparing each unit's pairs in parallel with PLINQ. Results go to the controller on a
 * background task while the next unit is compared. Any exception, including cancellation, stops
 * the loop. It is then reported to IndexError subscribers or, with none, to the event log and the
 * framework log, after which the license check runs.
 */
namespace ZalsaRen.Analytics.NearDuplicate
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using IXVARO.Analytics.Common.ExtensionMethods;

    /// <summary>
    /// Represents an index engine with the standard indexer speed.
    /// </summary>
    public sealed class StandardIndexEngine : IIndexEngine
    {
        private readonly IIndexController _controller;

        internal StandardIndexEngine(IIndexController controller)
        {
            if (controller == null) throw new ArgumentNullException("controller");
            
            _controller = controller;
        }

        public event EventHandler<ProcessingErrorEventArgs> IndexError;

        public void Index(CancellationToken cancelToken = default(CancellationToken))
        {
            Task prevTask = null;
            try
            {
                
                WorkUnit nextTask;
                // The loop ends when TryGetWorkUnit reports no unit, which includes a database
                // failure.
                while (_controller.TryGetWorkUnit(out nextTask))
                {
                    // Copied per iteration so the completion lambda captures this unit rather than
                    // nextTask, which the next claim overwrites.
                    var currentUnit = nextTask;
                    var results = ProcessWorkUnit(currentUnit, cancelToken);
                    // Waits for the previous completion before starting another, so at most one
                    // submit is in flight. A failed submit throws here as an AggregateException
                    // and ends indexing.
                    if (prevTask != null) {
                        prevTask.Wait();
                    }
                    prevTask = Task.Factory.StartNew(() => _controller.CompleteWorkUnit(currentUnit, results));
                }
                if (prevTask != null) {
                    prevTask.Wait();
                }
            }
            catch (Exception ex)
            {
                // Reporting happens once; Index then returns normally unless the license check
                // throws LicenseException.
                var subscribers = IndexError;
                if (subscribers != null)
                {
                    subscribers.Invoke(this, new ProcessingErrorEventArgs(ex));
                }
                else
                {
                    new EventLog { Source = "Polaris" }.WriteEntry("Indexing Error: " + ex.Message + Environment.NewLine + ex.StackTrace, EventLogEntryType.Error);
                    Framework.LogError("Indexing Error : " + ex.Message, "Error", ex.ToXmlString());
                }

                AssertIsLicensed();
            }
        }

        /// <summary>
        /// Gets the list of similars to be put into the database.
        /// </summary>
        private System.Collections.Generic.List<Similar> ProcessWorkUnit(WorkUnit unit, CancellationToken cancelToken)
        {
            // Touches the unit every 30 seconds while its pairs are compared, ignoring database
            // errors; disposing after ToList stops the touching once all pairs are scored.
            var timer = new Timer(state => {
                try {
                    this._controller.TouchWorkUnit(unit.Set1Id, unit.Set2Id);
                } catch (System.Data.SqlClient.SqlException) { }
            }, null, TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(30));
            using (timer) {

                // WithCancellation makes PLINQ throw OperationCanceledException on cancellation,
                // which ends up in Index's catch.
                return this._controller.GetComparisons(unit).AsParallel()
                    .WithCancellation(cancelToken)
                    .Where(_controller.IsSizeCloseEnough)
                    .Select(_controller.Compare)
                    .Where(x => x != null)
                    .ToList();
            
            }
        }

        /// <summary>
        /// Throws LicenseException when Framework.Key reports that processing is not allowed.
        /// </summary>
        private static void AssertIsLicensed()
        {
            if (!Framework.Key.IsProcessingAllowed)
            {
                throw new System.ComponentModel.LicenseException(typeof(IndexController));
            }
        }
    }
}
