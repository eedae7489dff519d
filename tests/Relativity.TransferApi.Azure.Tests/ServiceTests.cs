using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Azure;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Azure.Authentication;
using Relativity.TransferApi.Azure.Cloud.DataLake;
using Relativity.TransferApi.Azure.Enumeration;
using Relativity.TransferApi.Azure.Interfaces.Authentication;
using Relativity.TransferApi.Azure.Interfaces.Cloud.HttpHandlers;
using Relativity.TransferApi.Azure.Nodes;
using Relativity.TransferApi.Azure.Retry;
using Relativity.TransferApi.Azure.Synchronizators.Base;
using Relativity.TransferApi.Core.Enumeration.Adapters;
using Relativity.TransferApi.Core.Interfaces.Authentication.Validation;
using Serilog;
using Xunit;

namespace Relativity.TransferApi.Azure.Tests
{
	/// <summary>
	/// The credential service, the bandwidth limiter and the Data Lake calls, with the storage
	/// answered by a handler in the test.
	/// </summary>
	public class ServiceTests
	{
		/// <summary>
		/// Built with no sinks, so the services under test log nowhere.
		/// </summary>
		private static ILogger Logger => new LoggerConfiguration().CreateLogger();

		/// <summary>
		/// No server is contacted at this account; every request goes through the Storage pipeline
		/// below.
		/// </summary>
		private static readonly Uri _ACCOUNT = new Uri("http://127.0.0.1:9/callaro");

		/// <summary>
		/// Counts how often the service fetches credentials. Interlocked is used because refreshes
		/// can run on threads other than the test's.
		/// </summary>
		private sealed class CountingProvider : IAuthenticationProvider
		{
			public int Calls;

			public Task<TapiStorageCredentials> GetStorageCredentialsAsync(CancellationToken cancellationToken)
			{
				Interlocked.Increment(ref Calls);
				return Task.FromResult(new TapiStorageCredentials("?sv=2020-08-04&sp=rl&sig=abc"));
			}
		}

		/// <summary>
		/// Accepts every credential, so only the refresh interval drives how often the provider is
		/// called.
		/// </summary>
		private sealed class AcceptAll : IAuthenticationValidator<TapiStorageCredentials>
		{
			public Task ValidateAsync(TapiStorageCredentials credentials) => Task.CompletedTask;
		}

		/// <summary>
		/// Hands out shared key credentials every time, and a forced refresh returns the same kind.
		/// </summary>
		private sealed class KeyService : IAuthenticationService
		{
			public Task<TapiStorageCredentials> GetCredentialsAsync(CancellationToken cancellationToken) =>
				Task.FromResult(new TapiStorageCredentials("callaro", Convert.ToBase64String(new byte[] { 1, 2, 3, 4 })));

			public Task<TapiStorageCredentials> GetCredentialsEnforcingRefreshAsync(TapiStorageCredentials storageCredentials, CancellationToken cancellationToken) =>
				GetCredentialsAsync(cancellationToken);

			public ValueTask DisposeAsync() => default;
		}

		/// <summary>Answers every request with the given function and keeps the requests.</summary>
		private sealed class Storage : IHttpPipelineProvider
		{
			private readonly Func<HttpRequestMessage, HttpResponseMessage> _answer;
			public readonly ConcurrentQueue<HttpRequestMessage> Requests = new ConcurrentQueue<HttpRequestMessage>();

			public Storage(Func<HttpRequestMessage, HttpResponseMessage> answer) => _answer = answer;

			/// <summary>
			/// The outer handler adds nothing and forwards each request to the inner one, which
			/// records the request and answers it in process.
			/// </summary>
			public DelegatingHandler GetHttpPipeline() => new Outer { InnerHandler = new Answering(this) };

			private sealed class Outer : DelegatingHandler
			{
			}

			private sealed class Answering : HttpMessageHandler
			{
				private readonly Storage _storage;
				public Answering(Storage storage) => _storage = storage;

				protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
				{
					_storage.Requests.Enqueue(request);
					HttpResponseMessage response = _storage._answer(request);
					// A response from a real handler carries its request. This one is linked the
					// same way for any code that reads the request back from the response.
					response.RequestMessage = request;
					return Task.FromResult(response);
				}
			}
		}

		/// <summary>
		/// Builds a 200 JSON answer. The x-ms-continuation header tells the Data Lake listing that
		/// another page follows.
		/// </summary>
		private static HttpResponseMessage Json(string json, string continuation = null)
		{
			var response = new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
			if (continuation != null)
			{
				response.Headers.Add("x-ms-continuation", continuation);
			}

			return response;
		}

		private static DataLakeFileSystem FileSystem(Storage storage) =>
			new DataLakeFileSystem(new KeyService(), new PathItemAdapter(new CachedNozallaNorry()), storage, new GetPathAsyncRetryPolicyProvider(Logger).Create());

