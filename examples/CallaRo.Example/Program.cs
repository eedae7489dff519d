// Example: a caller of the transfer SDK. It runs against local stand-ins: the Azurite blob
// emulator (azurite-blob on PATH) as the storage, and the transfer-service stand-in on 127.0.0.1,
// which hands out the Azurite container address and a SAS made here from the emulator account key,
// and a listener that takes the SDK's telemetry.
// It uploads a directory it makes with a job-based client, then items into the same job, downloads
// it back, then does the same with a full-path client, with a file, items (one missing: reported as
// failed, not thrown), a cloud upload, and a throughput check, printing progress and the results.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Azure.Storage;
using Azure.Storage.Blobs;
using Azure.Storage.Sas;
using CallaRo;
using CallaRo.Core.ProgressReporting;
using CallaRo.Interfaces.Authentication;
using CallaRo.Interfaces.Options;
using CallaRo.Interfaces.Paths;
using CallaRo.Interfaces.ProgressReporting;
using TransferService;

internal static class Program
{
	// The storage address must name the account in its host (account.blob.host/container), so the
	// example reaches Azurite through callaro.blob.localhost, and the Data Lake stand-in through
	// callaro.dfs.localhost on the same port: they must resolve to 127.0.0.1 and 127.0.0.2
	// (/etc/hosts lines; .ci/run adds them).
	private const string Account = "callaro";

	private sealed class Authentication : IRelativityAuthenticationProvider
	{
		public Authentication(Uri baseAddress) => BaseAddress = baseAddress;

		public Uri BaseAddress { get; }

		public Task<RelativityCredentials> GetCredentialsAsync(CancellationToken cancellationToken) =>
			Task.FromResult(new RelativityCredentials("example-token"));
	}

