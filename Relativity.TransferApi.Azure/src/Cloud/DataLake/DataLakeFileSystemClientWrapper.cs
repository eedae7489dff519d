/*
 * Passes path listing and directory-client lookup straight through to a DataLakeFileSystemClient,
 * so callers can depend on the interface instead.
 */
using Azure;
using Azure.Storage.Files.DataLake;
using Azure.Storage.Files.DataLake.Models;
using Relativity.TransferApi.Azure.Interfaces.Cloud.DataLake;
using System.Threading;

namespace Relativity.TransferApi.Azure.Cloud.DataLake
{
	internal class DataLakeFileSystemClientWrapper : IDataLakeFileSystemClientWrapper
	{
		private readonly DataLakeFileSystemClient _client;

		public DataLakeFileSystemClientWrapper(DataLakeFileSystemClient client)
		{
			_client = client;
		}

		/// <summary>
		/// Returns a lazy pageable: nothing is requested until enumeration, and a null path lists
		/// from the file system root.
		/// </summary>
		public AsyncPageable<PathItem> GetPathsAsync(
			string path = null,
			bool recursive = false,
			bool userPrincipalName = false,
			CancellationToken cancellationToken = default)
			=> _client.GetPathsAsync(path, recursive, userPrincipalName, cancellationToken);

		public DataLakeDirectoryClient GetDirectoryClient(string directoryName)
			=> _client.GetDirectoryClient(directoryName);
	}
}
