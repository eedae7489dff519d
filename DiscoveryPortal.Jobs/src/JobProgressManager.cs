/*
 * Keeps a job definition's status, progress and error count current in the job repository, and
 * writes a plain-text summary log when a job ends. Every change goes through Update, which reads
 * the current definition and applies a record transformation. Only when the result differs does it
 * persist the definition and publish JobChanged on the message bus. Error totals come from the
 * execution repository and are stamped onto the definition by UpdateWithErrorCount. The instance
 * subscribes itself to the bus on construction, so aborted and cancelled jobs also get a summary
 * log.
 */
using System;
using System.IO;
using System.Linq;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Messages;
using VELMELIA.Logging;

namespace DiscoveryPortal.Jobs
{
    public sealed class JobProgressManager : IMessageListener<JobAborted>, IMessageListener<JobCancelled>
    {
        private readonly IJobExecutionRepository jobExecutionRepository;
        private readonly IJobRepository jobRepository;
        private readonly IMessageBus messageBus;

        public JobProgressManager(
            IMessageBus messageBus,
            IJobRepository jobRepository,
            IJobExecutionRepository jobExecutionRepository)
        {
            this.messageBus = messageBus;
            this.jobRepository = jobRepository;
            this.jobExecutionRepository = jobExecutionRepository;
            // Subscribing here makes the listener live as soon as the instance exists; the two
            // Handle methods below depend on it.
            messageBus.Subscribe(this);
        }

        public void ChangeStatusMessage(JobDefinitionId jobDefinitionId, string message)
        {
            Update(jobDefinitionId, job => job with { StatusMessage = message });
        }

        /// <summary>
        /// Status is derived from the definition as stored, so its Errors value is the one last
        /// stamped by an update, not a fresh count. The summary log is written after the update so
        /// that it shows the final status and Ended time.
        /// </summary>
        public void CompleteJob(JobDefinitionId jobDefinitionId)
        {
            var job = jobRepository.GetJob(jobDefinitionId);
            var jobStatus = ConvertToCompletedStatus(job);
            var statusMessage = GetCompletedJobStatusMessage(jobStatus, job);
            Update(jobDefinitionId, j => j with { Status = jobStatus, StatusMessage = statusMessage, Ended = DateTime.Now });
            WriteSummaryLog(jobDefinitionId);
        }

        /// <summary>
        /// Identifiers are materialised to an array before deletion. The identity transformation
        /// then only refreshes Errors, so JobChanged is sent only if the count actually changed.
        /// </summary>
        public void DeleteErrorsForDocuments(JobDefinitionId jobDefinitionId, System.Collections.Generic.IEnumerable<string> identifiers)
        {
            jobExecutionRepository.DeleteErrorsByIdentifier(jobDefinitionId, identifiers.ToArray());
            _ = jobExecutionRepository.GetErrors(jobDefinitionId).Count;
            UpdateWithErrorCount(jobDefinitionId, j => j);
        }

        /// <summary>
        /// ex may be null: the status message then ends after "error: " and FatalExceptionMessage
        /// falls back to the plain text. The error count is refreshed in the same update, and the
        /// summary log is rewritten afterwards.
        /// </summary>
        public void FatalFailure(JobDefinitionId jobDefinitionId, Exception ex)
        {
            UpdateWithErrorCount(jobDefinitionId, def => def with
            {
                Status = JobStatusEnum.Fatal, StatusMessage = "Job failed to execute, error: " + ex?.Message,
                FatalExceptionMessage = ex?.ToLogMessage() ?? "Job failed to execute"
            });
            WriteSummaryLog(jobDefinitionId);
        }

        /// <summary>
        /// Abort and cancellation only rewrite the summary log; the stored status is not changed
        /// here.
        /// </summary>
        public void Handle(JobAborted message)
        {
            WriteSummaryLog(message.Id);
        }

        public void Handle(JobCancelled message)
        {
            WriteSummaryLog(message.Id);
        }

        public void JobStarted(JobDefinitionId jobDefinitionId)
        {
            Update(jobDefinitionId,
                job => job with { Status = JobStatusEnum.Running, StatusMessage = "Job in progress", Started = DateTime.Now });
        }

