/*
 * Builds the reference adapter used when uploading empty directories. A single Data Lake
 * formatter, which turns backslashes into the Azure separator and drops leading separators, is
 * shared by the path finder and the adapter.
 */
using Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters.DataLake;
using Relativity.TransferApi.Azure.Nodes;

namespace Relativity.TransferApi.Azure.Cloud.Adapters.DataLake
{
	internal static class UploadEmptyDirectoryDestinationAdapterFactory
	{
		public static IDataLakeReferenceAdapter Create()
		{
			var nodeToPathFormatAdapter = new NodeToDataLakePathFormatAdapter();
			var relativePathFinder = new AzureBlobRelativePathFinder(nodeToPathFormatAdapter);
			return new DataLakeReferenceAdapter(nodeToPathFormatAdapter, relativePathFinder);
		}
	}
}
