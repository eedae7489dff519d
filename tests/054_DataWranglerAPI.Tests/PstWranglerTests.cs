using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Pst;
using Data.Wrangler.API.Common;
using Data.Wrangler.API.DataObjects;
using Data.Wrangler.API.Enums;
using Data.Wrangler.API.Interfaces.DataObjects;
using Data.Wrangler.API.Interfaces.Monitors;
using Data.Wrangler.API.MessageFilters;
using Data.Wrangler.API.Options;
using Data.Wrangler.API.Status;
using Xunit;

namespace Data.Wrangler.API.Tests
{
    public class PstWranglerTests
    {
        private class CreatorMonitor : ICreatorMonitor
        {
            public int Updates;
            public CreatorStatus Completed;
            public void SetCompletedStatus(CreatorStatus status) { Completed = status; }
            public void Started() { }
            public void UpdateStatus(CreatorStatus status) { Updates++; }
        }

        private class FoldersMonitor : IGetFoldersMonitor
        {
            public int Updates;
            public void SetCompletedStatus(GetFoldersStatus status) { }
            public void Started() { }
            public void UpdateStatus(GetFoldersStatus status) { Updates++; }
        }

        private static MapiMessage Message(string subject, DateTime sent)
        {
            return new MapiMessage("alice@example.com", "bob@example.com", subject, "Body of " + subject) { ClientSubmitTime = sent };
        }

        /// <summary>A small store: Inbox with two messages (2019 and 2023), Inbox\Projects with one (2023).</summary>
        private static string MakePst(TempDir dir, string name = "mail.pst")
        {
            var path = Path.Combine(dir.Path, name);
            using (var pst = PersonalStorage.Create(path, FileFormatVersion.Unicode))
            {
                var inbox = pst.RootFolder.AddSubFolder("Inbox");
                inbox.AddMessage(Message("Old news", new DateTime(2019, 5, 1, 12, 0, 0, DateTimeKind.Utc)));
                inbox.AddMessage(Message("Fresh news", new DateTime(2023, 5, 1, 12, 0, 0, DateTimeKind.Utc)));
                inbox.AddSubFolder("Projects").AddMessage(Message("Plan", new DateTime(2023, 6, 1, 12, 0, 0, DateTimeKind.Utc)));
            }

            return path;
        }

        private static DateSentFilterCollection Only2023() => new DateSentFilterCollection();

        private class DateSentFilterCollection : MessageFilterCollection
        {
            public DateSentFilterCollection()
            {
                AddAFilter(new DateSentFilter("Sent Date") { StartDate = new DateTime(2023, 1, 1), EndDate = new DateTime(2023, 12, 31), UseUtc = true });
            }
        }

        [Fact]
        public void GetFoldersAsLists_lists_the_folder_tree_with_counts_and_date_filtered_message_ids()
        {
            using var dir = new TempDir();
            var path = MakePst(dir);
            var monitor = new FoldersMonitor();

            var results = new PstWrangler().GetFoldersAsLists(new List<string> { path }, Only2023(), new CancelToken(), monitor);

            var result = Assert.Single(results);
            Assert.True(result.Success, string.Join("; ", result.Errors.GetErrors().Select(e => e.Description + e.Exception)));
            var folders = result.FoldersAsList;
            Assert.Equal(new[] { "", "Inbox", "Projects" }, folders.Select(f => f.Name));
            var inbox = folders[1];
            Assert.Equal(2, inbox.MessageCount);
            Assert.Equal(1, inbox.FilteredMessageCount);
            Assert.True(inbox.Size > inbox.FilteredSize && inbox.FilteredSize > 0);
            Assert.True(inbox.Selected);
            Assert.False(folders[0].Selected);
            Assert.EndsWith(@"\Inbox\Projects", folders[2].FullFolderPath);
            Assert.True(monitor.Updates > 0);
        }

        [Fact]
        public void ValidatePsts_sorts_valid_and_corrupt_and_GetPstStatus_reports_missing_and_unnamed_files()
        {
            using var dir = new TempDir();
            var good = MakePst(dir);
            var bad = Path.Combine(dir.Path, "broken.pst");
            File.WriteAllText(bad, "this is not a personal store");
            var wrangler = new PstWrangler();

            var result = wrangler.ValidatePsts(new List<string> { good, bad });

            Assert.True(result.Success);
            Assert.Equal(new[] { good }, result.ValidationData.ValidPstList);
            Assert.Equal(new[] { bad }, result.ValidationData.CorruptPstList);
            Assert.Equal(PstStatus.NotFound, wrangler.GetPstStatus(Path.Combine(dir.Path, "none.pst")).Status);
            Assert.Equal(PstStatus.NoFileName, wrangler.GetPstStatus(" ").Status);
            Assert.False(wrangler.ValidatePsts(new List<string>()).Success);
        }

