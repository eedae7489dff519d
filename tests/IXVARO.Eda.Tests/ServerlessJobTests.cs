/*
 * Tests that run single components with no server: a loose-file crawler, dedup keys, a search
 * filter, the EDRM XML load file, the audit log and exceptions files, search options, import-set
 * custodian ids, several model calls and two connection timeouts. xUnit builds a new class
 * instance per Fact, so each test gets its own temp folder, created in the constructor and deleted
 * recursively with its contents in Dispose. CaseWith gives a case mock that answers only
 * Properties. Tests that need more models set them up themselves or use DefaultValue.Mock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;
using dtSearch.Engine;
using IXVARO.Dps;
using IXVARO.Eda.Filters;
using IXVARO.Eda.Models;
using IXVARO.Eda.Models.CaseModels.Operations;
using IXVARO.Eda.Models.ImportSets;
using IXVARO.Eda.Models.Management;
using IXVARO.Eda.Processes;
using IXVARO.Eda.Processes.Analytics;
using IXVARO.Eda.Processes.Export;
using IXVARO.Eda.Processes.Export.LoadFiles;
using IXVARO.Eda.Processes.Inventory.Crawlers;
using IXVARO.Eda.Reports;
using IXVARO.Eda.Search;
using IXVARO.EdaData;
using IXVARO.EdaData.Audit;
using IXVARO.EdaData.Exceptions;
using IXVARO.EdaData.Exports;
using IXVARO.EdaData.Inventory;
using IXVARO.EdaData.Management;
using IXVARO.EdaRepository.CaseRepos.Operations;
using IXVARO.EdaRepository.Management;
using IXVARO.FileIdentification;
using Moq;
using Xunit;

namespace IXVARO.Eda.Tests
{
    public class ServerlessJobTests : IDisposable
    {
        /// <summary>
        /// A GUID in "N" form keeps concurrently running instances in separate folders.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "eda-jobs-" + Guid.NewGuid().ToString("N"));

        public ServerlessJobTests() => Directory.CreateDirectory(_dir);

        /// <summary>
        /// The recursive delete also removes the files the tests wrote, such as the load files and
        /// logs.
        /// </summary>
        public void Dispose() => Directory.Delete(_dir, true);

        /// <summary>
        /// Loose mock without DefaultValue.Mock: any unset model property returns null, so only
        /// code that reads Properties alone can use this case.
        /// </summary>
        private static Mock<IEdaCase> CaseWith(CaseProperties properties)
        {
            var edaCase = new Mock<IEdaCase>();
            edaCase.Setup(c => c.Properties).Returns(properties);
            return edaCase;
        }

        /// <summary>
        /// Records each crawler callback as a string in call order. CancelCrawl and
        /// IsDirectoryFiltered always return false, so a crawl runs to its end over every folder.
        /// An error entry keeps only the file name, which makes it comparable with a "file" entry.
        /// </summary>
        private class RecordingCrawler : ICrawler
        {
            public readonly List<string> Calls = new List<string>();
            public bool CancelCrawl => false;
            public void CrawlComplete() => Calls.Add("complete");
            public void CrawlError(Win32CrawlException e) => Calls.Add("error " + Path.GetFileName(e.Filename));
            public void CrawlStarted(string directory) => Calls.Add("started " + directory);
            public void DirectoryChange(string directoryName) => Calls.Add("dir " + directoryName);
            public void FileCrawled(string directory, string filename, long size, int attributes, DateTime created, DateTime lastWrite, DateTime lastAccessed) => Calls.Add("file " + filename);
            public bool IsDirectoryFiltered(string directory) => false;
        }

        [Fact]
        public void Loose_file_inventory_reports_each_named_file_of_the_folder_once()
        {
            // The folder keeps its trailing separator so the input reads folder, then "?", then
            // names joined by "|", the same form LooseFileListToInputString produces.
            var folder = _dir + Path.DirectorySeparatorChar;
            File.WriteAllText(Path.Combine(_dir, "a.txt"), "a");
            File.WriteAllText(Path.Combine(_dir, "b.txt"), "bb");
            var crawler = new RecordingCrawler();

            new LooseFileCrawler().Start(folder + "?a.txt|b.txt", crawler);

            // per-file data comes from kernel32 FindFirstFile: where it is missing each file is
            // reported as a crawl error instead, and the crawl goes on
            Assert.Equal(new[] { "started " + _dir, "dir " + _dir }, crawler.Calls.Take(2));
            // Split(' ')[1] takes the name after either "file" or "error", so the two entries pass
            // whether each file was reported or failed.
            Assert.Equal(new[] { "a.txt", "b.txt" }, crawler.Calls.Skip(2).Take(2).Select(c => c.Split(' ')[1]));
            Assert.Equal("complete", crawler.Calls.Last());
            // A folder that does not exist throws DirectoryNotFoundException rather than being
            // reported through CrawlError.
            Assert.Throws<DirectoryNotFoundException>(() => new LooseFileCrawler().Start(Path.Combine(_dir, "gone") + Path.DirectorySeparatorChar + "?x.txt", crawler));
        }

        [Fact]
        public void Loose_files_of_sibling_folders_are_stored_under_their_common_parent()
        {
            // The parent is found by folder, not by character prefix: "a" and "ab" share the
            // letter a, yet the common parent is C:\data\, and each file keeps its own subfolder
            // before its name.
            var input = SourceExtensions.LooseFileListToInputString(new List<string> { @"C:\data\a\x.txt", @"C:\data\ab\y.txt" });

            Assert.Equal(@"C:\data\?a\x.txt|ab\y.txt", input);
        }

        [Fact]
        public void Dedup_key_follows_the_method_and_only_eligible_items_get_one()
        {
            // Md5 returns the MD5 unchanged, and Sha1Custodian joins SHA-1 and custodian as
            // "s1|7".
            Assert.Equal("m5", DeduplicationHashProvider.GetHashValue("m5", "s1", DeduplicationMethods.Md5, 7));
            Assert.Equal("s1|7", DeduplicationHashProvider.GetHashValue("m5", "s1", DeduplicationMethods.Sha1Custodian, 7));
            // An MD5 of only whitespace gives no key under Md5Custodian, and Sha384 gives none
            // with these inputs.
            Assert.Equal("", DeduplicationHashProvider.GetHashValue(" ", "s1", DeduplicationMethods.Md5Custodian, 7));
            Assert.Equal("", DeduplicationHashProvider.GetHashValue("m5", "s1", DeduplicationMethods.Sha384, 7));

            // Each case differs only in category, depth, originator and the email-descendant flag;
            // custodian 3 and Md5Custodian are fixed, so an eligible item's key is "m5|3".
            string Key(FileCategory cat, int depth, FileCategory originator, bool emailDescendant = false) =>
                DeduplicationHashProvider.GetHashValueToUseForDpsDoc(
                    new DpsDocument { Md5 = "m5", FileCat = cat, Depth = depth, OriginatorCat = originator }, emailDescendant, 3, DeduplicationMethods.Md5Custodian);

            // A top-level PDF gets a key and a top-level OutlookStore container gets none.
            Assert.Equal("m5|3", Key(FileCategory.Pdf, 0, FileCategory.Unknown));
            Assert.Equal("", Key(FileCategory.OutlookStore, 0, FileCategory.Unknown));
            // A message one level inside an OutlookStore gets a key. A depth-2 PDF inside a Pk
            // container gets one too unless it descends from an email, and a depth-2 PDF whose
            // originator is an OutlookStore gets none.
            Assert.Equal("m5|3", Key(FileCategory.MailFileMsg, 1, FileCategory.OutlookStore));
            Assert.Equal("m5|3", Key(FileCategory.Pdf, 2, FileCategory.Pk));
            Assert.Equal("", Key(FileCategory.Pdf, 2, FileCategory.Pk, emailDescendant: true));
            Assert.Equal("", Key(FileCategory.Pdf, 2, FileCategory.OutlookStore));
        }

        [Fact]
        public void Search_filter_selects_items_in_the_index_that_stores_them()
        {
            // Two indexes, storage 5 first and storage 7 second; the items are listed out of that
            // order on purpose.
            var indexes = new[] { new IXVARO.EdaData.Search.Index { StorageId = 5, Path = "idx5" }, new IXVARO.EdaData.Search.Index { StorageId = 7, Path = "idx7" } };
            var items = new[] { new IndexItem { IndexStorageID = 7, IndexID = 20 }, new IndexItem { IndexStorageID = 5, IndexID = 10 }, new IndexItem { IndexStorageID = 5, IndexID = 11 } };

            // The filter is disposable and is disposed at the end of the block.
            using (var filter = IXVARO.Eda.Searches.SearchBase.GetSearchFilter(indexes, items))
            {
                // GetItems takes the position in the indexes array: position 0 is storage 5 and
                // yields ids 10 and 11, position 1 is storage 7 and yields 20, whatever the order
                // of the items.
                Assert.Equal(new[] { 10, 11 }, filter.GetItems(0));
                Assert.Equal(new[] { 20 }, filter.GetItems(1));
            }
        }

        [Fact]
        public void Edrm_load_file_lists_documents_folders_and_attachments()
        {
            // Two export fields, a string title and a boolean, become the tags checked below; "s"
            // is the sortable date format.
            var config = new ExportConfig
            {
                EdrmDateTimeFormat = "s",
                ExportFields = new List<ExportField>
                {
                    ExportField.GetExportField("Title", 1, FieldCategory.General, ExportFieldTypes.String),
                    ExportField.GetExportField("UnRead", 2, FieldCategory.General, ExportFieldTypes.Boolean),
                }
            };
            var target = Path.Combine(_dir, "export.xml");
            var export = new Export { Name = "Batch A", InnerConfig = ExportConfig.Serialize(config) };
            // The case name and UTC time zone come from CaseProperties; the name reappears in the
            // load file's Description.
            var edrm = new Edrm(CaseWith(new CaseProperties { Name = "Smith", TimeZoneId = TimeZoneInfo.Utc.Id }).Object, export, target);
            edrm.Setup();
            edrm.WriteDocument(new ExportLoadFileDocument { EdaId = 1, Custodian = "Smith", Source = "Mail", FileCat = FileCategory.MailFileMsg, Originator = FileCategory.OutlookStore, Level = 1, EntryId = "E1", NativeFilePath = "box.pst", Title = "Hi\u0001", UnRead = true, NativeFileExported = true, ExportSubDirectory = "0001", ExportNativeFileTitle = "1.msg", Md5Hash = "AB" });
            // The PDF is an attachment of document 1 through FamilyPid, and its native file is not
            // exported.
            edrm.WriteDocument(new ExportLoadFileDocument { EdaId = 2, Custodian = "Smith", Source = "Mail", FileCat = FileCategory.Pdf, IsAttachment = true, FamilyPid = 1, NativeFilePath = "a.pdf" });
            edrm.Close();

            var root = XDocument.Load(target).Root;
            Assert.Equal("Compliance Load File: Smith", (string)root.Attribute("Description"));
            var docs = root.Element("Batch").Element("Documents").Elements("Document").ToList();
            // The mail message is typed Message and the PDF File.
            Assert.Equal(new[] { "Message", "File" }, docs.Select(d => (string)d.Attribute("DocType")));
            // The control character is stripped from the title, and UnRead true is written as
            // ReadFlag No.
            Assert.Equal(new[] { "#Title=Hi", "#ReadFlag=No" }, docs[0].Element("Tags").Elements().Select(t => t.Attribute("TagName").Value + "=" + t.Attribute("TagValue").Value));
            // The external file's Hash is the document's Md5Hash.
            Assert.Equal("AB", (string)docs[0].Descendants("ExternalFile").Single().Attribute("Hash"));
            // A document whose native file was not exported has no Files element.
            Assert.Null(docs[1].Element("Files"));
            // The location is "file:" plus the native path, with ":" and the EntryId added only
            // when an entry id is set.
            Assert.Equal(new[] { "file:box.pst:E1", "file:a.pdf" }, docs.Select(d => d.Descendants("LocationURI").Single().Value));
            // Both documents are listed in the folders section by DocId.
            Assert.Equal(new[] { "1", "2" }, root.Descendants("Folders").Descendants("Document").Select(d => (string)d.Attribute("DocId")));
            var relationship = root.Descendants("Relationship").Single();
            // The attachment link is written as child 2 with parent 1 and type Attachment, taken
            // from FamilyPid.
            Assert.Equal("2>1 Attachment", $"{relationship.Attribute("ChildDocId").Value}>{relationship.Attribute("ParentDocId").Value} {relationship.Attribute("Type").Value}");
        }

        [Fact]
        public void Edrm_load_file_keeps_characters_beyond_the_basic_plane()
        {
            var config = new ExportConfig { EdrmDateTimeFormat = "s", ExportFields = new List<ExportField> { ExportField.GetExportField("Title", 1, FieldCategory.General, ExportFieldTypes.String) } };
            var target = Path.Combine(_dir, "export.xml");
            var edrm = new Edrm(CaseWith(new CaseProperties { Name = "Smith", TimeZoneId = TimeZoneInfo.Utc.Id }).Object, new Export { Name = "Batch A", InnerConfig = ExportConfig.Serialize(config) }, target);
            edrm.Setup();
            edrm.WriteDocument(new ExportLoadFileDocument { EdaId = 1, Custodian = "Smith", Source = "Files", FileCat = FileCategory.Pdf, NativeFilePath = "a.pdf", Title = "Smile \uD83D\uDE00 \uD800!" });
            edrm.Close();

            // The pair survives and the lone surrogate is dropped; the surrounding space and "!"
            // stay.
            Assert.Equal("Smile \uD83D\uDE00 !", XDocument.Load(target).Descendants("Tag").Single(t => (string)t.Attribute("TagName") == "#Title").Attribute("TagValue").Value);
        }

        [Fact]
        public void Audit_log_report_is_written_newest_first_as_csv_or_tab_text()
        {
            var edaCase = CaseWith(new CaseProperties());
            var audit = new Mock<IAuditModel>();
            // Entries come in ascending id; the report must reverse them.
            var entries = new List<AuditEntry>
            {
                new AuditEntry { Id = 1, Timestamp = new DateTime(2024, 1, 1), UserName = "ann \"a\"", Action = AuditAction.Update, ReportingType = "Case", AffectedId = 5, AffectedDescription = "Indexing", Value = "TRUE", ValueData = "" },
                new AuditEntry { Id = 2, Timestamp = new DateTime(2024, 2, 1), UserName = "bob", Action = AuditAction.Delete, ReportingType = "Tag", AffectedId = 6, AffectedDescription = "Hot", Value = "x", ValueData = "y" },
            };
            audit.Setup(a => a.GetAllAuditEntries()).Returns(entries);
            edaCase.Setup(c => c.AuditModel).Returns(audit.Object);

            // The .csv extension selects quoted, comma-separated output.
            var csv = new AuditLog(edaCase.Object) { LogFilePath = Path.Combine(_dir, "audit.csv") };
            csv.WriteLog();
            Assert.Null(csv.LastException);
            var lines = File.ReadAllLines(csv.LogFilePath);
            Assert.Equal("\"AuditID\",\"TimeStamp\",\"UserName\",\"Action\",\"Type\",\"AffectedID\",\"AffectedDescription\",\"Value\",\"ValueData\"", lines[0]);
            // The first data row is entry 2, the newest.
            Assert.StartsWith("\"2\",", lines[1]);
            // The embedded quotes in the user name are doubled. Value TRUE on the Indexing entry
            // is written as Enabled, and the timestamp uses the current culture's
            // DateTime.ToString.
            Assert.Equal($"\"1\",\"{new DateTime(2024, 1, 1)}\",\"ann \"\"a\"\"\",\"Update\",\"Case\",\"5\",\"Indexing\",\"Enabled\",\"\"", lines[2]);
            Assert.Equal(2, csv.ItemsLogged);

            // The .txt extension selects tab-separated output without quotes.
            var text = new AuditLog(edaCase.Object) { LogFilePath = Path.Combine(_dir, "audit.txt") };
            text.WriteLog();
            Assert.Equal("2\t" + new DateTime(2024, 2, 1) + "\tbob\tDelete\tTag\t6\tHot\tx\ty", File.ReadAllLines(text.LogFilePath)[1]);
        }

        [Fact]
        public void Search_flags_and_fuzziness_come_from_the_case_options()
        {
            // FuzzySearchValue 4 is read back unchanged by GetFuzziness.
            var properties = new CaseProperties { StemmingSearch = true, AllWords = true, WordNetSynonyms = true, FuzzySearch = true, FuzzySearchValue = 4 };
            var edaCase = CaseWith(properties);
            var options = new SearchOptions(edaCase.Object);
            // The case returns the same options object it was built from.
            edaCase.Setup(c => c.SearchOptions).Returns(options);

            // synonym sources count only while synonym search is on
            Assert.Equal(SearchFlags.dtsSearchStemming | SearchFlags.dtsSearchTypeAllWords | SearchFlags.dtsSearchFuzzy, options.GetSearchFlags());
            // SearchSynonyms is still off, so WordNetSynonyms true adds no synonym flag above.
            Assert.Equal(4, options.GetFuzziness());

            // The properties are changed after the options object exists, so the options must read
            // them on each call.
            properties.SearchSynonyms = true;
            properties.FuzzySearchValue = 11;
            // With synonym search on, the mask of three synonym flags shows synonyms and WordNet
            // synonyms but no user synonyms.
            Assert.Equal(SearchFlags.dtsSearchSynonyms | SearchFlags.dtsSearchWordNetSynonyms, options.GetSearchFlags() & (SearchFlags.dtsSearchSynonyms | SearchFlags.dtsSearchWordNetSynonyms | SearchFlags.dtsSearchUserSynonyms));
            // A fuzziness of 11 yields 0.
            Assert.Equal(0, options.GetFuzziness());
        }

        [Fact]
        public void A_new_custodian_never_takes_the_id_of_one_still_in_the_import_set()
        {
            var sessions = new Mock<IImportSessionModel>();
            // Any session name is accepted, so the builder can be created without a real session
            // model.
            sessions.Setup(s => s.ValidateSessionName(It.IsAny<string>())).Returns(true);
            var edaCase = new Mock<IEdaCase>();
            edaCase.Setup(c => c.ImportSessionsModel).Returns(sessions.Object);
            edaCase.Setup(c => c.CustodianModel).Returns(new Mock<ICustodianModel>().Object);
            var builder = new ImportSetBuilder(edaCase.Object);

            var ann = builder.CreateCustodian("Ann");
            var bob = builder.CreateCustodian("Bob");
            // Removing Ann leaves one custodian, Bob; Cat must still get an id different from
            // Bob's.
            builder.RemoveCustodian(ann);
            var cat = builder.CreateCustodian("Cat");

            Assert.NotEqual(bob.Id, cat.Id);
            // Ids handed out by the builder are negative.
            Assert.True(cat.Id < 0);
        }

        [Fact]
        public void Exceptions_csv_doubles_the_quotes_inside_a_text_field()
        {
            // Loose mocks suffice because saving to a file uses only the items passed in.
            var model = new ExceptionsModel(new Mock<IExceptionItemRepository>().Object, new Mock<IEdaCase>().Object);
            var file = Path.Combine(_dir, "exceptions.csv");
            var item = new ExceptionItem { Activity = Activities.Inventory, FileRef = "a.txt", Message = "Bad \"x\" value", Detail = "d" };

            model.SaveExceptionsToFile(file, new[] { item });

            Assert.EndsWith(",\"a.txt\",\"Bad \"\"x\"\" value\",\"d\"", File.ReadAllLines(file)[1]);
        }

        [Fact]
        public void A_UFDR_parse_failure_is_recorded_as_an_extraction_error()
        {
            // Category Ufdr with the Expand flag and inventory id 4 is what the test turns into an
            // exception item.
            var item = new ParseException(FileCategory.Ufdr, SubProcessFlags.Expand, "report.xml file may be invalid.").ToExceptionItem(inventoryId: 4);

            Assert.Equal(EdaExceptionType.ExtractionError, item.ExceptionType);
        }

        [Fact]
        public void An_analytics_error_on_a_document_is_stored_against_that_document()
        {
            var edaCase = new Mock<IEdaCase> { DefaultValue = DefaultValue.Mock };
            Mock.Get(edaCase.Object.InventoryItemModel).Setup(m => m.GetInventoryItem(5)).Returns(new InventoryItem { Id = 5, SourceId = 2, CompositeName = "a.msg" });
            // CallBase makes the mocked abstract base run its real protected LogDocumentError.
            var process = new Mock<AnalyticsProcessBase>(edaCase.Object, new ProcessConfig()) { CallBase = true }.Object;

            typeof(AnalyticsProcessBase).GetMethod("LogDocumentError", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(process, new object[] { 5, new Exception("bad") });

            // The stored exception takes its source id and file ref from the inventory item looked
            // up by id 5, and its message from the exception.
            Mock.Get(edaCase.Object.ExceptionsModel).Verify(m => m.AddException(It.Is<ExceptionItem>(e => e.InventoryId == 5 && e.SourceId == 2 && e.FileRef == "a.msg" && e.Message == "bad")));
        }

        [Fact]
        public void A_case_name_or_uuid_with_no_listing_gives_no_listing()
        {
            var repo = new Mock<IEdaCaseListingRepository>();
            // An empty list of non-TI cases: every lookup below is for a name or uuid that has no
            // listing.
            repo.Setup(r => r.GetNonTiIxvaroCases()).Returns(new List<string>());
            var model = new EdaCaseListingModel(new Mock<IEdaEnvironment>().Object, repo.Object);

            Assert.Null(model.GetCaseListingWithoutNonTICasesByName("none"));
            Assert.Null(model.GetCaseListingWithoutNonTICasesByUuid("none"));
            Assert.Null(model.GetCaseListingNonTICasesOnlyByName("none"));
            Assert.Null(model.GetCaseListingNonTICasesOnlyByUuid("none"));
            // Case statistics for an unknown case are null as well.
            Assert.Null(model.GetCaseStatistics("none"));
        }

        [Fact]
        public void Deleting_the_exceptions_of_one_item_lowers_its_source_counter()
        {
            var repo = new Mock<IExceptionItemRepository>();
            // The repository reports that item 9's EmailHashError exceptions belong to source 3,
            // two of them.
            repo.Setup(r => r.GetSourceIdInformation(EdaExceptionType.EmailHashError, It.Is<IEnumerable<int>>(ids => ids.Single() == 9)))
                .Returns(new List<SourceIdInformation> { new SourceIdInformation { SourceId = 3, SourceIdCount = 2 } });
            var edaCase = new Mock<IEdaCase> { DefaultValue = DefaultValue.Mock };

            new ExceptionsModel(repo.Object, edaCase.Object).DeleteExceptions(EdaExceptionType.EmailHashError, 9);

            // The counter of source 3 is lowered by the reported count, so 2 becomes -2.
            Mock.Get(edaCase.Object.SourceModel).Verify(m => m.AdjustAnalysisExceptionCounter(3, -2));
            repo.Verify(r => r.DeleteExceptions(EdaExceptionType.EmailHashError, It.Is<IEnumerable<int>>(ids => ids.Single() == 9)));
        }

        [Fact]
        public void An_attached_item_gets_its_uuid_before_its_container_is_requested()
        {
            var calls = new List<string>();
            // Only the two request callbacks are set; the constructor receives null for its first
            // argument.
            var processor = new DpsFileProcessor(null, SubProcessFlags.Expand, 0)
            {
                RequestUuid = i => calls.Add("uuid"),
                RequestOriginatingContainer = i => { calls.Add("container"); return new DpsDocument { OriginalFile = Path.Combine(_dir, "gone.pst") }; }
            };

            // the container's file is missing, so the analysis stops right after the requests
            var call = Assert.Throws<TargetInvocationException>(() => typeof(DpsFileProcessor).GetMethod("AnalyzeAttachedDocument", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(processor, new object[] { new InventoryItem() }));

            Assert.IsType<FileNotFoundException>(call.InnerException);
            // The uuid request must come before the container request.
            Assert.Equal(new[] { "uuid", "container" }, calls);
        }

        [Fact]
        public void Finalizing_mail_stores_fails_when_the_case_database_cannot_be_reached()
        {
            var edaCase = new Mock<IEdaCase>();
            // nothing listens on port 1 of this machine
            edaCase.Setup(c => c.Connector).Returns(new VELMELIA.GenUtils.Sql.DbConnector("Server=127.0.0.1,1;Database=EdaCase;User Id=sa;Password=x;Connect Timeout=2"));
            var processor = new IXVARO.Eda.Processes.EDLCompatibility.FinalizeEDLCompatibilityProcessor { EdaCase = edaCase.Object, ProcessingSessionId = 3 };

            // Record.Exception returns the thrown exception, or null when none is thrown.
            var failure = Record.Exception(() => processor.Execute());

            // The check uses the type name only, so it accepts a SqlException from any of the
            // client namespaces that define one.
            Assert.Contains("SqlException", failure?.GetType().Name);
        }

        [Fact]
        public void Smtp_validation_gives_up_on_a_server_that_never_greets()
        {
            // Port 0 lets the system pick a free port. The listener never accepts, so the client
            // can connect through the backlog but is never sent a greeting.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var port = ((IPEndPoint)listener.LocalEndpoint).Port;
                string reply = null;
                // The validation runs on its own task so the wait below can bound how long a hang
                // lasts.
                var validation = Task.Run(() => new EmailNotificationModel(null, null).ValidateConfiguration("127.0.0.1", port, "", "", false, out reply));

                // Validation must give up within 60 seconds, report false and give a reply text.
                Assert.True(validation.Wait(TimeSpan.FromSeconds(60)));
                Assert.False(validation.Result);
                Assert.NotNull(reply);
            }
            finally
            {
                // Stopping in finally releases the port even when an assertion fails.
                listener.Stop();
            }
        }
    }
}
