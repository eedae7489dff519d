/*
 * These tests drive the review upload pipeline against a local HTTP service handler and a local
 * FTP server. The pipeline steps covered are logging in, writing documents to a parquet load file
 * with native and text zips, compressing file groups into size-split zip containers, getting an
 * upload receipt and finalizing the manifest, and writing containers by FTP, to a share or to a
 * local engine run. Each test instance gets its own temp root, which Dispose deletes. Services
 * wires ReviewSettings and a DalveVan into a container and calls AddReview, and the
 * IReviewProcessorFactory resolved from it creates the compression processor, manifest processor
 * and container writer. The service handlers record each request and return a status and body, so
 * a test can check both what was sent and how the code reacts to the reply.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DiscoveryPortal.Common;
using DiscoveryPortal.DalveVan.Authentication;
using DiscoveryPortal.DalveVan.Project;
using DiscoveryPortal.DalveVan.Upload;
using DiscoveryPortal.DalveVan.Upload.Compression;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Native;
using DiscoveryPortal.Domain.Review;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using VELMELIA.Communicator;
using VELMELIA.Communicator.Fields;
using VELMELIA.Communicator.Parquet;
using Xunit;
using ReviewProject = DiscoveryPortal.Domain.Review.Project;

namespace DiscoveryPortal.DalveVan.Tests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own root, and Dispose
    /// removes it.
    /// </summary>
    public class ReviewUploadTests : IDisposable
    {
        /// <summary>
        /// A GUID in the folder name keeps parallel or repeated runs from sharing files.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "dalvevan-" + Guid.NewGuid().ToString("N"));

        public ReviewUploadTests()
        {
            Directory.CreateDirectory(root);
        }

        public void Dispose()
        {
            // Clean-up failures are ignored, so a locked file cannot turn a passed test into a
            // failure.
            try { Directory.Delete(root, true); } catch { }
        }

        /// <summary>The program's join: settings and DalveVan in the container, then AddReview.</summary>
        private static ServiceProvider Services(ReviewSettings settings)
        {
            // The same ReviewSettings instance is registered and also passed to the DalveVan, so
            // both see one configuration.
            var services = new ServiceCollection();
            services.AddSingleton(settings);
            services.AddSingleton(new DalveVan(settings));
            services.AddReview();
            return services.BuildServiceProvider();
        }

        /// <summary>
        /// Fills the file with random bytes from a fixed seed. The content repeats from run to run
        /// but barely compresses, which the size-split test relies on. Parent folders are created
        /// as needed, and the full path is returned.
        /// </summary>
        private string WriteFile(string relative, int size, int seed)
        {
            string path = Path.Combine(root, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var bytes = new byte[size];
            new Random(seed).NextBytes(bytes);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        /// <summary>
        /// Parses a form-encoded body into key and value pairs. Each part is split on '=', '+' is
        /// turned into a space and then percent-escapes are decoded.
        /// </summary>
        private static Dictionary<string, string> Form(string body) =>
            body.Split('&').Select(p => p.Split('=')).ToDictionary(p => Uri.UnescapeDataString(p[0].Replace('+', ' ')), p => Uri.UnescapeDataString(p[1].Replace('+', ' ')));

        [Fact]
        public async Task Esia_login_returns_the_review_credentials_and_a_wrong_token_is_refused()
        {
            using var service = new ReviewServiceStandIn(r =>
            {
                // The ESIA login is checked as a POST form, unlike the password login, which is
                // read from the query string.
                var form = Form(r.Body);
                // The domain is compared with the host alone, while LoginEsia is given the full
                // https URL, so the login must send the URL's host without its scheme.
                bool ok = r.HttpMethod == "POST" && form["method"] == "esia" && form["username"] == "jdoe"
                          && form["domain"] == "esia.example.test" && form["sid"] == "S-1-5" && form["token"] == "right-token";
                // A refusal still answers 200 with empty fields. LoginEsia has to treat empty
                // credentials as failure and throw ReviewAuthenticationException.
                return (200, ok ? "{\"username\":\"jdoe\",\"accessToken\":\"access-1\"}" : "{\"username\":\"\",\"accessToken\":\"\"}");
            });
            using var provider = Services(new ReviewSettings { AuthenticationUrl = service.Url });
            // AuthenticationManager comes from AddReview's registrations, built on the DalveVan
            // registered in Services.
            var authentication = provider.GetRequiredService<AuthenticationManager>();

            var credentials = await authentication.LoginEsia("jdoe", "https://esia.example.test", "S-1-5", "right-token");

            Assert.Equal("jdoe", credentials.Username);
            Assert.Equal("access-1", credentials.AccessToken);
            await Assert.ThrowsAsync<ReviewAuthenticationException>(() => authentication.LoginEsia("jdoe", "https://esia.example.test", "S-1-5", "wrong-token"));
        }

        [Fact]
        public async Task Password_login_sends_the_sha256_of_the_password_and_a_wrong_password_is_refused()
        {
            // The service compares the SHA-256 of the password, uppercase hex with no dashes.
            string expected = BitConverter.ToString(System.Security.Cryptography.SHA256.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes("pa55word"))).Replace("-", "");
            using var service = new ReviewServiceStandIn(r =>
            {
                // The password login must also send a non-empty version in the query string.
                bool ok = r.Query["method"] == "auth" && r.Query["username"] == "jdoe" && r.Query["password"] == expected && !string.IsNullOrEmpty(r.Query["version"]);
                return (200, ok
                    ? "{\"bValidLogin\":true,\"userID\":7,\"userName\":\"jdoe\",\"email\":\"jdoe@example.test\",\"projectList\":[{\"projectID\":42,\"projectDisplayName\":\"Case A\"}]}"
                    : "{\"bValidLogin\":false,\"userMsg\":\"wrong user name or password\"}");
            });
            // The DalveVan's Authentication is used directly here, with no container involved.
            var authentication = new DalveVan(new ReviewSettings { AuthenticationUrl = service.Url }).Authentication;

            var userData = await authentication.LoginInternalAsync("jdoe", "pa55word");

            Assert.Equal(7, userData.userID);
            Assert.Equal("jdoe@example.test", userData.email);
            Assert.Equal("Case A", Assert.Single(userData.projectList).projectDisplayName);
            // bValidLogin false with a user message must surface as ReviewAuthenticationException.
            await Assert.ThrowsAsync<ReviewAuthenticationException>(() => authentication.LoginInternalAsync("jdoe", "guess"));
        }

        private static ReviewTargetDocument Document(string native, string textName, ExtractedText text, int n)
        {
            // Each document gets two fresh identifiers and a fresh DocGUID, so two calls never
            // produce the same document.
            var document = new ReviewTargetDocument(new ReviewDocumentIdentifier(Guid.NewGuid()), new ReviewDocumentIdentifier(Guid.NewGuid()));
            document.SetValue(FieldIds.DocGUID, Guid.NewGuid());
            document.SetValue(FieldIds.DocumentNumber, "DOC" + n);
            // The size is read from disk, so the native file has to exist before this is called.
            document.SetValue(FieldIds.DocFileSize, new FileInfo(native).Length);
            document.SetValue(FieldIds.NativeFileFullPath, native);
            document.SetValue(FieldIds.NativeFileName, Path.GetFileName(native));
            document.SetValue(FieldIds.TextFileName, textName);
            // n drives the distinguishing values: IsEmail is true only for n == 2, FileCategory is
            // n and FileType is 10 + n, so document 1 gets category 1 and type 11.
            document.SetValue(FieldIds.IsEmail, n == 2);
            document.SetValue(FieldIds.Decrypted, false);
            document.SetValue(FieldIds.Encrypted, false);
            document.SetValue(FieldIds.FileCategory, n);
            document.SetValue(FieldIds.FileType, 10 + n);
            // 14 is the length of both test texts, "text in memory" and "text from disk".
            document.SetValue(FieldIds.TextFileSize, 14L);
            // The creation date is built from n as a day of the month, so n must be between 1 and
            // 31.
            document.SetValue<DateTime?>(FieldIds.DocCreated, new DateTime(2024, 1, n, 0, 0, 0, DateTimeKind.Utc));
            document.SetValue<IEnumerable<string>>(FieldIds.Tags, new List<string> { "hot" });
            document.SetValue<IEnumerable<string>>(FieldIds.Languages, new List<string> { "en" });
            document.Text = text;
            return document;
        }

        [Fact]
        public async Task Review_documents_are_written_to_a_parquet_load_file_and_zips_of_natives_and_text()
        {
            string native1 = WriteFile("natives/one.docx", 300, 1);
            string native2 = WriteFile("natives/two.msg", 500, 2);
            string textFile = Path.Combine(root, "two.txt");
            File.WriteAllText(textFile, "text from disk");
            var documents = new[]
            {
                Document(native1, "DOC1.txt", ExtractedText.InMemory("text in memory"), 1),
                Document(native2, "DOC2.txt", ExtractedText.FromFile(textFile), 2),
            };
            // The load file carries the metadata; the text goes into its own zip.
            var fields = ReviewTargetDocument.FieldDefinitions.Where(f => f.FieldId != FieldIds.Text).ToList();
            var writer = new ReviewDocumentWriter(new JobDefinitionId(Guid.NewGuid()), fields);
            var packaged = new List<ReviewTargetDocument>();
            int loadFileCount = 0;
            // DocumentPackaged fires once for each document, and LoadFileWriteCompleted reports
            // how many rows the load file got.
            writer.DocumentPackaged += d => packaged.Add(d);
            writer.LoadFileWriteCompleted += n => loadFileCount = n;

            var group = await writer.Process(documents);

            // Batch names are an eight-digit counter that starts at 1.
            Assert.Equal("00000001", (string)group.Name);
            var files = group.Files.Select(f => (string)f).ToArray();
            // The files come back in a fixed order: the load file, then the native zip, then the
            // text zip. Later asserts index them by position.
            Assert.Equal(new[] { "00000001.parquet", "00000001.ntv.zip", "00000001.txt.zip" }, files.Select(Path.GetFileName));
            Assert.Equal(2, loadFileCount);
            // Documents are packaged in input order, and the events carry the same instances.
            Assert.Equal(documents, packaged);

            Document[] read;
            using (var stream = File.OpenRead(files[0])) read = new CommunicatorParquetReader(fields).Read(stream);
            Assert.Equal(new[] { "DOC1", "DOC2" }, read.Select(d => d.GetValue<string>(FieldIds.DocumentNumber)));
            // Only DOC2 was built as an email, since n == 2, so the flags read back as false then
            // true.
            Assert.Equal(new[] { false, true }, read.Select(d => d.GetValue<bool>(FieldIds.IsEmail)));
            Assert.Equal(documents.Select(d => d.DocGUID), read.Select(d => d.GetValue<Guid>(FieldIds.DocGUID)));

            using (var natives = ZipFile.OpenRead(files[1]))
            {
                Assert.Equal(new[] { "one.docx", "two.msg" }, natives.Entries.Select(e => e.FullName));
                // The entry length is the uncompressed size, which equals the 500 bytes written
                // for two.msg.
                Assert.Equal(500, natives.GetEntry("two.msg").Length);
            }
            using (var texts = ZipFile.OpenRead(files[2]))
            {
                // Text entries are named by TextFileName. DOC1 takes its text from memory and DOC2
                // reads its text from the file on disk.
                Assert.Equal("text in memory", new StreamReader(texts.GetEntry("DOC1.txt").Open()).ReadToEnd());
                Assert.Equal("text from disk", new StreamReader(texts.GetEntry("DOC2.txt").Open()).ReadToEnd());
            }

            // The next batch gets the next number.
            Assert.Equal("00000002", (string)(await writer.Process(documents)).Name);
        }

        [Fact]
        public async Task Natives_of_one_name_from_two_folders_go_into_the_zip_under_their_load_file_names()
        {
            // Both natives are named report.pdf on disk, in folders a and b, so the disk name
            // alone would collide inside the zip.
            var first = Document(WriteFile("a/report.pdf", 100, 1), "DOC1.txt", ExtractedText.InMemory("one"), 1);
            var second = Document(WriteFile("b/report.pdf", 200, 2), "DOC2.txt", ExtractedText.InMemory("two"), 2);
            // Overriding NativeFileName gives each native its load-file name, and the zip uses
            // that name.
            first.SetValue(FieldIds.NativeFileName, "DOC1.pdf");
            second.SetValue(FieldIds.NativeFileName, "DOC2.pdf");
            var fields = ReviewTargetDocument.FieldDefinitions.Where(f => f.FieldId != FieldIds.Text).ToList();

            var group = await new ReviewDocumentWriter(new JobDefinitionId(Guid.NewGuid()), fields).Process(new[] { first, second });

            using var natives = ZipFile.OpenRead(group.Files.Select(f => (string)f).ElementAt(1));
            Assert.Equal(new[] { "DOC1.pdf", "DOC2.pdf" }, natives.Entries.Select(e => e.FullName));
            // The lengths 100 and 200 show each entry holds its own file, not one file written
            // twice.
            Assert.Equal(new long[] { 100, 200 }, natives.Entries.Select(e => e.Length));
        }

        /// <summary>
        /// Drains the async stream of containers into a list. The whole group is processed before
        /// the list is returned.
        /// </summary>
        private static async Task<List<UploadContainer>> Compress(ICompressionProcessor processor, FileGroup group)
        {
            var containers = new List<UploadContainer>();
            await foreach (var container in processor.Process(group)) containers.Add(container);
            return containers;
        }

        [Fact]
        public async Task File_groups_are_compressed_into_zip_containers_split_by_size()
        {
            string a = WriteFile("export/a.bin", 4000, 1);
            string b = WriteFile("export/sub/b.bin", 4000, 2);
            string c = WriteFile("export/c.bin", 4000, 3);
            using var provider = Services(new ReviewSettings());
            var processor = provider.GetRequiredService<IReviewProcessorFactory>()
                .CreateCompressionProcessor(new JobDefinitionId(Guid.NewGuid()), new CompressionSettings(5000), CancellationToken.None);
            var compressed = new List<string>();
            processor.FileCompressed += (f, u, z) => compressed.Add(f.FileName);
            // The processor is initialized through IRequireInitialization before any group is
            // processed.
            await ((IRequireInitialization)processor).Initialize();

            // The second argument is the group's base folder. Entry names are made relative to it,
            // which is why b keeps its sub folder inside the zip.
            var containers = await Compress(processor, new FileGroup("Case A", Path.Combine(root, "export"), new NativeFile[] { a, b, c }));

            // Incompressible 4000-byte files and a 5000-byte threshold: two files fill the first part.
            Assert.Equal(2, containers.Count);
            // The space in the group name becomes an underscore, and parts after the first get a
            // _(1) suffix.
            Assert.Equal(new[] { "Case_A.zip", "Case_A_(1).zip" }, containers.Select(x => x.ArchivePath.FileName));
            Assert.Equal(new[] { 2, 1 }, containers.Select(x => x.FileCount));
            // FileCompressed fires once for each file, in input order, across both parts.
            Assert.Equal(new[] { "a.bin", "b.bin", "c.bin" }, compressed);
            using (var zip = ZipFile.OpenRead(containers[0].ArchivePath.FullPath))
            {
                // Backslashes are normalized so the relative path is compared the same way on any
                // platform.
                Assert.Equal(new[] { "a.bin", "sub/b.bin" }, zip.Entries.Select(e => e.FullName.Replace('\\', '/')));
            }
            // The archive on disk is at least as large as the compressed byte count the container
            // reports.
            Assert.All(containers, x => Assert.Equal(new FileInfo(x.ArchivePath.FullPath).Length >= x.CompressedBytes, true));
            // The uncompressed totals of the parts add up to 3 × 4000 = 12000.
            Assert.Equal(12000, containers.Sum(x => x.UncompressedBytes));
        }

        [Fact]
        public async Task A_lone_zip_passes_through_uncompressed_and_a_ufdr_among_other_files_is_refused()
        {
            string zip = WriteFile("in/ready.zip", 100, 4);
            string ufdr = WriteFile("in/phone.ufdr", 100, 5);
            string other = WriteFile("in/other.bin", 100, 6);
            using var provider = Services(new ReviewSettings());
            var processor = provider.GetRequiredService<IReviewProcessorFactory>()
                .CreateCompressionProcessor(new JobDefinitionId(Guid.NewGuid()), new CompressionSettings(0), CancellationToken.None);
            await ((IRequireInitialization)processor).Initialize();

            var container = Assert.Single(await Compress(processor, new FileGroup("ready", "", new NativeFile[] { zip })));
            // A single zip is not repacked. The container points at the original file through
            // SourceFilePath and reports 0 compressed bytes.
            Assert.Equal(zip, container.SourceFilePath);
            Assert.Equal(0, container.CompressedBytes);

            // A ufdr together with any other file is refused with an exception, not packed.
            await Assert.ThrowsAnyAsync<Exception>(() => Compress(processor, new FileGroup("mixed", "", new NativeFile[] { other, ufdr })));
        }

        /// <summary>
        /// The defaults describe an existing project. Tests that need another project type pass it
        /// in.
        /// </summary>
        private static UploadSettings Upload(UploadProjectType projectType = UploadProjectType.Existing) => new UploadSettings
        {
            Credentials = new ReviewCredentials { Username = "jdoe", AccessToken = "access-1" },
            Project = new ReviewProject { Id = new ProjectId(42), Name = "Case A" },
            ProjectType = projectType,
            TimeZone = TimeZoneInfo.Utc,
            UploadName = "batch 1",
            Notes = "first upload",
            UploadSource = UploadSource.NativeFiles,
            UploadTarget = UploadTarget.Review,
            UploadDataType = UploadDataType.Native,
        };

        [Fact]
        public async Task The_manifest_gets_a_receipt_points_containers_at_the_users_upload_folder_and_is_finalized()
        {
            // The handler keeps the bodies of the receipt and finalize requests so their fields
            // can be checked afterwards.
            JObject receiptRequest = null, finalizeRequest = null;
            using var service = new ReviewServiceStandIn(r =>
            {
                // Every call must carry the access token from the upload credentials as a Bearer
                // header, or the handler answers 401.
                if (r.Headers["Authorization"] != "Bearer access-1") return (401, "");
                switch (r.Query["method"])
                {
                    case "get.userdata":
                        return (200, "{\"bValidLogin\":true,\"userID\":7,\"userName\":\"jdoe\",\"email\":\"jdoe@example.test\",\"phone\":\"555\"}");
                    case "post.createreceipt":
                        receiptRequest = JObject.Parse(r.Body);
                        // The receipt gives the FTP base URL, the upload path, request id 9 and
                        // the FTP login in AdditionalProperties.
                        return (200, "{\"FtpURL\":\"ftp://127.0.0.1/\",\"uploadPath\":\"/123/\",\"uploadRequestID\":9,\"AdditionalProperties\":{\"ftp-username\":\"ftpuser\",\"ftp-password\":\"ftppass\"}}");
                    case "post.finalize":
                        finalizeRequest = JObject.Parse(r.Body);
                        return (200, "ok");
                    default:
                        return (404, "");
                }
            });
            // UploadDestination keeps its default "FTP", which is no address: the receipt's FTP URL is used.
            var settings = new ReviewSettings { AuthenticationUrl = service.Url, UploadType = UploadType.Ftp };
            using var provider = Services(settings);
            var manifest = provider.GetRequiredService<IReviewProcessorFactory>()
                .CreateManifestProcessor(Upload(), new JobDefinitionId(Guid.NewGuid()), null, CancellationToken.None);

            // Initialize, Process and Complete run in that order. Process fills the container's
            // upload details, and Complete is what sends the finalize request.
            await manifest.Initialize();
            var container = await manifest.Process(new UploadContainer { ArchivePath = new FilePath(Path.Combine(root, "Case_A.zip")), CompressedBytes = 1234 });
            await manifest.Complete();

            var sent = receiptRequest;
            Assert.Equal(42, (int)sent["projectID"]);
            Assert.Equal("Case A", (string)sent["projectName"]);
            Assert.Equal(2, (int)sent["projectType"]);   // EXISTING_PROJECT
            Assert.Equal(4, (int)sent["uploadType"]);    // EXPORT
            Assert.Equal(7, (int)sent["userID"]);
            Assert.Equal("jdoe", (string)sent["userName"]);
            Assert.Equal("Native files", (string)sent["sourceApplication"]);
            Assert.Equal("Review", (string)sent["targetApplication"]);
            // The receipt carries the time zone by its id, and TimeZoneInfo.Utc has the id UTC.
            Assert.Equal("UTC", (string)sent["targetTimeZone"]);

            // The container's address is the receipt's FTP URL, then the user name, then
            // uploadPath without its slashes, so /123/ ends up as the last segment.
            Assert.Equal(new Uri("ftp://127.0.0.1/jdoe/123"), container.UploadUri);
            Assert.Equal("ftpuser", container.UserName);
            Assert.Equal("ftppass", container.Password);

            var uploaded = (JArray)finalizeRequest["manifest"]["uploadContainers"];
            // byteCount comes from the container's CompressedBytes of 1234.
            Assert.Equal(1234d, (double)uploaded.Single()["byteCount"]);
            // The finalize request echoes the receipt, including its uploadRequestID.
            Assert.Equal(9, (int)finalizeRequest["receipt"]["uploadRequestID"]);
        }

        [Fact]
        public async Task A_beta_users_containers_point_at_the_beta_imports_folder()
        {
            // The user data sets BetaMode, and every other call gets a receipt with no FTP
            // credentials.
            using var service = new ReviewServiceStandIn(r => r.Query["method"] == "get.userdata"
                ? (200, "{\"bValidLogin\":true,\"userID\":7,\"userName\":\"jdoe\",\"BetaMode\":true}")
                : (200, "{\"FtpURL\":\"ftp://127.0.0.1/\",\"uploadPath\":\"/123/\"}"));
            using var provider = Services(new ReviewSettings { AuthenticationUrl = service.Url, UploadType = UploadType.Ftp });
            var manifest = provider.GetRequiredService<IReviewProcessorFactory>()
                .CreateManifestProcessor(Upload(), new JobDefinitionId(Guid.NewGuid()), null, CancellationToken.None);

            await manifest.Initialize();
            var container = await manifest.Process(new UploadContainer { ArchivePath = new FilePath(Path.Combine(root, "Case_A.zip")), CompressedBytes = 1 });

            // For a beta user, _ImportsBeta goes before the user name in the upload address.
            Assert.Equal(new Uri("ftp://127.0.0.1/_ImportsBeta/jdoe/123"), container.UploadUri);
        }

        /// <summary>
        /// Staged archives go under root/staging, apart from the source files.
        /// </summary>
        private string Archive(string name, int size, int seed) => WriteFile(Path.Combine("staging", name), size, seed);

        [Fact]
        public async Task Containers_upload_by_ftp_and_a_refused_login_fails_after_the_retries()
        {
            string ftpRoot = Path.Combine(root, "ftproot");
            // The test creates only the user's folder. The 123 folder from the upload address is
            // not made here.
            Directory.CreateDirectory(Path.Combine(ftpRoot, "jdoe"));   // the user's folder on the platform
            using var ftp = new FtpServer(ftpRoot, "ftpuser", "ftppass");
            // MaxFtpUploadTrys of 2 bounds the attempts before the refused login below gives up.
            using var provider = Services(new ReviewSettings { UploadType = UploadType.Ftp, MaxFtpUploadTrys = 2 });
            var writer = provider.GetRequiredService<IReviewProcessorFactory>()
                .CreateContainerWriter(Upload(), new JobDefinitionId(Guid.NewGuid()), null, CancellationToken.None);
            var progress = new List<long>();
            long completed = -1;
            // Progress and completion both report byte counts. They are kept so the range checks
            // below can run.
            writer.UploadContainerWriteProgress += (c, bytes) => progress.Add(bytes);
            writer.UploadContainerWriteComplete += (c, bytes) => completed = bytes;

            string archive = Archive("Case_A.zip", 300_000, 7);
            byte[] content = File.ReadAllBytes(archive);
            var container = new UploadContainer
            {
                ArchivePath = new FilePath(archive),
                CompressedBytes = content.Length,
                UploadUri = new Uri($"ftp://127.0.0.1:{ftp.Port}/jdoe/123"),
                UserName = "ftpuser",
                Password = "ftppass"
            };

            await writer.Write(container);

            Assert.Equal(content, File.ReadAllBytes(Path.Combine(ftpRoot, "jdoe", "123", "Case_A.zip")));
            Assert.False(File.Exists(archive));   // the local archive is removed once uploaded
            // The count is the last one the progress log reported while the transfer was polled
            // (every 100 ms), so a fast local upload may finish before any is read.
            Assert.InRange(completed, 0, content.Length);
            Assert.All(progress, p => Assert.InRange(p, 0, content.Length));

            string kept = Archive("Case_B.zip", 1000, 8);
            // The with expression copies the container and changes only the archive and the
            // password, so the login is refused.
            await Assert.ThrowsAsync<FtpException>(() => writer.Write(container with { ArchivePath = new FilePath(kept), Password = "wrong" }));
            // A failed upload keeps the local archive, unlike the successful one above.
            Assert.True(File.Exists(kept));
            // No partial file is left in the upload folder after the failed upload.
            Assert.False(File.Exists(Path.Combine(ftpRoot, "jdoe", "123", "Case_B.zip")));
        }

        [Fact]
        public async Task Containers_are_copied_to_the_share_and_a_ufdr_source_lands_as_default_zip()
        {
            // The share path does not exist yet, so the writer has to create its folders.
            string share = Path.Combine(root, "share", "jdoe", "123");
            using var provider = Services(new ReviewSettings { UploadType = UploadType.Smb });
            var writer = provider.GetRequiredService<IReviewProcessorFactory>()
                .CreateContainerWriter(Upload(), new JobDefinitionId(Guid.NewGuid()), null, CancellationToken.None);
            long completed = -1;
            writer.UploadContainerWriteComplete += (c, bytes) => completed = bytes;

            string archive = Archive("Case_A.zip", 2_500_000, 9);
            // For an SMB upload the container's address is the share folder itself, as a file URI.
            await writer.Write(new UploadContainer { ArchivePath = new FilePath(archive), CompressedBytes = 2_500_000, UploadUri = new Uri(share) });

            Assert.Equal(File.ReadAllBytes(archive), File.ReadAllBytes(Path.Combine(share, "Case_A.zip")));
            // The completion reports the full 2,500,000 bytes for a share copy.
            Assert.Equal(2_500_000, completed);

            string ufdr = WriteFile("phone/extract.ufdr", 1000, 10);
            // The ArchivePath here was never written. The ufdr named by SourceFilePath is what
            // gets copied, and it lands as DEFAULT.ZIP.
            await writer.Write(new UploadContainer { ArchivePath = new FilePath(Path.Combine(root, "staging", "phone.zip")), SourceFilePath = ufdr, UploadUri = new Uri(share) });
            Assert.Equal(File.ReadAllBytes(ufdr), File.ReadAllBytes(Path.Combine(share, "DEFAULT.ZIP")));
        }

        [Fact]
        public async Task A_container_copied_over_a_longer_one_on_the_share_replaces_it_whole()
        {
            string share = Path.Combine(root, "share");
            Directory.CreateDirectory(share);
            // A 5000-byte file already sits at the target name.
            File.WriteAllBytes(Path.Combine(share, "Case_A.zip"), new byte[5000]);
            using var provider = Services(new ReviewSettings { UploadType = UploadType.Smb });
            var writer = provider.GetRequiredService<IReviewProcessorFactory>()
                .CreateContainerWriter(Upload(), new JobDefinitionId(Guid.NewGuid()), null, CancellationToken.None);

            string archive = Archive("Case_A.zip", 1000, 13);
            await writer.Write(new UploadContainer { ArchivePath = new FilePath(archive), CompressedBytes = 1000, UploadUri = new Uri(share) });

            // The result is exactly the 1000-byte archive, with no tail left over from the longer
            // file.
            Assert.Equal(File.ReadAllBytes(archive), File.ReadAllBytes(Path.Combine(share, "Case_A.zip")));
        }

        [Fact]
        public async Task A_local_run_copies_the_export_manifest_and_starts_the_engine_on_the_source_folder()
        {
            string temp = Path.Combine(root, "engine-temp");
            Directory.CreateDirectory(temp);
            string argsFile = Path.Combine(root, "engine-args.txt");
            string engine = Path.Combine(root, "slack_engine.sh");
            // The script writes its arguments one per line to a .part file and then renames it, so
            // argsFile appears only once it is complete.
            File.WriteAllText(engine, "#!/bin/sh\nprintf '%s\\n' \"$@\" > \"" + argsFile + ".part\" && mv \"" + argsFile + ".part\" \"" + argsFile + "\"\n");
            // The script needs execute permission before the writer can start it.
            System.Diagnostics.Process.Start("chmod", "+x \"" + engine + "\"").WaitForExit();

            using var provider = Services(new ReviewSettings { UploadType = UploadType.Local, TempDataPath = temp, SlackEnginePath = engine });
            var writer = provider.GetRequiredService<IReviewProcessorFactory>()
                .CreateContainerWriter(Upload(UploadProjectType.AutoSlack), new JobDefinitionId(Guid.NewGuid()), null, CancellationToken.None);
            var completed = new List<long>();
            writer.UploadContainerWriteComplete += (c, bytes) => completed.Add(bytes);

            string manifest = Archive("export.manifest.json.zip", 200, 11);
            string source = WriteFile("slack/export.zip", 500, 12);
            // The manifest archive is the container, and SourceFilePath names the export whose
            // folder becomes the engine's input.
            await writer.Write(new UploadContainer { ArchivePath = new FilePath(manifest), SourceFilePath = source, CompressedBytes = 500 });

            // The engine runs on its own, so the test polls every 100 ms for up to 20 s until the
            // arguments file appears.
            var until = DateTime.UtcNow.AddSeconds(20);
            while (!File.Exists(argsFile) && DateTime.UtcNow < until) await Task.Delay(100);
            var args = File.ReadAllLines(argsFile);
            string inputDir = Path.Combine(root, "slack");
            // The first argument is the source file's folder and the third is TempDataPath. The
            // second argument is not checked.
            Assert.Equal(inputDir, args[0]);
            Assert.Equal(temp, args[2]);
            // The manifest is copied into the input folder under its own name before the engine
            // starts.
            Assert.Equal(File.ReadAllBytes(manifest), File.ReadAllBytes(Path.Combine(inputDir, "export.manifest.json.zip")));
            // One completion is reported, carrying the container's 500 compressed bytes.
            Assert.Equal(new long[] { 500 }, completed);
        }

        [Fact]
        public async Task A_local_run_starts_the_engine_once_and_not_again_for_later_containers()
        {
            string temp = Path.Combine(root, "engine-temp");
            Directory.CreateDirectory(temp);
            // /bin/true serves as an engine that exits at once and does nothing.
            using var provider = Services(new ReviewSettings { UploadType = UploadType.Local, TempDataPath = temp, SlackEnginePath = "/bin/true" });
            var writer = provider.GetRequiredService<IReviewProcessorFactory>()
                .CreateContainerWriter(Upload(UploadProjectType.AutoSlack), new JobDefinitionId(Guid.NewGuid()), null, CancellationToken.None);

            string manifest = Archive("export.manifest.json.zip", 200, 11);
            await writer.Write(new UploadContainer { ArchivePath = new FilePath(manifest), SourceFilePath = WriteFile("slack/a.zip", 500, 12), CompressedBytes = 500 });
            string copied = Path.Combine(root, "slack", "export.manifest.json.zip");
            Assert.True(File.Exists(copied));
            // Deleting the copied manifest lets the test see whether a second start would copy it
            // again.
            File.Delete(copied);

            // Each start copies the manifest in first, so a second start would bring it back.
            await writer.Write(new UploadContainer { ArchivePath = new FilePath(Archive("b.zip", 100, 13)), SourceFilePath = WriteFile("slack/b.zip", 500, 14), CompressedBytes = 500 });
            // The manifest stays deleted, so the second container did not start the engine again.
            Assert.False(File.Exists(copied));
        }
    }
}
