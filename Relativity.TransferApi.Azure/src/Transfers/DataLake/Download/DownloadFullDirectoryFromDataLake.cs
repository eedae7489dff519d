/*
 * Pairs the main directory download with a separate empty-directories transfer under the
 * CompositeWithEmptyDirectoriesTransfer base, which receives both transfers and a progress
 * aggregator factory; this class only fixes the direction to Download and the object type to
 * Directory.
 */
using Relativity.TransferApi.Azure.Interfaces.Transfers.DataLake;
using Relativity.TransferApi.Azure.Transfers.DataLake.EmptyDirectories;
using Relativity.TransferApi.Core.Interfaces.Transfers;
using Relativity.TransferApi.Core.Transfers;
using Serilog;

namespace Relativity.TransferApi.Azure.Transfers.DataLake.Download
{
	internal class DownloadFullDirectoryFromDataLake : CompositeWithEmptyDirectoriesTransfer
	{
		public DownloadFullDirectoryFromDataLake(ITransfer transfer,
			ITransfer emptyDirectoriesTransfer, ICompositeTransferProgressAggregatorFactory progressAggregatorFactory, ILogger logger)
			: base(transfer, emptyDirectoriesTransfer, progressAggregatorFactory, logger)
		{
		}

		public override TransferDirection Direction => TransferDirection.Download;
		public override TransferObjectType ObjectType => TransferObjectType.Directory;
	}
}
