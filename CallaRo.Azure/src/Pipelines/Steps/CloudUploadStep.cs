using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CallaRo.Azure.Transfer.Backend;
using CallaRo.Core.Backend.Responses;
using CallaRo.Core.Interfaces.Backend.Connectors;
using CallaRo.Core.Transfer.ProgressReporting;
using CallaRo.Interfaces.Exceptions;
using CallaRo.Interfaces.ProgressReporting;
using CallaRo.Interfaces.ProgressReporting.JobStates;
using Serilog;
using TransferJobResult = CallaRo.Interfaces.ProgressReporting.TransferJobResult;

namespace CallaRo.Azure.Pipelines.Steps
{
	/// <summary>
	/// The rate-tracking fields keep state between polls, so one instance must serve a single job
	/// run.
	/// </summary>
	internal class CloudUploadStep : LongRunningStep
	{
		private readonly ITransferServiceConnector _transferServiceConnector;
		private readonly System.TimeSpan _pollingInterval;
		private DateTime _transferStartTime;
		private DateTime _lastMeasurementTime;
		private long _lastMeasuredBytes;
		private double _lastValidCurrentRate;
		private bool _isFirstMeasurement = true;

		public override string Name { get; } = "Cloud Upload";

		public CloudUploadStep(Guid transferJobId, ITransferServiceConnector transferServiceConnector, ILogger logger) : base(transferJobId, logger)
		{
			_transferServiceConnector = transferServiceConnector;
			// Fixed 10-second wait between backend polls.
			_pollingInterval = System.TimeSpan.FromSeconds(10);
		}

		protected override StepType StepType => StepType.Transfer;

		protected override bool IsVisible => true;

		protected override async Task<PipelinePayload> ExecuteImplAsync(PipelinePayload payload, CancellationToken cancellationToken)
		{
			var startTime = DateTime.UtcNow;
			// Also the reference point for the average-rate calculation.
			_transferStartTime = startTime;

			// Report that cloud upload step is starting
			Progress.OnNext(CreateProgress(0f, TransferStepState.InProgress));

			Logger.Information("Starting cloud upload progress polling using GetJobV2 endpoint");

			try
			{
				// Poll progress using GetJobV2 endpoint - it monitors until completion
				var finalJobDetails = await PollProgressUsingGetJobV2Async(cancellationToken);

				var finalElapsed = DateTime.UtcNow - startTime;
				// Create transfer result based on the final job status from GetJobV2
				var result = CreateTransferResult(finalJobDetails, finalElapsed);
				// The result is stored in the payload for the clean-up step, which deletes the
				// journal only for a completed job.
				payload.TransferResult = result;

				// Report final progress for step completion
				Progress.OnNext(CreateProgress(100, TransferStepState.Completed));

				Logger.Information("Cloud upload progress polling completed - Status: {Status}", finalJobDetails.TransferStatus);

				return payload;

			}
			catch (Exception exception)
			{
				Logger.Error(exception, "Error in cloud upload progress polling");
				throw;
			}
		}

