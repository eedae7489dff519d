/*
 * Runs one transfer job and wraps it in start and finish telemetry events and structured log
 * operations. ExecuteAsync records the UTC start and emits a start event. It then awaits the job
 * inside a using block for the progress aggregator, and emits a finish event carrying the result
 * counts. On any exception it sends a finish event built from the exception instead, logs the
 * error and rethrows. The start time captured here is the reference for both elapsed computations.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CallaRo.Core.Interfaces.ProgressReporting;
using CallaRo.Core.Interfaces.Telemetry;
using CallaRo.Core.Logging;
using CallaRo.Core.Telemetry;
using CallaRo.Core.Transfer.Job;
using CallaRo.Interfaces.ProgressReporting;
using Serilog;

// ReSharper disable once CheckNamespace
namespace CallaRo.Azure.Transfer.Job
{
	internal sealed class JobExecutor : IJobExecutor
	{
		private readonly ITransferJob _job;
		private readonly ILogger _logger;
		private readonly IProgressAggregator _progressAggregator;
		private readonly ITelemetryService _telemetryService;

		internal JobExecutor(
			ITransferJob job,
			IProgressAggregator progressAggregator,
			ITelemetryService telemetryService,
			ILogger logger)
		{
			_job = job;
			_progressAggregator = progressAggregator;
			_telemetryService = telemetryService;
			_logger = logger;
		}

		public async Task<TransferJobResult> ExecuteAsync(CancellationToken cancellationToken)
		{
			var start = DateTime.UtcNow;
			LogStart(start);

			try
			{
				TransferJobResult result;
				// The aggregator is disposed as soon as the job returns or throws, so it is
				// already disposed by the time LogFinish or the catch block runs.
				using (_progressAggregator)
				{
					result = await _job.ExecuteAsync(cancellationToken).ConfigureAwait(false);
				}

				// LogFinish sits inside the try, so an exception thrown while reporting the finish
				// is also handled by the catch below and reported through the exception-based
				// finish event.
				LogFinish(result, start);
				return result;
			}
			catch (Exception ex)
			{
				var end = DateTime.UtcNow;
				var elapsed = end - start;

				_telemetryService.SendEvent(TelemetryEventFactory.CreateJobFinished(
					_job.JobId,
					ex,
					elapsed,
					start,
					end));
				_logger.ErrorOperation(ex, Operation.TransferSdk);
				// A bare throw rethrows the original exception with its stack trace, after the
				// telemetry event and error log have been written.
				throw;
			}
		}

		private void LogStart(DateTime start)
		{
			_telemetryService.SendEvent(TelemetryEventFactory.CreateJobStarted(_job.JobId, start));
			// The start time and both paths are attached as properties of the StartOperation
			// entry, which pairs with EndOperation in LogFinish or ErrorOperation in ExecuteAsync.
			_logger.ForContext(LoggerProperty.TransferJobStart, start)
				.WithSensitiveData(LoggerProperty.Source, _job.Source)
				.WithSensitiveData(LoggerProperty.Destination, _job.Destination)
				.StartOperation(Operation.TransferSdk);
		}

		private void LogFinish(TransferJobResult result, DateTime start)
		{
			// Elapsed is measured from the start captured in ExecuteAsync, so it also includes the
			// time spent in LogStart.
			var jobEnd = DateTime.UtcNow;
			var jobElapsed = jobEnd - start;
			_telemetryService.SendEvent(TelemetryEventFactory.CreateJobFinished(_job.JobId, result, jobElapsed, start, jobEnd));
			var baseProps = _logger
				.WithSensitiveData(LoggerProperty.Source, _job.Source)
				.WithSensitiveData(LoggerProperty.Destination, _job.Destination)
				.ForContext(LoggerProperty.TransferJobEnd, jobEnd)
				.ForContext(LoggerProperty.TransferJobElapsed, jobElapsed);
			WithResult(result, baseProps).EndOperation(Operation.TransferSdk);
		}

		private static ILogger WithResult(TransferJobResult result, ILogger withBaseProperties)
		{
			// A null result leaves the logger with only the base properties, so EndOperation is
			// still logged, just without any counts.
			if (result == null)
			{
				return withBaseProperties;
			}

			return withBaseProperties.ForContext(LoggerProperty.ResultsTotalBytesTransferred, result.TotalBytes)
				.ForContext(LoggerProperty.ResultsTotalFilesTransferred, result.TotalFilesTransferred)
				.ForContext(LoggerProperty.ResultsTotalFilesFailed, result.TotalFilesFailed)
				.ForContext(LoggerProperty.ResultsTotalFilesSkipped, result.TotalFilesSkipped)
				.ForContext(LoggerProperty.ResultsTotalEmptyDirectoriesTransferred, result.TotalEmptyDirectoriesTransferred)
				.ForContext(LoggerProperty.ResultsTotalEmptyDirectoriesSkipped, result.TotalEmptyDirectoriesSkipped)
				.ForContext(LoggerProperty.ResultsTotalEmptyDirectoriesFailed, result.TotalEmptyDirectoriesFailed)
				.ForContext(LoggerProperty.ResultsState, result.State.Status);
		}
	}
}
