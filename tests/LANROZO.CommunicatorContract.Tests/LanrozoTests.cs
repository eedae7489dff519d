using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using ExploreCallbacks;
using LANROZO.CommunicatorContract;
using Newtonsoft.Json.Linq;
using VELMELIA.GenUtils.Configuration;
using Xunit;

namespace LANROZO.Importer
{
    // An importer built against the contract, found by type name the way the export loads one.
    public class LANROZOCommunicatorFactory : IC9RCommunicatorFactory
    {
        /// <summary>
        /// The type name is ignored, and each call returns a new communicator whose session state
        /// is separate from every other one.
        /// </summary>
        public IC9RCommunicator GetImporter(string importerType) => new Communicator();

        public IC9RDocument CreateEmptyDocument() => new Document();

        private class Communicator : IC9RCommunicator
        {
            private Guid _project;

            public event PushCompletedCallback PushCompleted;

            /// <summary>
            /// Only the project id is kept; the connection string is not read. A non-empty project
            /// id is what marks an import session as open.
            /// </summary>
            public void BeginImport(string lanroZoConnectionString, Guid projectId) => _project = projectId;

            /// <summary>
            /// Clearing the project closes the session, so any later push reports failure until
            /// BeginImport runs again.
            /// </summary>
            public void EndImport() => _project = Guid.Empty;

            public void PushDocument(Guid importSessionId, IC9RDocument document)
            {
                // A push succeeds only between BeginImport and EndImport, and only for a document
                // with a non-empty DocGUID. The importSessionId argument is not consulted.
                var ok = _project != Guid.Empty && document.DocGUID != Guid.Empty;
                // The result is raised synchronously, once per push, before PushDocument returns.
                // With no subscriber, nothing is reported. int.Parse throws on a null or
                // non-numeric DocumentNumber before the event is raised, so such a push reports no
                // result at all.
                PushCompleted?.Invoke(new Result
                {
                    DocumentNumbers = new List<int> { int.Parse(document.DocumentNumber) },
                    IsSuccessful = ok,
                    ErrorResult = ok ? null : new InvalidOperationException("no import session")
                });
            }
        }

        /// <summary>
        /// A plain property bag: every member holds its default until set, so Languages and the
        /// nullable dates start as null.
        /// </summary>
        private class Document : IC9RDocument
        {
            public Guid DocGUID { get; set; }
            public string DocumentNumber { get; set; }
            public string ApplicationName { get; set; }
            public int FileCategory { get; set; }
            public int FileType { get; set; }
            public string FileTypeDescription { get; set; }
            public bool IsEmail { get; set; }
            public int OfficeCategory { get; set; }
            public string ContainerPath { get; set; }
            public string CustodianName { get; set; }
            public List<string> Languages { get; set; }
            public string MD5Hash { get; set; }
            public string Sha1Hash { get; set; }
            public string FolderPath { get; set; }
            public string SourceFile { get; set; }
            public string DocOriginalFileName { get; set; }
            public string NativeFileName { get; set; }
            public string NativeFilePath { get; set; }
            public string TextFileName { get; set; }
            public string TextFilePath { get; set; }
            public int TextSource { get; set; }
            public long TextFileSize { get; set; }
            public string Comments { get; set; }
            public string DocAuthor { get; set; }
            public DateTime? DocCreated { get; set; }
            public string DocExtension { get; set; }
            public long DocFileSize { get; set; }
            public string DocLastAuthor { get; set; }
            public DateTime? DocLastModified { get; set; }
            public DateTime? DocLastPrinted { get; set; }
            public string DocSubject { get; set; }
            public string DocTitle { get; set; }
            public bool HasComments { get; set; }
            public bool HasHiddenRowsCols { get; set; }
            public bool HasHiddenSheets { get; set; }
            public bool HasSpeakerNotes { get; set; }
            public bool HasTrackedChanges { get; set; }
            public string Organization { get; set; }
            public int Revision { get; set; }
            public bool Encrypted { get; set; }
            public bool Decrypted { get; set; }
            public string Password { get; set; }
            public DateTime? EmailAppointmentEnd { get; set; }
            public DateTime? EmailAppointmentStart { get; set; }
            public string EmailBCC { get; set; }
            public string EmailCC { get; set; }
            public string EmailConversationIndex { get; set; }
            public bool EmailDeliveryReceipt { get; set; }
            public string EmailEntryID { get; set; }
            public string EmailFrom { get; set; }
            public string EmailHeaders { get; set; }
            public int EmailImportance { get; set; }
            public string EmailInReplyToID { get; set; }
            public string EmailIntMsgID { get; set; }
            public bool EmailReadReceipt { get; set; }
            public DateTime? EmailReceived { get; set; }
            public int EmailSensitivity { get; set; }
            public DateTime? EmailSent { get; set; }
            public string EmailSubject { get; set; }
            public string EmailTo { get; set; }
            public Guid? ParentDocID { get; set; }
            public Guid? FamilyDocID { get; set; }
        }

