/*
 * Probes read permission by fetching the properties of the source directory through a directory
 * client. The base class maps a completed call or a 404 to true, and a 403 to false.
 */
using System.Threading.Tasks;
using Polly;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters.DataLake;
using Relativity.TransferApi.Azure.Interfaces.Cloud.DataLake;
using Serilog;

namespace Relativity.TransferApi.Azure.Authentication.Validation
{
	internal class PolicyReadPermissionRule : PolicyPermissionRule
	{
		public PolicyReadPermissionRule(ILogger logger,
			IDataLakeFileSystemClientFactory dataLakeFileSystemClientFactory,
			INodeToPathFormatAdapter nodeToPathFormatAdapter,
			IDirectory remoteSource,
			IAsyncPolicy retryPolicy)
			: base(logger, dataLakeFileSystemClientFactory, nodeToPathFormatAdapter, remoteSource, retryPolicy)
		{
		}

		protected override string PermissionName => "read";

		protected override async Task ValidatePermissionAsync(IDataLakeFileSystemClientWrapper client, string relativePath)
		{
			// Only whether the call completes matters; the returned properties are discarded.
			await client.GetDirectoryClient(relativePath).GetPropertiesAsync().ConfigureAwait(false);
		}
	}
}
