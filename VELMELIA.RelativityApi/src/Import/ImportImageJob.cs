/*
 * Drives one Relativity image import. ConfigureJob creates the underlying image job from the
 * parent ImportImageApi's client, copies the settings onto the job's settings by reflection and
 * subscribes to its events; only then does it mark the job as configured. Execute needs that flag
 * and a non-null DataTable, hands the table to the job as its source and runs it. The job's
 * complete, fatal exception, message and progress callbacks are converted to this library's report
 * types and raised again as this class's events, so subscribe to them before calling Execute.
 */
using VELMELIA.Logging;
using VELMELIA.RelativityApi.Authorizaion;
using VELMELIA.RelativityApi.Common;
using VELMELIA.RelativityApi.Utilities;
using kCura.Relativity.DataReaderClient;
using System;
using System.Data;

namespace VELMELIA.RelativityApi.Import
{
    public class ImportImageJob
    {
        #region events
        public event EventHandler<JobCompleteReport> OnComplete;
        public event EventHandler<JobCompleteReport> OnFatalException;
        public event EventHandler<JobMessage> OnJobMessage;
        public event EventHandler<JobStatus> OnProcessProgress;
        #endregion

        #region props

        #endregion

        #region fields
        private readonly RelAuthInfo _authInfo;
        private readonly ImportImageApi _importImageApi;
        private ImportImageJobSettings _importImageSettings;
        /// <summary>
        /// Set only as the last step of ConfigureJob, so an exception in any earlier step leaves
        /// Execute refusing to run.
        /// </summary>
        private bool _jobConfigured;
        private kCura.Relativity.DataReaderClient.ImageImportBulkArtifactJob _relImageUploadJob;
        #endregion

        #region ctor and and methods
        /// <summary>
        /// Internal, so jobs are only made through ImportImageApi.CreateImportJob; nothing is
        /// contacted until ConfigureJob runs.
        /// </summary>
        internal ImportImageJob(ImportImageApi importImageApi)
        {
            _authInfo = importImageApi.AuthInfo;
            _importImageApi = importImageApi;
        }
        #endregion

        #region public methods
        public void ConfigureJob(ImportImageJobSettings importImageSettings)
        {
            _importImageSettings = importImageSettings;
            try
            {
                // The job must exist before CheckRequiredJobSettingsAndTransfer runs, because that
                // method writes into the job's Settings object.
                _relImageUploadJob = _importImageApi.RelImportApi.NewImageImportJob();
            }
            catch (Exception ex)
            {
                var message = "Failed to create Relativity image import job";
                Log.Error(message + ": " + ex.ToLogMessage());
                throw new RelativityApiException(message, ex);
            }

            // Throws if the settings are null or a Required property is unset. The new job stays
            // in the field, but the configured flag remains false.
            CheckRequiredJobSettingsAndTransfer();

            // Calling ConfigureJob again creates a fresh job and subscribes to it; the handlers on
            // the previous job object stay attached to it.
            SetupJobEventHandlers();

            _jobConfigured = true;
        }

        public void Execute(DataTable dataTable)
        {
            // The null check comes before the configuration check, so a null table is reported
            // even when the job is unconfigured.
            if (dataTable == null)
            {
                var ex = "Data Table parameter cannot be null";
                Log.Error(ex);
                throw new RelativityApiException(ex);
            }

            if (!_jobConfigured)
            {
                string ex = "Upload job has not been configured. Execute the ConfigureJob method.";
                Log.Error(ex);
                throw new RelativityApiException(ex);
            }

            // The image job takes the DataTable itself, while ImportJob passes it a data reader
            // over the table.
            _relImageUploadJob.SourceData.SourceData = dataTable;

            _relImageUploadJob.Execute();
        }
        #endregion

        #region private methods
        private void CheckRequiredJobSettingsAndTransfer()
        {
            if (_importImageSettings == null)
            {
                var ex = new RelativityApiException("ImportJobSettings are required");
                Log.Error(ex.ToLogMessage());
                throw ex;
            }

            // Properties are matched by name ignoring case; PropertyTransfer decides how Required,
            // renamed and enum properties are handled.
            PropertyTransfer.CopyProperties(_importImageSettings, _relImageUploadJob.Settings);
        }

        private void JobCompleteHandler(JobReport jobReport)
        {
            // With no subscriber, the null-conditional call skips both the event and the
            // conversion of the report.
            OnComplete?.Invoke(this, JobCompleteReport.FromRelJobReport(jobReport));
        }

        private void JobFatalExceptionHandler(JobReport jobReport)
        {
            OnFatalException?.Invoke(this, JobCompleteReport.FromRelJobReport(jobReport));
        }

        private void JobMessageHandler(kCura.Relativity.DataReaderClient.Status status)
        {
            OnJobMessage?.Invoke(this, JobMessage.FromRelStatus(status));
        }

        private void JobProcessProgressHandler(kCura.Relativity.DataReaderClient.FullStatus fullStatus)
        {
            OnProcessProgress?.Invoke(this, JobStatus.FromRelFullStatus(fullStatus));
        }

        private void SetupJobEventHandlers()
        {
            // All four handlers are attached once for each job that ConfigureJob creates.
            _relImageUploadJob.OnComplete += JobCompleteHandler;
            _relImageUploadJob.OnProcessProgress += JobProcessProgressHandler;
            _relImageUploadJob.OnFatalException += JobFatalExceptionHandler;
            _relImageUploadJob.OnMessage += JobMessageHandler;
        }
        #endregion
    }
}
