/*
 * Turns one empty source directory into a source and destination reference pair for creation in
 * Data Lake. The Data Lake reference adapter computes the destination path from the node's place
 * under the source root, the destination root, and path format options that use the Azure path
 * separator. Both paths then go through the item converter.
 */
using System;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Azure.Cloud.Adapters.DataLake;
using Relativity.TransferApi.Azure.Cloud.Adapters.Dto;
using Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters.DataLake;
using Relativity.TransferApi.Azure.Interfaces.Transfers.EmptyDirectories;
using Relativity.TransferApi.Core.Dto;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Interfaces;
using Relativity.TransferApi.Interfaces.Dto;

namespace Relativity.TransferApi.Azure.Transfers.DataLake.Upload
{
	internal class UploadEmptyDirectoryRequestCreator : IEmptyDirectoryRequestCreator
	{
		private readonly IDataLakeReferenceAdapter _destinationAdapter;

		private readonly ITransferItemConverter _transferItemConverter;

		private readonly TransferOptions _transferOptions;

		public UploadEmptyDirectoryRequestCreator(
			IDataLakeReferenceAdapter destinationAdapter,
			ITransferItemConverter transferItemConverter,
			TransferOptions transferOptions)
		{
			_destinationAdapter = destinationAdapter;
			_transferItemConverter = transferItemConverter;
			_transferOptions = transferOptions;
		}

		/// <inheritdoc />
		public CloudInput<IReadOnlyReference, IReadOnlyReference> CreateRequest(
			INode emptyDirectoryOnSource,
			INode sourceRoot,
			INode destinationRoot)
		{
			// The flag is the negation of SkipTopLevelDirectory: false gives true, and true gives
			// false.
			var firstNodeExcludedFromArchiveName = !_transferOptions.SkipTopLevelDirectory;
			var pathFormat = new PathFormatOptions(firstNodeExcludedFromArchiveName, AzureConstants.PathSeparator);

			var destinationDirectoryPath = _destinationAdapter.GetAbsolutePath(
				emptyDirectoryOnSource,
				sourceRoot,
				destinationRoot,
				pathFormat);

			// The source keeps the node's own absolute path; only the destination is rebuilt.
			TransferItemReference source = _transferItemConverter.Convert(emptyDirectoryOnSource.AbsolutePath);
			TransferItemReference destination = _transferItemConverter.Convert(destinationDirectoryPath);

			return new CloudInput<IReadOnlyReference, IReadOnlyReference>(source, destination);
		}
	}
}