        [Fact]
        public void CreateOnePstFromOnePst_copies_the_selected_filtered_messages_into_a_new_store()
        {
            using var dir = new TempDir();
            var path = MakePst(dir);
            var wrangler = new PstWrangler();
            var folders = wrangler.GetFoldersAsLists(new List<string> { path }, Only2023()).Single().FoldersAsList;
            var options = new OutputOptions(path, dir.Sub("out"), PstWranglingOutputTypes.Pst) { OutputFileName = "filtered", Filtered = true, DestinationMailboxName = "filtered" };
            foreach (var folder in folders)
            {
                options.SelectedFolders.Add(folder);
            }

            var monitor = new CreatorMonitor();
            var result = wrangler.CreateOnePstFromOnePst(options, 0, new CancelToken(), monitor);

            Assert.True(result.Success, string.Join("; ", result.Errors.GetErrors().Select(e => e.Description + e.Exception)));
            Assert.Equal(1, result.CreatedFilesCount);
            var created = result.OriginalAndCreatedFilePaths[path].Single();
            using var output = PersonalStorage.FromFile(created);
            var inbox = output.RootFolder.GetSubFolder("Inbox");
            Assert.Equal(new[] { "Fresh news" }, inbox.EnumerateMessages().Select(m => m.Subject));
            Assert.Equal(new[] { "Plan" }, inbox.GetSubFolder("Projects").EnumerateMessages().Select(m => m.Subject));
        }

        [Fact]
        public void CreateOneZipFromOnePst_writes_each_selected_message_as_msg_under_its_folder_path()
        {
            using var dir = new TempDir();
            var path = MakePst(dir);
            var wrangler = new PstWrangler();
            var folders = wrangler.GetFoldersAsLists(new List<string> { path }).Single().FoldersAsList;
            var options = new OutputOptions(path, dir.Sub("out"), PstWranglingOutputTypes.Zip) { OutputFileName = "mail" };
            foreach (var folder in folders)
            {
                options.SelectedFolders.Add(folder);
            }

            var result = wrangler.CreateOneZipFromOnePst(options, 0);

            Assert.True(result.Success, string.Join("; ", result.Errors.GetErrors().Select(e => e.Description + e.Exception)));
            var zipPath = result.OriginalAndCreatedFilePaths[path].Single();
            using var zip = ZipFile.OpenRead(zipPath);
            // Entry names are the folder path below the (unnamed) root folder plus the subject.
            var names = zip.Entries.Select(e => e.FullName).OrderBy(n => n).ToList();
            Assert.Equal(new[] { @"\Inbox\Fresh news.msg", @"\Inbox\Old news.msg", @"\Inbox\Projects\Plan.msg" }, names);
            using var msg = zip.Entries.First().Open();
            var header = new byte[4];
            msg.Read(header, 0, 4);
            Assert.Equal(new byte[] { 0xD0, 0xCF, 0x11, 0xE0 }, header); // an OLE compound (.msg) file
        }

        [Fact]
        public void Create_checks_the_output_options_before_anything_is_written_and_date_filters_are_checked()
        {
            using var dir = new TempDir();
            var path = MakePst(dir);
            var wrangler = new PstWrangler();

            var noName = new OutputOptions(path, dir.Path, PstWranglingOutputTypes.Pst) { OutputFileName = "" };
            noName.SelectedFolders.Add(new PstFolder { Name = "Inbox" });
            Assert.False(wrangler.CreateOnePstFromOnePst(noName, 0).Success);
            var noFolders = new OutputOptions(path, dir.Path, PstWranglingOutputTypes.Pst) { OutputFileName = "x" };
            Assert.False(wrangler.CreateOnePstFromOnePst(noFolders, 0).Success);
            var missingDir = new OutputOptions(path, Path.Combine(dir.Path, "nope"), PstWranglingOutputTypes.Zip) { OutputFileName = "x" };
            missingDir.SelectedFolders.Add(new PstFolder { Name = "Inbox" });
            Assert.False(wrangler.CreateOneZipFromOnePst(missingDir, 0).Success);
            Assert.Single(Directory.GetFiles(dir.Path));

            var future = new MessageFilterCollection();
            future.AddAFilter(new DateSentFilter("Sent Date") { StartDate = DateTime.Now.AddDays(2) });
            var rejected = Assert.Single(wrangler.GetFoldersAsLists(new List<string> { path }, future));
            Assert.False(rejected.Success);
            Assert.Null(rejected.FoldersAsList);
        }

        [Fact]
        public void Scan_and_repair_without_scanpst_reports_every_pst_as_not_scanned()
        {
            using var dir = new TempDir();
            var path = MakePst(dir);
            var wrangler = new PstWrangler();

            Assert.Equal(ScanPstInstallationStatus.NotInstalled, wrangler.ScanPstInstallationStatus);
            var scan = wrangler.ScanPstsWithoutRepair(new List<string> { path }, 1);
            var single = Assert.Single(scan);
            Assert.Equal((int)ScanPstExitCode.NotScanPstExe, single.Value.ExitCode);
            Assert.False(single.Value.ScanFinished);

            var validation = new PstValidationData();
            validation.AddCorruptPst(path);
            var repair = wrangler.RepairAndRevalidatePsts(validation, false, 1);
            Assert.False(repair.Success);
            Assert.Equal(1, repair.TotalScanCount);
            Assert.Equal(0, repair.CompletedScanCount);

            var log = Path.Combine(dir.Path, "mail.log");
            File.WriteAllText(log, "scan log");
            Assert.Equal("scan log", wrangler.GetScanPstLogFileData(log, System.Text.Encoding.UTF8));
            Assert.True(wrangler.DeleteScanPstLogFile(log));
            Assert.False(wrangler.DeleteScanPstLogFile(log));
        }
    }
}
