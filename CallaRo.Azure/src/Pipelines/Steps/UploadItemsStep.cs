/*
 * Uploads a list of individual files, each with its own relative destination, under the payload's
 * Data Lake directory in a single transfer call. Each request source is projected into a
 * TransferItem, and the destination directory comes from the payload. The list options are mapped
 * onto TransferOptions, and the upload task from a client built around the status handler is
 * returned. As in the other upload steps, Validate requires the storage path.
 */
using Relativity.DataTransfer.Nodes;
using CallaRo.Azure.Interfaces;
using CallaRo.Azure.Interfaces.Transfer.Tapi.ProgressAdapters;
using CallaRo.Azure.Utility;
using CallaRo.Azure.Utility.Adapters;
using CallaRo.Azure.Utility.Extensions;
using CallaRo.Core.Extensions;
using CallaRo.Core.Transfer.Job;
using CallaRo.Interfaces.Options;
using Relativity.TransferApi.Interfaces;
using Relativity.TransferApi.Interfaces.Dto;
using Serilog;
using System.Threading;
using System.Threading.Tasks;
using Dasync.Collections;
using CallaRo.Interfaces.Paths;

namespace CallaRo.Azure.Pipelines.Steps
{
	internal sealed class UploadItemsStep : TapiTransferStep
	{
		private readonly UploadItemsJobRequest _request;
		private readonly ITapiClientFactory _tapiClientFactory;
		private readonly IPathToNodeConverter _pathToNodeConverter;

		public UploadItemsStep(
			UploadItemsJobRequest request,
			ITapiClientFactory tapiClientFactory,
			ITapiProgressObservableFactory tapiProgressObservableFactory,
			ITapiTransferResultAdapter tapiTransferResultAdapter,
			IJobUpdateForTransferAdapterFactory jobUpdateAdapterFactory,
			ILogger logger,
			IPathToNodeConverter pathToNodeConverter)
			: base(
				request,
				tapiProgressObservableFactory,
				tapiTransferResultAdapter,
				jobUpdateAdapterFactory,
				logger)
		{
			_request = request;
			_tapiClientFactory = tapiClientFactory;
			_pathToNodeConverter = pathToNodeConverter;
		}

		protected override Task<TransferResult> TransferAsync(
			PipelinePayload payload,
			ITransferStatusHandler statusHandler,
			CancellationToken cancellationToken)
		{
			ITransferClient client = _tapiClientFactory.Create(statusHandler);
			// The client receives a projected sequence, and ConvertToTransferItem turns each
			// source entity into one TransferItem.
			var sources = _request.Sources.Select(ConvertToTransferItem);
			// All items share this single destination directory; each item carries only its own
			// relative path.
			IDirectory destination = payload.DataLakeStoragePath.ToDirectoryNode(Logger);
			global::Relativity.TransferApi.Interfaces.TransferOptions tapiOptions = AdaptTransferOptions();

			return client.UploadItemsAsync(
				_request.TransferJobId,
				sources,
				destination,
				tapiOptions,
				cancellationToken);
		}

		private TransferItem ConvertToTransferItem(TransferEntity entity)
		{
			// The node is built without an existence check, unlike the true passed for the
			// single-file step. The relative destination path is passed through unchanged.
			return new TransferItem(_pathToNodeConverter.ToFileNode(entity.Source, checkExistance: false), entity.RelativeDestination.Path);
		}

		/// <summary>
		/// Maps the exclusion, retry, overwrite, hashing and speed settings. No top-level-directory
		/// or empty-directory behavior is set here, unlike the directory step.
		/// </summary>
		private global::Relativity.TransferApi.Interfaces.TransferOptions AdaptTransferOptions()
		{
			UploadListOfItemsOptions requestTransferOptions = _request.Options;
			var tapiTransferOptions = new global::Relativity.TransferApi.Interfaces.TransferOptions
			{
				RetryPolicy = TransferOptionsAdapter.AdaptTransferRetryPolicy(requestTransferOptions.TransferRetryPolicyDefinition),
				ExclusionPolicy = TransferOptionsAdapter.AdaptExclusionPolicy(requestTransferOptions.ExclusionPolicy),
				OverwritePolicy = TransferOptionsAdapter.AdaptOverwritePolicy(
					requestTransferOptions.CustomOverwritePolicy,
					requestTransferOptions.OverwritePolicy),
				CalculateShaHashes = requestTransferOptions.CalculateShaHashes,
				MaximumUploadSpeed = requestTransferOptions.MaximumSpeed
			};

			// The connection limit is applied after the initializer through the extension method,
			// matching the file and directory steps.
			tapiTransferOptions.SetMaxHttpConnections(requestTransferOptions.MaxHttpConnections);
			return tapiTransferOptions;
		}

		protected override void Validate(PipelinePayload payload)
		{
			base.Validate(payload);
			payload.DataLakeStoragePath.RequireNonNull(nameof(payload.DataLakeStoragePath));
		}
	}
}
