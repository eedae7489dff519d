using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Azure.Storage;
using Microsoft.Azure.Storage.Auth;
using Microsoft.Azure.Storage.Blob;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Azure.Authentication;
using Relativity.TransferApi.Azure.Clients;
using Relativity.TransferApi.Azure.Cloud.HttpHandlers;
using Relativity.TransferApi.Azure.Cloud.HttpPipelines;
using Relativity.TransferApi.Azure.Interfaces.Authentication;
using Relativity.TransferApi.Azure.Journal;
using Relativity.TransferApi.Azure.Nodes;
using Relativity.TransferApi.Azure.Toggles;
using Relativity.TransferApi.Core.Nodes;
using Relativity.TransferApi.Core.Toggles;
using Relativity.TransferApi.Interfaces;
using Relativity.TransferApi.Interfaces.Dto;
using Relativity.TransferApi.Interfaces.Exceptions;
using Relativity.TransferApi.Interfaces.Policies;
using Relativity.TransferApi.Interfaces.TransferStates;
using Relativity.TransferApi.Interfaces.Toggles;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Xunit;

namespace Relativity.TransferApi.Azure.Tests
{
	/// <summary>
	/// Transfers through the storage clients against the Azurite blob emulator on 127.0.0.1.
	/// </summary>
	public sealed class BlobTransferTests : IClassFixture<Azurite>, IDisposable
	{
		private readonly Azurite _azurite;
		/// <summary>
		/// xUnit builds a new instance for each test, so every test gets its own folder and
		/// container while sharing one emulator.
		/// </summary>
		private readonly string _root = Path.Combine(Path.GetTempPath(), "t072-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Prefix plus 12 lowercase hex digits gives a 13-character name of lowercase letters and
		/// digits, as container names require.
		/// </summary>
		private readonly string _container = "c" + Guid.NewGuid().ToString("N").Substring(0, 12);
		/// <summary>
		/// The variable is process-wide, so its previous value is kept and restored in Dispose.
		/// </summary>
		private readonly string _previousConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
		/// <summary>
		/// A concurrent queue, because log events are emitted from transfer threads.
		/// </summary>
		private readonly ConcurrentQueue<string> _log = new ConcurrentQueue<string>();

		public BlobTransferTests(Azurite azurite)
		{
			_azurite = azurite;
			Directory.CreateDirectory(Path.Combine(_root, "src", "sub"));
			File.WriteAllText(Path.Combine(_root, "src", "a.txt"), "alpha");
			File.WriteAllText(Path.Combine(_root, "src", "sub", "b.txt"), "bravo!");
			// The clients keep their toggle file and file telemetry under the application data folder.
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_root, "config"));
			// Container builds a new reference on each access, so creating the container here is
			// the only setup call.
			Container.CreateIfNotExists();
		}

