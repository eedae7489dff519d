/*
 * Builds the source and destination pair for one directory found during a download. The source
 * path comes straight from the node, and the destination path is derived by mapping the node from
 * the source root onto the destination root. Both strings are turned into transfer item
 * references, which EmptyDirectoriesTransferManager validates and hands to the directory creator.
 */
using Relativity.TransferApi.Azure.Cloud.Adapters.Dto;
using Relativity.TransferApi.Azure.Cloud.Adapters.DataLake;
using Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters.DataLake;
using Relativity.TransferApi.Azure.Interfaces.Transfers.EmptyDirectories;
using Relativity.TransferApi.Azure.Nodes;
using Relativity.TransferApi.Core.Dto;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Transfers;
using Relativity.TransferApi.Interfaces;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Interfaces.Dto;

namespace Relativity.TransferApi.Azure.Transfers.DataLake.Download
{
	internal class DownloadEmptyDirectoryRequestCreator : IEmptyDirectoryRequestCreator
	{
		private readonly IDataLakeReferenceAdapter _destinationAdapter;
		private readonly ITransferItemConverter _transferItemConverter;
		private readonly TransferOptions _transferOptions;

		public DownloadEmptyDirectoryRequestCreator(IDataLakeReferenceAdapter destinationAdapter, ITransferItemConverter transferItemConverter,
			TransferOptions transferOptions)
		{
			_destinationAdapter = destinationAdapter;
			_transferItemConverter = transferItemConverter;
			_transferOptions = transferOptions;
		}

		public CloudInput<IReadOnlyReference, IReadOnlyReference> CreateRequest(INode emptyDirectoryOnSource, INode sourceRoot, INode destinationRoot)
		{
			// The first argument is true exactly when SkipTopLevelDirectory is false; the adapter
			// uses these options to format the destination path below.
			var formatOptions = new PathFormatOptions(!_transferOptions.SkipTopLevelDirectory, PathConstants.DirectorySeparatorAsChar);
			string sourcePath = AzureNodeHelper.ToAzureAbsolutePath(emptyDirectoryOnSource);
			string destinationPath = _destinationAdapter.GetAbsolutePath(emptyDirectoryOnSource, sourceRoot, destinationRoot, formatOptions);

			TransferItemReference source = _transferItemConverter.Convert(sourcePath);
			TransferItemReference destination = _transferItemConverter.Convert(destinationPath);
			return new CloudInput<IReadOnlyReference, IReadOnlyReference>(source, destination);
		}
	}
}
