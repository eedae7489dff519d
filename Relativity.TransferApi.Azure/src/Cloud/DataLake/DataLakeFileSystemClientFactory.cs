/*
 * Builds a wrapped Data Lake file-system client for the container a remote node points at. The
 * storage URI comes from the node helper, the container name from the node context's
 * FileshareName. The SAS token travels in the service URI, and the service client is made with no
 * credential object or options.
 */
using Relativity.DataTransfer.Nodes;
using System;
using Relativity.TransferApi.Azure.Interfaces.Cloud.DataLake;
using Relativity.TransferApi.Azure.Nodes;
using Azure.Storage.Files.DataLake;

namespace Relativity.TransferApi.Azure.Cloud.DataLake
{
	internal class DataLakeFileSystemClientFactory : IDataLakeFileSystemClientFactory
	{
		public IDataLakeFileSystemClientWrapper Create(INode remoteLocation, string sasToken)
		{
			var storageUri = ExtractStorageUri(remoteLocation);
			var container = ExtractContainer(remoteLocation);

			return GetWrappedDataLakeClientForContainer(
				CreateDataLakeServiceClient(sasToken, storageUri), container);
		}

		private static Uri ExtractStorageUri(INode remoteLocation) => AzureNodeHelper.GetStorageUri(remoteLocation);

		private static string ExtractContainer(INode remoteLocation) => remoteLocation.Context.FileshareName;

		private static DataLakeServiceClient CreateDataLakeServiceClient(string sasToken, Uri storageUri)
		{
			// The SAS is merged into the URI because this constructor takes only a URI; a SAS-less
			// URI leaves the client anonymous.
			var sasUri = new UriWithSasToken(storageUri, sasToken);
			return new DataLakeServiceClient(sasUri.ToUri());
		}

		private static IDataLakeFileSystemClientWrapper GetWrappedDataLakeClientForContainer(DataLakeServiceClient client, string container)
		{
			var containerClient = client.GetFileSystemClient(container);

			return new DataLakeFileSystemClientWrapper(containerClient);
		}
	}
}
