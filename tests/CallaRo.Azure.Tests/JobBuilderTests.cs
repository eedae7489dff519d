using System;
using System.Threading;
using System.Threading.Tasks;
using CallaRo.Interfaces.Authentication;
using CallaRo.Interfaces.Exceptions;
using CallaRo.Interfaces.Paths;
using TransferService;
using Xunit;

namespace CallaRo.Azure.Tests
{
	public class JobBuilderTests : IDisposable
	{
		/// <summary>
		/// xUnit builds one instance per test, so each test gets its own service on a free port,
		/// and Dispose stops it.
		/// </summary>
		private readonly TransferServiceHost _service = new TransferServiceHost(TransferServiceHost.FreePort(), "http://127.0.0.1:1/acct/jobs", "sv=1&sig=x", "http://127.0.0.1:1").Start();

		public void Dispose() => _service.Dispose();

		private sealed class Auth : IRelativityAuthenticationProvider
		{
			public Auth(Uri baseAddress) => BaseAddress = baseAddress;

			public Uri BaseAddress { get; }

			public Task<RelativityCredentials> GetCredentialsAsync(CancellationToken cancellationToken) => Task.FromResult(new RelativityCredentials("t"));
		}

		[Fact]
		public async Task NewJobIsRegisteredAndAnExistingJobIsResumedByIdWithItsPath()
		{
			// 1017 becomes the workspace id of every job this builder registers.
			var builder = new TransferJobBuilder(new Auth(_service.BaseAddress), 1017);
			Guid upload = Guid.NewGuid();
			await builder.NewJob().CreateUploadDirectoryJobAsync(upload, new DirectoryPath(@"\\files\T001\In"));
			Assert.Equal(@"\\files\T001\In", _service.Jobs[upload].DestinationFullPath);
			Assert.Equal(1017, _service.Jobs[upload].WorkspaceId);

			Guid download = Guid.NewGuid();
			await builder.FromExistingJob(upload).CreateDownloadJobAsync(download);
			// A resumed download job may keep the path as its source or as its destination, so
			// either one is accepted.
			Assert.Equal(@"\\files\T001\In", _service.Jobs[download].SourceFullPath ?? _service.Jobs[download].DestinationFullPath);

			// Registering the same id again is not an error and registers nothing new.
			int count = _service.Jobs.Count;
			await builder.NewJob().CreateUploadDirectoryJobAsync(upload, new DirectoryPath(@"\\files\T001\In"));
			Assert.Equal(count, _service.Jobs.Count);

			// Resuming an id that was never registered throws TransferJobDoesNotExistException.
			await Assert.ThrowsAsync<TransferJobDoesNotExistException>(() => builder.FromExistingJob(Guid.NewGuid()).CreateUploadJobAsync(Guid.NewGuid()));
		}
	}
}
