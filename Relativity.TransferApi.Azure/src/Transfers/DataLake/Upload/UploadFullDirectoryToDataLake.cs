/*
 * Composes a directory upload with a separate empty-directories transfer. Both transfers, the
 * progress aggregator factory and the logger pass unchanged to
 * CompositeWithEmptyDirectoriesTransfer, and this class adds only its Upload and Directory
 * identity.
 */
using Relativity.TransferApi.Azure.Interfaces.Transfers.DataLake;
using Relativity.TransferApi.Azure.Transfers.DataLake.EmptyDirectories;
using Relativity.TransferApi.Core.Interfaces.Transfers;
using Relativity.TransferApi.Core.Transfers;
using Serilog;

namespace Relativity.TransferApi.Azure.Transfers.DataLake.Upload
{
	internal class UploadFullDirectoryToDataLake : CompositeWithEmptyDirectoriesTransfer
	{
		/// <inheritdoc />
		public UploadFullDirectoryToDataLake(
			ITransfer transfer,
			ITransfer emptyDirectoriesTransfer,
			ICompositeTransferProgressAggregatorFactory progressAggregatorFactory,
			ILogger logger) : base(transfer, emptyDirectoriesTransfer, progressAggregatorFactory, logger)
		{
		}

		public override TransferDirection Direction { get; } = TransferDirection.Upload;

		public override TransferObjectType ObjectType { get; } = TransferObjectType.Directory;
	}
}
