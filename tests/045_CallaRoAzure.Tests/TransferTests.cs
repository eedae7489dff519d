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
using CallaRo.Interfaces.Options;
using CallaRo.Interfaces.Paths;
using CallaRo.Interfaces.ProgressReporting;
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
		private readonly DataLakeEndpoint _dataLake;

		public Storage()
		{
			try
			{
				var key = new StorageSharedKeyCredential(_azurite.AccountName, _azurite.AccountKey);
				Container = new BlobContainerClient(new Uri(_azurite.AccountUri, "/transfers"), key);
				Container.CreateIfNotExists();
				string sas = new BlobSasBuilder(BlobContainerSasPermissions.All, DateTimeOffset.UtcNow.AddHours(1)) { BlobContainerName = "transfers" }.ToSasQueryParameters(key).ToString();
				_dataLake = new DataLakeEndpoint(_azurite.AccountUri).Start();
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

		public void Dispose()
		{
			Service?.Dispose();
			_dataLake?.Dispose();
			_azurite.Dispose();
		}
	}

	public class TransferTests : IClassFixture<Storage>, IDisposable
	{
		private readonly Storage _storage;
		private readonly Auth _auth;
		private readonly string _root = Path.Combine(Path.GetTempPath(), "callaro045-" + Guid.NewGuid().ToString("N"));

		public TransferTests(Storage storage)
		{
			_storage = storage;
			_auth = new Auth(storage.Service.BaseAddress);
			Directory.CreateDirectory(Path.Combine(_root, "src", "sub"));
			File.WriteAllText(Path.Combine(_root, "src", "a.txt"), "alpha");
			File.WriteAllText(Path.Combine(_root, "src", "sub", "b.txt"), new string('b', 3000));
		}

		public void Dispose()
		{
			try
			{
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
			public ConcurrentQueue<TransferItemState> Succeeded { get; } = new ConcurrentQueue<TransferItemState>();

			public ConcurrentQueue<TransferItemState> Failed { get; } = new ConcurrentQueue<TransferItemState>();

			public ConcurrentQueue<TransferJobStatistics> Statistics { get; } = new ConcurrentQueue<TransferJobStatistics>();

			public ConcurrentQueue<string> Steps { get; } = new ConcurrentQueue<string>();

			public ITransferProgressHandler Handler => TransferProgressHandlerBuilder.Instance
				.OnSucceededItem(Succeeded.Enqueue)
				.OnFailedItem(Failed.Enqueue)
				.OnStatistics(Statistics.Enqueue)
				.OnProgressSteps(steps => { foreach (StepProgress s in steps) Steps.Enqueue(s.Name + " " + s.State); })
				.Create();
		}

		private string Local(params string[] parts) => Path.Combine(new[] { _root }.Concat(parts).ToArray());

		private static string[] Files(string directory) =>
			Directory.GetFiles(directory, "*", SearchOption.AllDirectories).Select(f => f.Substring(directory.Length + 1).Replace('\\', '/')).OrderBy(f => f).ToArray();

		private string[] Blobs(string prefix) => _storage.Container.GetBlobs(BlobTraits.None, BlobStates.None, prefix, default).Select(b => b.Name.Substring(prefix.Length) + " " + b.Properties.ContentLength).OrderBy(n => n).ToArray();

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
			await new TransferJobBuilder(_auth).NewJob().CreateUploadDirectoryJobAsync(upload, new DirectoryPath(@"\\files\T001\JobBased"));
			var seen = new Seen();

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
			Assert.Equal(new[] { "a.txt 5" }, Blobs("files/T001/FullPath/"));

			TransferJobResult items = await client.UploadItemsAsync(Guid.NewGuid(),
				Items(new TransferEntity(new FilePath(Local("src", "sub", "b.txt")), new FilePath("listed/b.txt"))), remote, new UploadListOfItemsOptions(), new Seen().Handler, CancellationToken.None);
			Assert.Equal("Succeeded", items.State.Status);
			Assert.Equal(new[] { "a.txt 5", "listed/b.txt 3000" }, Blobs("files/T001/FullPath/"));

			Directory.CreateDirectory(Local("back"));
			TransferJobResult down = await client.DownloadFileAsync(Guid.NewGuid(), new FilePath(@"\\files\T001\FullPath\listed\b.txt"), new DirectoryPath(Local("back")), new DownloadFileOptions(), new Seen().Handler, CancellationToken.None);
			Assert.Equal("Succeeded", down.State.Status);
			Assert.Equal(new[] { "b.txt" }, Files(Local("back")));
		}

		[Fact]
		public async Task AMissingItemIsReportedAsFailedNotThrown()
		{
			ITransferFullPathClient client = TransferClientBuilder.FullPathWorkflow.WithAuthentication(_auth).WithClientName("t045").WithStagingExplorerContext().Build();
			var seen = new Seen();

			TransferJobResult result = await client.UploadItemsAsync(Guid.NewGuid(),
				Items(new TransferEntity(new FilePath(Local("src", "a.txt")), new FilePath("ok/a.txt")), new TransferEntity(new FilePath(Local("src", "gone.txt")), new FilePath("ok/gone.txt"))),
				new DirectoryPath(@"\\files\T001\Failing"), new UploadListOfItemsOptions(), seen.Handler, CancellationToken.None);

			Assert.Equal(1, result.TotalFilesTransferred);
			Assert.Equal(1, result.TotalFilesFailed);
			Assert.NotEqual("Succeeded", result.State.Status);
			TransferItemState failed = Assert.Single(seen.Failed);
			Assert.EndsWith("gone.txt", failed.Source);
			Assert.NotNull(failed.Exception);
		}
	}
}
