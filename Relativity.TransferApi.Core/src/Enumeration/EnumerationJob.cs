/*
 * Runs one enumeration and turns its outcome into an EnumerationResult. ExecuteAsync records the
 * start time and logs the start. It subscribes to the final bucket and statistic values before
 * driving the orchestrator to the end. Finally it adapts the start time, end time and last
 * statistic into the result and logs the totals. The three Subscribe overloads let outside
 * observers attach to the same observables the pipeline publishes to.
 */
using System.Threading;
using System.Threading.Tasks;

using Relativity.TransferApi.Core.Enumeration.Dto;
using Relativity.TransferApi.Core.Extensions;
using Relativity.TransferApi.Core.Interfaces.Enumeration;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Logging;

using Serilog;

namespace Relativity.TransferApi.Core.Enumeration
{
	using System;
	using System.Linq;
	using System.Reactive.Linq;

	using Relativity.DataTransfer.Nodes;

	internal class EnumerationJob : IEnumerationJob, IObservable<EnumerationStatistic>, IObservable<IDirectory>, IObservable<IBucketsProvider>
	{
		private readonly IObservable<IDirectory> _emptyDirectoriesObservable;
		private readonly IEnumerationOrchestrator _enumerationOrchestrator;
		private readonly IEnumerationStatisticsAdapter _enumerationStatisticAdapter;
		private readonly IObservable<EnumerationStatistic> _enumerationSubject;
		private readonly ILogger _logger;
		private readonly EnumerationRequest _request;
		private readonly IObservable<IBucketsProvider> _bucketsObservable;
		private readonly ITimeProvider _timeProvider;

		public EnumerationJob(
			EnumerationRequest request,
			IEnumerationStatisticsAdapter enumerationStatisticAdapter,
			IEnumerationOrchestrator enumerationOrchestrator,
			IObservable<EnumerationStatistic> enumerationSubject,
			IObservable<IDirectory> emptyDirectoriesObservable,
			IObservable<IBucketsProvider> bucketsObservable,
			ITimeProvider timeProvider,
			ILogger logger)
		{
			_request = request;
			_enumerationStatisticAdapter = enumerationStatisticAdapter;
			_enumerationOrchestrator = enumerationOrchestrator;
			_enumerationSubject = enumerationSubject;
			_emptyDirectoriesObservable = emptyDirectoriesObservable;
			_bucketsObservable = bucketsObservable;
			_timeProvider = timeProvider;
			_logger = logger;
		}

		public IDisposable Subscribe(IObserver<EnumerationStatistic> observer)
		{
			return _enumerationSubject.Subscribe(observer);
		}

		public IDisposable Subscribe(IObserver<IDirectory> observer)
		{
			return _emptyDirectoriesObservable.Subscribe(observer);
		}

		public IDisposable Subscribe(IObserver<IBucketsProvider> observer)
		{
			return _bucketsObservable.Subscribe(observer);
		}

		public async Task<EnumerationResult> ExecuteAsync(CancellationToken cancellationToken)
		{
			DateTime startTime = _timeProvider.UtcNow;
			LogStart();
			// If enumeration throws, the exception propagates and LogFinish is skipped, so the end
			// of the operation is not logged.
			EnumerationResult enumerationResult = await ExecuteWithBucketsImplAsync(startTime, cancellationToken).ConfigureAwait(false);
			LogFinish(enumerationResult);

			return enumerationResult;
		}

		private async Task<EnumerationResult> ExecuteWithBucketsImplAsync(DateTime startTime, CancellationToken cancellationToken)
		{
			// LastOrDefaultAsync emits only when the buckets observable completes. It yields the
			// last value, or null if the observable completes empty, and LogBuckets ignores null.
			using (_bucketsObservable
				.LastOrDefaultAsync()
				.Subscribe(LogBuckets))
			{
				return await ExecuteWithStatisticsImplAsync(startTime, cancellationToken).ConfigureAwait(false);
			}
		}

		private async Task<EnumerationResult> ExecuteWithStatisticsImplAsync(DateTime startTime, CancellationToken cancellationToken)
		{
			// Makes the rest of the method continue asynchronously, so the caller gets a task back
			// before subscription and enumeration work begins.
			await Task.Yield();

			EnumerationStatistic result = null;
			// The subscription is made before enumeration starts so that no snapshot is missed.
			// result keeps the last cumulative statistic, and stays null if the sequence completes
			// without values or never completes.
			using (_enumerationSubject.LastOrDefaultAsync().Subscribe(statistic => result = statistic))
			{
				// The orchestrator drains the whole source. Statistics and buckets are produced as
				// side effects by the decorators in its pipeline.
				await _enumerationOrchestrator.ExecuteEnumerateAsync(_request.Source, cancellationToken).ConfigureAwait(false);
			}

			DateTime endTime = _timeProvider.UtcNow;
			// The end time is taken after enumeration finishes, so the span handed to the adapter
			// covers the full run.
			return _enumerationStatisticAdapter.Adapt(startTime, endTime, result);
		}

		private void LogStart()
		{
			_logger.StartOperation(Operation.Enumeration);
		}

		private void LogFinish(EnumerationResult enumerationResult)
		{
			_logger.ForContext(LoggerProperty.EnumerationTotalBytes, enumerationResult.TotalBytesRequested)
				.ForContext(LoggerProperty.EnumerationTotalFiles, enumerationResult.TotalFilesRequested)
				.ForContext(LoggerProperty.EnumerationTotalEmptyDirectories, enumerationResult.TotalEmptyDirectoriesRequested)
				.EndOperation(Operation.Enumeration);
		}

		private void LogBuckets(IBucketsProvider bucketsProvider)
		{
			if (bucketsProvider == null)
			{
				return;
			}

			// Each bucket entry becomes one line of the form key = value, with one line per entry.
			string str = string.Join(Environment.NewLine, bucketsProvider.Buckets.Select(x => $"{x.Key} = {x.Value}"));

			_logger.ForContext(LoggerProperty.EnumerationBuckets, str)
				.Warning("Data set fragmentation (buckets).");
		}
	}
}