        /// <summary>
        /// Sets Cancelled directly, without passing through Cancelling.
        /// </summary>
        public void LicenseDisconnected(JobDefinitionId jobDefinitionId)
        {
            var message = $"Unable to check out license or licensing " + $"interruption occurred, job {jobDefinitionId} will be cancelled";
            Update(jobDefinitionId, job => job with { Status = JobStatusEnum.Cancelled, StatusMessage = message });
        }

        /// <summary>
        /// Errors are stored first so that the count taken by UpdateWithErrorCount includes them.
        /// </summary>
        public void LogDocumentError(JobDefinitionId jobDefinitionId, params JobDocumentError[] errors)
        {
            jobExecutionRepository.LogDocumentError(jobDefinitionId, errors);
            UpdateWithErrorCount(jobDefinitionId, job => job);
        }

        public void UpdateJobUploadProgress(JobDefinitionId jobDefinitionId, JobUploadProgress jobUploadProgress)
        {
            UpdateStatistics(jobDefinitionId, jobUploadProgress);
        }

        public void WaitingForExternal(JobDefinitionId jobDefinitionId, JobWaitingExternalStatus status)
        {
            Update(jobDefinitionId, job => job with
            {
                Status = JobStatusEnum.Waiting,
                StatusMessage = status.WaitingMessage,
                DocumentCount = status.DocumentCount
            });
        }

