/*
 * Tests the core transfer library against a small real tree in a per-instance temp folder. The
 * tree holds src/a.txt (5 bytes), src/skip.tmp, src/sub/b.txt (6 bytes) and an empty src/sub/empty
 * folder, and Dispose removes it all. Enumeration tests walk the tree through EnumerateSource with
 * and without an exclusion policy, and one feeds WindowsNodeEnumerator a scripted native listing
 * instead of the disk. Other tests cover node creation, IO exception adaptation, the quality-check
 * pipeline driven by a fake transfer's progress subject, status-handler routing, telemetry sinks
 * and jobs, and the progress completion guard. ToListAsync drains each async sequence so results
 * can be asserted as lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core.Dto;
using Relativity.TransferApi.Core.Enumeration.Adapters;
using Relativity.TransferApi.Core.Exceptions.Adapters;
using Relativity.TransferApi.Core.Enumeration.Enumerators;
using Relativity.TransferApi.Core.Enumeration.Native;
using Relativity.TransferApi.Core.Interfaces.Dto;
using Relativity.TransferApi.Core.Interfaces.Enumeration.Native;
using Relativity.TransferApi.Core.Interfaces.Telemetry;
using Relativity.TransferApi.Core.Interfaces.Transfers;
using Relativity.TransferApi.Core.Nodes;
using Relativity.TransferApi.Core.QualityCheck;
using Relativity.TransferApi.Core.Telemetry.Events;
using Relativity.TransferApi.Core.Telemetry.Jobs;
using Relativity.TransferApi.Core.Telemetry.Sinks.File;
using Relativity.TransferApi.Core.Transfers;
using Relativity.TransferApi.Core.Transfers.ProgressReporting;
using Relativity.TransferApi.Core.Utility;
using Relativity.TransferApi.Interfaces;
using Relativity.TransferApi.Interfaces.Dto;
using Relativity.TransferApi.Interfaces.Policies;
using Serilog;
using Xunit;

namespace Relativity.TransferApi.Core.Tests
{
	public sealed class CoreJobTests : IDisposable
	{
		private readonly string _root = Path.Combine(Path.GetTempPath(), "tapi-core-" + Guid.NewGuid().ToString("N"));

		public CoreJobTests()
		{
			// A single call creates src, src/sub and the empty leaf folder.
			Directory.CreateDirectory(Path.Combine(_root, "src", "sub", "empty"));
			File.WriteAllText(Path.Combine(_root, "src", "a.txt"), "alpha");
			File.WriteAllText(Path.Combine(_root, "src", "skip.tmp"), "temp");
			File.WriteAllText(Path.Combine(_root, "src", "sub", "b.txt"), "bravo!");
		}

		public void Dispose() => Directory.Delete(_root, recursive: true);

		/// <summary>
		/// Excludes by an ordinal, case-sensitive ".tmp" suffix on the absolute path.
		/// </summary>
		private sealed class ExcludeTmp : IFileExclusionPolicy
		{
			public Task<bool> ShouldExcludeAsync(IReadOnlyReference sourceItemReference) =>
				Task.FromResult(sourceItemReference.AbsolutePath.EndsWith(".tmp", StringComparison.Ordinal));
		}

		/// <summary>
		/// Recursive is set so sub and its contents are walked.
		/// </summary>
		private TransferOptions Options(IFileExclusionPolicy exclusion) =>
			new TransferOptions { ExclusionPolicy = exclusion, Recursive = true };

		[Fact]
		public async Task EnumeratesALocalTreeWithTheExclusionPolicy()
		{
			IDirectory source = NodeBuilder.Instance.WithAbsolutePath(Path.Combine(_root, "src")).Create<IDirectory>();

			var all = await ToListAsync(new EnumerateSource(new[] { source }, Options(new NoPathExclusionPolicy()), Log.Logger).ExecuteAsync(CancellationToken.None));
			var kept = await ToListAsync(new EnumerateSource(new[] { source }, Options(new ExcludeTmp()), Log.Logger).ExecuteAsync(CancellationToken.None));

			// Names are sorted before comparing, so the test does not depend on enumeration order.
			Assert.Equal(new[] { "a.txt", "b.txt", "skip.tmp" }, all.OfType<IFile>().Select(f => f.Name).OrderBy(n => n));
			Assert.Equal(new[] { "a.txt", "b.txt" }, kept.OfType<IFile>().Select(f => f.Name).OrderBy(n => n));
			IFile b = kept.OfType<IFile>().Single(f => f.Name == "b.txt");
			// "bravo!" is 6 characters, so 6 bytes on disk.
			Assert.Equal(6, b.Size);
			Assert.Equal(Path.Combine(_root, "src", "sub", "b.txt"), b.AbsolutePath);
			// The empty directory comes out as a node of its own so it can be created remotely.
			Assert.Contains(kept, n => n is IDirectory d && d.Name == "empty");
		}

		[Fact]
		public async Task ALinkWithARelativeTargetGetsTheSizeOfItsTarget()
		{
			// Creates a symbolic link with the ln command, so this test needs a Unix-like host.
			// The target ../a.txt is relative to the link's own folder, sub.
			using (var ln = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("ln", "-s ../a.txt link.txt")
				{ WorkingDirectory = Path.Combine(_root, "src", "sub"), UseShellExecute = false }))
			{
				ln.WaitForExit();
			}

			IDirectory source = NodeBuilder.Instance.WithAbsolutePath(Path.Combine(_root, "src")).Create<IDirectory>();
			var nodes = await ToListAsync(new EnumerateSource(new[] { source }, Options(new NoPathExclusionPolicy()), Log.Logger).ExecuteAsync(CancellationToken.None));

			// 5 is the length of "alpha": the relative target was resolved against sub, and the
			// file size of a.txt was reported rather than the link's own size.
			Assert.Equal(5, nodes.OfType<IFile>().Single(f => f.Name == "link.txt").Size);
		}

		private sealed class FakeFindHandle : SafeFindHandle
		{
			/// <summary>
			/// A non-zero handle value stands in for a real find handle. Releasing it does nothing,
			/// since no OS handle is behind it.
			/// </summary>
			public FakeFindHandle() => SetHandle((IntPtr)1);
			protected override bool ReleaseHandle() => true;
		}

		/// <summary>Plays back a fixed directory listing in place of the native find calls.</summary>
		private sealed class FakeListing : INativeMethods
		{
			/// <summary>
			/// Entries are handed out in the order given, one per find call, and each is used once.
			/// </summary>
			private readonly Queue<(string Name, FileAttributes Attributes)> _entries;
			public FakeListing(params (string, FileAttributes)[] entries) => _entries = new Queue<(string, FileAttributes)>(entries);
			/// <summary>
			/// FindFirstFile takes the first entry through FindNextFile and returns null when the
			/// listing is empty.
			/// </summary>
			public SafeFindHandle FindFirstFile(string fileName, NativeFindData data) =>
				FindNextFile(null, data) ? new FakeFindHandle() : null;
			public bool FindNextFile(SafeFindHandle hndFindFile, NativeFindData data)
			{
				// Returns false once the queue is empty, as the native call does at the end of a
				// listing; otherwise it writes the next name and attributes into data.
				if (_entries.Count == 0)
				{
					return false;
				}

				(data.cFileName, data.dwFileAttributes) = _entries.Dequeue();
				return true;
			}
			public bool FindClose(IntPtr handle) => true;
			/// <summary>
			/// Attribute and size lookups throw, so any call to them during the listing would fail
			/// the test.
			/// </summary>
			public uint GetFileAttributes(string lpFileName) => throw new NotSupportedException();
			public NativeGetFileSizeResult GetFileSize(string fileName) => throw new NotSupportedException();
		}

		[Fact]
		public void WindowsListingGoesOnPastALinkedFolder()
		{
			IDirectory source = NodeBuilder.Instance.WithAbsolutePath(Path.Combine(_root, "src")).Create<IDirectory>();
			// The scripted listing is the two dot entries, then a folder flagged as a reparse
			// point, then a plain file.
			var listing = new FakeListing((".", FileAttributes.Directory), ("..", FileAttributes.Directory),
				("linked", FileAttributes.Directory | FileAttributes.ReparsePoint), ("a.txt", FileAttributes.Normal));

			var names = new List<string>();
			using (var enumerator = new WindowsNodeEnumerator(source, new CachedNozallaNorry(), listing, Polly.Policy.NoOp(), Log.Logger, CancellationToken.None))
			{
				while (enumerator.MoveNext())
				{
					names.Add(enumerator.Current.Name);
				}
			}

			// Only a.txt comes out: the dot entries and the linked folder are skipped, and the
			// entry after the link is still reached.
			Assert.Equal(new[] { "a.txt" }, names);
		}

		[Fact]
		public void NodeBuilderChecksThePathExists()
		{
			// The existence check happens at Create, so a missing path throws there.
			Assert.Throws<Relativity.TransferApi.Interfaces.Exceptions.PathDoesNotExistException>(
				() => NodeBuilder.Instance.WithAbsolutePath(Path.Combine(_root, "nope")).Create<IDirectory>());
			IFile file = NodeBuilder.Instance.WithAbsolutePath(Path.Combine(_root, "src", "a.txt")).Create<IFile>();
			// Create<IFile> reads the size from disk: 5 for "alpha".
			Assert.Equal(5, file.Size);
		}

		[Fact]
		public void AFileHeldOpenElsewhereIsReportedAsUsedByAnotherProcess()
		{
			string path = Path.Combine(_root, "src", "a.txt");
			// FileShare.None makes any other open of the file fail while this stream is alive.
			using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
			{
				IOException held = Assert.ThrowsAny<IOException>(() => new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read));
				// The adapter maps the raw sharing failure to the library's own exception type.
				Assert.IsType<Relativity.TransferApi.Interfaces.Exceptions.FileUsedByAnotherProcessException>(new IoExceptionAdapter(Log.Logger).Adapt(held));
			}
		}

		/// <summary>
		/// Progress flows through a Subject: Report pushes an item and Complete ends the stream.
		/// ExecuteAsync throws, so the pipeline may only subscribe, never run the transfer.
		/// </summary>
		private sealed class FakeTransfer : ITransfer
		{
			private readonly Subject<TransferProgress> _progress = new Subject<TransferProgress>();
			public Guid CorrelationId { get; } = Guid.NewGuid();
			public TransferDirection Direction => TransferDirection.Upload;
			public TransferObjectType ObjectType => TransferObjectType.Directory;
			public IEnumerable<INode> Source { get; set; }
			public INode Destination { get; set; }
			public TransferOptions Configuration { get; set; }
			public IDisposable Subscribe(IObserver<TransferProgress> observer) => _progress.Subscribe(observer);
			public void Report(TransferProgress progress) => _progress.OnNext(progress);
			public void Complete() => _progress.OnCompleted();
			public Task<RawTransferResult> ExecuteAsync(CancellationToken cancellationToken) => throw new NotSupportedException();
			public void Dispose() => _progress.Dispose();
		}

		[Fact]
		public async Task QualityCheckRunsOverSourceAndReportedItems()
		{
			IDirectory source = NodeBuilder.Instance.WithAbsolutePath(Path.Combine(_root, "src")).Create<IDirectory>();
			using var transfer = new FakeTransfer { Source = new[] { source }, Configuration = Options(new NoPathExclusionPolicy()) };

			IQualityCheckPipelineFactoryAccess pipeline = new IQualityCheckPipelineFactoryAccess(new QualityCheckPipelineFactory(Log.Logger).Create(transfer, CancellationToken.None));
			await pipeline.Pipeline.InitAsync();
			// The run is started before anything is reported because a Subject does not replay
			// items to later subscribers.
			Task<QualityCheckResult> run = pipeline.Pipeline.ExecuteAsync(CancellationToken.None);
			// One item pairs the source a.txt with a destination whose metadata carries a
			// ContentMD5 value.
			transfer.Report(new TransferProgress(transfer.CorrelationId, DateTime.UtcNow,
				new TransferItemReference(Path.Combine(_root, "src", "a.txt"), isFile: true),
				new TransferItemReference("https://store/a.txt", null, new Dictionary<string, object> { ["ContentMD5"] = "md5" }, isFile: true),
				(ItemWritingStatus?)null));
			// Completing the stream is what lets the pipeline's run finish.
			transfer.Complete();

			QualityCheckResult result = await run;
			Assert.NotNull(result);
		}

		/// <summary>
		/// Holder that only exposes the pipeline built by the factory.
		/// </summary>
		private sealed class IQualityCheckPipelineFactoryAccess
		{
			public IQualityCheckPipelineFactoryAccess(Relativity.TransferApi.Core.Interfaces.QualityCheck.IQualityCheckPipeline pipeline) => Pipeline = pipeline;
			public Relativity.TransferApi.Core.Interfaces.QualityCheck.IQualityCheckPipeline Pipeline { get; }
		}

		[Fact]
		public async Task DestinationRecordsCarryStatusAndChecksum()
		{
			var create = new CreateQcRecordFromDestination();
			var source = new TransferItemReference("/src/a.txt", isFile: true);
			var destination = new TransferItemReference("https://store/a.txt", null, new Dictionary<string, object> { ["ContentMD5"] = "abc==" }, isFile: true);

			// The cast on null selects the constructor taking an ItemWritingStatus; this report
			// counts as a successful item.
			QualityCheckRecord ok = await create.ExecuteAsync(new TransferProgress(Guid.Empty, DateTime.UtcNow, source, destination, (ItemWritingStatus?)null), CancellationToken.None);
			// The failed report's destination has no metadata and carries an IOException with
			// ItemFailed.
			QualityCheckRecord failed = await create.ExecuteAsync(new TransferProgress(Guid.Empty, DateTime.UtcNow, source, new TransferItemReference("https://store/a.txt"), new IOException("disk"), TransferProgressType.ItemFailed), CancellationToken.None);

			Assert.Equal("abc==", ok.Checksum);
			Assert.Equal(QcItemStatus.Transferred, ok.Status);
			Assert.Equal(QcItemStatus.Failed, failed.Status);
			// A failed record gets an empty checksum, not null.
			Assert.Equal(string.Empty, failed.Checksum);
			// The id is the MD5 of the source path, the same for both records.
			Assert.Equal(ok.Id, failed.Id);
			// 24 characters is the base64 form of a 16-byte MD5 digest: 16 bytes round up to 6
			// groups of 3, times 4.
			Assert.Equal(24, ok.Id.Length);
		}

		[Fact]
		public void StatusHandlerBuilderRoutesReportsToTheCallbacks()
		{
			var succeeded = new List<string>();
			var statistics = new List<TransferStatistics>();
			// The asserts run right after Report, which relies on the Synchronous builder calling
			// back before Report returns.
			ITransferStatusHandler handler = TransferStatusHandlerBuilder.Synchronous
				.OnSucceededElement(s => succeeded.Add(s.Source))
				.OnStatisticsUpdate(statistics.Add)
				.Create();

			handler.TransferredElementReporter.Report(new TransferElementState(Guid.Empty, DateTime.UtcNow, "/src/a.txt", "https://store/a.txt", TimeSpan.Zero, true));
			handler.StatisticsReporter.Report(new TransferStatistics(Guid.Empty, DateTime.UtcNow, TimeSpan.FromSeconds(1), 5, 1, 0, 0, 1, 1));
			// No failed-element callback is registered, so this report leaves both lists
			// unchanged.
			handler.FailedElementReporter.Report(new TransferElementState(Guid.Empty, DateTime.UtcNow, "/src/b.txt", "x", TimeSpan.Zero, true));

			Assert.Equal(new[] { "/src/a.txt" }, succeeded);
			Assert.Single(statistics);
		}

		[Fact]
		public void FileSinkWritesEventsAndMetricsToTelemetryLog()
		{
			string dataPath = Path.Combine(_root, "data");
			Directory.CreateDirectory(dataPath);
			// The log is read only after the using block has disposed the sink.
			using (var sink = new FileTelemetrySink(new FileTelemetryAdapter(), new ConfigurationProvider(dataPath, dataPath)))
			{
				sink.SendEventAsync(new ItemFailedEvent(new TransferElementState(Guid.NewGuid(), DateTime.UtcNow, "/src/a.txt", "x", TimeSpan.Zero, true, new IOException("boom")))).Wait();
			}

			// Every file matching telemetry*.log is read, so the test does not depend on the exact
			// log file name.
			string log = string.Concat(Directory.GetFiles(dataPath, "telemetry*.log").Select(File.ReadAllText));
			Assert.Contains("[ItemFailed]", log);
		}

		/// <summary>
		/// The first event is counted at once, and later ones are counted only after a 500 ms
		/// delay, so the second send is still running when StopAsync is called.
		/// </summary>
		private sealed class SlowSender : ITelemetrySender
		{
			public int Sent;
			public Task SendMetricsAsync(IEnumerable<Relativity.TransferApi.Interfaces.Telemetry.ITelemetryMetric> metrics) => Task.CompletedTask;
			public async Task SendEventAsync(Relativity.TransferApi.Interfaces.Telemetry.ITelemetryEvent telemetryEvent)
			{
				if (Sent > 0)
				{
					await Task.Delay(500);
				}

				// Interlocked keeps the count exact when sends finish on different threads.
				Interlocked.Increment(ref Sent);
			}
		}

		private sealed class SubjectProducer : IEventProducer
		{
			public Subject<Relativity.TransferApi.Interfaces.Telemetry.ITelemetryEvent> Events { get; } = new Subject<Relativity.TransferApi.Interfaces.Telemetry.ITelemetryEvent>();
			public string Name => "test";
			public IObservable<Relativity.TransferApi.Interfaces.Telemetry.ITelemetryEvent> EventProducer => Events;
		}

		[Fact]
		public async Task DirectEventJobStopWaitsForTheSendInFlight()
		{
			var sender = new SlowSender();
			var producer = new SubjectProducer();
			var job = new DirectEventTelemetryJob(Log.Logger, sender, producer, TimeSpan.FromSeconds(30));
			job.Start();
			var state = new TransferElementState(Guid.NewGuid(), DateTime.UtcNow, "/src/a.txt", "x", TimeSpan.Zero, true, new IOException("boom"));

			producer.Events.OnNext(new ItemFailedEvent(state));
			producer.Events.OnNext(new ItemFailedEvent(state));
			// StopAsync follows the second event at once; a count of 2 shows stop waited for the
			// delayed send.
			await job.StopAsync();

			Assert.Equal(2, sender.Sent);
		}

		[Fact]
		public async Task CompletionGuardReturnsOnceTheLastItemIsReported()
		{
			using var progress = new Subject<TransferProgress>();
			using var guard = new TransferProgressCompletionGuard(Log.Logger, progress, new TransferProgressCounter(), TimeSpan.FromSeconds(20), true);
			var item = new TransferProgress(Guid.Empty, DateTime.UtcNow, new TransferItemReference("/src/a.txt", isFile: true), new TransferItemReference("https://store/a.txt", isFile: true), (ItemWritingStatus?)null);

			// The wait starts before the item is reported, so the guard must react to the item
			// arriving later.
			Task wait = guard.WaitForProgressAsync(new RawTransferResult(5, 1, 0, 0));
			progress.OnNext(item);

			// The wait must finish before the 5 s delay, well inside the guard's 20 s timeout.
			Assert.Same(wait, await Task.WhenAny(wait, Task.Delay(TimeSpan.FromSeconds(5))));
		}

		/// <summary>
		/// Drains the sequence in order into a new list; an empty sequence gives an empty list.
		/// </summary>
		private static async Task<List<T>> ToListAsync<T>(IAsyncEnumerable<T> source)
		{
			var list = new List<T>();
			await foreach (T item in source)
			{
				list.Add(item);
			}

			return list;
		}
	}
}
