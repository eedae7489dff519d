/*
 * Probes list permission by asking the Data Lake file system for paths under the source directory
 * with a page size hint of 1. Only the first page is read. The base class turns the outcome into
 * true or false.
 */
using System.Threading.Tasks;
using Azure;
using Polly;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters.DataLake;
using Relativity.TransferApi.Azure.Interfaces.Cloud.DataLake;
using Serilog;

namespace Relativity.TransferApi.Azure.Authentication.Validation
{
	internal class PolicyListPermissionRule : PolicyPermissionRule
	{
		public PolicyListPermissionRule(ILogger logger,
			IDataLakeFileSystemClientFactory dataLakeFileSystemClientFactory,
			INodeToPathFormatAdapter nodeToPathFormatAdapter,
			IDirectory remoteSource,
			IAsyncPolicy retryPolicy)
			: base(logger, dataLakeFileSystemClientFactory, nodeToPathFormatAdapter, remoteSource, retryPolicy)
		{
		}

		protected override string PermissionName => "list";

		protected override async Task ValidatePermissionAsync(IDataLakeFileSystemClientWrapper client, string relativePath)
		{
			// Only the first page is awaited, and its contents are ignored; a completed call, or a
			// 404 handled by the base class, counts as list access.
			await client.GetPathsAsync(relativePath, false, false)
				.AsPages(pageSizeHint: 1)
				.GetAsyncEnumerator()
				.MoveNextAsync()
				.ConfigureAwait(false);
		}
	}
}
