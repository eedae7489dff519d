/*
 * Runs an image import through the job base. ConfigureJob rejects null settings and a job that is
 * still started. Then, under the base's write lock, it resets the completion flags and creates a
 * fresh ImportImageJob. It routes that job's completion, fatal-error, progress and message events
 * to the base handlers and applies the settings. ImportJobStart receives the rows as an object and
 * executes the configured job on them. ConfigureJob must therefore succeed first, or
 * importImageJob is still null.
 */
using DiscoveryPortal.Domain.Relativity;
using DiscoveryPortal.Common;
using VELMELIA.Logging;
using VELMELIA.RelativityApi.Import;
using System;
using System.Data;

namespace DiscoveryPortal.Jobs.Relativity
{
    internal sealed class RelativityImportImageJob : RelativityImportJobBase
    {
        private readonly ImportImageApi importImageApi;
        private ImportImageJob importImageJob;

        internal RelativityImportImageJob(ImportImageApi importImageApi, IJsonConvert jsonConvert) : base(jsonConvert)
        {
            this.importImageApi = importImageApi;
        }

        public void ConfigureJob(ImportImageJobSettings importImageJobSettings)
        {
            if (importImageJobSettings == null)
            {
                throw new RelativityException("Error: importImageJobSettings cannot be null", "");
            }

            if (IsStarted)
            {
                throw new RelativityException("Error: previous job still running", "");
            }

            ReaderWriterLock.EnterWriteLock();

            try
            {
                isComplete = false;
                IsStarted = false;

                // The report list is created only once and kept across reconfigurations, so
                // reports from earlier runs stay in it.
                if (JobCompleteReportList == null)
                {
                    JobCompleteReportList = new();
                }

                importImageJob = importImageApi.CreateImportJob();
                importImageJob.OnComplete += JobCompleteHandler;
                importImageJob.OnFatalException += JobFatalExceptionHandler;
                importImageJob.OnProcessProgress += JobStatusHandler;
                importImageJob.OnJobMessage += JobMessageHandler;
                importImageJob.ConfigureJob(importImageJobSettings);
                // This line is reached only when every step above succeeded. If any step throws,
                // the finally block still releases the lock and IsConfigured keeps its earlier
                // value.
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
                // An argument that is not a DataTable throws InvalidCastException, which is logged
                // and rethrown like any other failure.
                var dataTable = (DataTable)dataTableObject;
                importImageJob.Execute(dataTable);
            }
            catch (Exception ex)
            {
                Log.Error($"Relativity image import job failed unexpectedly, error: {ex.ToLogMessage()}");
                // A bare throw rethrows the same exception with its original stack trace after
                // logging.
                throw;
            }
        }
    }
}