		private async Task<GetJobDetailsResultV2> PollProgressUsingGetJobV2Async(CancellationToken cancellationToken)
		{
			Logger.Information("Starting progress polling using GetJobV2 endpoint");

			// Stays null if cancellation is requested before the first poll, which leads to the
			// OperationCanceledException at the end.
			GetJobDetailsResultV2 lastJobDetails = null;
			float lastReportedProgress = 0f;
			long lastReportedBytes = 0;
			long lastReportedItems = 0;
			OperationStatus lastReportedStatus = OperationStatus.New;
			while (!cancellationToken.IsCancellationRequested)
			{
				// Get detailed job information from API
				var jobDetails = await _transferServiceConnector.GetJobDetailsV2Async(TransferJobId);
				var currentTime = DateTime.UtcNow;

				// Calculate transfer rates
				var (currentRate, averageRate) = CalculateTransferRates(jobDetails, currentTime);

				// Calculate overall progress based on both file count AND data volume
				// This gives a more accurate representation of actual upload progress
				var overallProgress = CalculateOverallProgress(jobDetails);

				// Extract statistics for comparison
				var transferStats = jobDetails.TransferStatistics;
				var currentTransferredBytes = transferStats?.SuccessfulBytes ?? 0;
				var currentTransferredItems = (transferStats?.SuccessfulFiles ?? 0) + (transferStats?.SuccessfulEmptyDirectories ?? 0);
				var currentStatus = jobDetails.TransferStatus;

				// Check if we should emit a notification (significant change detected)
				bool shouldNotify = Math.Abs(overallProgress - lastReportedProgress) >= 1.0f ||
				                   currentTransferredBytes != lastReportedBytes ||
				                   currentTransferredItems != lastReportedItems ||
				                   currentStatus != lastReportedStatus;

				if (shouldNotify)
				{
					// Update tracking variables for next comparison
					if (Math.Abs(overallProgress - lastReportedProgress) >= 1.0f)
					{
						// Updated only on a one-point move, so small drifts add up until they pass
						// the threshold.
						lastReportedProgress = overallProgress;
					}
					if (currentTransferredItems != lastReportedItems)
					{
						lastReportedItems = currentTransferredItems;
					}
					if (currentTransferredBytes != lastReportedBytes)
					{
						lastReportedBytes = currentTransferredBytes;
					}
					if (currentStatus != lastReportedStatus)
					{
						lastReportedStatus = currentStatus;
					}

					var estimatedTimeRemaining = jobDetails.Eta;
					var statistics = CreateProgressStatisticsDto(jobDetails, overallProgress,
						currentRate, averageRate, estimatedTimeRemaining);

					// Report progress to pipeline
					StatisticsSubject.OnNext(statistics);
					Progress.OnNext(CreateProgress(overallProgress, TransferStepState.InProgress));
				}

				// Check if transfer is complete based on server status
				var isComplete = IsTransferComplete(jobDetails);
				if (isComplete)
				{
					lastJobDetails = jobDetails;
					Logger.Information("Transfer completed with status: {Status}, Progress: {Progress:F1}%",
						jobDetails.TransferStatus, overallProgress);
					break;
				}

				// Set last job details for final return
				lastJobDetails = jobDetails;

				// Wait before next poll
				await Task.Delay(_pollingInterval, cancellationToken);
			}

			// Handle case where cancellation occurred during polling
			cancellationToken.ThrowIfCancellationRequested();

			// Return the final job details we received
			return lastJobDetails ?? throw new OperationCanceledException("Progress polling was cancelled before getting job details");
		}
		private bool IsTransferComplete(GetJobDetailsResultV2 jobDetails)
		{
			// Transfer is complete when status is one of the final states
			if (jobDetails.TransferStatus == OperationStatus.Completed ||
			    jobDetails.TransferStatus == OperationStatus.Failed ||
			    jobDetails.TransferStatus == OperationStatus.Cancelled)
			{
				Logger.Information("Transfer marked as complete by server status: {Status}", jobDetails.TransferStatus);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Example: 50 of 100 files done with 30 of 100 MB gives min(50, 30) = 30%. Results stay in
		/// the 0 to 99.9 range unless the backend reports more done than enumerated.
		/// </summary>
		private static float CalculateOverallProgress(GetJobDetailsResultV2 jobDetails)
		{
			// Use both file count AND data volume for a more accurate progress calculation
			// This prevents showing 100% complete when files are uploaded but remaining data is still being transferred

			if (jobDetails.TransferStatistics != null && jobDetails.EnumerationStatistics != null)
			{
				var transferStats = jobDetails.TransferStatistics;
				var enumerationStats = jobDetails.EnumerationStatistics;
				// Until enumeration reports at least one item, progress stays at 0.
				var totalItems = enumerationStats.TotalFiles + enumerationStats.TotalEmptyDirectories;
				var completedItems = transferStats.SuccessfulFiles + transferStats.SuccessfulEmptyDirectories;

				// If we have file information, use it as the primary metric
				if (totalItems > 0)
				{
					var filesBasedProgress = (float)completedItems / totalItems * 100f;

					// For better accuracy, also consider the data volume if available
					if (enumerationStats.TotalSize > 0 && transferStats.SuccessfulBytes > 0)
					{
						var bytesBasedProgress = (float)transferStats.SuccessfulBytes / enumerationStats.TotalSize * 100f;
						var conservativeProgress = Math.Min(filesBasedProgress, bytesBasedProgress);

						// Cap at 99.9% to avoid showing 100% when cleanup operations might still be running
						return Math.Min(conservativeProgress, 99.9f);
					}

					return Math.Min(filesBasedProgress, 99.9f);
				}
			}

			// Fallback: no progress information available
			return 0f;
		}

		/// <summary>
		/// Creates a JobStatisticsDto from API responses, combining TransferStatistics and EnumerationStatistics
		/// to create a complete picture of transfer status using available data
		/// </summary>
		private JobStatisticsDto CreateProgressStatisticsDto(GetJobDetailsResultV2 jobDetails, float overallProgress, double currentRate, double averageRate, TimeSpan? estimatedTime = null)
		{
			// Extract rates from available API data and convert bytes/sec to Mbps
			var currentRateMbps = ConvertBytesPerSecToMbps(currentRate);
			var averageRateMbps = ConvertBytesPerSecToMbps(averageRate);

			// Use enumeration statistics for totals (most accurate)
			var transferStats = jobDetails.TransferStatistics;
			var enumerationStats = jobDetails.EnumerationStatistics;

			// Prefer enumeration statistics for total counts (more reliable)
			long? totalBytes = null;
			int? totalItems = null;

			// Totals stay null while enumeration reports zero size and zero items, so 0 is not
			// presented as a known total.
			if (enumerationStats != null)
			{
				var enumTotalItems = enumerationStats.TotalFiles + enumerationStats.TotalEmptyDirectories;
				if (enumerationStats.TotalSize > 0 || enumTotalItems > 0)
				{
					totalBytes = enumerationStats.TotalSize;
					// The item total is narrowed to int and can overflow for very large jobs.
					totalItems = (int)enumTotalItems;
				}
			}

			// Create statistics using available data
			var statistics = new TransferJobStatistics(
				TransferJobId,                           // jobId
				DateTime.UtcNow,                         // lastUpdate
				TimeSpan.Zero,                           // elapsed
				transferStats?.SuccessfulBytes ?? 0,     // transferredBytes
				(transferStats?.SuccessfulFiles ?? 0) + (transferStats?.SuccessfulEmptyDirectories ?? 0), // transferredItems
				transferStats?.FailedFiles ?? 0,         // failedItems
				transferStats?.SkippedFiles ?? 0,        // skippedItems
				currentRateMbps,                         // currentRateMbps - calculated from size tracking
				averageRateMbps,                         // averageRateMbps - calculated from job data
				totalBytes,                              // totalBytes
				totalItems,                              // totalItems
				estimatedTime,                           // estimatedTimeRemaining
				new TransferJobInProgress()              // state - always InProgress while polling
			);

			return new JobStatisticsDto
			{
				Statistics = statistics,
				Sender = ProgressSource.CloudUpload,
				PercentageProgress = overallProgress,
				StepState = TransferStepState.InProgress
			};
		}

		/// <summary>
		/// Decimal megabits, for example 1,250,000 bytes/s times 8 / 1,000,000 gives 10 Mbps.
		/// </summary>
		private static double ConvertBytesPerSecToMbps(double bytesPerSecond)
		{
			// Convert bytes/second to megabits/second
			// 1 byte/sec = 8 bits/sec = 8/1,000,000 Mbps = 0.000008 Mbps
			return bytesPerSecond * 8.0 / 1_000_000.0;
		}

		private TransferJobResult CreateTransferResult(GetJobDetailsResultV2 jobDetails, TimeSpan elapsed)
		{
			// Determine job state based on final status
			var jobState = jobDetails.TransferStatus switch
			{
				OperationStatus.Completed => (ITransferJobState)new TransferJobCompleted(),
				OperationStatus.Failed => (ITransferJobState)new TransferJobFailed(),
				OperationStatus.Cancelled => (ITransferJobState)new TransferJobCancelled(),
				_ => (ITransferJobState)new TransferJobCompletedWithWarnings()
			};

			// Extract final statistics from the job details
			var transferStats = jobDetails.TransferStatistics;

			var transferredBytes = transferStats?.SuccessfulBytes ?? 0L;
			var transferredItems = (transferStats?.SuccessfulFiles ?? 0L) + (transferStats?.SuccessfulEmptyDirectories ?? 0L);
			var failedItems = transferStats?.FailedFiles ?? 0L;
			var skippedItems = transferStats?.SkippedFiles ?? 0L;

			return new TransferJobResult(
				correlationId: TransferJobId,
				timestamp: DateTime.UtcNow,
				elapsed: elapsed,
				totalBytes: transferredBytes,
				totalFilesTransferred: transferredItems,
				totalFilesFailed: failedItems,
				totalFilesSkipped: skippedItems,
				jobState: jobState,
				progressSteps: new System.Collections.Generic.List<StepProgress>()
			);
		}

		/// <summary>
		/// The current rate is the byte change between polls divided by the seconds between them,
		/// for example 50 MB more after 10 s gives 5 MB/s. The average rate is the cumulative bytes
		/// divided by the seconds since the step started.
		/// </summary>
		private (double currentRate, double averageRate) CalculateTransferRates(GetJobDetailsResultV2 jobDetails, DateTime currentTime)
		{
			// Get cumulative transferred bytes from API
			var currentCumulativeBytes = jobDetails.TransferStatistics?.SuccessfulBytes ?? 0;

			// Calculate current rate (based on recent progress)
			double currentRate = 0;

			// Calculate average rate (based on elapsed time and total progress)
			double averageRate = 0;

			// If this is the first measurement, initialize tracking variables
			if (_isFirstMeasurement)
			{
				_isFirstMeasurement = false;
				_lastMeasurementTime = currentTime;
				_lastMeasuredBytes = currentCumulativeBytes;

				// For average rate on first measurement, use elapsed time since start
				var elapsedSinceStart = (currentTime - _transferStartTime).TotalSeconds;
				if (elapsedSinceStart > 0 && currentCumulativeBytes > 0)
				{
					averageRate = currentCumulativeBytes / elapsedSinceStart;
				}

				return (0, averageRate); // Return 0 for current rate on first measurement
			}

			// Calculate current rate based on time elapsed since last measurement
			var timeElapsedSinceLastMeasurement = (currentTime - _lastMeasurementTime).TotalSeconds;
			var bytesTransferredSinceLastMeasurement = currentCumulativeBytes - _lastMeasuredBytes;

			// Calculate average rate based on total elapsed time since transfer start
			var totalElapsedSeconds = (currentTime - _transferStartTime).TotalSeconds;

			// Calculate current rate with improved validation
			if (timeElapsedSinceLastMeasurement > 0)
			{
				var calculatedRate = bytesTransferredSinceLastMeasurement / timeElapsedSinceLastMeasurement;

				// Validate that the calculated rate makes sense
				if (calculatedRate >= 0)
				{
					currentRate = calculatedRate;
					_lastValidCurrentRate = currentRate; // Store as last valid rate
				}
				else
				{
					// If that fails, use the last known valid rate
					currentRate = _lastValidCurrentRate;
				}
			}
			else
			{
				// No time has passed since last measurement, use last valid rate
				currentRate = _lastValidCurrentRate;
			}

			// Calculate average rate with improved validation
			if (totalElapsedSeconds > 0)
			{
				averageRate = currentCumulativeBytes / totalElapsedSeconds;
			}

			// Update tracking variables for next measurement calculation
			_lastMeasurementTime = currentTime;
			_lastMeasuredBytes = currentCumulativeBytes;

			// Return both current rate (based on recent progress) and average rate (based on total elapsed time)
			return (currentRate, averageRate);
		}

	}
}
