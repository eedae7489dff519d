/*
 * Runs the indexing steps of a case through the indexer agent processor. The add, delete and
 * rebuild processes each run their indexer call on a worker thread and poll it every two seconds,
 * calling UpdateProcess and aborting the worker on cancellation. A worker exception, which is
 * logged, or a stored LastException then fails the step. The prepare step works per job and
 * returns the processor's LastException for the base class instead of throwing.
 */
using System;
using System.Threading;
using IXVARO.EdaData;
using IXVARO.Eda.Models;

namespace IXVARO.Eda.Processes.Indexing
{
    public class IndexingProcess : ProcessBase
    {
        public IndexingProcess(IEdaCase edaCase, ProcessConfig config)
            : base(edaCase, config)
        {
        }

        protected override Activities Activity
        {
            get { return Activities.Indexing; }
        }

        protected override void ExecuteProcess()
        {
            var processor = GetAgentProcessor<IndexerProcessor>();
            bool success = false;

            // ThreadAbortException is left out of the filter, so an abort on cancellation is not
            // logged as an error; success is set only when the call returns normally.
            Thread indexThread = new Thread(() => { try { processor.ProcessIndexAdditions(); success = true; } catch (Exception ex) when (!(ex is ThreadAbortException)) { VELMELIA.Logging.Log.Error(ex); } });
            indexThread.Start();

            while (indexThread.IsAlive)
            {
                // UpdateProcess runs every two seconds while the worker is alive, and cancellation
                // is checked after each update.
                Thread.Sleep(2000);
                UpdateProcess();
                if (Cancelled) indexThread.Abort();
            }

            // A cancelled run ends without error, whether or not the worker finished.
            if (Cancelled) return;

            // Reached when the worker ended by an exception; the worker has logged it.
            if (!success)
                throw new Exception("Unhandled exception occurred attempting to process index updates");

            // The call can return normally yet leave a stored failure, which is rethrown here.
            if (processor.LastException != null)
                throw processor.LastException;
        }
    }

    public class IndexingRemoveProcess : ProcessBase
    {
        public IndexingRemoveProcess(IEdaCase edaCase, ProcessConfig config)
            : base(edaCase, config)
        {
        }

        protected override Activities Activity
        {
            get { return Activities.IndexingDelete; }
        }

        protected override void ExecuteProcess()
        {
            var processor = GetAgentProcessor<IndexerProcessor>();
            bool success = false;

            // Same worker and polling pattern as IndexingProcess, but it calls
            // ProcessIndexDeletes.
            Thread indexThread = new Thread(() => { try { processor.ProcessIndexDeletes(); success = true; } catch (Exception ex) when (!(ex is ThreadAbortException)) { VELMELIA.Logging.Log.Error(ex); } });
            indexThread.Start();

            while (indexThread.IsAlive)
            {
                Thread.Sleep(2000);
                UpdateProcess();
                if (Cancelled) indexThread.Abort();
            }

            if (Cancelled) return;
            if (!success)
                throw new Exception("Unhandled exception occurred attempting to process index updates");

            if (processor.LastException != null)
                throw processor.LastException;
        }
    }

    public class PrepareIndexingProcess : JobProcessBase
    {
        public PrepareIndexingProcess(IEdaCase edaCase, ProcessConfig config)
            : base(edaCase, config)
        {
        }

        protected override Activities Activity
        {
            get { return Activities.PrepareIndexing; }
        }

        /// <summary>
        /// Uses the processor for the job's session id and returns its LastException to the base
        /// class, which is null when preparation stored no failure.
        /// </summary>
        protected override Exception ProcessJob(Job job)
        {
            var processor = GetAgentProcessor<IndexerProcessor>(job.ProcSessId);

            processor.PrepareIndexes();

            return processor.LastException;
        }
    }

    public class ReIndexProcess : ProcessBase
    {
        public ReIndexProcess(IEdaCase edaCase, ProcessConfig config)
            : base(edaCase, config)
        {
        }

        protected override Activities Activity
        {
            get { return Activities.ReIndex; }
        }

        protected override void ExecuteProcess()
        {
            var processor = GetAgentProcessor<IndexerProcessor>();
            bool success = false;

            // Same worker and polling pattern, but it calls RebuildIndexes.
            Thread indexThread = new Thread(() => { try { processor.RebuildIndexes(); success = true; } catch (Exception ex) when (!(ex is ThreadAbortException)) { VELMELIA.Logging.Log.Error(ex); } });
            indexThread.Start();

            while (indexThread.IsAlive)
            {
                Thread.Sleep(2000);
                UpdateProcess();
                if (Cancelled) indexThread.Abort();
            }

            if (Cancelled) return;
            if (!success)
                throw new Exception("Unhandled exception occurred attempting to rebuild indexes");

            if (processor.LastException != null)
                throw processor.LastException;
        }
    }
}
