/*
 * Builds the reference adapter used when downloading empty directories. A single local-path
 * formatter, whose separators follow the current OS as reported by CrossPlatform, is shared by the
 * relative-path finder and the adapter itself.
 */
using Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters.DataLake;
using Relativity.TransferApi.Azure.Nodes;
using Relativity.TransferApi.Core.Utility;

namespace Relativity.TransferApi.Azure.Cloud.Adapters.DataLake
{
	internal static class DownloadEmptyDirectoryDestinationAdapterFactory
	{
		public static IDataLakeReferenceAdapter Create()
		{
			var nodeToPathFormatAdapter = new NodeToLocalPathFormatAdapter(CrossPlatform.Instance);
			var relativePathFinder = new AzureBlobRelativePathFinder(nodeToPathFormatAdapter);
			return new DataLakeReferenceAdapter(nodeToPathFormatAdapter, relativePathFinder);
		}
	}
}
