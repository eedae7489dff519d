using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Pst;
using DiscoveryPortal.Domain.DataWrangling;
using DiscoveryPortal.Domain.DataWrangling.Configs;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Messages;
using DiscoveryPortal.Domain.Native;
using Xunit;

namespace DiscoveryPortal.Infrastructure.Tests
{
    /// <summary>
    /// 035's WranglerManager over the wrangler repositories the portal registers (032 on 054's engine).
    /// </summary>
    public class WranglingTests
    {
        private static T Poll<T>(Func<(bool done, T value)> read)
        {
            for (var i = 0; i < 200; i++, Thread.Sleep(50))
            {
                var (done, value) = read();
                if (done) return value;
            }
            throw new TimeoutException();
        }

        private sealed class Progress : IMessageListener<RetrievePstFoldersJobProgress>, IMessageListener<RetrieveSourcesJobProgress>
        {
            public readonly List<JobStatusEnum> Pst = new(), Sources = new();
            public void Handle(RetrievePstFoldersJobProgress message) => Pst.Add(message.ProgressDefinition.Status);
            public void Handle(RetrieveSourcesJobProgress message) => Sources.Add(message.ProgressDefinition.Status);
        }

        [Fact]
        public void Pst_folders_filtered_output_source_retrieval_reports_and_filter_templates()
        {
            using var portal = new Portal();
            var wrangler = portal.Get<WranglerManager>();
            var progress = new Progress();
            portal.Get<IMessageBus>().Subscribe(progress);
            var sources = Directory.CreateDirectory(Path.Combine(portal.Root, "sources")).FullName;
            var pst = Path.Combine(Directory.CreateDirectory(Path.Combine(sources, "Alice")).FullName, "mail.pst");
            using (var store = PersonalStorage.Create(pst, FileFormatVersion.Unicode))
            {
                var inbox = store.RootFolder.AddSubFolder("Inbox");
                inbox.AddMessage(new MapiMessage("a@example.com", "b@example.com", "Old", "x") { ClientSubmitTime = new DateTime(2019, 5, 1, 0, 0, 0, DateTimeKind.Utc) });
                inbox.AddMessage(new MapiMessage("a@example.com", "b@example.com", "New", "x") { ClientSubmitTime = new DateTime(2023, 5, 1, 0, 0, 0, DateTimeKind.Utc) });
            }
            File.WriteAllText(Path.Combine(sources, "Alice", "note.txt"), "hello");
            Assert.Equal(PstStatus.Normal, wrangler.GetPstState(pst).Status);

            // Folders with the sent-date filter, then the filtered messages written to a new store.
            var folderJob = wrangler.RequestRetrievePstFolders(new RetrievePstFoldersConfiguration { PstFilePaths = new List<string> { pst }, FilterStartDate = new DateTime(2023, 1, 1), FilterEndDate = new DateTime(2023, 12, 31) });
            var folders = Poll(() => (wrangler.GetPstFoldersRequestResult(folderJob, out var f, out _), f)).ToList();
            Assert.Equal(new[] { "|0|0", "Inbox|2|1" }, folders.Select(f => $"{f.Name}|{f.MessageCount}|{f.FilteredMessageCount}"));
            Assert.Equal(JobStatusEnum.Complete, Poll(() => (progress.Pst.LastOrDefault() == JobStatusEnum.Complete, progress.Pst.LastOrDefault())));
            var output = portal.Get<IPstWranglerRepository>().CreateOutputPsts(new[] { new PstGroup(new FileGroupName("Alice"), new NativeDirectory(sources), new NativeFile(pst), folders.Select(f => f.EntryId).ToList()) }).GetAsyncEnumerator();
            Assert.True(output.MoveNextAsync().AsTask().Result);
            string written = output.Current.Files.Single();
            using (var store = PersonalStorage.FromFile(written))
                Assert.Equal(new[] { "New" }, store.RootFolder.GetSubFolder("Inbox").EnumerateMessages().Select(m => m.Subject));
            Assert.Equal("Alice", Path.GetFileName(Path.GetDirectoryName(written)));
            Assert.False(output.MoveNextAsync().AsTask().Result);
            Directory.Delete(Path.GetDirectoryName(Path.GetDirectoryName(written)), true);

            // Sources by type, then the reports of the chosen files.
            var sourceJob = wrangler.RequestRetrieveSources(new RetrieveSourcesConfiguration { SelectedSourcesPaths = new List<string> { sources } });
            var files = Poll(() => (wrangler.GetRetrievalRequestResults(sourceJob, out var f, out _), f)).ToList();
            Assert.Equal(new[] { "mail.pst PST", "note.txt Plain Text" }, files.Select(f => f.Name + " " + f.Filetype).OrderBy(n => n));
            Assert.True(Poll(() => (progress.Sources.Contains(JobStatusEnum.Complete), true)));
            var reports = Directory.CreateDirectory(Path.Combine(portal.Root, "reports")).FullName;
            var byType = files.GroupBy(f => f.Filetype).ToDictionary(g => g.Key, g => (IList<int>)g.Select(f => f.Id).ToList());
            var csv = wrangler.CreateSourceSelectionMetadataReport(new SourceSelectionReportConfiguration(sourceJob, byType, reports));
            Assert.True(csv.Success, csv.Errors);
            Assert.Contains("note.txt", File.ReadAllText(csv.ReportFileFullPath));
            Assert.EndsWith(".pdf", wrangler.CreateSourceSelectionFiletypeReport(new SourceSelectionReportConfiguration(sourceJob, byType, reports)).ReportFileFullPath);

            var template = Path.Combine(portal.Root, "filter.dwft");
            Assert.True(wrangler.SaveFilterTemplateFile(new SaveFilterTemplateFileConfiguration(new List<string> { "pst", "Plain Text" }, template, false, new DateTime(2023, 1, 1), null)).Success);
            var read = wrangler.RetrieveFilterTemplateFileContents(template);
            Assert.Equal(new[] { "PST", "Plain Text" }, read.FiletypesToExclude);
            Assert.Equal((new DateTime(2023, 1, 1), null), (read.StartDate, read.EndDate));
            Assert.True(wrangler.DeleteRequest(folderJob));
            Assert.True(wrangler.DeleteRequest(sourceJob));
        }

