/*
 * Builds the telemetry events for a transfer job's start and finish. Each event is a private
 * record derived from TelemetryEvent: it passes a name and the job id to the base and then adds
 * named attributes. The finish event has one form for a job that returned a result and one for a
 * job that threw.
 */
using System;
using CallaRo.Interfaces.ProgressReporting;
namespace CallaRo.Core.Telemetry
{
    internal static class TelemetryEventFactory
    {
        public static TelemetryEvent CreateJobStarted(Guid jobId, DateTime start) => new JobStartedEvent(jobId, start);
        public static TelemetryEvent CreateJobFinished(Guid jobId, TransferJobResult result, TimeSpan elapsed,
            DateTime start, DateTime end) => new JobFinishedTelemetryEvent(jobId, result, elapsed, start, end);

        public static TelemetryEvent CreateJobFinished(Guid jobId, Exception exception, TimeSpan elapsed,
            DateTime start, DateTime end) => new JobFinishedTelemetryEvent(jobId, exception, elapsed, start, end);

        private record JobStartedEvent : TelemetryEvent
        {
            public JobStartedEvent(Guid jobId, DateTime start) : base("Job Started", jobId)
            {
                Add("job.start_time", start);
            }
        }

        private record JobFinishedTelemetryEvent : TelemetryEvent
        {
            public JobFinishedTelemetryEvent(Guid jobId, TransferJobResult result, TimeSpan elapsed,
                DateTime start, DateTime end) : base("Job Finished", jobId)
            {
                // Duration is sent as whole milliseconds, and the cast truncates, so 1234.9 ms is
                // sent as 1234.
                Add("job.duration", (int)elapsed.TotalMilliseconds);
                Add("job.start_time", start);
                Add("job.end_time", end);
                Add("job.result", result.State.Status);
                Add("job.total_bytes", result.TotalBytes);
                Add("job.successful_count", result.TotalFilesTransferred);
                Add("job.skipped_count", result.TotalFilesSkipped);
                Add("job.errored_count", result.TotalFilesFailed);
                // A null empty-directory count is sent as -1 rather than left out.
                Add("job.empty_directories.successful_count", result.TotalEmptyDirectoriesTransferred ?? -1);
                Add("job.empty_directories.skipped_count", result.TotalEmptyDirectoriesSkipped ?? -1);
                Add("job.empty_directories.errored_count", result.TotalEmptyDirectoriesFailed ?? -1);
                // With no failure category the reason is an empty string; otherwise it is the
                // category's ToString text.
                Add("job.failure_reason", !result.FailureCategory.HasValue ? string.Empty : result.FailureCategory.ToString());
            }

            public JobFinishedTelemetryEvent(Guid jobId, Exception exception, TimeSpan elapsed, DateTime start,
                DateTime end) : base("Job Finished", jobId)
            {
                // Here the duration is added as the TimeSpan itself, not as milliseconds. No
                // result counts exist in this case, so only the exception's runtime type name and
                // its message describe the outcome.
                Add("job.duration", elapsed);
                Add("job.start_time", start);
                Add("job.end_time", end);
                Add("exception.type", exception.GetType().ToString());
                Add("exception.message", exception.Message);
            }
        }
    }
}
