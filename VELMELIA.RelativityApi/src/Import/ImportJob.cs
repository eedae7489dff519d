/*
 * Runs one native document import into Relativity in two steps. ConfigureJob builds a native
 * document job from the parent ImportApi's cached client, copies the ImportJobSettings onto it by
 * reflection and wires up its events. Execute then feeds a DataTable to that job and starts it,
 * refusing to run until ConfigureJob has completed every step. The job's callbacks are translated
 * into JobCompleteReport, JobMessage and JobStatus and raised as this class's events.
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
    public class ImportJob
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
        private readonly ImportApi _importApi;
        private ImportJobSettings _importJobSettings;
        /// <summary>
        /// Set only after job creation, the settings copy and the event wiring have all succeeded.
        /// </summary>
        private bool _jobConfigured;
        private ImportBulkArtifactJob _relUploadJob;
        #endregion

        #region ctor and and methods
        /// <summary>
        /// Internal, so jobs are made through ImportApi.CreateImportJob; the constructor stores
        /// references and contacts nothing.
        /// </summary>
        internal ImportJob(ImportApi importApi)
        {
            _authInfo = importApi.AuthInfo;
            _importApi = importApi;
        }
        #endregion

        #region public methods
        public void ConfigureJob(ImportJobSettings importJobSettings)
        {
            _importJobSettings = importJobSettings;
            try
            {
                // Reading RelImportApi here may be the first use, so creation of the client itself
                // can also fail at this point and gets wrapped the same way.
                _relUploadJob = _importApi.RelImportApi.NewNativeDocumentImportJob();
            }
            catch (Exception ex)
            {
                var message = "Failed to create Relativity native document import job";
                Log.Error(message + ": " + ex.ToLogMessage());
                throw new RelativityApiException(message, ex);
            }

            // Must follow job creation because it writes into the job's Settings. It throws for
            // null settings or an unset Required property and leaves the flag false.
            CheckRequiredJobSettingsAndTransfer();

            // A second ConfigureJob call replaces the job and subscribes to the new one; the old
            // job keeps its own handlers.
            SetupJobEventHandlers();

            _jobConfigured = true;
        }

        public void Execute(DataTable dataTable)
        {
            // A null table is rejected before the configuration check runs.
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

            // The native job receives a forward-only reader made from the table, while the image
            // job receives the DataTable itself.
            _relUploadJob.SourceData.SourceData = dataTable.CreateDataReader();

            _relUploadJob.Execute();
        }
        #endregion

        #region private methods
        private void CheckRequiredJobSettingsAndTransfer()
        {
            if (_importJobSettings == null)
            {
                var ex = new RelativityApiException("ImportJobSettings are required");
                Log.Error(ex.ToLogMessage());
                throw ex;
            }

            // Matching is by property name ignoring case; PropertyTransfer throws on a type
            // mismatch and skips null values.
            PropertyTransfer.CopyProperties(_importJobSettings, _relUploadJob.Settings);
        }

        private void JobCompleteHandler(JobReport jobReport)
        {
            // With no subscribers, the report is not converted at all.
            OnComplete?.Invoke(this, JobCompleteReport.FromRelJobReport(jobReport));
        }

        private void JobFatalExceptionHandler(JobReport jobReport)
        {
            OnFatalException?.Invoke(this, JobCompleteReport.FromRelJobReport(jobReport));
        }

        private void JobMessageHandler(Status status)
        {
            OnJobMessage?.Invoke(this, JobMessage.FromRelStatus(status));
        }

        private void JobProcessProgressHandler(FullStatus fullStatus)
        {
            OnProcessProgress?.Invoke(this, JobStatus.FromRelFullStatus(fullStatus));
        }

        private void SetupJobEventHandlers()
        {
            // Every handler converts the kCura argument before raising the matching public event.
            _relUploadJob.OnComplete += JobCompleteHandler;
            _relUploadJob.OnProcessProgress += JobProcessProgressHandler;
            _relUploadJob.OnFatalException += JobFatalExceptionHandler;
            _relUploadJob.OnMessage += JobMessageHandler;
        }
        #endregion
    }
}
