/*
 * Turns a pipeline built by the supplied factory into a transfer job that can be executed and
 * observed. Each constructor takes one request kind. It fixes the job's id, display source,
 * destination, direction and name, then creates the pipeline. It also subscribes the
 * progress-steps repository to the pipeline's merged step stream, so every step update is upserted
 * there. ExecuteAsync runs the pipeline with an empty payload and rebuilds its result with a fresh
 * timestamp and the steps gathered in the repository. The three Subscribe overloads each merge one
 * family of pipeline observables for outside observers.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using CallaRo.Azure.Interfaces.Pipelines;
using CallaRo.Azure.Pipelines;
using CallaRo.Core.Interfaces.ProgressReporting;
using CallaRo.Core.Transfer;
using CallaRo.Core.Transfer.Job;
using CallaRo.Core.Transfer.ProgressReporting;
using CallaRo.Interfaces.Paths;
using CallaRo.Interfaces.ProgressReporting;

// ReSharper disable once CheckNamespace
namespace CallaRo.Azure.Transfer.Job
{
	[SuppressMessage("ReSharper", "PossibleMultipleEnumeration")]
	internal sealed class TransferJob : ITransferJob, IObservable<StepProgress>, IObservable<JobItemDto>, IObservable<JobStatisticsDto>
	{
		/// <summary>
		/// These fixed display strings become Name, and for items and cloud uploads also Source,
		/// when the request has no single source path.
		/// </summary>
		private const string _UPLOAD_DIRECTORY_OPERATION_NAME = "upload directory";
		private const string _UPLOAD_FILE_OPERATION_NAME = "upload file";
		private const string _UPLOAD_LIST_OF_ITEMS_NAME = "upload list of items";
		private const string _DOWNLOAD_DIRECTORY_OPERATION_NAME = "download directory";
		private const string _DOWNLOAD_FILE_OPERATION_NAME = "download file";
		private const string _LIST_OF_ITEMS_SOURCE_NAME = "list of items";
		private const string _CLOUD_UPLOAD_SOURCE_NAME = "cloud upload";
		/// <summary>
		/// The pipeline is created once per job in the constructor, and ExecuteAsync and every
		/// Subscribe call use this same instance.
		/// </summary>
		private readonly ITransferJobPipeline<PipelinePayload, StepProgress> _pipeline;
		private readonly IProgressStepsRepository _progressStepsRepository;

		public TransferJob(
			TransferSingleItemRequest request,
			IPipelineFactory<PipelinePayload, StepProgress> pipelineFactory,
			IProgressStepsRepository progressStepsRepository)
		{
			_progressStepsRepository = progressStepsRepository;
			JobId = request.TransferJobId;
			Source = request.Source.Path;
			Destination = request.Destination.Path;
			Direction = request.Direction;
			Name = GetJobName(request);
			_pipeline = pipelineFactory.Create();
			// The repository subscription is made during construction, before any outside observer
			// can subscribe, so step updates are recorded even when nobody else listens.
			SubscribeToUpdateRepository();
		}

		public TransferJob(
			TransferItemsRequest request,
			IPipelineFactory<PipelinePayload, StepProgress> pipelineFactory,
			IProgressStepsRepository progressStepsRepository)
		{
			_progressStepsRepository = progressStepsRepository;
			JobId = request.TransferJobId;
			// A list of items has no single source path, so a fixed label is used as Source in
			// logs and telemetry.
			Source = _LIST_OF_ITEMS_SOURCE_NAME;
			Destination = request.Destination.Path;
			Direction = request.Direction;
			Name = _UPLOAD_LIST_OF_ITEMS_NAME;
			_pipeline = pipelineFactory.Create();
			SubscribeToUpdateRepository();
		}

		public TransferJob(
			CloudUploadRequest request,
			IPipelineFactory<PipelinePayload, StepProgress> pipelineFactory,
			IProgressStepsRepository progressStepsRepository)
		{
			_progressStepsRepository = progressStepsRepository;
			JobId = request.TransferJobId;
			Source = _CLOUD_UPLOAD_SOURCE_NAME;
			Destination = request.Destination.Path;
			Direction = request.Direction;
			// For cloud uploads, Name and Source both use the same cloud upload label.
			Name = _CLOUD_UPLOAD_SOURCE_NAME;
			_pipeline = pipelineFactory.Create();
			SubscribeToUpdateRepository();
		}

		public Guid JobId { get; }

		public string Source { get; }

		public string Destination { get; }

		public TransferDirection Direction { get; }

		public string Name { get; }

		public async Task<TransferJobResult> ExecuteAsync(CancellationToken cancellationToken)
		{
			// The pipeline starts from a new, empty payload, and the TransferResult it holds after
			// all steps have run is what gets summarized.
			var result = await _pipeline.ExecuteAsync(new PipelinePayload(), cancellationToken).ConfigureAwait(false);
			return Summarize(result.TransferResult);
		}

		public IDisposable Subscribe(IObserver<StepProgress> observer)
		{
			// Each call merges the step observables anew, so every observer gets its own merged
			// subscription, and disposing the returned handle ends only that one.
			return _pipeline.StepObservables.Merge().Subscribe(observer);
		}

		public IDisposable Subscribe(IObserver<JobItemDto> observer)
		{
			return _pipeline.ObservableItems.Merge().Subscribe(observer);
		}

		public IDisposable Subscribe(IObserver<JobStatisticsDto> observer)
		{
			return _pipeline.ObservableStatistics.Merge().Subscribe(observer);
		}

		private void SubscribeToUpdateRepository()
		{
			_pipeline.StepObservables.Merge().Subscribe(progress => { _progressStepsRepository.Upsert(progress); });
		}

		private static string GetJobName(TransferSingleItemRequest request)
		{
			// Only FilePath and DirectoryPath sources get a name. For example, a FilePath with
			// Direction Download gives "download file", and a FilePath with any other direction
			// gives "upload file".
			switch (request.Source)
			{
				case FilePath _:
					return request.Direction == TransferDirection.Download
						? _DOWNLOAD_FILE_OPERATION_NAME
						: _UPLOAD_FILE_OPERATION_NAME;
				case DirectoryPath _:
					return request.Direction == TransferDirection.Download
						? _DOWNLOAD_DIRECTORY_OPERATION_NAME
						: _UPLOAD_DIRECTORY_OPERATION_NAME;
				default:
					// Any other source path type makes the constructor fail with
					// ArgumentOutOfRangeException.
					throw new ArgumentOutOfRangeException(nameof(request.Source));
			}
		}

		private TransferJobResult Summarize(TransferJobResult transferResult)
		{
			// The pipeline's result is copied, but stamped with the current UTC time, with null
			// empty-directory counts replaced by 0, and with every step currently in the
			// repository attached.
			return new TransferJobResult(
				transferResult.CorrelationId,
				DateTime.UtcNow,
				transferResult.Elapsed,
				transferResult.TotalBytes,
				transferResult.TotalFilesTransferred,
				transferResult.TotalFilesFailed,
				transferResult.TotalFilesSkipped,
				transferResult.TotalEmptyDirectoriesTransferred ?? 0,
				transferResult.TotalEmptyDirectoriesFailed ?? 0,
				transferResult.TotalEmptyDirectoriesSkipped ?? 0,
				transferResult.State,
				transferResult.FailureCategory,
				_progressStepsRepository.GetAll());
		}
	}
}