	private static async Task<int> Main()
	{
		string work = Path.Combine(Path.GetTempPath(), "callaro-example-" + Guid.NewGuid().ToString("N").Substring(0, 8));
		string key = Convert.ToBase64String(Enumerable.Range(0, 64).Select(i => (byte)(i * 5 + 1)).ToArray());
		using Process azurite = StartAzurite(Path.Combine(work, "azurite"), key, out Uri account);
		try
		{
			// The storage container and a SAS for it; the transfer service hands both to the SDK.
			var container = new BlobContainerClient(new Uri(account, "/transfers"), new StorageSharedKeyCredential(Account, key));
			await container.CreateIfNotExistsAsync();
			string sas = new BlobSasBuilder(BlobContainerSasPermissions.All, DateTimeOffset.UtcNow.AddHours(1)) { BlobContainerName = "transfers" }
				.ToSasQueryParameters(new StorageSharedKeyCredential(Account, key)).ToString();
			// Directory listings go to the storage's Data Lake endpoint, which the emulator lacks.
			using DataLakeEndpoint dataLake = new DataLakeEndpoint(account).Start();
			using HttpListener telemetry = StartTelemetryListener(out string telemetryAddress);
			using TransferServiceHost service = new TransferServiceHost(TransferServiceHost.FreePort(), container.Uri.ToString(), sas, telemetryAddress).Start();
			var auth = new Authentication(service.BaseAddress);

			string source = Path.Combine(work, "source");
			Directory.CreateDirectory(Path.Combine(source, "sub"));
			File.WriteAllText(Path.Combine(source, "a.txt"), "first file");
			File.WriteAllText(Path.Combine(source, "sub", "b.txt"), new string('b', 50000));

			// Job-based: register a new upload job for a fileshare directory, upload, download back.
			var jobClient = TransferClientBuilder.JobBasedWorkflow.WithAuthentication(auth).WithClientName("example").WithStagingExplorerContext().Build();
			Guid uploadJob = Guid.NewGuid();
			await new TransferJobBuilder(auth).NewJob().CreateUploadDirectoryJobAsync(uploadJob, new DirectoryPath(@"\\files\T001\Example\job-based"));
			Print("job-based upload", await jobClient.UploadDirectoryAsync(uploadJob, new DirectoryPath(source), new UploadDirectoryOptions(), Progress(), CancellationToken.None));
			// The same job, resumed by its id: a list of items into it.
			Print("job-based upload items", await jobClient.UploadItemsAsync(uploadJob, Items(new TransferEntity(new FilePath(Path.Combine(source, "a.txt")), new FilePath("items/a.txt"))), Progress(), CancellationToken.None));
			Guid downloadJob = Guid.NewGuid();
			await new TransferJobBuilder(auth).FromExistingJob(uploadJob).CreateDownloadJobAsync(downloadJob);
			string back = Path.Combine(work, "job-based-back");
			Directory.CreateDirectory(back);
			Print("job-based download", await jobClient.DownloadDirectoryAsync(downloadJob, new DirectoryPath(back), new DownloadDirectoryOptions(), Progress(), CancellationToken.None));
			ListFiles(back);

			// Full-path: the fileshare directory is given with each call.
			var fullPathClient = TransferClientBuilder.FullPathWorkflow.WithAuthentication(auth).WithClientName("example").WithStagingExplorerContext().Build();
			var remote = new DirectoryPath(@"\\files\T001\Example\full-path");
			Print("full-path upload", await fullPathClient.UploadDirectoryAsync(Guid.NewGuid(), new DirectoryPath(source), remote, new UploadDirectoryOptions(), Progress(), CancellationToken.None));
			string back2 = Path.Combine(work, "full-path-back");
			Directory.CreateDirectory(back2);
			Print("full-path download", await fullPathClient.DownloadDirectoryAsync(Guid.NewGuid(), remote, new DirectoryPath(back2), new DownloadDirectoryOptions(), Progress(), CancellationToken.None));
			ListFiles(back2);
			Print("full-path upload file", await fullPathClient.UploadFileAsync(Guid.NewGuid(), new FilePath(Path.Combine(source, "a.txt")), remote, new UploadFileOptions(), Progress(), CancellationToken.None));
			Print("full-path download file", await fullPathClient.DownloadFileAsync(Guid.NewGuid(), new FilePath(@"\\files\T001\Example\full-path\a.txt"), new DirectoryPath(back2), new DownloadFileOptions(), Progress(), CancellationToken.None));
			// A missing item is reported through the progress handler and the result's state, not thrown.
			Print("full-path upload items", await fullPathClient.UploadItemsAsync(Guid.NewGuid(), Items(
				new TransferEntity(new FilePath(Path.Combine(source, "sub", "b.txt")), new FilePath("listed/b.txt")),
				new TransferEntity(new FilePath(Path.Combine(source, "missing.txt")), new FilePath("listed/missing.txt"))), remote, new UploadListOfItemsOptions(), Progress(), CancellationToken.None));
			// Cloud upload: the transfer service copies the blobs below a cloud address into the fileshare.
			await container.GetBlobClient("incoming/c.txt").UploadAsync(BinaryData.FromString("from the cloud"));
			Print("full-path cloud upload", await fullPathClient.CloudUploadAsync(Guid.NewGuid(), new CloudLocation($"{container.Uri}/incoming?{sas}"), remote, new CloudUploadOptions(), Progress(), CancellationToken.None));

			// Diagnostic: a throughput check with generated test data.
			var diagnosticClient = TransferClientBuilder.DiagnosticWorkflow.WithAuthentication(auth).WithClientName("example").WithStagingExplorerContext().Build();
			DiagnosticJobResult check = await diagnosticClient.RunThroughputCheckUploadAsync(Guid.NewGuid(), new FileshareHost(@"\\files"), new ThroughputCheckUploadDirectoryOptions { FilesCount = 5, FileSize = 100000 }, Progress(), CancellationToken.None);
			Console.WriteLine($"throughput check: {(check.IsSuccess ? $"{check.AverageTransferRate:0.00} Mbit/s" : check.FailureReason)}");
			return 0;
		}
		finally
		{
			azurite.Kill();
			azurite.WaitForExit(5000);
			try { Directory.Delete(work, true); } catch (IOException) { }
		}
	}

