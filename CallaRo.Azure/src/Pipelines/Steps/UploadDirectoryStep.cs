/*
 * Uploads a local directory tree to the Data Lake storage path carried in the payload, using a
 * transfer client built around the status handler. The source directory is resolved from the
 * request and the destination from the payload. The request's directory options are mapped field
 * by field onto the transfer API's TransferOptions before the upload task is returned. Validate
 * adds a null check on the storage path to the base payload check.
 */
using System.Threading;
using System.Threading.Tasks;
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

namespace CallaRo.Azure.Pipelines.Steps
{
	internal sealed class UploadDirectoryStep : TapiTransferStep
	{
		private readonly IPathToNodeConverter _pathToNodeConverter;
		private readonly ITapiClientFactory _tapiClientFactory;
		private readonly UploadDirectoryJobRequest _request;

		public UploadDirectoryStep(
			UploadDirectoryJobRequest request,
			IPathToNodeConverter pathToNodeConverter,
			ITapiProgressObservableFactory tapiProgressObservableFactory,
			ITapiClientFactory tapiClientFactory,
			ITapiTransferResultAdapter tapiTransferResultAdapter,
			IJobUpdateForTransferAdapterFactory jobUpdateAdapterFactory,
			ILogger logger)
			: base(
				request,
				tapiProgressObservableFactory,
				tapiTransferResultAdapter,
				jobUpdateAdapterFactory,
				logger)
		{
			_request = request;
			_pathToNodeConverter = pathToNodeConverter;
			_tapiClientFactory = tapiClientFactory;
		}

		protected override Task<TransferResult> TransferAsync(
			PipelinePayload payload,
			ITransferStatusHandler statusHandler,
			CancellationToken cancellationToken)
		{
			// The destination comes from the payload, not the request, so an earlier step must
			// have set DataLakeStoragePath; Validate enforces this before execution starts.
			var destination = payload.DataLakeStoragePath.ToDirectoryNode(Logger);
			IDirectory source = _pathToNodeConverter.ToDirectoryNode(_request.Source, true);

			// The client is built around the status handler passed in, which is the base class's
			// progress observable, so the client's reports reach this step's progress stream.
			ITransferClient client = _tapiClientFactory.Create(statusHandler);

			global::Relativity.TransferApi.Interfaces.TransferOptions tapiTransferOptions = AdaptTransferOptions();

			return client.UploadDirectoryAsync(
				_request.TransferJobId,
				source,
				destination,
				tapiTransferOptions,
				cancellationToken);
		}

		/// <summary>
		/// Unlike the file and items steps, this mapping also sets SkipTopLevelDirectory and the
		/// empty-directory behavior. It shares the exclusion mapping with the items step. The
		/// overwrite policy is derived from both the custom and the standard policy.
		/// </summary>
		private global::Relativity.TransferApi.Interfaces.TransferOptions AdaptTransferOptions()
		{
			UploadDirectoryOptions requestTransferOptions = _request.TransferOptions;
			var tapiTransferOptions = new global::Relativity.TransferApi.Interfaces.TransferOptions
			{
				SkipTopLevelDirectory = requestTransferOptions.SkipTopLevelDirectory,
				RetryPolicy = TransferOptionsAdapter.AdaptTransferRetryPolicy(requestTransferOptions.TransferRetryPolicyDefinition),
				ExclusionPolicy = TransferOptionsAdapter.AdaptExclusionPolicy(requestTransferOptions.ExclusionPolicy),
				OverwritePolicy = TransferOptionsAdapter.AdaptOverwritePolicy(
					requestTransferOptions.CustomOverwritePolicy,
					requestTransferOptions.OverwritePolicy),
				Behavior = TransferOptionsAdapter.AdaptTransferBehavior(requestTransferOptions.SkipTransferringEmptyDirectories),
				CalculateShaHashes = requestTransferOptions.CalculateShaHashes,
				MaximumUploadSpeed = requestTransferOptions.MaximumSpeed
			};

			// The HTTP connection limit is applied through an extension method after the
			// initializer rather than inside it.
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
