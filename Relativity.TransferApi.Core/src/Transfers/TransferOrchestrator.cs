/*
 * Runs one transfer by pairing the transfer engine with the enumeration engine, then folds their
 * two results into a single TransferResult. ExecuteTransferAsync hands both start methods to the
 * task executor, stamps the end time, and summarizes the raw transfer result together with the
 * enumeration result. Two Rx subjects broadcast the outcome: the enumeration result as soon as
 * enumeration ends, and the summarized result once the whole transfer ends. Both subjects are
 * completed on every exit path, so ExecuteTransferAsync must run before Dispose, because a
 * disposed Subject throws on OnNext and OnCompleted.
 */
using Relativity.TransferApi.Core.Enumeration;
using Relativity.TransferApi.Core.Enumeration.Dto;
using Relativity.TransferApi.Core.Interfaces.Enumeration;
using Relativity.TransferApi.Core.Interfaces.Transfers;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Logging;
using Relativity.TransferApi.Core.Utility;
using Relativity.TransferApi.Interfaces.Dto;
using System;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;

namespace Relativity.TransferApi.Core.Transfers
{
	internal class TransferOrchestrator : ITransferOrchestrator
	{
		private readonly IEnumerationEngine _enumerationEngine;

		/// <summary>
		/// Completed both in StartEnumerationAsync and in the finally block of
		/// ExecuteTransferAsync; Rx ignores the second completion.
		/// </summary>
		private readonly Subject<EnumerationResult> _enumerationResultSubject = new Subject<EnumerationResult>();

		private readonly IEnumerationJobFactory _enumerationJobFactory;

		private readonly IHttpRequestStatisticsUtils _httpRequestStatisticsUtils;

		private readonly Serilog.ILogger _logger;

		private readonly ITaskExecutor _taskExecutor;

		private readonly ITimestampsRepository _timestampsRepository;

		private readonly ITransferEngine _transferEngine;

		private readonly ITransferSummarizer _transferSummarizer;

		/// <summary>
		/// Gets at most one value, and none when a step throws, in which case subscribers only see
		/// completion.
		/// </summary>
		private readonly Subject<TransferResult> _transferResultSubject = new Subject<TransferResult>();

		public TransferOrchestrator(
			Serilog.ILogger logger,
			ITransferEngine transferEngine,
			IEnumerationEngine enumerationEngine,
			ITimestampsRepository timestampsRepository,
			ITransferSummarizer transferSummarizer,
			ITaskExecutor taskExecutor,
			IEnumerationJobFactory enumerationJobFactory,
			IHttpRequestStatisticsUtils httpRequestStatisticsUtils)
		{
			_logger = logger;
			_transferEngine = transferEngine;
			_enumerationEngine = enumerationEngine;
			_timestampsRepository = timestampsRepository;
			_transferSummarizer = transferSummarizer;
			_taskExecutor = taskExecutor;
			_enumerationJobFactory = enumerationJobFactory;
			_httpRequestStatisticsUtils = httpRequestStatisticsUtils;
		}

		public async Task<TransferResult> ExecuteTransferAsync(
			ITransfer transfer,
			CancellationToken cancellationToken)
		{
			TransferResult transferResult;
			// Any exception from the engines, the summarizer or the timestamp repository reaches
			// the caller after the finally block has run.
			try
			{
				(RawTransferResult rawTransferResult, EnumerationResult enumerationResult) =
					await _taskExecutor
						.WhenEssentialAsync(
							(CancellationToken token) => StartTransferAsync(transfer, token),
							(CancellationToken token) => StartEnumerationAsync(transfer, token),
							cancellationToken)
						.ConfigureAwait(false);

				// The end time must be registered before Summarize reads EndTime; the start time
				// is read as it already stands in the repository.
				_timestampsRepository.RegisterEndTime();

				transferResult =
					_transferSummarizer.Summarize(
						transfer.CorrelationId,
						_timestampsRepository.StartTime,
						_timestampsRepository.EndTime,
						rawTransferResult,
						enumerationResult);

				_transferResultSubject.OnNext(transferResult);
			}
			finally
			{
				// Completing here releases subscribers even when the transfer failed or was
				// cancelled, and the transfer's HTTP statistics are closed in the same cases.
				_transferResultSubject.OnCompleted();
				_enumerationResultSubject.OnCompleted();
				_httpRequestStatisticsUtils.CompleteTransferStatistics(transfer);
			}

			return transferResult;
		}