	private static async IAsyncEnumerable<TransferEntity> Items(params TransferEntity[] items)
	{
		foreach (TransferEntity item in items)
		{
			await Task.Yield();
			yield return item;
		}
	}

	private static ITransferProgressHandler Progress() => TransferProgressHandlerBuilder.Instance
		.OnSucceededItem(i => Console.WriteLine($"  ok      {i.Source} -> {i.Destination}"))
		.OnFailedItem(i => Console.WriteLine($"  failed  {i.Source}: {i.Exception?.Message}"))
		.OnSkippedItem(i => Console.WriteLine($"  skipped {i.Source}"))
		.OnStatistics(s => Console.WriteLine($"  {s.CurrentItemsTransferred} items, {s.CurrentBytesTransferred} bytes"))
		.OnProgressSteps(steps => Console.WriteLine("  steps: " + string.Join(", ", steps.Select(s => $"{s.Name} {s.State} {s.PercentageProgress:0}%"))))
		.Create();

	private static void Print(string what, TransferJobResult result) =>
		Console.WriteLine($"{what}: {result.State.Status}, {result.TotalFilesTransferred} files / {result.TotalBytes} bytes transferred, {result.TotalFilesFailed} failed, {result.TotalFilesSkipped} skipped, {result.Elapsed.TotalSeconds:0.0} s");

	private static void ListFiles(string directory)
	{
		foreach (string file in Directory.GetFiles(directory, "*", SearchOption.AllDirectories))
		{
			Console.WriteLine($"  {file.Substring(directory.Length + 1)} ({new FileInfo(file).Length} bytes)");
		}
	}

	/// <summary>
	/// A plain stand-in for the telemetry (OpenTelemetry) endpoint: accepts and drops whatever it is sent.
	/// </summary>
	private static HttpListener StartTelemetryListener(out string address)
	{
		address = $"http://127.0.0.1:{TransferServiceHost.FreePort()}/";
		var listener = new HttpListener();
		listener.Prefixes.Add(address);
		listener.Start();
		_ = Task.Run(async () =>
		{
			while (listener.IsListening)
			{
				try
				{
					HttpListenerContext context = await listener.GetContextAsync();
					context.Request.InputStream.CopyTo(Stream.Null);
					context.Response.StatusCode = 200;
					context.Response.Close();
				}
				catch (Exception) when (!listener.IsListening)
				{
				}
			}
		});
		return listener;
	}

	private static Process StartAzurite(string location, string key, out Uri account)
	{
		Directory.CreateDirectory(location);
		var start = new ProcessStartInfo("azurite-blob", $"--blobHost 127.0.0.1 --blobPort 0 --location \"{location}\" --skipApiVersionCheck --loose --disableTelemetry")
		{
			UseShellExecute = false,
			RedirectStandardOutput = true,
			RedirectStandardError = true,
		};
		start.EnvironmentVariables["AZURITE_ACCOUNTS"] = $"{Account}:{key}";
		var listening = new TaskCompletionSource<Uri>();
		var process = new Process { StartInfo = start };
		process.OutputDataReceived += (s, e) =>
		{
			Match match = Regex.Match(e.Data ?? string.Empty, @"listens on (http://127\.0\.0\.1:\d+)");
			if (match.Success)
			{
				listening.TrySetResult(new Uri($"http://{Account}.blob.localhost:{new Uri(match.Groups[1].Value).Port}"));
			}
		};
		process.ErrorDataReceived += (s, e) => { };
		process.Start();
		process.BeginOutputReadLine();
		process.BeginErrorReadLine();
		if (!listening.Task.Wait(TimeSpan.FromSeconds(60)))
		{
			process.Kill();
			throw new InvalidOperationException("Azurite did not start");
		}

		account = listening.Task.Result;
		return process;
	}
}
