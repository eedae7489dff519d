/*
 * Tests for the near-native imaging API, with the client and the worker run over in-memory
 * repositories. Connect builds an ApiEnvironment without running its constructor and lets the
 * caller create the API object. It then replaces four private repositories of that object's
 * RepositoryFactory with ones backed by the test's Store. Because every Client() and Worker() call
 * shares that Store, tests can create sessions through one object, move them on through another,
 * and read or force session and item state in the store directly. The provider tests call the
 * imaging and resizing providers directly on files copied from Data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using ImagingData;
using ImagingRepository;
using NearNativeImagingContract;
using NearNativeImagingContract.DataObjects;
using NearNativeImagingContract.Processing;
using Production.Imaging.Common.Enums;
using Production.Imaging.Common.Helpers;
using Production.Imaging.Common.Models;
using VELMELIA.GenUtils.Sql;
using Xunit;

namespace NearNativeImagingLib.Tests
{
    public class NearNativeImagingTests : IDisposable
    {
        /// <summary>
        /// Test files deployed beside the test binaries; tests copy from here and never use them in
        /// place.
        /// </summary>
        private static readonly string DataDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");
        /// <summary>
        /// Per-test work folder, also used as the sessions' output directory.
        /// </summary>
        private readonly string workDir = Path.Combine(Path.GetTempPath(), "007-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// One Store per test instance, shared by every API object built in that test.
        /// </summary>
        private readonly Store store = new Store();

        static NearNativeImagingTests()
        {
            // The processor count comes from WMI, which Mono doesn't implement: the cached count
            // stands in for its answer.
            typeof(SystemHelpers).GetField("_numberOfCores", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 2);
        }

        public NearNativeImagingTests()
        {
            Directory.CreateDirectory(workDir);
        }

        public void Dispose()
        {
            Directory.Delete(workDir, true);
        }

        /// <summary>
        /// Builds the API object as the Connect methods do, past the schema check (SQL Server), and
        /// puts the in-memory repositories into its RepositoryFactory.
        /// </summary>
        private T Connect<T>(Func<ApiEnvironment, T> make)
        {
            // GetUninitializedObject creates the object without running any constructor, so none
            // of ApiEnvironment's own setup runs.
            var env = (ApiEnvironment)FormatterServices.GetUninitializedObject(typeof(ApiEnvironment));
            // The repositories that would use this database are replaced below.
            env.RepositoryDatabase = new SqlDatabase(DbConnector.Parse("Server=127.0.0.1;Database=NearNative;User ID=u;Password=p"));
            T api = make(env);
            // The field is looked up on typeof(T), so T must be the concrete class that declares
            // RepositoryFactory; that is why Client casts to NearNativeImaging.
            var factory = (RepositoryFactory)typeof(T).GetField("RepositoryFactory", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(api);
            // Writes one private repository field of the factory by name.
            void Set(string field, object repo) => typeof(RepositoryFactory).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(factory, repo);
            Set("imagingSessionRepo", new SessionRepository(store));
            Set("imagingItemRepo", new ItemRepository(store));
            Set("imagingQueueItemRepo", new ImagingQueueRepository(store));
            Set("resizingQueueItemRepo", new ResizingQueueRepository(store));
            return api;
        }

        private INearNativeImaging Client() =>
            Connect(env => (NearNativeImaging)Activator.CreateInstance(typeof(NearNativeImaging), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { env }, null));

        private INearNativeProcessing Worker() => Connect(env => new NearNativeImagingContract.NearNativeProcessing(env));

        private string Copy(string name)
        {
            string path = Path.Combine(workDir, name);
            // Copies keep the Data folder unchanged when a test alters or produces files.
            File.Copy(Path.Combine(DataDir, name), path);
            return path;
        }

        private static NewImagingItem Item(int sessionId, string source) =>
            new NewImagingItem { ImagingSessionId = sessionId, DocumentIdentifier = Guid.NewGuid(), SourceFile = source, ProducedImageFileName = "DOC0001" };

        private ImagingSessionState State(int id) => store.Sessions[id].State;

        [Fact]
        public void Connect_WithNoReachableServer_ThrowsNearNativeImagingException()
        {
            var e = Assert.Throws<NearNativeImagingException>(() =>
                NearNativeImaging.ConnectToNearNativeProcessing("Server=127.0.0.1,1;Database=NearNative;User ID=u;Password=p;Connect Timeout=1"));
            Assert.NotNull(e.InnerException);
        }

        [Fact]
        public void Client_CreatesFillsStartsCancelsAndDeletesSessions()
        {
            var api = Client();
            // A blank session name is refused.
            Assert.Throws<NearNativeImagingException>(() => api.CreateSession(new NewImagingSession(" ", "CASE1", "me", workDir)));
            int id = api.CreateSession(new NewImagingSession("Session 1", "CASE1", "me", workDir));
            Assert.Equal(ImagingSessionState.Created, State(id));

            // An empty list adds nothing and is accepted. Items for an unknown session are
            // refused, and a session with no items can't be started.
            Assert.Equal(0, api.AddItems(new List<INewImagingItem>()));
            Assert.Throws<NearNativeImagingException>(() => api.AddItems(new List<INewImagingItem> { Item(999, "a.txt") }));
            var noItems = Assert.Throws<NearNativeImagingException>(() => api.StartImaging(id));
            Assert.Contains("pending items", noItems.Message);

            // Once started, the session is Pending with both items counted; adding items or
            // starting it again is refused.
            Assert.Equal(2, api.AddItems(new List<INewImagingItem> { Item(id, "a.txt"), Item(id, "b.txt") }));
            api.StartImaging(id);
            Assert.Equal(ImagingSessionState.Pending, State(id));
            Assert.Equal(2, store.Sessions[id].TotalDocsToBeImaged);
            Assert.Throws<NearNativeImagingException>(() => api.AddItems(new List<INewImagingItem> { Item(id, "c.txt") }));
            Assert.Throws<NearNativeImagingException>(() => api.StartImaging(id));

            // A Pending session counts as active.
            Assert.Equal(new[] { id }, api.GetActiveSessions().Select(s => s.Id));
            Assert.Equal(2, api.GetSessionStatus(new[] { ImagingSessionState.Pending }, id).Single().TotalDocsToBeImaged);

            // A second cancel is refused, and so is deleting a canceled session.
            api.CancelSession(id);
            Assert.Equal(ImagingSessionState.Canceled, State(id));
            Assert.Throws<NearNativeImagingException>(() => api.CancelSession(id));
            Assert.Throws<NearNativeImagingException>(() => api.DeleteSession(id));

            // A session waiting for resizing is cancelled or deleted on the resizing side.
            int resizing = api.CreateSession(new NewImagingSession("Session 2", "CASE1", "me", workDir));
            // The state is forced in the store to reach a resizing state without running imaging.
            store.Sessions[resizing].State = ImagingSessionState.ResizingCreated;
            api.CancelSession(resizing);
            Assert.Equal(ImagingSessionState.ResizingCanceled, State(resizing));
            int deleted = api.CreateSession(new NewImagingSession("Session 3", "CASE1", "me", workDir));
            // A session still in Created can be deleted, which marks it Deleted.
            api.DeleteSession(deleted);
            Assert.Equal(ImagingSessionState.Deleted, State(deleted));
        }

        [Fact]
        public void Worker_PreparesImagesAndFinalizesASession_BehindTheImagingLicence()
        {
            var api = Client();
            var worker = Worker();
            // TIFF output with source pixel settings; no ResizingType, so finalization ends the
            // session instead of handing it to resizing.
            int id = api.CreateSession(new NewImagingSession("Imaging", "CASE1", "me", workDir) { OutputType = ImageOutputType.Tif, PixelFormat = PixelFormat.UseSourceSettings });
            // A real file copy, because preparation works on the source file.
            api.AddItems(new List<INewImagingItem> { Item(id, Copy("memo.txt")) });
            api.StartImaging(id);

            // The worker runs in order: prepare (which queues the items and moves the session to
            // InProgress), process, then finalize.
            Assert.True(worker.AnyImagingWorkToDo());
            Assert.Equal(id, worker.GetSessionToPrepareImaging().Id);
            worker.PrepareImagingSession(id);
            Assert.Equal(ImagingSessionState.InProgress, State(id));
            Assert.True(worker.AnyImagingItemsInQueue());
            Assert.Equal(id, worker.GetSessionIdToProcessImaging());

            var completed = new List<IImagingItem>();
            var batches = new List<IReadOnlyCollection<IImagingItem>>();
            // Wait blocks until the asynchronous pass ends. The callbacks collect each completed
            // item and each completed batch.
            worker.ProcessImagingSessionAsync(new NearNativeProcessingConfig
            {
                ImagingSessionId = id, AgentUid = "agent-1", BatchSize = 10, MaxAttempts = 3,
                ImagingItemCompleted = completed.Add, ImagingBatchCompleted = batches.Add
            }).Wait();

            // The production engine's licence registration is refused here, so the document comes
            // back as a failed item carrying that error.
            var item = completed.Single();
            Assert.Equal(ImagingItemState.Fail, item.ItemState);
            Assert.Contains("registration", item.ErrorMessage);
            Assert.Empty(item.FileList);
            Assert.Equal(ImagingItemState.Fail, store.Items.Single().ItemState);
            // The single item arrives in exactly one batch.
            Assert.Equal(1, batches.Sum(b => b.Count));
            Assert.False(worker.AnyImagingItemsInQueue());
            Assert.Equal(1, store.Sessions[id].ProcessedDocuments);

            Assert.Equal(id, worker.GetSessionIdToFinalizeImaging());
            // With every item failed, the session ends Failed with the count in its message, and
            // there is nothing left to finalize (0 is returned).
            worker.FinalizeImagingSession(id);
            Assert.Equal(ImagingSessionState.Failed, State(id));
            Assert.Equal("All 1 items had errors.", store.Sessions[id].ErrorMessage);
            Assert.Equal(0, worker.GetSessionIdToFinalizeImaging());
            Assert.False(worker.AnyImagingWorkToDo());

            // An output folder that doesn't exist fails the session at preparation, with no queue rows.
            int missing = api.CreateSession(new NewImagingSession("Missing", "CASE1", "me", Path.Combine(workDir, "none")));
            api.AddItems(new List<INewImagingItem> { Item(missing, "a.txt") });
            api.StartImaging(missing);
            Assert.Throws<NearNativeImagingException>(() => worker.PrepareImagingSession(missing));
            Assert.Equal(ImagingSessionState.Failed, State(missing));
            Assert.Contains("Output directory not found", store.Sessions[missing].ErrorMessage);
            Assert.False(worker.AnyImagingItemsInQueue());
        }

        [Fact]
        public void Worker_HandsImagedSessionToResizingAndFinalizesIt()
        {
            var api = Client();
            var worker = Worker();
            // Setting a ResizingType makes imaging finalization hand the session to resizing.
            int id = api.CreateSession(new NewImagingSession("Resizing", "CASE1", "me", workDir) { ResizingType = ResizingTypes.EightFiveByEleven });
            var item = Item(id, "memo.txt");
            api.AddItems(new List<INewImagingItem> { item });
            // The imaging pass has run: the item is imaged and its page file is recorded.
            store.Sessions[id].State = ImagingSessionState.InProgress;
            store.Items.Single().ItemState = ImagingItemState.Success;
            Copy("TwoPagesOversize.tif");
            // The page is recorded by bare file name; the copy sits in workDir, which is passed as
            // ImageFilesRootPath below.
            store.PagePaths[item.DocumentIdentifier] = new List<string> { "TwoPagesOversize.tif" };

            // The session is handed to resizing but not yet finalized.
            worker.FinalizeImagingSession(id);
            Assert.Equal(ImagingSessionState.ResizingPending, State(id));
            Assert.False(store.Sessions[id].IsFinalized);

            Assert.True(worker.AnyResizingWorkToDo());
            Assert.Equal(id, worker.GetSessionToPrepareResizing().Id);
            worker.PrepareResizingSession(id);
            Assert.Equal(ImagingSessionState.ResizingInProgress, State(id));
            Assert.Equal(id, worker.GetSessionIdToProcessResizing());

            var completed = new List<IImagingItem>();
            worker.ProcessResizingSessionAsync(new NearNativeProcessingConfig
            {
                ImagingSessionId = id, AgentUid = "agent-1", BatchSize = 10, MaxAttempts = 3, ImageFilesRootPath = workDir,
                ResizingItemCompleted = completed.Add
            }).Wait();

            // The resizing engine sets its Aspose licence by file name; none ships, so the item
            // stops there with the engine's message.
            var resized = completed.Single();
            Assert.Equal(ResizingItemState.ResizeOversizeCriticalError, resized.ResizingItemState);
            Assert.Contains("Cannot find license 'Aspose.Total.NET.lic'.", resized.ErrorMessage);
            // No page was resized.
            Assert.Equal(0, store.Sessions[id].ResizedPages);

            Assert.Equal(id, worker.GetSessionIdToFinalizeResizing());
            worker.FinalizeResizingSession(id);
            // Only items in the Fail state count as errors, so the session still completes.
            Assert.Equal(ImagingSessionState.ResizingCompleted, State(id));
            // Resizing finalization marks the session finalized.
            Assert.True(store.Sessions[id].IsFinalized);
        }

        [Fact]
        public void FinalizeImaging_WithResizingWhereEveryItemFailed_LeavesSessionFailed()
        {
            // Each Client() call builds a new API object over the same Store, so the second call
            // sees the session the first created.
            int id = Client().CreateSession(new NewImagingSession("Resizing", "CASE1", "me", workDir) { ResizingType = ResizingTypes.EightFiveByEleven });
            Client().AddItems(new List<INewImagingItem> { Item(id, "memo.txt") });
            store.Sessions[id].State = ImagingSessionState.InProgress;
            store.Items.Single().ItemState = ImagingItemState.Fail;

            // Resizing cannot start after a failed imaging pass, so finalization still reports an error.
            Assert.Throws<NearNativeImagingException>(() => Worker().FinalizeImagingSession(id));
            Assert.Equal(ImagingSessionState.Failed, State(id));
            Assert.Equal("All 1 items had errors.", store.Sessions[id].ErrorMessage);
            Assert.True(store.Sessions[id].IsFinalized);
        }

        [Fact]
        public void ResizingProvider_MapsEngineResultsOntoItemStates()
        {
            // A one-page file placed after the missing one in the list.
            string letter = Copy("OnePage9x12.tif");

            // A file the engine can't read is a critical error that stops the item before its
            // next file, keeping the engine's message.
            var failed = new ResizingProvider().ResizeImage(new ProductionImagingQueueItem
            {
                ImagingItemId = 6, ImageFilePaths = new List<string> { Path.Combine(workDir, "page.jpg"), letter }, ResizingType = ResizingTypes.EightFiveByEleven
            });
            Assert.Equal(ResizingItemState.ResizeOversizeCriticalError, failed.ResizingItemState);
            Assert.Contains("not supported", failed.ErrorMessage);
            // The following file keeps its single page, because the item stopped before reaching
            // it.
            Assert.Equal(1, PageCount(letter));
        }

        private static int PageCount(string path)
        {
            using var image = System.Drawing.Image.FromFile(path);
            return image.GetFrameCount(System.Drawing.Imaging.FrameDimension.Page);
        }

        [Fact]
        public void ImagingProvider_MapsSessionSettingsOntoProductionOptions()
        {
            // Invokes the private SetProductionOptions on a fresh provider and returns only the
            // target file options.
            TargetFileOptions Options(ProductionImagingQueueItem item) =>
                ((ProductionOptions)typeof(ImagingProvider).GetMethod("SetProductionOptions", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(new ImagingProvider(), new object[] { item })).TargetFileOptions;
            string memo = Copy("memo.txt");
            // Builds queue items that differ only in colour, type, format, PowerPoint mode and
            // pixel format, all at 200 dpi.
            ProductionImagingQueueItem Queued(ColorType color, ImageOutputType type, ImageOutputFormat format, PowerPointImagingType ppt, PixelFormat pixels) =>
                new ProductionImagingQueueItem
                {
                    SourceFile = memo, OutputLocation = workDir, ProducedImageFileName = "DOC", ColorType = color, OutputType = type,
                    OutputFormat = format, PowerPointType = ppt, PixelFormat = pixels, HorizontalResolution = 200, VerticalResolution = 200
                };

            // Black and white multi-page TIFF maps to a non-colour TIFF of all pages; the
            // PowerPoint and pixel settings carry over by name.
            var bw = Options(Queued(ColorType.BlackAndWhite, ImageOutputType.Tif, ImageOutputFormat.MultiPage, PowerPointImagingType.SlidesAndNotes, PixelFormat.UseSourceSettings));
            Assert.False(bw.IsColor);
            Assert.Equal(TargetFileTypes.Tif, bw.FileType);
            Assert.Equal(TargetFilePagesType.AllPages, bw.PageType);
            Assert.Equal(PowerPointImagingTypes.SlidesAndNotes, bw.PowerPointImagingType);
            Assert.Equal(ProductionImagingPixelFormat.UseSourceSettings, bw.ColorBitDepth);
            // Passwords stay null when the queue item gives none.
            Assert.Null(bw.Passwords);

            // Colour single-page JPEG maps to a colour JPEG, one file per page, with the 24-bit
            // maximum and the given resolution.
            var color = Options(Queued(ColorType.Color, ImageOutputType.JPEG, ImageOutputFormat.SinglePage, PowerPointImagingType.SlidesAndNotesFullPage, PixelFormat.Max24));
            Assert.True(color.IsColor);
            Assert.Equal(TargetFileTypes.Jpeg, color.FileType);
            Assert.Equal(TargetFilePagesType.SinglePage, color.PageType);
            Assert.Equal(PowerPointImagingTypes.SlidesAndNotesFullPage, color.PowerPointImagingType);
            Assert.Equal(ProductionImagingPixelFormat.Max24, color.ColorBitDepth);
            Assert.Equal(200, color.Resolution.Horizontal);

            // A pixel format with no counterpart stops the item before production starts.
            var unknown = Queued(ColorType.Color, ImageOutputType.Tif, ImageOutputFormat.SinglePage, PowerPointImagingType.Slides, (PixelFormat)200);
            // ProduceImage throws for this pixel format before any image is produced.
            Assert.Throws<NearNativeImagingException>(() => new ImagingProvider().ProduceImage(unknown));
        }
    }
}