        [Fact]
        public void Unknown_jobs_missing_and_corrupt_psts_and_wrong_template_files_are_reported()
        {
            using var portal = new Portal();
            var wrangler = portal.Get<WranglerManager>();
            var unknown = new JobDefinitionId(Guid.NewGuid());
            Assert.False(wrangler.GetPstFoldersRequestResult(unknown, out var none, out var text));
            Assert.Empty(none);
            Assert.Equal($"Could not get PST Folder results for request with job ID: {unknown}.", text);
            Assert.False(wrangler.CancelRequest(unknown) || wrangler.DeleteRequest(unknown));
            Assert.Equal(PstStatus.NotFound, wrangler.GetPstState(Path.Combine(portal.Root, "none.pst")).Status);

            // No ScanPST here; a file that is no store is reported corrupt.
            Assert.Equal(ScanPstInstallationStatus.NotInstalled, wrangler.GetScanPstInstallationState().Status);
            Directory.CreateDirectory(portal.Root);
            var broken = Path.Combine(portal.Root, "broken.pst");
            File.WriteAllText(broken, "not a store");
            Assert.Equal(new[] { broken }, wrangler.ValidateRequestedPsts(new List<string> { broken }).CorruptPstList);

            var wrongName = wrangler.SaveFilterTemplateFile(new SaveFilterTemplateFileConfiguration(new List<string> { "pst" }, Path.Combine(portal.Root, "filter.txt"), false, null, null));
            Assert.False(wrongName.Success);
            Assert.Contains("does not have the correct extension", wrongName.Errors);
            Assert.Contains("does not exist", wrangler.RetrieveFilterTemplateFileContents(Path.Combine(portal.Root, "none.dwft")).Errors);
        }
    }
}
