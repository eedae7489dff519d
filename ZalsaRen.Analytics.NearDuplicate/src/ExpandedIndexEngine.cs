/*
 * Runs several indexing loops at once, one long-running task per processor. Each loop pulls work
 * units from the controller, compares their pairs sequentially and hands results back on a
 * background task. Index supervises these tasks, waking at least once a minute to honor
 * cancellation and the license check. It replaces loops that fault, removes loops that end, and
 * tops the pool back up whenever a wait times out. Errors go to IndexError when it has
 * subscribers, otherwise to the event log and the framework log.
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
    /// Represents an indexing engine that is capable of indexing more work units at the same time.
    /// </summary>
    public sealed class ExpandedIndexEngine : IIndexEngine
    {
        private readonly int maximumConcurrentIndexers = Environment.ProcessorCount;

        private readonly IIndexController controller;

        public ExpandedIndexEngine(IIndexController controller)
        {
            if (controller == null) throw new ArgumentNullException("controller");
            
            this.controller = controller;
        }

        public event EventHandler<ProcessingErrorEventArgs> IndexError;

        /// <summary>
        /// Executes the indexing process until interrupted or until no work remains.
        /// </summary>
        public void Index(CancellationToken cancelToken = default(CancellationToken))
        {
            var tasks = new Task[maximumConcurrentIndexers];
            for (var i = 0; i < maximumConcurrentIndexers; i++)
            {
                tasks[i] = Task.Factory.StartNew(() => this.IndexingLoop(cancelToken), TaskCreationOptions.LongRunning);
            }

            while (tasks.Length > 0)
            {
                // WaitAny returns the index of a finished task, or -1 after a minute with none
                // finished; the timeout keeps cancellation and license checks running while every
                // loop is busy.
                var lastCompleted = Task.WaitAny(tasks, TimeSpan.FromMinutes(1));
                cancelToken.ThrowIfCancellationRequested();
                AssertIsLicensed();

                // A faulted loop is logged and replaced in the same slot, while a loop that
                // returned because no unit was available is removed. Index returns once no loops
                // remain.
                if (lastCompleted >= 0)
                {
                    
                    var faulted = tasks[lastCompleted];
                    if (faulted.IsFaulted)
                    {
                        this.LogIndexingError(faulted.Exception);
                        tasks[lastCompleted] = Task.Factory.StartNew(() => this.IndexingLoop(cancelToken), TaskCreationOptions.LongRunning);
                    }
                    else
                    {
                        tasks[lastCompleted] = null;
                    }

                    tasks = tasks.Where(x => x != null).ToArray();
                }
                else
                {
                    // Starts enough new loops to return to the maximum: with 8 processors and 6
                    // loops left it starts 2, and with all loops running it starts none.
                    var newTasks = Enumerable.Range(0, this.maximumConcurrentIndexers - tasks.Length).Select(i => Task.Factory.StartNew(() => this.IndexingLoop(cancelToken), TaskCreationOptions.LongRunning));
                    tasks = tasks.Concat(newTasks).ToArray();
                }
            }
        }

        /// <summary>
        /// Reads the event into a local once, so a subscriber leaving between the null check and
        /// the call cannot cause a null invocation.
        /// </summary>
        void LogIndexingError(AggregateException ex)
        {
            var subscribers = IndexError;
            if (subscribers != null)
            {
                subscribers.Invoke(this, new ProcessingErrorEventArgs(ex));
            }
            else
            {
                new EventLog { Source = "Polaris" }.WriteEntry("Indexing Error: " + ex.Message + Environment.NewLine + ex.StackTrace, EventLogEntryType.Error);

                Framework.LogError(ex.Message, "ExpandedIndexEngine", ex.InnerException.ToXmlString());
            }
        }

        /// <summary>
        /// Claims units until the controller reports none. A failed unit is released so it can be
        /// claimed again, ignoring database errors on release. Cancellation is rethrown to end the
        /// loop, while other errors are logged and the loop moves on. Each unit's completion runs
        /// in the background while the next unit is compared, and the previous completion is
        /// awaited first, so at most one is pending per loop.
        /// </summary>
        private void IndexingLoop(CancellationToken cancelToken)
        {
            WorkUnit unit;
            Task lastTask = null;
            // Waits for a completion task and logs its failures; cancellation exceptions are not
            // handled, so Handle rethrows them wrapped in a new AggregateException.
            var logException = new Action<Task>(task => {
                try {
                    task.Wait();
                } catch (AggregateException ex) {
                    ex.Handle(x => {
                        if (x is OperationCanceledException)
                            return false; // Not going to handle those
                        LogIndexingError(ex);
                        return true;
                    });
                }
            });
            while (this.controller.TryGetWorkUnit(out unit))
            {
                var results = default(System.Collections.Generic.List<Similar>);
                try {
                    results = this.ProcessWorkUnit(unit, cancelToken);
                } catch (Exception ex) {
                    if (!(ex is OperationCanceledException))
                        LogIndexingError(new AggregateException(new[] {ex}));
                    try {
                        controller.ReleaseWorkUnit(unit);
                    } catch (System.Data.SqlClient.SqlException) { }
                    if (ex is OperationCanceledException)
                        throw;
                    continue;
                }
                
                if (lastTask != null) {
                    logException(lastTask);
                }

                // Copies unit because the lambda would otherwise capture the single unit variable,
                // which the next TryGetWorkUnit overwrites before the completion runs.
                var finishedUnit = unit;
                lastTask = Task.Factory.StartNew(() => this.controller.CompleteWorkUnit(finishedUnit, results));
            }
            // Waits for the last pending completion so its errors are logged before the loop ends.
            if (lastTask != null) {
                logException(lastTask);
            }
        }

        /// <summary>
        /// Gets the list of similars to be put into the database.
        /// </summary>
        private System.Collections.Generic.List<Similar> ProcessWorkUnit(WorkUnit unit, CancellationToken cancelToken)
        {
            // Touches the unit every 30 seconds, starting 30 seconds in, for as long as comparison
            // runs; database errors in the callback are ignored.
            var timer = new Timer(state => {
                try {
                    controller.TouchWorkUnit(unit.Set1Id, unit.Set2Id);
                } catch (System.Data.SqlClient.SqlException) { }
            }, null, TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(30));
            using (timer) {

                // ToList forces the whole query inside the using block, so the timer lives until
                // every comparison is done. Size filtering runs before Compare, and cancellation
                // is checked once per pair that passes it.
                return this.controller.GetComparisons(unit)
                    .Where(this.controller.IsSizeCloseEnough)
                    .Select(x => {
                        cancelToken.ThrowIfCancellationRequested();
                        return this.controller.Compare(x);
                     })
                    .Where(x => x != null)
                    .ToList();
            
            }
        }

        /// <summary>
        /// Throws LicenseException, naming IndexController, when Framework.Key reports that
        /// processing is not allowed; Index calls it after every wait.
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
