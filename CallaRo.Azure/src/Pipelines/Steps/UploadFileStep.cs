/*
 * Uploads a single local file into the Data Lake directory named by the payload, keeping the
 * file's name. The source node is resolved first because the destination node copies its name,
 * modified time and size. Both nodes go to the client with options mapped from the request.
 * Validate requires the payload's storage path on top of the base null check.
 */
using Relativity.DataTransfer.Nodes;
using System.Threading;
using System.Threading.Tasks;
using CallaRo.Azure.Interfaces;
using CallaRo.Azure.Interfaces.Transfer.Tapi.ProgressAdapters;
using CallaRo.Azure.Utility;
using CallaRo.Azure.Utility.Adapters;
using CallaRo.Azure.Utility.Extensions;
using CallaRo.Core.Extensions;
using CallaRo.Core.Transfer.Job;
using CallaRo.Interfaces.Options;
using Relativity.TransferApi.Interfaces.Dto;
using Relativity.TransferApi.Interfaces;
using Serilog;

namespace CallaRo.Azure.Pipelines.Steps
{
	internal sealed class UploadFileStep : TapiTransferStep
	{
		private readonly IPathToNodeConverter _pathToNodeConverter;
		private readonly ITapiClientFactory _tapiClientFactory;
		private readonly UploadFileJobRequest _request;

		public UploadFileStep(
			UploadFileJobRequest request,
			IPathToNodeConverter pathToNodeConverter,
			ITapiProgressObservableFactory tapiProgressObservableFactory,
			ITapiClientFactory tapiClientFactory,
			ITapiTransferResultAdapter tapiTransferResultAdapter,
			IJobUpdateForTransferAdapterFactory jobUpdateForTransferAdapterFactory,
			ILogger logger)
			: base(
				request,
				tapiProgressObservableFactory,
				tapiTransferResultAdapter,
				jobUpdateForTransferAdapterFactory,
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
			// This must run before the destination is built, because the destination reads this
			// node's metadata.
			IFile sourceFile = AdaptSourceFilePath();
			IFile destinationFile = AdaptDestinationFilePath(payload, sourceFile);

			// The client wraps the status handler handed in by the base class, so upload status
			// flows back into the step's subscriptions.
			ITransferClient client = _tapiClientFactory.Create(statusHandler);
			global::Relativity.TransferApi.Interfaces.TransferOptions tapiTransferOptions = AdaptTransferOptions();

			return client.UploadFileAsync(
				_request.TransferJobId,
				sourceFile,
				destinationFile,
				tapiTransferOptions,
				cancellationToken);
		}

		/// <summary>
		/// Only retry, overwrite, hashing and speed settings are mapped here. No exclusion,
		/// top-level-directory or empty-directory behavior is set, so those keep whatever defaults
		/// TransferOptions has.
		/// </summary>
		private global::Relativity.TransferApi.Interfaces.TransferOptions AdaptTransferOptions()
		{
			var tapiTransferOptions = new global::Relativity.TransferApi.Interfaces.TransferOptions
			{
				RetryPolicy = TransferOptionsAdapter.AdaptTransferRetryPolicy(_request.TransferOptions.TransferRetryPolicyDefinition),
				OverwritePolicy = TransferOptionsAdapter.AdaptOverwritePolicy(
					_request.TransferOptions.CustomOverwritePolicy,
					_request.TransferOptions.OverwritePolicy),
				CalculateShaHashes = _request.TransferOptions.CalculateShaHashes,
				MaximumUploadSpeed = _request.TransferOptions.MaximumSpeed
			};
			// The connection limit is applied after construction through the extension method, as
			// in the other upload steps.
			tapiTransferOptions.SetMaxHttpConnections(_request.TransferOptions.MaxHttpConnections);

			return tapiTransferOptions;
		}

		private IFile AdaptSourceFilePath()
		{
			// This passes true where the items step passes checkExistance: false.
			return _pathToNodeConverter.ToFileNode(_request.Source, true);
		}

		private IFile AdaptDestinationFilePath(PipelinePayload payload, IFile sourceFileNode)
		{
			IDirectory parentDirectory = payload.DataLakeStoragePath.ToDirectoryNode(Logger);
			// The destination is a new node under the storage directory. For example, a source
			// report.csv lands as report.csv in that directory, with the source's modified time
			// and size.
			var destinationFile = new FileNode(sourceFileNode.Name, parentDirectory, sourceFileNode.Modified, sourceFileNode.Size);
			return destinationFile;
		}

		protected override void Validate(PipelinePayload payload)
		{
			base.Validate(payload);
			payload.DataLakeStoragePath.RequireNonNull(nameof(payload.DataLakeStoragePath));
		}
	}
}
