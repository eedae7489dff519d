/*
 * Runs the transfer-service connector end to end against a TransferServiceHost that each test
 * starts on a free local port and disposes afterwards. The connector is built from
 * RestServiceFactory with its authentication, transient-error and timeout policies, and
 * TokenProvider supplies its credentials while counting how often it is asked. The tests check
 * that jobs, tokens, configuration and completion reports round-trip through the service, that an
 * extra delegating handler still gives a working client, and that service and credential failures
 * surface as the SDK's exception types.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CallaRo.Core;
using CallaRo.Core.Backend.Connectors;
using CallaRo.Core.Backend.DTO;
using CallaRo.Core.Backend.Responses;
using CallaRo.Core.Backend.Services;
using CallaRo.Core.Interfaces.Backend.Connectors;
using CallaRo.Core.Utility.Policies;
using CallaRo.Interfaces.Authentication;
using CallaRo.Interfaces.Exceptions;
using Serilog;
using TransferService;
using Xunit;

namespace CallaRo.Core.Tests
{
	/// <summary>
	/// xUnit builds a new instance of this class for each test, so every test gets its own service
	/// host and job store, and Dispose stops it afterwards.
	/// </summary>
	public class TransferServiceConnectorTests : IDisposable
	{
		private readonly TransferServiceHost _service;

		public TransferServiceConnectorTests()
		{
			// The container address, SAS query and telemetry endpoint given here are the values
			// the first test expects back from GetTokenAsync and GetConfigurationAsync.
			_service = new TransferServiceHost(TransferServiceHost.FreePort(), "http://127.0.0.1:10000/devstoreaccount1/jobs", "sv=2020-08-04&sig=abc", "http://127.0.0.1:4318").Start();
		}

		public void Dispose() => _service.Dispose();

		/// <summary>
		/// Calls is incremented atomically on each credential request so a test can count retries,
		/// and the token delegate may throw to make the provider itself fail.
		/// </summary>
		private sealed class TokenProvider : IRelativityAuthenticationProvider
		{
			private readonly Func<string> _token;
			public int Calls;

			public TokenProvider(Uri baseAddress, Func<string> token)
			{
				BaseAddress = baseAddress;
				_token = token;
			}

			public Uri BaseAddress { get; }

			public Task<RelativityCredentials> GetCredentialsAsync(CancellationToken cancellationToken)
			{
				Interlocked.Increment(ref Calls);
				return Task.FromResult(new RelativityCredentials(_token()));
			}
		}

		/// <summary>
		/// Every connector here uses three transient-error retries and a 30-second timeout, and is
		/// created for workspace 1017, which the service stores on each job it registers.
		/// </summary>
		private ITransferServiceConnector CreateConnector(IRelativityAuthenticationProvider provider)
		{
			ILogger logger = new LoggerConfiguration().CreateLogger();
			var restServiceFactory = new RestServiceFactory<ITransferService>(
				new AuthenticationRetryPolicyProvider(logger),
				new TransientHttpErrorPolicyProvider(logger, 3, null),
				new TimeoutRetryPolicyProvider(logger),
				TimeSpan.FromSeconds(30),
				logger);
			return new TransferServiceConnectorFactory(restServiceFactory).Create(provider, 1017);
		}

		[Fact]
		public async Task RegistersJobAndReadsItBackWithTokenConfigurationAndCompletion()
		{
			var connector = CreateConnector(new TokenProvider(_service.BaseAddress, () => "t0k3n"));
			var jobId = Guid.NewGuid();

			// The destination is a UNC path with backslashes, and the SAS URL checked below
			// carries it as forward-slash segments after the container path.
			await connector.RegisterUploadJobAsync(jobId, @"\\files\T001\Uploads\a", new Dictionary<string, string> { ["origin"] = "test" });

			GetJobDetailsResult details = await connector.GetJobDetailsAsync(jobId);
			Assert.Equal(jobId, details.TransferJobId);
			Assert.Equal(@"\\files\T001\Uploads\a", details.DestinationFullPath);
			Assert.Equal("test", details.Tags["origin"]);
			Assert.Equal(OperationStatus.New, details.Status);
			Assert.Equal(1017, _service.Jobs[jobId].WorkspaceId);

			GetTokenResult token = await connector.GetTokenAsync(jobId, Permissions.Write);
			// The configured SAS query comes back on the token URL with a leading '?' added.
			Assert.Equal("?sv=2020-08-04&sig=abc", token.SasUrl.Query);
			// The storage address is the job's fileshare path below the container.
			Assert.Equal("/devstoreaccount1/jobs/files/T001/Uploads/a", token.SasUrl.AbsolutePath);

			GetConfigurationResult configuration = await connector.GetConfigurationAsync(jobId);
			Assert.Equal("http://127.0.0.1:4318", configuration.OpenTelemetryUri);

			await connector.ReportTransferCompletedAsync(jobId, new TransferResultDto { TotalFilesTransferred = 3, BytesTransferred = 42, Status = "Completed" });
			// The counts passed in the completion report are stored on the service's job record.
			Assert.Equal(3, _service.Jobs[jobId].FilesTransferred);
			Assert.Equal(42, _service.Jobs[jobId].BytesTransferred);
			GetJobDetailsResultV2 v2 = await connector.GetJobDetailsV2Async(jobId);
			Assert.Equal(OperationStatus.Completed, v2.Status);

			// Download registrations carry the download tag (and the file name for single files).
			var downloadId = Guid.NewGuid();
			await connector.RegisterDownloadFileJobAsync(downloadId, @"\\files\T001\Exports", "a.txt");
			Assert.Equal("a.txt", _service.Jobs[downloadId].Tags["filename"]);
			Assert.True(_service.Jobs[downloadId].Tags.ContainsKey("download"));
		}

		/// <summary>
		/// Adds no behaviour of its own, so it only tests that an extra handler in the chain leaves
		/// calls working.
		/// </summary>
		private sealed class PassThroughHandler : DelegatingHandler { }

		[Fact]
		public async Task AFactoryWithAnExtraHandlerBuildsASecondWorkingClient()
		{
			ILogger logger = new LoggerConfiguration().CreateLogger();
			var factory = new TransferServiceConnectorFactory(new RestServiceFactory<ITransferService>(
				new AuthenticationRetryPolicyProvider(logger),
				new TransientHttpErrorPolicyProvider(logger, 3, null),
				new TimeoutRetryPolicyProvider(logger),
				TimeSpan.FromSeconds(30),
				logger,
				() => new PassThroughHandler()));
			var provider = new TokenProvider(_service.BaseAddress, () => "t0k3n");
			// The first client is discarded; the second Create on the same factory must still
			// produce a client that works.
			factory.Create(provider, 1017);

			// A fresh, unregistered job id is enough for configuration, whereas job details for an
			// unknown id give 404 in the test below.
			GetConfigurationResult configuration = await factory.Create(provider, 1017).GetConfigurationAsync(Guid.NewGuid());
			Assert.Equal("http://127.0.0.1:4318", configuration.OpenTelemetryUri);
		}

		[Fact]
		public async Task ServiceErrorsBecomeTransferSdkExceptions()
		{
			// Unknown job: 404 comes back as a BackendServiceException carrying the status code.
			var connector = CreateConnector(new TokenProvider(_service.BaseAddress, () => "t0k3n"));
			var missing = await Assert.ThrowsAsync<BackendServiceException>(() => connector.GetJobDetailsAsync(Guid.NewGuid()));
			Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);

			// Rejected token: retried once, then UnauthorizedException with the service's message.
			_service.RequiredToken = "good";
			// The service now demands "good", so this provider's "bad" token is always rejected.
			var badProvider = new TokenProvider(_service.BaseAddress, () => "bad");
			var unauthorized = await Assert.ThrowsAsync<UnauthorizedException>(() => CreateConnector(badProvider).GetConfigurationAsync(Guid.NewGuid()));
			Assert.Equal("Invalid or missing credentials.", unauthorized.Message);

			// The caller's provider failing: retried twice, then FailedToAcquireCredentialsException.
			var throwingProvider = new TokenProvider(_service.BaseAddress, () => throw new InvalidOperationException("no token"));
			var failed = await Assert.ThrowsAsync<FailedToAcquireCredentialsException>(() => CreateConnector(throwingProvider).GetConfigurationAsync(Guid.NewGuid()));
			Assert.IsType<InvalidOperationException>(failed.InnerException);
			// Three calls are the first attempt plus the two retries before the exception is
			// raised.
			Assert.Equal(3, throwingProvider.Calls);
		}
	}
}
