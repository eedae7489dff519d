/*
 * Document-import counterpart of the image job, built on ImportApi. Configuration checks the
 * settings and the started flag, then takes the base's write lock. Under the lock it creates a new
 * ImportJob, attaches the base's four event handlers and applies the settings. The start method
 * runs that job on a DataTable.
 */
using DiscoveryPortal.Common;
using DiscoveryPortal.Domain.Relativity;
using VELMELIA.Logging;
using VELMELIA.RelativityApi.Import;
using System;
using System.Data;

namespace DiscoveryPortal.Jobs.Relativity
{
    internal sealed class RelativityImportJob : RelativityImportJobBase
    {
        private readonly ImportApi importApi;
        private ImportJob importJob;

        internal RelativityImportJob(ImportApi importApi, IJsonConvert jsonConvert) : base(jsonConvert)
        {
            this.importApi = importApi;
        }

        public void ConfigureJob(ImportJobSettings importJobSettings)
        {
            if (importJobSettings == null)
            {
                throw new RelativityException("Error: importJobSettings cannot be null", "");
            }

            if (IsStarted)
            {
                throw new RelativityException("Error: previous job still running", "");
            }

            // Flag resets, job creation, handler wiring and IsConfigured are all written under the
            // write lock, and the finally block releases it even when CreateImportJob or
            // ConfigureJob throws.
            ReaderWriterLock.EnterWriteLock();

            try
            {
                isComplete = false;
                IsStarted = false;

                if (JobCompleteReportList == null)
                {
                    JobCompleteReportList = new();
                }

                importJob = importApi.CreateImportJob();
                importJob.OnComplete += JobCompleteHandler;
                importJob.OnFatalException += JobFatalExceptionHandler;
                importJob.OnProcessProgress += JobStatusHandler;
                importJob.OnJobMessage += JobMessageHandler;
                // The settings are applied only after the handlers are attached.
                importJob.ConfigureJob(importJobSettings);
                IsConfigured = true;
            }
            finally
            {
                ReaderWriterLock.ExitWriteLock();
            }
        }

        protected override void ImportJobStart(object dataTableObject)
        {
            try
            {
                // The data arrives typed as object and is cast here, so a wrong type fails inside
                // the try and is logged.
                var dataTable = (DataTable)dataTableObject;
                importJob.Execute(dataTable);
            }
            catch (Exception ex)
            {
                Log.Error($"Relativity import job failed unexpectedly, error: {ex.ToLogMessage()}");
                throw;
            }
        }
    }
}