        private class Result : IPushResult
        {
            public ICollection<int> DocumentNumbers { get; set; }
            public bool IsSuccessful { get; set; }
            public Exception ErrorResult { get; set; }
        }
    }
}

namespace LANROZO.Tests
{
    public class LanrozoTests
    {
        [Fact]
        public void Communicator_LoadedByName_ReportsEachPushThroughTheContract()
        {
            var assembly = Assembly.LoadFrom(typeof(LanrozoTests).Assembly.Location);
            // The factory is found by its full type name as a string. If the namespace or class is
            // renamed, GetType returns null and CreateInstance throws. The factory also needs a
            // public parameterless constructor.
            var factory = (IC9RCommunicatorFactory)Activator.CreateInstance(assembly.GetType("LANROZO.Importer.LANROZOCommunicatorFactory"));
            var importer = factory.GetImporter("Explore");
            var results = new List<IPushResult>();
            // The handler is subscribed before the first push. Because results arrive
            // synchronously, the list is complete when the asserts run.
            importer.PushCompleted += results.Add;

            var first = factory.CreateEmptyDocument();
            first.DocGUID = Guid.NewGuid();
            first.DocumentNumber = "1";
            // This push comes before BeginImport, so it must come back failed and carry an
            // InvalidOperationException.
            importer.PushDocument(Guid.Empty, first);
            importer.BeginImport("Server=127.0.0.1", Guid.NewGuid());
            var second = factory.CreateEmptyDocument();
            second.DocGUID = Guid.NewGuid();
            second.DocumentNumber = "2";
            // Any session id works here; success depends only on the open project and the
            // document's DocGUID.
            importer.PushDocument(Guid.NewGuid(), second);
            importer.EndImport();

            // Results are in push order: the failed push first, then the successful one.
            Assert.Equal(2, results.Count);
            Assert.False(results[0].IsSuccessful);
            Assert.IsType<InvalidOperationException>(results[0].ErrorResult);
            Assert.True(results[1].IsSuccessful);
            Assert.Equal(new[] { 2 }, results[1].DocumentNumbers);
        }

        [Fact]
        public void ExploreCallbackSettings_RoundTripThroughTheJsonFile()
        {
            // A fresh file name per run keeps concurrent runs from sharing or overwriting one
            // settings file.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
            try
            {
                IExploreCallbackSettings settings = new ExploreCallbackSettingsJson(new FileConfigurationStorage(path))
                {
                    State = ExploreCallbackState.ProcessingComplete,
                    SourceFolder = "/data/custodian1",
                    ErrorMessage = ""
                };
                settings.Save();

                // The state is written by name; an error text equal to its default is left out.
                var json = JObject.Parse(File.ReadAllText(path));
                Assert.Equal("ProcessingComplete", (string)json["State"]);
                Assert.Null(json["ErrorMessage"]);

                // A second storage on the same path makes the values below come from the file, not
                // from the object that saved them.
                var provider = new JsonConfigurationSettingsProvider(new FileConfigurationStorage(path));
                var read = provider.GetConfigurationSettings<ExploreCallbackSettingsJson>();
                Assert.Equal(ExploreCallbackState.ProcessingComplete, read.State);
                Assert.Equal("/data/custodian1", read.SourceFolder);
                // ErrorMessage is absent from the file, yet it reads back as an empty string,
                // which is the default of the type.
                Assert.Equal("", read.ErrorMessage);

                read.State = ExploreCallbackState.Error;
                read.ErrorMessage = "source missing";
                // Saving the object the provider returned writes to the same file, so the next
                // read sees both changed fields.
                read.Save();
                var reread = provider.GetConfigurationSettings<ExploreCallbackSettingsJson>();
                Assert.Equal(ExploreCallbackState.Error, reread.State);
                Assert.Equal("source missing", reread.ErrorMessage);
            }
            finally
            {
                // This runs even when an assert fails. File.Delete does not throw when the file
                // was never written.
                File.Delete(path);
            }
        }
    }
}