		public void Dispose()
		{
			// Restored before the folder is deleted, so a failed delete cannot leave the variable
			// pointing at it.
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _previousConfigHome);
			try
			{
				Directory.Delete(_root, true);
			}
			catch (IOException)
			{
				// the async telemetry file may still be open
			}
		}

		private CloudBlobContainer Container =>
			new CloudStorageAccount(new StorageCredentials(_azurite.AccountName, _azurite.AccountKey), new Uri(_azurite.AccountUri + "/"), null, null, null)
				.CreateCloudBlobClient().GetContainerReference(_container);

		/// <summary>
		/// Calls the factory on every request, so each request gets freshly built credentials,
		/// including a new SAS.
		/// </summary>
		private sealed class Credentials : IAuthenticationProvider
		{
			private readonly Func<TapiStorageCredentials> _create;
			public Credentials(Func<TapiStorageCredentials> create) => _create = create;
			public Task<TapiStorageCredentials> GetStorageCredentialsAsync(CancellationToken cancellationToken) => Task.FromResult(_create());
		}

		/// <summary>
		/// Each reporter is created on access, but all of them feed the same queues the tests read.
		/// </summary>
		private sealed class StatusHandler : ITransferStatusHandler
		{
			public readonly ConcurrentQueue<TransferElementState> Transferred = new ConcurrentQueue<TransferElementState>();
			public readonly ConcurrentQueue<TransferElementState> Skipped = new ConcurrentQueue<TransferElementState>();
			public readonly ConcurrentQueue<TransferElementState> Failed = new ConcurrentQueue<TransferElementState>();
			public readonly ConcurrentQueue<TransferStatistics> Statistics = new ConcurrentQueue<TransferStatistics>();
			public IProgress<TransferStatistics> StatisticsReporter => new Reporter<TransferStatistics>(Statistics.Enqueue);
			public IProgress<TransferElementState> FailedElementReporter => new Reporter<TransferElementState>(Failed.Enqueue);
			public IProgress<TransferElementState> SkippedElementReporter => new Reporter<TransferElementState>(Skipped.Enqueue);
			public IProgress<TransferElementState> TransferredElementReporter => new Reporter<TransferElementState>(Transferred.Enqueue);
		}

		private sealed class Reporter<T> : IProgress<T>
		{
			private readonly Action<T> _action;
			public Reporter(Action<T> action) => _action = action;
			public void Report(T value) => _action(value);
		}

		private sealed class ListSink : ILogEventSink
		{
			private readonly ConcurrentQueue<string> _messages;
			public ListSink(ConcurrentQueue<string> messages) => _messages = messages;
			public void Emit(LogEvent logEvent) => _messages.Enqueue(logEvent.RenderMessage());
		}

		private sealed class ExcludeTmp : IFileExclusionPolicy
		{
			/// <summary>
			/// Ordinal comparison, so only names ending in ".tmp" in that exact case are left out.
			/// </summary>
			public Task<bool> ShouldExcludeAsync(IReadOnlyReference sourceItemReference) =>
				Task.FromResult(sourceItemReference.AbsolutePath.EndsWith(".tmp", StringComparison.Ordinal));
		}

		private TapiStorageCredentials AccountKey() => new TapiStorageCredentials(_azurite.AccountName, _azurite.AccountKey);

		/// <summary>
		/// A container SAS valid for one hour, with the permissions an upload, listing and
		/// overwrite need.
		/// </summary>
		private TapiStorageCredentials Sas() => new TapiStorageCredentials(Container.GetSharedAccessSignature(new SharedAccessBlobPolicy
		{
			Permissions = SharedAccessBlobPermissions.Read | SharedAccessBlobPermissions.Write | SharedAccessBlobPermissions.List |
				SharedAccessBlobPermissions.Create | SharedAccessBlobPermissions.Add | SharedAccessBlobPermissions.Delete,
			SharedAccessExpiryTime = DateTimeOffset.UtcNow.AddHours(1),
		}));

		/// <summary>
		/// A new logger on each access, all writing rendered messages into the shared _log.
		/// </summary>
		private ILogger Logger => new LoggerConfiguration().WriteTo.Sink(new ListSink(_log)).CreateLogger();

#pragma warning disable CS0618 // the Blob client is marked obsolete in favour of the Data Lake one
		private ITransferClient BlobClient(StatusHandler handler, Func<TapiStorageCredentials> credentials, params FeatureToggle[] toggles)
		{
			var builder = AzureBlobClientBuilder.Client.WithAuthentication(new Credentials(credentials)).WithLogger(Logger).WithTelemetry().WithClientName("t072")
				.ReportTransferStatus(handler).SaveTransferStateTo(new FileJournalStreamProvider(Logger, Path.Combine(_root, "journals")));
			// Toggles are applied after the builder is configured and before Build.
			builder.ConfigureFeatures(toggles);
			return builder.Build();
		}
