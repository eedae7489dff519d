/*
 * Wraps a built async pipeline so callers can run it and watch its steps: the step components are
 * exposed as progress, item and statistics streams, a run only returns after every step stream has
 * completed, and pipeline failures are turned into the SDK's own exception types. A cancellation
 * that happens after a transfer result is already on the payload ends the run normally with that
 * payload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using PipelineFramework.Abstractions;
using PipelineFramework.Exceptions;
using CallaRo.Azure.Interfaces.Pipelines;
using CallaRo.Core.Transfer.ProgressReporting;
using CallaRo.Interfaces.Exceptions;
using CallaRo.Interfaces.ProgressReporting;
using Serilog;

namespace CallaRo.Azure.Pipelines
{
	internal sealed class TransferJobPipeline<TProgress> : ITransferJobPipeline<PipelinePayload, TProgress>
	{
		private readonly ILogger _logger;
		private readonly IEnumerable<IPipelineStep<PipelinePayload, TProgress>> _components;
		private readonly IAsyncPipeline<PipelinePayload> _pipeline;

		public TransferJobPipeline(IAsyncPipeline<PipelinePayload> pipeline, IEnumerable<IPipelineStep<PipelinePayload, TProgress>> components, ILogger logger)
		{
			_pipeline = pipeline;
			_components = components;
			_logger = logger;
		}

		public string Name => _pipeline.Name;

		public IEnumerable<IObservable<TProgress>> StepObservables => _components;

		/// <summary>
		/// Only components that also publish item or statistics events appear in these streams; the
		/// rest are filtered out by type.
		/// </summary>
		public IEnumerable<IObservable<JobItemDto>> ObservableItems => _components
		    .Where(c => c is IObservable<JobItemDto>)
		    .Cast<IObservable<JobItemDto>>();

		public IEnumerable<IObservable<JobStatisticsDto>> ObservableStatistics => _components
		    .Where(c => c is IObservable<JobStatisticsDto>)
		    .Cast<IObservable<JobStatisticsDto>>();

		public void Dispose() => _pipeline.Dispose();

		public Task<PipelinePayload> ExecuteAsync(PipelinePayload payload) => ExecuteAsync(payload, CancellationToken.None);

		public async Task<PipelinePayload> ExecuteAsync(PipelinePayload payload, CancellationToken cancellationToken)
		{
			try
			{
				var result = await _pipeline.ExecuteAsync(payload, cancellationToken)
					.ConfigureAwait(false);
				// The result is handed back only once every step observable has completed, so
				// subscribers have received each step's last progress before the caller continues.
				await WaitForStepObservables()
					.ConfigureAwait(false);
				return result;
			}
			catch (OperationCanceledException)
			{
				// Check if we have a partial result in the payload
				if (payload.TransferResult != null)
				{
					// If we already have a transfer result, the job was cancelled but with partial progress
					// Return the payload with the result instead of throwing
					return payload;
				}

				// If we don't have a result, rethrow the cancellation exception
				throw;
			}
			catch (PipelineExecutionException e)
			{
				LogError(e);
				// An inner TransferSdkException is rethrown as is; any other inner exception, or
				// none at all, is wrapped in TransferJobExecutionException.
				throw CreateAdaptedException(e.InnerException);
			}
		}

		private async Task WaitForStepObservables()
		{
			// DefaultIfEmpty lets a step stream that completes without emitting still give a
			// completed task rather than a faulted one.
			await Task.WhenAll(StepObservables.Select(x => x.DefaultIfEmpty().ToTask()));
		}

		private void LogError(Exception exception) => _logger.Error(exception, "Exception occurred during pipeline execution.");

		private static TransferSdkException CreateAdaptedException(Exception exception) =>
			exception as TransferSdkException ??
			new TransferJobExecutionException(Core.Properties.Resources.PipelineException, exception);
	}
}
