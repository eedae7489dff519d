/*
 * Runs a RelativityOne import on its own thread and turns the import job's completion, fatal
 * error, message and status callbacks into events of this class. Execute starts a thread on the
 * subclass's ImportJobStart with the progress callback as its argument. The handlers and the
 * IsComplete read share one ReaderWriterLockSlim. The completion and fatal handlers record a
 * report, mark the job complete and raise the event, then wait for the worker thread outside the
 * lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DiscoveryPortal.Common;
using VELMELIA.Logging;
using VELMELIA.RelativityOneApi.Import;
using VELMELIA.RelativityOneApi.ProgressHandler;

namespace DiscoveryPortal.Jobs.Relativity
{
    internal abstract class RelativityOneImportJobBase
    {
        public const int WaitForRelToStopSeconds = 30;

        protected readonly IJsonConvert JsonConvert;

        protected Thread ImportJobThread;
        protected bool isComplete;
        protected bool IsConfigured;


        protected bool IsStarted;

        /// <summary>
        /// Starts empty and grows by one report for each completion or fatal callback.
        /// </summary>
        protected List<JobCompleteReportRelOne> JobCompleteReportList = new List<JobCompleteReportRelOne>();
        protected readonly ReaderWriterLockSlim ReaderWriterLock = new ReaderWriterLockSlim();

        protected RelativityOneImportJobBase(IJsonConvert jsonConvert)
        {
            JsonConvert = jsonConvert;
        }

        public bool IsComplete => GetValueWithLock(ref isComplete);

        public event EventHandler<JobCompleteReportRelOne> OnComplete;
        public event EventHandler<JobCompleteReportRelOne> OnFatalException;
        public event EventHandler<JobMessage> OnJobMessage;
        public event EventHandler<JobStatus> OnJobStatus;

        protected abstract void ImportJobStart(object data);

        /// <summary>
        /// Passes onProgress as the thread argument, so ImportJobStart must cast it back to
        /// Action&lt;RelOneJobProgress&gt;. IsStarted is set only after the thread has started.
        /// </summary>
        public void Execute(Action<RelOneJobProgress> onProgress)
        {
            ImportJobThread = new Thread(ImportJobStart);
            ImportJobThread.Start(onProgress);
            IsStarted = true;
        }

        /// <summary>
        /// Copies the list under the write lock, so callers get a snapshot that later reports do
        /// not change.
        /// </summary>
        public IEnumerable<JobCompleteReportRelOne> GetJobCompleteReportList()
        {
            ReaderWriterLock.EnterWriteLock();
            try
            {
                return JobCompleteReportList.ToList();
            }
            finally
            {
                ReaderWriterLock.ExitWriteLock();
            }
        }


        /// <summary>
        /// Waits up to WaitForRelToStopSeconds, that is 30 seconds, for a live worker. It then
        /// drops the reference and clears IsStarted whether or not the thread has ended.
        /// </summary>
        protected void CleanupThreads()
        {
            if (ImportJobThread != null)
            {
                // Make sure thread is stopped
                if (ImportJobThread.IsAlive)
                {
                    ImportJobThread.Join(TimeSpan.FromSeconds(WaitForRelToStopSeconds));
                    if (ImportJobThread.IsAlive) Log.Warning($"Relativity thread still running after {WaitForRelToStopSeconds} seconds");
                }

                ImportJobThread = null;
            }

            IsStarted = false;
        }

        internal void Abort()
        {
            var localJobthread = ImportJobThread;
            if (localJobthread?.IsAlive == true) ImportJobThread.Abort();
        }

        private T GetValueWithLock<T>(ref T origin)
        {
            ReaderWriterLock.EnterReadLock();
            try
            {
                return origin;
            }
            finally
            {
                ReaderWriterLock.ExitReadLock();
            }
        }


        /// <summary>
        /// Subscribers run while the write lock is held, and the lock rejects recursive entry, so a
        /// subscriber must not call IsComplete or GetJobCompleteReportList on the same thread.
        /// CleanupThreads comes after release so that its wait does not hold readers off.
        /// </summary>
        protected void JobCompleteHandler(object sender, JobCompleteReportRelOne e)
        {
            ReaderWriterLock.EnterWriteLock();
            try
            {
                Log.Trace($"JobCompleteHandler: {JsonConvert.Serialize(e)}");
                JobCompleteReportList.Add(e);

                isComplete = true;
                OnComplete?.Invoke(sender, e);
            }
            finally
            {
                ReaderWriterLock.ExitWriteLock();
            }

            CleanupThreads();
        }

        /// <summary>
        /// Follows the same steps as JobCompleteHandler but raises OnFatalException; a fatal error
        /// also counts as completion.
        /// </summary>
        protected void JobFatalExceptionHandler(object sender, JobCompleteReportRelOne e)
        {
            ReaderWriterLock.EnterWriteLock();
            try
            {
                Log.Trace($"JobFatalExceptionHandler: {JsonConvert.Serialize(e)}");
                JobCompleteReportList.Add(e);

                isComplete = true;
                OnFatalException?.Invoke(sender, e);
            }
            finally
            {
                ReaderWriterLock.ExitWriteLock();
            }

            CleanupThreads();
        }

        protected void JobMessageHandler(object sender, JobMessage e)
        {
            ReaderWriterLock.EnterWriteLock();
            try
            {
                Log.Trace($"JobMessageHandler: {JsonConvert.Serialize(e)}");
                OnJobMessage?.Invoke(sender, e);
            }
            finally
            {
                ReaderWriterLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Logs each status update as JSON and raises it under the write lock, so it runs one at a
        /// time with the other handlers.
        /// </summary>
        protected void JobStatusHandler(object sender, JobStatus e)
        {
            ReaderWriterLock.EnterWriteLock();
            try
            {
                Log.Trace($"JobStatusHandler: {JsonConvert.Serialize(e)}");
                OnJobStatus?.Invoke(sender, e);
            }
            finally
            {
                ReaderWriterLock.ExitWriteLock();
            }
        }
    }
}
