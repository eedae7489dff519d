using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DiscoveryPortal.DalveVan;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Native;
using DiscoveryPortal.Domain.Review;
using DiscoveryPortal.Jobs.Licensing;
using DiscoveryPortal.Domain.Licensing;
using DiscoveryPortal.Jobs.Review.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DiscoveryPortal.Jobs.Tests
{
    public class ReviewUploadJobTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own root folder.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "jobs-" + Guid.NewGuid().ToString("N"));
        private readonly List<JObject> finalized = new();
        /// <summary>
        /// The gate starts set, so receipt calls pass at once unless a test resets it.
        /// </summary>
        private readonly ManualResetEventSlim receiptGate = new(true);

        public ReviewUploadJobTests()
        {
            Directory.CreateDirectory(root);
        }

        public void Dispose()
        {
            // Releasing the gate first lets a receipt call that is still waiting return before
            // teardown, instead of blocking for up to 60 seconds.
            receiptGate.Set();
            // Delete errors are ignored, such as a file still held open by a job.
            try { Directory.Delete(root, true); } catch { }
        }

        /// <summary>The review platform's uploader endpoint: user data, a receipt, finalize.</summary>
        private ReviewServiceStandIn ReviewService() => new(r =>
        {
            // The user data needs the review token; receipt and finalize are checked by the tests
            // (uploads to the ESIA desktop send those two without a token).
            if (r.Query["method"] == "get.userdata" && r.Headers["Authorization"] != "Bearer access-1") return (401, "");
            // Requests are routed on the method query parameter. The token check above applies
            // only to get.userdata.
            switch (r.Query["method"])
            {
                case "get.userdata":
                    return (200, "{\"bValidLogin\":true,\"userID\":7,\"userName\":\"jdoe\",\"email\":\"jdoe@example.test\"}");
                case "post.createreceipt":
                    // While a test holds the gate, the receipt request waits here for at most 60
                    // seconds. After that it answers anyway.
                    receiptGate.Wait(TimeSpan.FromSeconds(60));
                    // The receipt's uploadPath /123/ is why every test looks for uploads in a
                    // "123" folder under the user's folder. The FTP credentials match the ones the
                    // FtpServer is started with.
                    return (200, "{\"FtpURL\":\"ftp://127.0.0.1/\",\"uploadPath\":\"/123/\",\"uploadRequestID\":9,\"AdditionalProperties\":{\"ftp-username\":\"ftpuser\",\"ftp-password\":\"ftppass\"}}");
                case "post.finalize":
                    var body = JObject.Parse(r.Body);
                    // The Authorization header is copied into the stored body. The desktop case
                    // expects it to be null there because that upload sends no token.
                    body["authorization"] = r.Headers["Authorization"];
                    // Bodies are added under the same lock the list is guarded by.
                    lock (finalized) finalized.Add(body);
                    return (200, "ok");
                default:
                    return (404, "");
            }
        });

        private string Write(string relative, string content)
        {
            // The path is taken relative to the test's root. Parent folders are created first, so
            // nested paths like natives\mail\a.msg work.
            string path = Path.Combine(root, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>A small load-ready export: a DAT load file, its natives and its text.</summary>
        private string ConcordanceExport(string name)
        {
            // The returned folder is the export root. VOL001 sits inside it, holding the load
            // file, a NATIVES folder and a TEXT folder.
            string dir = Path.Combine(root, name);
            // A DAT load file with a header row and one document row that points at
            // NATIVES\DOC1.txt.
            Write(Path.Combine(name, "VOL001", "loadfile.dat"), "\u00feDOCID\u00fe\u0014\u00feNATIVE\u00fe\r\n\u00feDOC1\u00fe\u0014\u00feNATIVES\\DOC1.txt\u00fe\r\n");
            Write(Path.Combine(name, "VOL001", "NATIVES", "DOC1.txt"), "first native");
            Write(Path.Combine(name, "VOL001", "TEXT", "DOC1.txt"), "first text");
            return dir;
        }

        /// <summary>
        /// The group is named VOL001 over the whole export folder, and the uploaded container takes
        /// its name from the group (VOL001.zip).
        /// </summary>
        private static SimpleConcordanceToReviewConfiguration Concordance(string folder, string uploadName) => new()
        {
            Project = new Project { Id = new ProjectId(42), Name = "Case A" },
            UploadName = uploadName,
            Notes = "load file to review",
            UploadType = ReviewUploadType.LoadReady,
            NativeGroups = new[] { new DirectoryGroup("VOL001", new[] { new NativeDirectory(folder) }) },
        };

        private Engine NewEngine(ReviewSettings settings, ILicensingService licensing = null, int maxJobs = 2)
        {
            var engine = new Engine(settings, licensing, maxJobs);
            engine.Credentials.Store(new ReviewCredentials { Username = "jdoe", AccessToken = "access-1" });
            return engine;
        }

        private static string[] Entries(string zip)
        {
            using var archive = ZipFile.OpenRead(zip);
            // Backslashes are turned into slashes and entries are sorted ordinally, so assertions
            // depend on neither the path separator nor the archive order.
            return archive.Entries.Select(e => e.FullName.Replace('\\', '/')).OrderBy(e => e, StringComparer.Ordinal).ToArray();
        }

        [Fact]
        public void The_runner_uploads_a_queued_load_file_job_over_ftp_and_stops_on_shutdown()
        {
            string ftpRoot = Path.Combine(root, "ftproot");
            // The user's folder is created up front, and the receipt's /123/ path goes inside it.
            Directory.CreateDirectory(Path.Combine(ftpRoot, "jdoe"));
            using var ftp = new FtpServer(ftpRoot, "ftpuser", "ftppass");
            using var service = ReviewService();
            using var engine = NewEngine(new ReviewSettings { AuthenticationUrl = service.Url, UploadType = UploadType.Ftp, UploadDestination = $"ftp://127.0.0.1:{ftp.Port}/" });
            // The runner's task is kept so the end of the test can check that shutdown ends it.
            var runner = engine.StartRunner();

            var job = engine.Queuer.Queue(Concordance(ConcordanceExport("export"), "volume 1"));
            Assert.Equal(JobStatusEnum.Created, job.Status);
            Assert.Equal(SourceApplication.SimpleConcordance, job.SourceApplication);

            // The wait ends on any status other than Created or Running, so a Fatal result is
            // caught by the next assertion rather than a timeout.
            var done = engine.WaitFor(job.Id, j => j.Status != JobStatusEnum.Created && j.Status != JobStatusEnum.Running);

            Assert.Equal(JobStatusEnum.Complete, done.Status);
            Assert.Equal("Completed", done.StatusMessage);
            // The containers landed in the user's upload folder on the FTP server: the export folder
            // zipped, and the job's manifest beside it.
            string uploaded = Path.Combine(ftpRoot, "jdoe", "123");
            var zips = Directory.GetFiles(uploaded).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
            // With ordinal sorting, "VOL001.zip" comes before "export.manifest.json.zip" because
            // uppercase 'V' sorts before lowercase 'e'.
            Assert.Equal(new[] { "VOL001.zip", "export.manifest.json.zip" }, zips);
            // Entries keep the group's folder as a prefix. NATIVES and TEXT sort before
            // loadfile.dat for the same uppercase-first reason.
            Assert.Equal(new[] { "VOL001/NATIVES/DOC1.txt", "VOL001/TEXT/DOC1.txt", "VOL001/loadfile.dat" }, Entries(Path.Combine(uploaded, "VOL001.zip")));
            using (var manifestZip = ZipFile.OpenRead(Path.Combine(uploaded, "export.manifest.json.zip")))
            {
                var manifest = JObject.Parse(new StreamReader(manifestZip.Entries.Single().Open()).ReadToEnd());
                // The property is looked up without regard to case, so the test does not depend on
                // how the manifest's names are cased.
                Assert.Equal("volume 1", (string)manifest.GetValue("UploadName", StringComparison.OrdinalIgnoreCase));
            }
            // The finalize call listed both containers.
            var containers = (JArray)Assert.Single(finalized)["manifest"]["uploadContainers"];
            // Two containers: the volume zip and the manifest zip.
            Assert.Equal(2, containers.Count);
            Assert.Equal("Review", (string)finalized[0]["manifest"]["targetApplication"]);

            // Status and progress went out on the bus in order.
            Assert.IsType<JobCreated>(engine.Messages.All.First());
            Assert.Contains(engine.Messages.Of<JobStarted>(), m => m.Id == job.Id);
            Assert.Contains(engine.Messages.Of<JobProgress>(), m => m.Id == job.Id);
            Assert.Contains(engine.Messages.Of<JobCompleted>(), m => m.Id == job.Id);
            // After completion the job has left the queue and its processing slot has been
            // returned.
            Assert.Empty(engine.Queue.QueuedJobs);
            Assert.True(engine.Queue.HasAvailableProcessingSlots);

            // Shutdown: the engine's shutdown message ends the runner's loop.
            engine.Manager.ShutdownEngine();
            // The runner's task must end within 10 seconds of the shutdown call.
            Assert.True(runner.Wait(TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void A_native_directory_job_copies_its_containers_to_the_share_and_a_missing_folder_fails_the_job()
        {
            string share = Path.Combine(root, "share");
            using var service = ReviewService();
            // Smb uploads copy into a plain folder, so the share is just a path under the temp
            // root.
            using var engine = NewEngine(new ReviewSettings { AuthenticationUrl = service.Url, UploadType = UploadType.Smb, UploadDestination = share });
            engine.StartRunner();

            string natives = Path.Combine(root, "natives");
            Write(Path.Combine("natives", "mail", "a.msg"), "message a");
            // One file sits at the top level and one in a subfolder, to show that relative paths
            // are kept inside the zip.
            Write(Path.Combine("natives", "b.docx"), "document b");
            var config = new SimpleIxvaroToReviewConfiguration
            {
                Project = new Project { Id = new ProjectId(42), Name = "Case A" },
                UploadName = "natives",
                UploadType = ReviewUploadType.Native,
                NativeGroups = new[] { new DirectoryGroup("custodian 1", new[] { new NativeDirectory(natives) }) },
            };
            var job = engine.Queuer.Queue(config);
            var done = engine.WaitFor(job.Id, j => j.Status is JobStatusEnum.Complete or JobStatusEnum.Fatal);

            Assert.Equal(JobStatusEnum.Complete, done.Status);
            string uploaded = Path.Combine(share, "jdoe", "123");
            // The group name "custodian 1" becomes custodian_1.zip. Entries are relative to the
            // native folder, and ordinal sorting puts b.docx before mail/a.msg.
            Assert.Equal(new[] { "b.docx", "mail/a.msg" }, Entries(Path.Combine(uploaded, "custodian_1.zip")));
            Assert.True(File.Exists(Path.Combine(uploaded, "export.manifest.json.zip")));

            // A folder that is gone: the job fails with the reason, the runner goes on.
            var missing = engine.Queuer.Queue(config with { NativeGroups = new[] { new DirectoryGroup("gone", new[] { new NativeDirectory(Path.Combine(root, "nowhere")) }) } });
            var failed = engine.WaitFor(missing.Id, j => j.Status is JobStatusEnum.Complete or JobStatusEnum.Fatal);
            Assert.Equal(JobStatusEnum.Fatal, failed.Status);
            // The status message carries the missing path, so the user can see which folder
            // failed.
            Assert.Contains("nowhere", failed.StatusMessage);
            Assert.Contains(engine.Messages.Of<JobFailed>(), m => m.Id == missing.Id);

            // A workflow the factory has no job for is failed by the runner, not started.
            var unknown = engine.Manager.Create(new NewJobDefinition { SourceApplication = SourceApplication.Nuix, TargetApplication = TargetApplication.S3, UploadName = "unknown" }, config);
            var refused = engine.WaitFor(unknown.Id, j => j.Status != JobStatusEnum.Created);
            Assert.Equal(JobStatusEnum.Fatal, refused.Status);
            Assert.Contains("Support for the specified workflow has not yet been implemented", refused.StatusMessage);
            // The refused job never starts, and its slot is free again afterwards.
            Assert.DoesNotContain(engine.Messages.Of<JobStarted>(), m => m.Id == unknown.Id);
            Assert.True(engine.Queue.HasAvailableProcessingSlots);
        }

        [Fact]
        public async Task A_directory_group_of_two_folders_hands_out_each_folders_own_files()
        {
            string first = Path.GetDirectoryName(Write(Path.Combine("two", "first", "a.txt"), "a"));
            string second = Path.GetDirectoryName(Write(Path.Combine("two", "second", "b.txt"), "b"));
            // One group holds two folders, each with a single file.
            var reader = new DiscoveryPortal.Jobs.Review.DirectoryGroupReader(new[] { new DirectoryGroup("custodian 1", new[] { new NativeDirectory(first), new NativeDirectory(second) }) });

            var groups = new List<FileGroup>();
            // Groups are collected in the order the async stream yields them.
            await foreach (var group in reader.ReadAll()) groups.Add(group);

            // The first folder's group holds only a.txt, and the second's holds only b.txt.
            // Neither folder's files leak into the other group.
            Assert.Equal(new[] { "a.txt" }, groups[0].Files.Select(f => Path.GetFileName((string)f)));
            Assert.Equal(new[] { "b.txt" }, groups[1].Files.Select(f => Path.GetFileName((string)f)));
        }

        [Fact]
        public void Pause_resume_cancel_and_delete_move_a_job_through_the_store_and_the_queue()
        {
            string share = Path.Combine(root, "share");
            using var service = ReviewService();
            // One job at a time, so a slot that is not given back stops the next job.
            using var engine = NewEngine(new ReviewSettings { AuthenticationUrl = service.Url, UploadType = UploadType.Smb, UploadDestination = share }, maxJobs: 1);
            engine.StartRunner();
            string folder = ConcordanceExport("export");

            // The platform holds the receipt back, so the job stays running until released.
            receiptGate.Reset();
            var job = engine.Queuer.Queue(Concordance(folder, "paused upload"));
            engine.WaitFor(job.Id, j => j.Status == JobStatusEnum.Running);

            engine.Manager.PauseJob(job.Id);
            // The store shows Paused as soon as PauseJob returns.
            Assert.Equal(JobStatusEnum.Paused, engine.Jobs.GetJob(job.Id).Status);
            // Releasing the receipt lets the cancelled run's request finish. The 3-second sleep
            // gives any completion time to show up if it were going to.
            receiptGate.Set();
            Thread.Sleep(3000);
            // Paused stays paused: the job's token was cancelled and nothing completed it.
            Assert.Equal(JobStatusEnum.Paused, engine.Jobs.GetJob(job.Id).Status);
            Assert.DoesNotContain(engine.Messages.Of<JobCompleted>(), m => m.Id == job.Id);

            engine.Manager.ResumeJob(job.Id);
            var resumed = engine.WaitFor(job.Id, j => j.Status is JobStatusEnum.Complete or JobStatusEnum.Fatal);
            Assert.True(resumed.Status == JobStatusEnum.Complete, resumed.StatusMessage);
            // Resuming runs the job again, so JobStarted is published twice for the same id.
            Assert.Equal(2, engine.Messages.Of<JobStarted>().Count(m => m.Id == job.Id));

            // The second job is held the same way so it can be cancelled while running.
            receiptGate.Reset();
            var second = engine.Queuer.Queue(Concordance(folder, "cancelled upload"));
            engine.WaitFor(second.Id, j => j.Status == JobStatusEnum.Running);
            engine.Manager.CancelJob(second.Id);
            receiptGate.Set();
            Thread.Sleep(3000);
            var cancelled = engine.Jobs.GetJob(second.Id);
            Assert.Equal(JobStatusEnum.Cancelled, cancelled.Status);
            // The message only has to start with "Cancelled by user", so text after that prefix is
            // free.
            Assert.StartsWith("Cancelled by user", cancelled.StatusMessage);

            engine.Manager.DeleteJob(second.Id);
            Assert.DoesNotContain(engine.Manager.GetAllJobs(), j => j.Id == second.Id);
            // Deleting removes the job from the manager's list and publishes a JobDeletedMessage
            // that carries the job.
            Assert.Contains(engine.Messages.Of<DiscoveryPortal.Domain.Jobs.JobDeletedMessage>(), m => m.Job.Id == second.Id);

            // Every job has left the queue and given its slot back.
            Assert.Empty(engine.Queue.QueuedJobs);
            Assert.True(engine.Queue.HasAvailableProcessingSlots);
        }

        [Fact]
        public void Esia_exports_go_to_review_from_the_export_manifest_and_to_the_desktop_with_the_esia_login()
        {
            string share = Path.Combine(root, "share");
            using var esia = new ReviewServiceStandIn(r => r.Headers["sid"] == "S-1-5" && r.Headers["esia-token"] == "esia-token"
                ? (200, r.Query["export"] == "bad" ? "{\"success\":false,\"message\":\"export 7 is not finished\"}" : "{\"success\":true,\"message\":\"\",\"context\":\"export 7\"}")
                : (403, ""));
            using var service = ReviewService();
            using var engine = NewEngine(new ReviewSettings { AuthenticationUrl = service.Url, UploadType = UploadType.Smb, UploadDestination = share });
            // ESIA credentials are stored next to the review credentials. The desktop upload uses
            // this login, and its files land under the ESIA username.
            engine.Credentials.Store(new DiscoveryPortal.Domain.Esia.EsiaCredentials { Domain = "https://esia.example.test", Sid = "S-1-5", Token = "esia-token", Username = "esia-user" });
            engine.StartRunner();

            var toReview = new DiscoveryPortal.Jobs.EsiaToReview.EsiaToReviewConfiguration
            {
                Project = new Project { Id = new ProjectId(42), Name = "Case A" },
                UploadName = "esia export 7",
                EsiaProjectName = "ESIA project",
                EsiaRecordCount = 12,
                EsiaExportManifestUrl = esia.Url + "?export=7",
            };
            var job = engine.Queuer.Queue(toReview);
            var done = engine.WaitFor(job.Id, j => j.Status is JobStatusEnum.Complete or JobStatusEnum.Fatal);
            Assert.Equal(JobStatusEnum.Complete, done.Status);
            using (var zip = ZipFile.OpenRead(Path.Combine(share, "jdoe", "123", "export.manifest.json.zip")))
                Assert.Contains("export 7", new StreamReader(zip.Entries.Single().Open()).ReadToEnd());
            // At this point only one finalize call has been made, and it names ESI Analyst as the
            // source application.
            Assert.Equal("ESI Analyst", (string)finalized.Single()["manifest"]["sourceApplication"]);

            // An unfinished export: the job fails with ESIA's message.
            var bad = engine.Queuer.Queue(toReview with { EsiaExportManifestUrl = esia.Url + "?export=bad" });
            var failed = engine.WaitFor(bad.Id, j => j.Status is JobStatusEnum.Complete or JobStatusEnum.Fatal);
            Assert.Equal(JobStatusEnum.Fatal, failed.Status);
            // The job's status message passes on ESIA's message unchanged.
            Assert.Contains("export 7 is not finished", failed.StatusMessage);

            // To the desktop: the natives and the job's manifest, finalized with the ESIA login
            // instead of the review token.
            string natives = Path.Combine(root, "slack");
            string file = Write(Path.Combine("slack", "export.zip"), "slack export");
            var toDesktop = new DiscoveryPortal.Jobs.EsiaDesktop.EsiaDesktopConfiguration
            {
                Project = new DiscoveryPortal.Jobs.EsiaDesktop.Configuration.EsiaProject { Id = 5, Name = "Desk project" },
                UploadName = "slack to desktop",
                DocumentType = DiscoveryPortal.Jobs.EsiaDesktop.Configuration.DocumentType.Json,
                DocumentCount = 1,
                NativeGroups = new[] { new FileGroup("slack", natives, new NativeFile[] { file }) },
            };
            var desktop = engine.Queuer.Queue(toDesktop);
            var uploaded = engine.WaitFor(desktop.Id, j => j.Status is JobStatusEnum.Complete or JobStatusEnum.Fatal);
            Assert.True(uploaded.Status == JobStatusEnum.Complete, uploaded.StatusMessage);
            // The most recent finalize body belongs to the desktop job.
            var last = finalized.Last();
            // No Authorization header was sent, so the stored value is null.
            Assert.Null((string)last["authorization"]);
            Assert.Equal("ESIA Desktop", (string)last["manifest"]["targetApplication"]);
            // The ESIA sid is passed in the manifest's additionalProperties in place of a token.
            Assert.Equal("S-1-5", (string)last["manifest"]["additionalProperties"]["esia_sid"]);
            Assert.Equal(new[] { "export.manifest.json.zip", "slack.zip" }, Directory.GetFiles(Path.Combine(share, "esia-user", "123")).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
        }

        [Fact]
        public async Task Behind_the_licence_gate_the_refused_checkout_cancels_the_job_before_it_runs()
        {
            using var service = ReviewService();
            // The licensing service points at 127.0.0.1. The test expects its checkout to be
            // refused.
            using var engine = NewEngine(new ReviewSettings { AuthenticationUrl = service.Url, UploadType = UploadType.Smb, UploadDestination = Path.Combine(root, "share") },
                new SentinelLicensingService("127.0.0.1"));
            engine.Services.GetRequiredService<IJobUpdateWriter>();
            // The runner is never started, so the queued job runs only through the wrapper built
            // below.
            var job = engine.Queuer.Queue(Concordance(ConcordanceExport("export"), "licensed upload"));

            // As JobFactory wraps the review-platform jobs.
            var inner = engine.Services.GetRequiredService<IJobFactory>().CreateJob(job.Id);
            // The inner job is wrapped in LicensedJob with a licence type, and the rest of the
            // constructor arguments come from the engine's services.
            var licensed = ActivatorUtilities.CreateInstance<LicensedJob>(engine.Services, LicenseType.IxvaroToRelativity, inner);
            await licensed.ExecuteAsync(CancellationToken.None);

            var stored = engine.Jobs.GetJob(job.Id);
            // A refused checkout leaves the job Cancelled, not Fatal.
            Assert.Equal(JobStatusEnum.Cancelled, stored.Status);
            Assert.StartsWith("Unable to check out license", stored.StatusMessage);
            Assert.Contains(engine.Messages.Of<LicensingFailure>(), m => m.Id == job.Id);
            // The inner job never ran: the platform was not asked for anything.
            Assert.Empty(service.Requests);
        }
    }
}