#pragma warning restore CS0618

		private IDirectory Remote(string path) => AzureNodeBuilder.Blob.WithContext(_container, _azurite.AccountUri).WithRelativePath(path).CreateDirectory();

		private IFile RemoteFile(string path) => AzureNodeBuilder.Blob.WithContext(_container, _azurite.AccountUri).WithRelativePath(path).CreateFile();

		/// <summary>
		/// Joins the parts under the test's root folder.
		/// </summary>
		private IFile Local(params string[] path) => NodeBuilder.Instance.WithAbsolutePath(Path.Combine(new[] { _root }.Concat(path).ToArray())).Create<IFile>();

		private IDirectory LocalDirectory(params string[] path) => NodeBuilder.Instance.WithAbsolutePath(Path.Combine(new[] { _root }.Concat(path).ToArray())).Create<IDirectory>();

		private string Blob(string name) => Container.GetBlockBlobReference(name).DownloadText();

		[Fact]
		public async Task UploadsAFileAndDownloadsItBack()
		{
			var handler = new StatusHandler();
			ITransferClient client = BlobClient(handler, AccountKey);

			TransferResult up = await client.UploadFileAsync(Guid.NewGuid(), Local("src", "a.txt"), RemoteFile("up/a.txt"), CancellationToken.None);

			Assert.Equal(TransferStatusCode.Success, up.State.StatusCode);
			Assert.Equal(1, up.TotalFiles);
			// "alpha" is 5 bytes.
			Assert.Equal(5, up.TotalBytes);
			Assert.Equal("alpha", Blob("up/a.txt"));
			TransferElementState item = Assert.Single(handler.Transferred);
			Assert.EndsWith("/" + _container + "/up/a.txt", item.Destination);
			Assert.Equal(ItemWritingStatus.Created, item.Status);
			Assert.Contains(handler.Statistics, s => s.CurrentBytesTransferred == 5 && s.CurrentFilesTransferred == 1);

			Directory.CreateDirectory(Path.Combine(_root, "back"));
			IFile source = RemoteFile("up/a.txt");
			// The local destination takes the remote file's name, modification time and size, and
			// is placed under "back".
			var destination = new FileNode(source.Name, LocalDirectory("back"), source.Modified, source.Size);
			TransferResult down = await client.DownloadFileAsync(Guid.NewGuid(), source, destination, CancellationToken.None);

			Assert.Equal(TransferStatusCode.Success, down.State.StatusCode);
			Assert.Equal("alpha", File.ReadAllText(Path.Combine(_root, "back", "a.txt")));
			// The same handler has now seen the upload and the download.
			Assert.Equal(2, handler.Transferred.Count);
			Assert.Empty(handler.Failed);
		}

		[Fact]
		public async Task UploadsADirectoryWithSasLeavingOutExcludedFilesAndWritesTheJournal()
		{
			File.WriteAllText(Path.Combine(_root, "src", "skip.tmp"), "temp");
			var handler = new StatusHandler();
			string journals = Path.Combine(_root, "journals");
#pragma warning disable CS0618
			ITransferClient client = AzureBlobClientBuilder.Client.WithAuthentication(new Credentials(Sas)).WithLogger(Logger).WithTelemetry().WithClientName("t072")
				.ReportTransferStatus(handler).SaveTransferStateTo(new FileJournalStreamProvider(Logger, journals)).Build();
#pragma warning restore CS0618
			var correlationId = Guid.NewGuid();

			TransferResult result = await client.UploadDirectoryAsync(correlationId, LocalDirectory("src"), Remote("dir"),
				new TransferOptions { ExclusionPolicy = new ExcludeTmp() }, CancellationToken.None);

			Assert.Equal(TransferStatusCode.Success, result.State.StatusCode);
			Assert.Equal(2, result.TotalFiles);
			// 5 bytes of "alpha" plus 6 of "bravo!" make 11. The 4 bytes of skip.tmp are not
			// counted.
			Assert.Equal(11, result.TotalBytes);
			// The source directory's own name, "src", is kept below the destination.
			Assert.Equal(new[] { "dir/src/a.txt", "dir/src/sub/b.txt" },
				Container.ListBlobs(null, true).OfType<CloudBlockBlob>().Select(b => b.Name).OrderBy(n => n));
			Assert.Equal("bravo!", Blob("dir/src/sub/b.txt"));
			Assert.Equal(2, handler.Transferred.Count);
			// The data movement library keeps its checkpoint in the journal named after the transfer.
			var journal = new FileInfo(Path.Combine(journals, correlationId.ToString("D") + ".journal"));
			Assert.True(journal.Exists);
			Assert.True(journal.Length > 0);
		}

		[Fact]
		public async Task UploadsAListOfItems()
		{
			var handler = new StatusHandler();
			var items = new[]
			{
				new TransferItem(Local("src", "a.txt"), "x/one.txt"),
				new TransferItem(Local("src", "sub", "b.txt"), "y/two.txt"),
			};

			// Each item is written under the destination at its own relative name, not at its
			// source path.
			TransferResult result = await BlobClient(handler, Sas).UploadItemsAsync(Guid.NewGuid(), items.ToAsyncEnumerable(), Remote("items"), CancellationToken.None);

			Assert.Equal(TransferStatusCode.Success, result.State.StatusCode);
			Assert.Equal(2, result.TotalFiles);
			Assert.Equal("alpha", Blob("items/x/one.txt"));
			Assert.Equal("bravo!", Blob("items/y/two.txt"));
			Assert.Equal(2, handler.Transferred.Count);
		}

		[Fact]
		public async Task UploadOfItemsFailsAMissingFileWithItsMessage()
		{
			var handler = new StatusHandler();
			// The node describes a file that was never written to disk.
			var missing = new TransferItem(new FileNode("gone.txt", LocalDirectory("src"), DateTime.UtcNow, 1), "gone.txt");

			TransferResult result = await BlobClient(handler, Sas).UploadItemsAsync(Guid.NewGuid(), new[] { missing }.ToAsyncEnumerable(), Remote("m"), CancellationToken.None);

			Assert.Equal(1, result.TotalFilesFailed);
			Assert.Equal("Cannot open file", Assert.Single(handler.Failed).Exception.Message);
		}

		[Fact]
		public async Task OverwritePolicyDecidesWhetherAnExistingBlobIsReplaced()
		{
			// Stands in the way of both uploads below.
			Container.GetBlockBlobReference("ow/a.txt").UploadText("old");

			// A single file that is not overwritten ends the transfer as skipped.
			var keep = new StatusHandler();
			await Assert.ThrowsAsync<FileSkippedException>(() => BlobClient(keep, AccountKey).UploadFileAsync(Guid.NewGuid(), Local("src", "a.txt"), RemoteFile("ow/a.txt"),
				new TransferOptions { OverwritePolicy = new NeverOverwritePathPolicy() }, CancellationToken.None));

			Assert.Equal("old", Blob("ow/a.txt"));
			Assert.Single(keep.Skipped);
			Assert.Empty(keep.Transferred);

			var replace = new StatusHandler();
			TransferResult replaced = await BlobClient(replace, AccountKey).UploadFileAsync(Guid.NewGuid(), Local("src", "a.txt"), RemoteFile("ow/a.txt"),
				new TransferOptions { OverwritePolicy = new AlwaysOverwritePathPolicy() }, CancellationToken.None);

			Assert.Equal("alpha", Blob("ow/a.txt"));
			Assert.Equal(TransferStatusCode.Success, replaced.State.StatusCode);
			// Replacing an existing blob is reported as Overwritten rather than Created.
			Assert.Equal(ItemWritingStatus.Overwritten, Assert.Single(replace.Transferred).Status);
		}

		[Fact]
		public async Task UploadFailsTheFilesWhoseNamesTheStoreRefuses()
		{
			// The store refuses the name with U+0081. Only that file fails, and the other two
			// still upload.
			File.WriteAllText(Path.Combine(_root, "src", "bad\u0081.txt"), "x");
			var handler = new StatusHandler();

			TransferResult result = await BlobClient(handler, AccountKey).UploadDirectoryAsync(Guid.NewGuid(), LocalDirectory("src"), Remote("v"), CancellationToken.None);

			Assert.Equal(TransferStatusCode.NonZeroNumberOfFailedItems, result.State.StatusCode);
			Assert.Equal(1, result.TotalFilesFailed);
			TransferElementState failed = Assert.Single(handler.Failed);
			Assert.EndsWith("bad\u0081.txt", failed.Source);
			Assert.Equal(2, handler.Transferred.Count);
			Assert.Equal(new[] { "v/src/a.txt", "v/src/sub/b.txt" }, Container.ListBlobs(null, true).OfType<CloudBlockBlob>().Select(b => b.Name).OrderBy(n => n));
		}

		[Fact]
		public async Task DirectoryDownloadListsTheSourceThroughTheDataLakeEndpoint()
		{
			Container.GetBlockBlobReference("down/a.txt").UploadText("alpha");
			Directory.CreateDirectory(Path.Combine(_root, "dl"));

			// The remote listing is a Data Lake (DFS) call, which the blob emulator refuses. The
			// empty-directory step lists through it too, and the two failures race to be reported.
			await Assert.ThrowsAnyAsync<Exception>(() =>
				BlobClient(new StatusHandler(), AccountKey).DownloadDirectoryAsync(Guid.NewGuid(), Remote("down"), LocalDirectory("dl"), CancellationToken.None));

			// The remote enumeration statistics record no successful request, so the listing did
			// go to that endpoint.
			Assert.Contains(_log, m => m.StartsWith("HTTP statistics for source 'Remote enumeration HTTP statistics'", StringComparison.Ordinal) && m.Contains("success requests count=0"));
		}

		[Fact]
		public async Task DataLakeClientUploadsFilesAndCreatesEmptyDirectoriesThroughTheDataLakeEndpoint()
		{
			// The empty directory is what drives the Data Lake call below.
			Directory.CreateDirectory(Path.Combine(_root, "src", "empty"));
			var handler = new StatusHandler();
			ITransferClient client = DataLakeClientBuilder.Client.WithAuthentication(new Credentials(AccountKey)).WithLogger(Logger).WithTelemetry().WithClientName("t072")
				.ReportTransferStatus(handler).SaveTransferStateTo(new FileJournalStreamProvider(Logger, Path.Combine(_root, "journals"))).Build();

			TransferResult result = await client.UploadDirectoryAsync(Guid.NewGuid(), LocalDirectory("src"), Remote("lake"), CancellationToken.None);

			Assert.Equal("alpha", Blob("lake/src/a.txt"));
			// The two files upload although the directory step fails.
			Assert.Equal(2, result.TotalFiles);
			// The empty directory is created with a Data Lake call, which the blob emulator refuses.
			Assert.Equal(1, result.TotalEmptyDirectoriesFailed);
		}

		[Fact]
		public async Task FeatureTogglesChangeWhatATransferDoes()
		{
			// Telemetry goes under XDG_CONFIG_HOME, which the constructor points into the test's
			// folder.
			string telemetry = Path.Combine(_root, "config", "Relativity", "TransferApi");

			await BlobClient(new StatusHandler(), AccountKey, new FileTelemetryFeature(false))
				.UploadFileAsync(Guid.NewGuid(), Local("src", "a.txt"), RemoteFile("t/a.txt"), CancellationToken.None);

			// With the quality check toggle at its default, the pipeline does not start.
			Assert.DoesNotContain("Starting quality check pipeline.", _log);
			Assert.False(Directory.Exists(telemetry) && Directory.GetFiles(telemetry, "telemetry*.log").Any());

			await BlobClient(new StatusHandler(), AccountKey, new QualityCheckFeature(true))
				.UploadFileAsync(Guid.NewGuid(), Local("src", "a.txt"), RemoteFile("t/b.txt"), CancellationToken.None);

			// The quality check pipeline runs beside the transfer, and file telemetry (on by default) is written.
			Assert.Contains("Starting quality check pipeline.", _log);
			// The telemetry file is written asynchronously, so the test waits up to 10 seconds for
			// a non-empty one.
			Assert.True(SpinWait.SpinUntil(() => Directory.Exists(telemetry) && Directory.GetFiles(telemetry, "telemetry*.log").Any(f => new FileInfo(f).Length > 0),
				TimeSpan.FromSeconds(10)));

			// The timeout retry handler is part of each transfer's HTTP pipeline only while its toggle is on.
			Assert.True(HasTimeoutRetry(true));
			Assert.False(HasTimeoutRetry(false));
		}

		private bool HasTimeoutRetry(bool enabled)
		{
			// Starts from the default toggles with only the timeout retry toggle set.
			var toggles = new InMemoryToggleProvider(Logger, new DefaultTogglesSource());
			toggles.UpdateToggle(new HttpRequestsTimeoutRetryFeature(enabled));
			var provider = new TransferHttpPipelineProvider(Guid.NewGuid(), new HttpPipelineBuilder(), toggles, Logger, new TimeoutRetryPolicyProvider(), null,
				new TransferOptions(), Relativity.TransferApi.Core.Transfers.TransferDirection.Upload);
			// Walks the chain of delegating handlers down to the first one that is not delegating.
			for (HttpMessageHandler handler = provider.GetHttpPipeline(); handler is DelegatingHandler delegating; handler = delegating.InnerHandler)
			{
				if (handler is RetryOnTimeoutHandler)
				{
					return true;
				}
			}

			return false;
		}
	}
}
