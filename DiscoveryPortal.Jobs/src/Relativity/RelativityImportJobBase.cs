/*
 * Runs a Relativity import on its own thread and turns the import library's completion, fatal
 * error, message and status callbacks into events of this class. A subclass must set IsConfigured
 * and attach its job's callbacks to the protected handlers before Execute is called. Every handler
 * and the IsComplete read share one ReaderWriterLockSlim.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using DiscoveryPortal.Common;
using DiscoveryPortal.Domain.Relativity;
using VELMELIA.Logging;
using VELMELIA.RelativityApi.Import;

namespace DiscoveryPortal.Jobs.Relativity
{
    internal abstract class RelativityImportJobBase
    {
        /// <summary>
        /// Upper bound in seconds that CleanupThreads waits for the worker thread to end before it
        /// logs a warning and drops the thread.
        /// </summary>
        public const int WaitForRelToStopSeconds = 30;

        protected readonly IJsonConvert JsonConvert;

        protected Thread ImportJobThread;
        /// <summary>
        /// Backing field for IsComplete; the completion and fatal handlers write it under the write
        /// lock.
        /// </summary>
        protected bool isComplete;
        protected bool IsConfigured;


        protected bool IsStarted;

        protected List<JobCompleteReport> JobCompleteReportList;
        protected readonly ReaderWriterLockSlim ReaderWriterLock = new ReaderWriterLockSlim();

        protected RelativityImportJobBase(IJsonConvert jsonConvert)
        {
            JsonConvert = jsonConvert;
        }

        public bool IsComplete => GetValueWithLock(ref isComplete);

        public event EventHandler<JobCompleteReport> OnComplete;
        public event EventHandler<JobCompleteReport> OnFatalException;
        public event EventHandler<JobMessage> OnJobMessage;
        public event EventHandler<JobStatus> OnJobStatus;

        protected abstract void ImportJobStart(object dataTableObject);

        /// <summary>
        /// The checks run in order: a running job, then configuration, then an empty table, so a
        /// job that is both running and unconfigured reports the running error. IsStarted is set
        /// only after Start returns, so a failed start leaves it false.
        /// </summary>
        public void Execute(DataTable dataTable)
        {
            if (IsStarted)
                throw new RelativityException("Error: previous job still running");

            if (!IsConfigured)
                throw new RelativityException("Error: job not configured");

            if (dataTable == null || dataTable.Rows.Count == 0)
                throw new RelativityException("Error: dataTable must be populated");

            ImportJobThread = new Thread(ImportJobStart);
            ImportJobThread.Start(dataTable);
            IsStarted = true;
        }

        /// <summary>
        /// Copies the list under the write lock so callers can enumerate the copy while handlers
        /// keep adding reports.
        /// </summary>
        public IEnumerable<JobCompleteReport> GetJobCompleteReportList()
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
        /// Waits at most WaitForRelToStopSeconds for a live worker thread. It then drops the
        /// reference and clears IsStarted whether or not the thread has ended, so Execute can run
        /// again.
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

        /// <summary>
        /// The read lock makes a read wait for any handler that holds the write lock.
        /// </summary>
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
        /// CleanupThreads runs after release so that its wait of up to 30 seconds does not block
        /// readers.
        /// </summary>
        protected void JobCompleteHandler(object sender, JobCompleteReport e)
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
        /// also marks the job complete.
        /// </summary>
        protected void JobFatalExceptionHandler(object sender, JobCompleteReport e)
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