        /// <summary>
        /// Returns false for the end states and for Cancelling, whose messages progress reports
        /// must not overwrite.
        /// </summary>
        private static bool CanSetStatus(JobStatusEnum status)
        {
            switch (status)
            {
                case JobStatusEnum.Complete:
                case JobStatusEnum.CompletedWithErrors:
                case JobStatusEnum.Cancelling:
                case JobStatusEnum.Cancelled:
                case JobStatusEnum.Fatal:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Maps the stored status to the status a finished job reports. A Running job with Errors =
        /// 3 becomes CompletedWithErrors, and with 0 it becomes Complete. Cancelling, Waiting,
        /// Editing and Created become Cancelled. Any other status, such as Fatal, is kept.
        /// </summary>
        private static JobStatusEnum ConvertToCompletedStatus(JobDefinition job)
        {
            switch (job.Status)
            {
                case JobStatusEnum.Running:
                    return job.Errors > 0 ? JobStatusEnum.CompletedWithErrors : JobStatusEnum.Complete;
                case JobStatusEnum.Cancelling:
                case JobStatusEnum.Waiting:
                case JobStatusEnum.Editing:
                case JobStatusEnum.Created:
                    return JobStatusEnum.Cancelled;
                default:
                    return job.Status;
            }
        }

        /// <summary>
        /// Only the two completed states get a fixed message; every other status keeps the message
        /// already stored, such as the text set by FatalFailure or LicenseDisconnected.
        /// </summary>
        private static string GetCompletedJobStatusMessage(JobStatusEnum jobStatus, JobDefinition jobDefinition)
        {
            if (jobStatus == JobStatusEnum.CompletedWithErrors)
                return "Completed with errors";
            if (jobStatus == JobStatusEnum.Complete)
                return "Completed";
            return jobDefinition.StatusMessage;
        }

        /// <summary>
        /// JobDefinition is a record, so == compares values. When the transformation changes
        /// nothing, no write happens and no JobChanged is published, so a caller must return a
        /// changed copy via with to have any effect.
        /// </summary>
        private void Update(JobDefinitionId jobDefinitionId, Func<JobDefinition, JobDefinition> updateDefinition)
        {
            var job = jobRepository.GetJob(jobDefinitionId);
            var updatedJob = updateDefinition(job);
            if (job == updatedJob)
                return;
            jobRepository.UpdateJob(updatedJob);
            messageBus.SendMessage(new JobChanged(updatedJob));
        }

        /// <summary>
        /// A null progress object, or any null property on it, leaves the matching field as it was.
        /// The status text is replaced only while CanSetStatus allows it, so a finished, cancelling
        /// or fatal job keeps its final message while its counters still move. Errors set here is
        /// overwritten by UpdateWithErrorCount, which takes the count again.
        /// </summary>
        private void UpdateStatistics(JobDefinitionId jobDefinitionId, JobUploadProgress jobCompleteStatus)
        {
            var errors = jobExecutionRepository.GetErrors(jobDefinitionId).Count;
            UpdateWithErrorCount(jobDefinitionId, job => job with
            {
                PercentComplete = jobCompleteStatus?.PercentComplete ?? job.PercentComplete,
                StatusMessage = CanSetStatus(job.Status) ? jobCompleteStatus?.Status ?? job.StatusMessage : job.StatusMessage,
                DocumentsUploaded = jobCompleteStatus?.DocumentsUploaded ?? job.DocumentsUploaded,
                BytesUploaded = jobCompleteStatus?.BytesUploaded ?? job.BytesUploaded,
                TotalSizeBytes = jobCompleteStatus?.TotalSizeBytes ?? job.TotalSizeBytes,
                DocumentCount = jobCompleteStatus?.DocumentCount ?? job.DocumentCount,
                Errors = errors
            });
        }

        /// <summary>
        /// The count is read before Update loads the definition and is applied after the caller's
        /// transformation. Errors therefore always reflects the execution repository, even if the
        /// transformation set it.
        /// </summary>
        private void UpdateWithErrorCount(JobDefinitionId jobDefinitionId, Func<JobDefinition, JobDefinition> updateDefinition)
        {
            var errorCount = jobExecutionRepository.GetErrors(jobDefinitionId).Count;
            Update(jobDefinitionId, job => updateDefinition(job) with { Errors = errorCount });
        }

        /// <summary>
        /// Overwrites the file at SummaryLogPath on every call, so the latest call wins.
        /// </summary>
        private void WriteSummaryLog(JobDefinitionId jobDefinitionId)
        {
            var jobErrors = jobExecutionRepository.GetErrors(jobDefinitionId);
            var jobDefinition = jobRepository.GetJob(jobDefinitionId);
            using var sw = new StreamWriter(jobDefinition.SummaryLogPath, false);
            sw.WriteLine($"Summary Log for Upload Job {jobDefinition.Id}");
            // The prefix holds 27 dashes, the length of "Summary Log for Upload Job ", so the
            // underline matches the header width; an id that prints as 36 characters gives 63
            // dashes.
            sw.WriteLine("---------------------------" + new string('-', jobDefinition.Id.ToString().Length));
            sw.WriteLine($"JobStatus = {jobDefinition.Status}");
            sw.WriteLine($"StatusMessage = {jobDefinition.StatusMessage}");
            sw.WriteLine($"Created = {jobDefinition.Created}");
            sw.WriteLine($"TargetProject = {jobDefinition.TargetProject}");
            sw.WriteLine($"TargetApplication = {jobDefinition.TargetApplication}");
            sw.WriteLine($"User = {jobDefinition.User}");
            sw.WriteLine($"SourceApplication = {jobDefinition.SourceApplication}");
            sw.WriteLine($"SourceUploadName = {jobDefinition.SourceUploadName}");
            sw.WriteLine($"BytesUploaded = {jobDefinition.BytesUploaded}");
            sw.WriteLine($"TotalSizeBytes = {jobDefinition.TotalSizeBytes}");
            sw.WriteLine($"DocumentCount = {jobDefinition.DocumentCount}");
            sw.WriteLine($"DocumentsUploaded = {jobDefinition.DocumentsUploaded}");
            sw.WriteLine($"Num Errors = {jobDefinition.Errors}");
            sw.WriteLine($"FatalExceptionMessage = {jobDefinition.FatalExceptionMessage}");
            // A job that has not ended yet is measured up to the current time.
            var ended = jobDefinition.Ended ?? DateTime.Now;
            sw.WriteLine($"Elapsed time = " + (ended - jobDefinition.Started));
            // With no errors the method returns here; the using declaration still disposes the
            // writer, flushing the lines already written.
            if (!jobErrors.Any())
                return;
            sw.WriteLine(" ");
            sw.WriteLine("Row Errors");
            sw.WriteLine("----------");
            foreach (var jobDocumentError in jobErrors)
                sw.WriteLine("  Identifier = " + jobDocumentError.Identifier + "  Message = " + jobDocumentError.Message);
        }
    }
}
