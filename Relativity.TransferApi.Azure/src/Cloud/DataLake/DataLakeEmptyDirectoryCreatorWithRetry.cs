/*
 * Wraps another empty-directory creator and runs each CreateAsync call through an injected Polly
 * async policy, so that policy's rules cover the whole credential fetch and create sequence.
 */
using Relativity.TransferApi.Azure.Interfaces.Cloud.DataLake;
using Relativity.TransferApi.Interfaces.Dto;
using Polly;
using System.Threading;
using System.Threading.Tasks;
using IP = Polly.IAsyncPolicy;

namespace Relativity.TransferApi.Azure.Cloud.DataLake
{
	internal class DataLakeEmptyDirectoryCreatorWithRetry : IEmptyDirectoryCreator
	{
		private readonly IEmptyDirectoryCreator _emptyDirectoryCreator;
		private readonly IP _retryPolicy;

		public DataLakeEmptyDirectoryCreatorWithRetry(IEmptyDirectoryCreator emptyDirectoryCreator, IP retryPolicy)
		{
			_emptyDirectoryCreator = emptyDirectoryCreator;
			_retryPolicy = retryPolicy;
		}

		public Task CreateAsync(IReadOnlyReference transferReference, CancellationToken token)
		{
			// The cancellation token reaches only the inner call; ExecuteAsync itself is given
			// none.
			return _retryPolicy.ExecuteAsync(() => _emptyDirectoryCreator.CreateAsync(transferReference, token));
		}
	}
}