		public IDisposable Subscribe(IObserver<TransferResult> observer) => _transferResultSubject.Subscribe(observer);
		public IDisposable Subscribe(IObserver<EnumerationResult> observer) => _enumerationResultSubject.Subscribe(observer);

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only the two subjects are released; with disposing false nothing happens.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				_transferResultSubject.Dispose();
				_enumerationResultSubject.Dispose();
			}
		}

		/// <summary>
		/// Always yields a result. When enumeration is disabled, an empty EnumerationResult takes
		/// its place, so the summarizer and subscribers still get a value. The enumeration subject
		/// is fed and completed here, so observers get the requested totals when this method ends
		/// rather than at the end of the whole transfer.
		/// </summary>
		private async Task<EnumerationResult> StartEnumerationAsync(
			ITransfer transfer,
			CancellationToken cancellationToken)
		{
			EnumerationResult result;
			if (transfer.Configuration.DisableEnumeration)
			{
				_logger.ForContext(LoggerProperty.EnumerationDisabled, true).Information("Enumeration is disabled.");
				result = new EnumerationResult();
			}
			else
			{
				result = await StartEnumerationImplAsync(transfer, cancellationToken).ConfigureAwait(false);
			}

			LogResult(result);
			_enumerationResultSubject.OnNext(result);
			_enumerationResultSubject.OnCompleted();

			return result;
		}

		/// <summary>
		/// Builds a request from the transfer's correlation id, source, direction and
		/// configuration, turns it into a job through the factory and runs it on the enumeration
		/// engine.
		/// </summary>
		private async Task<EnumerationResult> StartEnumerationImplAsync(
			ITransfer transfer,
			CancellationToken cancellationToken)
		{
			EnumerationRequest request = new EnumerationRequest(
				transfer.CorrelationId,
				transfer.Source,
				transfer.Direction,
				transfer.Configuration);

			_logger.Verbose("Starting enumeration engine.");

			IEnumerationJob enumerationJob = _enumerationJobFactory.Create(request);
			EnumerationResult result = await _enumerationEngine.ExecuteAsync(enumerationJob, cancellationToken).ConfigureAwait(false);

			return result;
		}

		/// <summary>
		/// Runs the transfer engine for the whole transfer and logs its raw totals before returning
		/// the result to the task executor.
		/// </summary>
		private async Task<RawTransferResult> StartTransferAsync(
			ITransfer transfer,
			CancellationToken cancellationToken)
		{
			_logger.Verbose("Starting transfer engine.");
			RawTransferResult result = await _transferEngine.ExecuteTransferAsync(transfer, cancellationToken).ConfigureAwait(false);
			LogResult(result);

			return result;
		}

		/// <summary>
		/// State is read with the null-conditional operator, so a result without a state logs null
		/// status and status code instead of throwing.
		/// </summary>
		private void LogResult(RawTransferResult result) =>
			_logger
				.ForContext(LoggerProperty.ResultsTotalBytesTransferred, result.TotalBytesTransferred)
				.ForContext(LoggerProperty.ResultsTotalFilesTransferred, result.TotalFilesTransferred)
				.ForContext(LoggerProperty.ResultsTotalFilesFailed, result.TotalFilesFailed)
				.ForContext(LoggerProperty.ResultsTotalFilesSkipped, result.TotalFilesSkipped)
				.ForContext(LoggerProperty.ResultsTotalEmptyDirectoriesTransferred, result.TotalEmptyDirectoriesTransferred)
				.ForContext(LoggerProperty.ResultsTotalEmptyDirectoriesFailed, result.TotalEmptyDirectoriesFailed)
				.ForContext(LoggerProperty.ResultStatus, result.State?.Status)
				.ForContext(LoggerProperty.ResultStatusCode, result.State?.StatusCode)
				.Verbose("Transfer engine has finished transferring.");

		private void LogResult(EnumerationResult result) =>
			_logger
				.ForContext(LoggerProperty.ResultsTotalBytesRequested, result.TotalBytesRequested)
				.ForContext(LoggerProperty.ResultsTotalFilesRequested, result.TotalFilesRequested)
				.ForContext(LoggerProperty.ResultsTotalEmptyDirectoriesRequested, result.TotalEmptyDirectoriesRequested)
				.Verbose("Enumeration engine has finished enumeration.");
	}
}
