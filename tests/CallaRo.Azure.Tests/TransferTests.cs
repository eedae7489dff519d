using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Azure.Storage;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Sas;
using CallaRo.Core.ProgressReporting;
using CallaRo.Interfaces;
using CallaRo.Interfaces.Authentication;
using CallaRo.Interfaces.Exceptions;
using CallaRo.Interfaces.Options;
using CallaRo.Interfaces.Paths;
using CallaRo.Interfaces.ProgressReporting;
using CallaRo.Interfaces.ProgressReporting.JobStates;
using Relativity.TransferApi.Azure.Tests;
using TransferService;
using Xunit;

namespace CallaRo.Azure.Tests
{
	/// <summary>
	/// Azurite, a container and a SAS for it, the Data Lake endpoint stand-in and the transfer
	/// service stand-in, shared by the transfer tests and stopped after them.
	/// </summary>
	public sealed class Storage : IDisposable
	{
		private readonly Azurite _azurite = new Azurite();
		private DataLakeEndpoint _dataLake;

		// The transfer SDK takes only host-style storage addresses (account.blob.localhost:port).
		private Uri AccountHost => new Uri($"http://{_azurite.AccountName}.blob.localhost:{_azurite.AccountUri.Port}");

		public Storage()
		{
			// xUnit never disposes a fixture whose constructor throws, so whatever has started is
			// stopped here before rethrowing.
			try
			{
				var key = new StorageSharedKeyCredential(_azurite.AccountName, _azurite.AccountKey);
				Container = new BlobContainerClient(new Uri(AccountHost, "/transfers"), key);
				Container.CreateIfNotExists();
				// The container SAS grants all permissions and lasts one hour, so a run longer
				// than that loses access to storage.
				string sas = new BlobSasBuilder(BlobContainerSasPermissions.All, DateTimeOffset.UtcNow.AddHours(1)) { BlobContainerName = "transfers" }.ToSasQueryParameters(key).ToString();
				_dataLake = new DataLakeEndpoint(AccountHost).Start();
				// The telemetry address is a free port that nothing here listens on.
				Service = new TransferServiceHost(TransferServiceHost.FreePort(), Container.Uri.ToString(), sas, "http://127.0.0.1:" + TransferServiceHost.FreePort()).Start();
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		public BlobContainerClient Container { get; }

		public TransferServiceHost Service { get; }

		/// <summary>Stops the Data Lake endpoint stand-in, and starts it again when the result is disposed.</summary>
		public IDisposable StopDataLake()
		{
			_dataLake.Dispose();
			// The new endpoint replaces the field, so Dispose stops the one that is currently
			// running.
			return System.Reactive.Disposables.Disposable.Create(() => _dataLake = new DataLakeEndpoint(AccountHost).Start());
		}

		public void Dispose()
		{
			// The null checks are needed because Dispose also runs from the constructor's catch,
			// before every member has been set.
			Service?.Dispose();
			_dataLake?.Dispose();
			_azurite.Dispose();
		}
	}

	/// <summary>
	/// One Storage is shared by every test in the class, so each test writes to its own fileshare
	/// folder (JobBased, FullPath, Items, ...) to keep its blobs apart.
	/// </summary>
	public class TransferTests : IClassFixture<Storage>, IDisposable
	{
		private readonly Storage _storage;
		private readonly Auth _auth;
		/// <summary>
		/// A separate temp folder per test instance keeps local files apart.
		/// </summary>
		private readonly string _root = Path.Combine(Path.GetTempPath(), "callaro045-" + Guid.NewGuid().ToString("N"));

		public TransferTests(Storage storage)
		{
			_storage = storage;
			_auth = new Auth(storage.Service.BaseAddress);
			Directory.CreateDirectory(Path.Combine(_root, "src", "sub"));
			File.WriteAllText(Path.Combine(_root, "src", "a.txt"), "alpha");
			// 5 + 3000 bytes = 3005, the byte total expected from the directory upload.
			File.WriteAllText(Path.Combine(_root, "src", "sub", "b.txt"), new string('b', 3000));
		}

		public void Dispose()
		{
			try
			{
				// A failure to delete, for example a file still in use, is ignored rather than
				// failing the test.
				Directory.Delete(_root, true);
			}
			catch (IOException)
			{
			}
		}

		private sealed class Auth : IRelativityAuthenticationProvider
		{
			public Auth(Uri baseAddress) => BaseAddress = baseAddress;

			public Uri BaseAddress { get; }

			public Task<RelativityCredentials> GetCredentialsAsync(CancellationToken cancellationToken) => Task.FromResult(new RelativityCredentials("t"));
		}

		/// <summary>What a caller's progress handler receives.</summary>
		private sealed class Seen
		{
			/// <summary>
			/// The queues are concurrent, so callbacks on any thread can add to them without a
			/// lock.
			/// </summary>
			public ConcurrentQueue<TransferItemState> Succeeded { get; } = new ConcurrentQueue<TransferItemState>();

			public ConcurrentQueue<TransferItemState> Failed { get; } = new ConcurrentQueue<TransferItemState>();

			public ConcurrentQueue<TransferJobStatistics> Statistics { get; } = new ConcurrentQueue<TransferJobStatistics>();

			public ConcurrentQueue<string> Steps { get; } = new ConcurrentQueue<string>();

			/// <summary>
			/// Each read builds a new handler, and every one of them feeds the same queues.
			/// </summary>
			public ITransferProgressHandler Handler => TransferProgressHandlerBuilder.Instance
				.OnSucceededItem(Succeeded.Enqueue)
				.OnFailedItem(Failed.Enqueue)
				.OnStatistics(Statistics.Enqueue)
				.OnProgressSteps(steps => { foreach (StepProgress s in steps) Steps.Enqueue(s.Name + " " + s.State); })
				.Create();
		}

		private string Local(params string[] parts) => Path.Combine(new[] { _root }.Concat(parts).ToArray());

		/// <summary>
		/// Paths come back relative, with forward slashes and sorted: root\src\sub\b.txt gives
		/// "src/sub/b.txt"; the + 1 drops the separator.
		/// </summary>
		private static string[] Files(string directory) =>
			Directory.GetFiles(directory, "*", SearchOption.AllDirectories).Select(f => f.Substring(directory.Length + 1).Replace('\\', '/')).OrderBy(f => f).ToArray();

		/// <summary>
		/// Each blob is given as its name minus the prefix, then its length:
		/// files/T001/FullPath/a.txt of 5 bytes gives "a.txt 5".
		/// </summary>
		private string[] Blobs(string prefix) => _storage.Container.GetBlobs(BlobTraits.None, BlobStates.None, prefix, default).Select(b => b.Name.Substring(prefix.Length) + " " + b.Properties.ContentLength).OrderBy(n => n).ToArray();

		/// <summary>
		/// Task.Yield makes the stream truly asynchronous instead of completing synchronously.
		/// </summary>
		private static async IAsyncEnumerable<TransferEntity> Items(params TransferEntity[] items)
		{
			foreach (TransferEntity item in items)
			{
				await Task.Yield();
				yield return item;
			}
		}

		[Fact]
		public async Task JobBasedClientUploadsADirectoryToItsJobAndDownloadsItBackThroughAResumedJob()
		{
			ITransferJobClient client = TransferClientBuilder.JobBasedWorkflow.WithAuthentication(_auth).WithClientName("t045").WithStagingExplorerContext().Build();
			Guid upload = Guid.NewGuid();
			// The job must be registered with the service before the client can transfer into it.
			await new TransferJobBuilder(_auth).NewJob().CreateUploadDirectoryJobAsync(upload, new DirectoryPath(@"\\files\T001\JobBased"));
			var seen = new Seen();

			// The directory's own name "src" is kept below the job's path.
			TransferJobResult up = await client.UploadDirectoryAsync(upload, new DirectoryPath(Local("src")), new UploadDirectoryOptions(), seen.Handler, CancellationToken.None);

			Assert.Equal("Succeeded", up.State.Status);
			Assert.Equal(2, up.TotalFilesTransferred);
			Assert.Equal(3005, up.TotalBytes);
			Assert.Equal(2, seen.Succeeded.Count);
			Assert.Contains(seen.Statistics, s => s.CurrentItemsTransferred == 2 && s.CurrentBytesTransferred == 3005);
			Assert.Contains("Upload Completed", seen.Steps);
			// The files land below the job's fileshare path, and the service hears of the end.
			Assert.Equal("alpha", _storage.Container.GetBlobClient("files/T001/JobBased/src/a.txt").DownloadContent().Value.Content.ToString());
			Assert.Equal(2, _storage.Service.Jobs[upload].FilesTransferred);

			Guid download = Guid.NewGuid();
			await new TransferJobBuilder(_auth).FromExistingJob(upload).CreateDownloadJobAsync(download);
			Directory.CreateDirectory(Local("back"));
			// SkipTopLevelDirectory drops the job's top folder (JobBased), so files land under
			// back/src.
			TransferJobResult down = await client.DownloadDirectoryAsync(download, new DirectoryPath(Local("back")), new DownloadDirectoryOptions { SkipTopLevelDirectory = true }, new Seen().Handler, CancellationToken.None);

			Assert.Equal("Succeeded", down.State.Status);
			Assert.Equal(new[] { "src/a.txt", "src/sub/b.txt" }, Files(Local("back")));
			Assert.Equal(new string('b', 3000), File.ReadAllText(Local("back", "src", "sub", "b.txt")));
		}

		[Fact]
		public async Task FullPathClientUploadsAFileAndItemsAndDownloadsAFileBack()
		{
			ITransferFullPathClient client = TransferClientBuilder.FullPathWorkflow.WithAuthentication(_auth).WithClientName("t045").WithStagingExplorerContext().Build();
			var remote = new DirectoryPath(@"\\files\T001\FullPath");

			TransferJobResult file = await client.UploadFileAsync(Guid.NewGuid(), new FilePath(Local("src", "a.txt")), remote, new UploadFileOptions(), new Seen().Handler, CancellationToken.None);
			Assert.Equal("Succeeded", file.State.Status);
			// A single file lands directly in the remote directory.
			Assert.Equal(new[] { "a.txt 5" }, Blobs("files/T001/FullPath/"));

			TransferJobResult items = await client.UploadItemsAsync(Guid.NewGuid(),
				Items(new TransferEntity(new FilePath(Local("src", "sub", "b.txt")), new FilePath("listed/b.txt"))), remote, new UploadListOfItemsOptions(), new Seen().Handler, CancellationToken.None);
			Assert.Equal("Succeeded", items.State.Status);
			Assert.Equal(new[] { "a.txt 5", "listed/b.txt 3000" }, Blobs("files/T001/FullPath/"));

			Directory.CreateDirectory(Local("back"));
			// Only the file name is kept locally, with none of the remote folders.
			TransferJobResult down = await client.DownloadFileAsync(Guid.NewGuid(), new FilePath(@"\\files\T001\FullPath\listed\b.txt"), new DirectoryPath(Local("back")), new DownloadFileOptions(), new Seen().Handler, CancellationToken.None);
			Assert.Equal("Succeeded", down.State.Status);
			Assert.Equal(new[] { "b.txt" }, Files(Local("back")));
		}

		[Fact]
		public async Task JobBasedClientUploadsItemsIntoAnExistingJobAndResumesItById()
		{
			ITransferJobClient client = TransferClientBuilder.JobBasedWorkflow.WithAuthentication(_auth).WithClientName("t045").WithStagingExplorerContext().Build();
			Guid first = Guid.NewGuid(), job = Guid.NewGuid();
			await new TransferJobBuilder(_auth).NewJob().CreateUploadDirectoryJobAsync(first, new DirectoryPath(@"\\files\T001\Items"));
			// The job takes its path from first, and both uploads below go into that same job id
			// and add up.
			await new TransferJobBuilder(_auth).FromExistingJob(first).CreateUploadJobAsync(job);

			TransferJobResult one = await client.UploadItemsAsync(job, Items(new TransferEntity(new FilePath(Local("src", "a.txt")), new FilePath("x/a.txt"))), new Seen().Handler, CancellationToken.None);
			TransferJobResult two = await client.UploadItemsAsync(job, Items(new TransferEntity(new FilePath(Local("src", "sub", "b.txt")), new FilePath("y/b.txt"))), new Seen().Handler, CancellationToken.None);

			Assert.Equal("Succeeded", one.State.Status);
			Assert.Equal("Succeeded", two.State.Status);
			Assert.Equal(new[] { "x/a.txt 5", "y/b.txt 3000" }, Blobs("files/T001/Items/"));
		}

		[Fact]
		public async Task FullPathClientCopiesACloudLocationIntoTheFileshare()
		{
			_storage.Container.GetBlobClient("incoming/c1.txt").Upload(BinaryData.FromString("c1"));
			_storage.Container.GetBlobClient("incoming/d/c2.txt").Upload(BinaryData.FromString("c22"));
			ITransferFullPathClient client = TransferClientBuilder.FullPathWorkflow.WithAuthentication(_auth).WithClientName("t045").WithStagingExplorerContext().Build();
			var seen = new Seen();

			// The location is container address, folder and SAS query; everything below "incoming"
			// is copied with its relative paths, e.g. d/c2.txt.
			TransferJobResult result = await client.CloudUploadAsync(Guid.NewGuid(), new CloudLocation($"{_storage.Container.Uri}/incoming?{_storage.Service.SasToken}"),
				new DirectoryPath(@"\\files\T001\Cloud"), new CloudUploadOptions(), seen.Handler, CancellationToken.None);

			Assert.Equal("Succeeded", result.State.Status);
			Assert.Equal(2, result.TotalFilesTransferred);
			Assert.Equal(new[] { "c1.txt 2", "d/c2.txt 3" }, Blobs("files/T001/Cloud/"));
			// 2 + 3 bytes = 5.
			Assert.Contains(seen.Statistics, s => s.CurrentItemsTransferred == 2 && s.CurrentBytesTransferred == 5);
		}

		[Fact]
		public async Task DiagnosticClientMeasuresTheThroughputOfGeneratedTestData()
		{
			ITransferDiagnosticClient client = TransferClientBuilder.DiagnosticWorkflow.WithAuthentication(_auth).WithClientName("t045").WithStagingExplorerContext().Build();
			Guid id = Guid.NewGuid();

			// Three generated files of 100 bytes each are written below
			// files/transfer/Throughput-check-{id}/ on the fileshare \\files.
			DiagnosticJobResult result = await client.RunThroughputCheckUploadAsync(id, new FileshareHost(@"\\files"),
				new ThroughputCheckUploadDirectoryOptions { FilesCount = 3, FileSize = 100 }, new Seen().Handler, CancellationToken.None);

			Assert.True(result.IsSuccess, result.FailureReason);
			Assert.True(result.AverageTransferRate > 0);
			Assert.Equal(3, Blobs($"files/transfer/Throughput-check-{id}/").Length);
		}

		[Fact]
		public async Task AThroughputCheckWithoutFilesAndACloudUploadIntoADownloadJobAreRefused()
		{
			ITransferDiagnosticClient diagnostic = TransferClientBuilder.DiagnosticWorkflow.WithAuthentication(_auth).WithClientName("t045").WithStagingExplorerContext().Build();
			// A FilesCount of 0 is refused with ArgumentException before anything is transferred.
			await Assert.ThrowsAsync<ArgumentException>(() => diagnostic.RunThroughputCheckUploadAsync(Guid.NewGuid(), new FileshareHost(@"\\files"),
				new ThroughputCheckUploadDirectoryOptions { FilesCount = 0 }, new Seen().Handler, CancellationToken.None));

			Guid download = Guid.NewGuid();
			await new TransferJobBuilder(_auth).NewJob().CreateDownloadDirectoryJobAsync(download, new DirectoryPath(@"\\files\T001\Down"));
			ITransferFullPathClient client = TransferClientBuilder.FullPathWorkflow.WithAuthentication(_auth).WithClientName("t045").WithStagingExplorerContext().Build();
			// A cloud upload into a job that was registered for download is refused with
			// RegisterTransferException.
			await Assert.ThrowsAsync<RegisterTransferException>(() => client.CloudUploadAsync(download, new CloudLocation($"{_storage.Container.Uri}/none?{_storage.Service.SasToken}"),
				new DirectoryPath(@"\\files\T001\Down"), new CloudUploadOptions(), new Seen().Handler, CancellationToken.None));
		}

		[Fact]
		public async Task ADirectoryDownloadWhoseDataLakeIsUnreachableEndsWhenCancelled()
		{
			ITransferFullPathClient client = TransferClientBuilder.FullPathWorkflow.WithAuthentication(_auth).WithClientName("t045").WithStagingExplorerContext().Build();
			var remote = new DirectoryPath(@"\\files\T001\NoLake");
			await client.UploadFileAsync(Guid.NewGuid(), new FilePath(Local("src", "a.txt")), remote, new UploadFileOptions(), new Seen().Handler, CancellationToken.None);
			Directory.CreateDirectory(Local("back"));
			using (_storage.StopDataLake())
			using (var cancel = new CancellationTokenSource(TimeSpan.FromSeconds(5)))
			{
				// The listing is retried (10 tries, up to 2 min apart, as the Data Lake client is set up);
				// cancelling ends the job: thrown, or with a state that depends on where it lands.
				var watch = System.Diagnostics.Stopwatch.StartNew();
				try
				{
					// Without SkipTopLevelDirectory, the remote folder name NoLake is kept
					// locally.
					await client.DownloadDirectoryAsync(Guid.NewGuid(), remote, new DirectoryPath(Local("back")), new DownloadDirectoryOptions(), new Seen().Handler, cancel.Token);
				}
				catch (OperationCanceledException)
				{
				}

				// The 60 s bound is far below the retry schedule, so passing shows that cancelling
				// ended the job; the final state is not checked.
				Assert.True(watch.Elapsed < TimeSpan.FromSeconds(60), watch.Elapsed.ToString());
			}

			// The files arrived all the same.
			Assert.Equal(new[] { "NoLake/a.txt" }, Files(Local("back")));
		}

		[Fact]
		public async Task AMissingItemIsReportedAsFailedNotThrown()
		{
			ITransferFullPathClient client = TransferClientBuilder.FullPathWorkflow.WithAuthentication(_auth).WithClientName("t045").WithStagingExplorerContext().Build();
			var seen = new Seen();

			TransferJobResult result = await client.UploadItemsAsync(Guid.NewGuid(),
				Items(new TransferEntity(new FilePath(Local("src", "a.txt")), new FilePath("ok/a.txt")), new TransferEntity(new FilePath(Local("src", "gone.txt")), new FilePath("ok/gone.txt"))),
				new DirectoryPath(@"\\files\T001\Failing"), new UploadListOfItemsOptions(), seen.Handler, CancellationToken.None);

			// One of the two items is missing; the job reports it as failed and ends in
			// TransferJobFailed instead of throwing.
			Assert.Equal(1, result.TotalFilesTransferred);
			Assert.Equal(1, result.TotalFilesFailed);
			Assert.IsType<TransferJobFailed>(result.State);
			TransferItemState failed = Assert.Single(seen.Failed);
			// The failed item's Source is the local path.
			Assert.EndsWith("gone.txt", failed.Source);
			Assert.NotNull(failed.Exception);
		}
	}
}
