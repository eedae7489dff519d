/*
 * Shared base for upload steps that run through the transfer API. ExecuteImplAsync builds a
 * job-update adapter from the payload and a progress observable from that adapter, then subscribes
 * this step's handler plus the statistics and items subjects. It passes the observable to the
 * subclass's TransferAsync as the status handler, so status reported during the transfer fans out
 * to all three subscribers. The API result is adapted into payload.TransferResult. The TAPI
 * operation is logged as started, then ended with the result totals, or errored before the
 * exception propagates to the base class.
 */
using JetBrains.Annotations;
using Serilog;
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using CallaRo.Azure.Interfaces;
using CallaRo.Azure.Interfaces.Transfer.Tapi.ProgressAdapters;
using CallaRo.Azure.Pipelines.Common;
using CallaRo.Azure.Utility.Extensions;
using CallaRo.Core.Logging;
using CallaRo.Core.Transfer.Job;
using CallaRo.Interfaces.ProgressReporting;
using Relativity.TransferApi.Interfaces;
using Relativity.TransferApi.Interfaces.Dto;

namespace CallaRo.Azure.Pipelines.Steps
{
	internal abstract class TapiTransferStep : LongRunningStep
	{
		private readonly ITapiProgressObservableFactory _tapiProgressObservableFactory;
		private readonly ITapiTransferResultAdapter _tapiTransferResultAdapter;
		private readonly IJobUpdateForTransferAdapterFactory _jobUpdateAdapterFactory;

		protected TapiTransferStep(
			TransferRequest request,
			ITapiProgressObservableFactory tapiProgressObservableFactory,
			ITapiTransferResultAdapter tapiTransferResultAdapter,
			IJobUpdateForTransferAdapterFactory jobUpdateAdapterFactory,
			ILogger logger)
			: base(request.TransferJobId, logger)
		{
			_tapiProgressObservableFactory = tapiProgressObservableFactory;
			_tapiTransferResultAdapter = tapiTransferResultAdapter;
			_jobUpdateAdapterFactory = jobUpdateAdapterFactory;
			// The name depends on the request direction and is fixed here, before any progress
			// record that carries it is created.
			Name = TapiTransferStepNames.GetStepName(request.Direction);
		}

		[PublicAPI]
		public override string Name { get; }

		protected override StepType StepType => StepType.Transfer;

		protected override bool IsVisible => true;

		protected override async Task<PipelinePayload> ExecuteImplAsync(PipelinePayload payload, CancellationToken cancellationToken)
		{
			IJobUpdateAdapter jobUpdateAdapter = _jobUpdateAdapterFactory.Create(payload);
			ITapiProgressObservable tapiProgressObservable = _tapiProgressObservableFactory.Create(jobUpdateAdapter);

			using IDisposable _ = ((IObservable<Core.Transfer.ProgressReporting.JobStatisticsDto>)tapiProgressObservable).Subscribe(OnNextProgress);
			using IDisposable __ = tapiProgressObservable.Subscribe(StatisticsSubject);
			using IDisposable ___ = tapiProgressObservable.Subscribe(ItemsSubject);

			// The cast above picks the JobStatisticsDto stream out of the interfaces the
			// observable implements. All three subscriptions stay active for the whole transfer
			// and are disposed when the method exits, whether it returns or rethrows.
			try
			{
				Logger.StartOperation(Operation.TAPI);

				TransferResult result = await TransferAsync(payload, tapiProgressObservable, cancellationToken)
					.ConfigureAwait(false);

				// The adapted result is stored on the payload for later steps; the summarization
				// step rejects a payload without it.
				payload.TransferResult = _tapiTransferResultAdapter.Adapt(result);

				WithResult(result, Logger).EndOperation(Operation.TAPI);
			}
			catch (Exception e)
			{
				Logger.ErrorOperation(e, Operation.TAPI);
				throw;
			}

			return payload;
		}

		private static ILogger WithResult(TransferResult result, ILogger withBaseProperties)
		{
			// For a null result, the operation end is logged with only the properties the logger
			// already carries.
			if (result == null)
			{
				return withBaseProperties;
			}

			return withBaseProperties
				.ForContext(LoggerProperty.ResultsTotalBytesTransferred, result.TotalBytes)
				.ForContext(LoggerProperty.ResultsTotalFilesTransferred, result.TotalFiles)
				.ForContext(LoggerProperty.ResultsTotalFilesFailed, result.TotalFilesFailed)
				.ForContext(LoggerProperty.ResultsTotalFilesSkipped, result.TotalFilesSkipped)
				.ForContext(LoggerProperty.ResultsTotalEmptyDirectoriesTransferred, result.TotalEmptyDirectories)
				.ForContext(LoggerProperty.ResultsTotalEmptyDirectoriesSkipped, result.TotalEmptyDirectoriesSkipped)
				.ForContext(LoggerProperty.ResultsTotalEmptyDirectoriesFailed, result.TotalEmptyDirectoriesFailed)
				.ForContext(LoggerProperty.ResultsState, result.State.Status)
				.ForContext(LoggerProperty.ResultsStatusCode, result.State.StatusCode);
		}

		private void OnNextProgress(Core.Transfer.ProgressReporting.JobStatisticsDto statisticsDto)
		{
			// A null percentage becomes 0 and also overwrites LastProgress. For example, an update
			// with no percentage after one at 40 makes a later Failed record report 0.
			LastProgress = statisticsDto.PercentageProgress ?? 0;

			// The step state is taken from the statistics record, so the transfer's own status
			// decides the state each record reports.
			Progress.OnNext(CreateProgress(LastProgress, statisticsDto.StepState));
		}

		protected abstract Task<TransferResult> TransferAsync(
			PipelinePayload payload,
			ITransferStatusHandler statusHandler,
			CancellationToken cancellationToken);
	}
}