		[Fact]
		public async Task PeriodicCredentialRefreshOutlivesTheFirstCallersToken()
		{
			var provider = new CountingProvider();
			// The 50 ms interval gives three refreshes comfortably inside the five-second wait
			// below.
			var service = new AuthenticationService(provider, new AcceptAll(), Logger,
				new AuthenticationServiceConfiguration(TimeSpan.FromMilliseconds(50), 0));
			using (var request = new CancellationTokenSource())
			{
				await service.GetCredentialsAsync(request.Token);
				// the first request ends; the refresh serves the whole transfer
				request.Cancel();
			}

			// Counting starts after the caller's token is cancelled, so only refreshes made after
			// the cancel satisfy the check.
			int calls = provider.Calls;
			Assert.True(SpinWait.SpinUntil(() => provider.Calls >= calls + 3, TimeSpan.FromSeconds(5)));
			await service.DisposeAsync();
		}

		[Fact]
		public async Task BandwidthLimiterGrantsAWaitingRequestOnTheNextIntervalWhenNothingIsHeld()
		{
			// Ten slots per interval. The first request takes all of them and releases them at
			// once.
			var synchronizer = new SynchronizerWithTimer(10, Logger);
			(await synchronizer.AcquireAsync(10, CancellationToken.None)).Dispose();

			// The interval is used up although no slot is held: the next interval must grant it.
			Task<IDisposable> next = synchronizer.AcquireAsync(5, CancellationToken.None);

			// The delay bounds the wait: if the grant never comes, WhenAny returns the delay and
			// the assert fails instead of hanging the run.
			Assert.Same(next, await Task.WhenAny(next, Task.Delay(TimeSpan.FromSeconds(5))));
			(await next).Dispose();
		}

		[Fact]
		public async Task BandwidthLimiterSkipsACancelledWaitingRequestAndKeepsItsSlots()
		{
			// The waiter for 5 slots is cancelled while all 10 are held. It must not take any
			// slots, so all 10 are free once the holder releases them.
			var synchronizer = new SynchronizerWithTimer(10, Logger);
			IDisposable held = await synchronizer.AcquireAsync(10, CancellationToken.None);
			using (var cancel = new CancellationTokenSource())
			{
				Task<IDisposable> waiting = synchronizer.AcquireAsync(5, cancel.Token);
				cancel.Cancel();
				await Assert.ThrowsAnyAsync<OperationCanceledException>(() => waiting);
			}

			held.Dispose();

			Assert.Equal(10, synchronizer.SlotsAvailable);
			(await synchronizer.AcquireAsync(10, CancellationToken.None)).Dispose();
		}

		[Fact]
		public async Task DataLakeListingWithAnEmptyLastPageReportsOnlyTheItems()
		{
			// The first request gets one item plus continuation "page2"; the follow-up request
			// carries that token and gets an empty page. The two requests show the empty page was
			// still fetched, and the single node shows it added nothing.
			var storage = new Storage(request => request.RequestUri.Query.Contains("continuation=")
				? Json("{\"paths\":[]}")
				: Json("{\"paths\":[{\"name\":\"dir/a.txt\",\"isDirectory\":\"false\",\"contentLength\":\"5\",\"lastModified\":\"Wed, 01 Jan 2025 00:00:00 GMT\",\"etag\":\"\\\"0x1\\\"\"}]}", "page2"));
			IDirectory directory = AzureNodeBuilder.Blob.WithContext("c", _ACCOUNT).WithRelativePath("dir").CreateDirectory();

			var nodes = await FileSystem(storage).GetAsyncEnumerator(directory, CancellationToken.None).ToListAsync();

			Assert.Equal(2, storage.Requests.Count);
			INode node = Assert.Single(nodes);
			Assert.Equal("a.txt", node.Name);
		}

		[Fact]
		public async Task DataLakeFileWhosePropertiesCannotBeReadFailsWithTheStorageError()
		{
			// Every request is refused with 403. Enumerating a single file has to surface that as
			// a RequestFailedException that keeps the status.
			var storage = new Storage(request => new HttpResponseMessage(HttpStatusCode.Forbidden) { Headers = { { "x-ms-error-code", "AuthorizationFailure" } } });
			IFile file = AzureNodeBuilder.Blob.WithContext("c", _ACCOUNT).WithRelativePath("dir/a.txt").CreateFile();

			var error = await Assert.ThrowsAsync<RequestFailedException>(async () =>
				await FileSystem(storage).GetAsyncEnumerator(file, CancellationToken.None).ToListAsync());

			Assert.Equal(403, error.Status);
		}

		[Fact]
		public async Task DataLakeEmptyDirectoryIsCreatedWithAnonymousCredentials()
		{
			// Answers the create with 201 and an ETag, the way a successful create is answered.
			var storage = new Storage(request => new HttpResponseMessage(HttpStatusCode.Created) { Headers = { ETag = new System.Net.Http.Headers.EntityTagHeaderValue("\"0x1\"") } });

			// Anonymous credentials reach the client as an empty SAS string.
			await new DataLakeClient(storage).CreateAsync(new Uri(_ACCOUNT + "/c/empty"), string.Empty, CancellationToken.None);

			// Exactly one PUT flagged resource=directory, even though the SAS string is empty.
			HttpRequestMessage request = Assert.Single(storage.Requests);
			Assert.Equal(HttpMethod.Put, request.Method);
			Assert.Contains("resource=directory", request.RequestUri.Query);
		}
	}
}
