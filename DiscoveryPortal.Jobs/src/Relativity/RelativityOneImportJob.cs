/*
 * Drives one RelativityOne import job. ConfigureJob must come first: it creates a fresh job from
 * the import API, attaches the base class handlers to its events and applies the settings. Execute
 * on the base class then starts a thread on ImportJobStart. That thread hands the work to a task,
 * which awaits the job with the progress callback and stores the returned errors in ImportErrors.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DiscoveryPortal.Common;
using DiscoveryPortal.Domain.Relativity;
using VELMELIA.Logging;
using VELMELIA.RelativityOneApi.Import;
using VELMELIA.RelativityOneApi.ProgressHandler;
using Relativity.Import.V1.Models.Errors;

namespace DiscoveryPortal.Jobs.Relativity
{
    internal sealed class RelativityOneImportJob : RelativityOneImportJobBase
    {
        private readonly ImportApiRelOne importApi;

        private ImportJobRelativityOne importJob;

        public List<ImportError> ImportErrors = new List<ImportError>();

        internal RelativityOneImportJob(ImportApiRelOne importApi, IJsonConvert jsonConvert) : base(jsonConvert)
        {
            this.importApi = importApi;
        }

        /// <summary>
        /// Resets the flags and replaces importJob under the write lock. The handlers are attached
        /// before the settings are applied, and IsConfigured is set only if the job's ConfigureJob
        /// returns without throwing.
        /// </summary>
        public void ConfigureJob(ImportJobSettings? importJobSettings)
        {
            if (importJobSettings == null)
            {
                throw new RelativityException("Error: importJobSettings cannot be null");
            }

            if (IsStarted)
                throw new RelativityException("Error: previous job still running");

            ReaderWriterLock.EnterWriteLock();
            try
            {
                isComplete = false;
                IsStarted = false;

                importJob = importApi.CreateImportJob();

                // Events
                importJob.OnComplete += JobCompleteHandler;
                importJob.OnFatalException += JobFatalExceptionHandler;
                importJob.OnProcessProgress += JobStatusHandler;
                importJob.OnJobMessage += JobMessageHandler;

                importJob.ConfigureJob(importJobSettings);
                IsConfigured = true;
            }
            finally
            {
                ReaderWriterLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// The thread started by Execute only queues the task and returns. On failure IsStarted is
        /// cleared under the lock so that a new job can be configured, and the exception is
        /// rethrown into the task.
        /// </summary>
        protected override void ImportJobStart(object data)
        {
            Task.Run(async () =>
            {
                try
                {
                    var onProgress = (Action<RelOneJobProgress>)data;
                    ImportErrors = await importJob.Execute(onProgress, CancellationToken.None);
                    isComplete = true;
                }
                catch (Exception exception)
                {
                    Log.Error($"Relativity One import job failed unexpectedly, error: {exception.ToLogMessage()}");
                    ReaderWriterLock.EnterWriteLock();
                    try
                    {
                        IsStarted = false;
                    }
                    finally
                    {
                        ReaderWriterLock.ExitWriteLock();
                    }
                    throw;
                }
            });
        }
    }
}
