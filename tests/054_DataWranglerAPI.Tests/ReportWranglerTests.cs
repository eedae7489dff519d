using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Data.Wrangler.API.DataObjects;
using Data.Wrangler.API.Enums;
using Data.Wrangler.API.Interfaces.DataObjects;
using Xunit;

namespace Data.Wrangler.API.Tests
{
    public class ReportWranglerTests
    {
        private static IDictionary<Filetype, IList<IFileData>> Files(TempDir dir)
        {
            var pdf = Path.Combine(dir.Path, "a.pdf");
            File.WriteAllText(pdf, "%PDF-1.4");
            var fd = new FileData(Filetype.PDF) { FullPath = pdf, Size = 8, Custodian = "Alice" };
            return new Dictionary<Filetype, IList<IFileData>> { { Filetype.PDF, new List<IFileData> { fd } } };
        }

        [Fact]
        public void Csv_reports_are_written_and_an_existing_report_is_kept_unless_overwrite()
        {
            using var dir = new TempDir();
            var wrangler = new ReportWrangler();

            var copy = Path.Combine(dir.Path, "copy.pst");
            File.WriteAllText(copy, "x");
            var dup = wrangler.CreateDuplicateFilesReport(new List<string> { copy }, dir.Path, "dups.txt", false, false);
            Assert.True(dup.Success, string.Join("; ", dup.Errors.GetErrors().Select(e => e.Description + e.Exception)));
            Assert.Contains("copy.pst", File.ReadAllText(dup.GetReportFilesFullPaths().Single()));
            Assert.False(wrangler.CreateDuplicateFilesReport(new List<string> { copy }, dir.Path, "dups.txt", false, false).Success);
            Assert.True(wrangler.CreateDuplicateFilesReport(new List<string> { copy }, dir.Path, "dups.txt", false, true).Success);

            var selection = wrangler.CreateFileSelectionReport(Files(dir), new Dictionary<Filetype, IList<IFileData>>(), dir.Path, "selection.csv", false, false);
            Assert.True(selection.Success, string.Join("; ", selection.Errors.GetErrors().Select(e => e.Description)));
            Assert.True(selection.NumberOfFilesCreated >= 1);

            var metadata = wrangler.CreateSourceSelectionMetadataReport(Files(dir), dir.Path, "meta_{0:yyyyMMdd}.csv", true, false);
            Assert.True(metadata.Success, string.Join("; ", metadata.Errors.GetErrors().Select(e => e.Description)));
            Assert.Contains("a.pdf", File.ReadAllText(metadata.GetReportFilesFullPaths().Single()));

            var inbox = new PstFolder { Name = "Inbox", MessageCount = 2, Size = 100, Selected = true };
            var tree = wrangler.CreatePstFolderTreeReport(new Dictionary<string, IList<IPstFolder>> { { @"C:\m.pst", new List<IPstFolder> { inbox } } }, dir.Path, "tree.csv", false, false);
            Assert.True(tree.Success, string.Join("; ", tree.Errors.GetErrors().Select(e => e.Description)));
            Assert.Contains("Inbox", File.ReadAllText(tree.GetReportFilesFullPaths().Single()));
        }

        [Fact]
        public void Unusable_psts_report_lists_files_whose_status_matches_and_pdf_report_stops_at_the_stand_in()
        {
            using var dir = new TempDir();
            var wrangler = new ReportWrangler();
            var bad = Path.Combine(dir.Path, "broken.pst");
            File.WriteAllText(bad, "not a store");

            var report = wrangler.CreateUnusablePstsReport(new Dictionary<PstStatus, IList<string>> { { PstStatus.Corrupted, new List<string> { bad } } }, dir.Path, "unusable.csv", false, false);
            Assert.True(report.Success, string.Join("; ", report.Errors.GetErrors().Select(e => e.Description)));
            Assert.Contains("broken.pst\"", File.ReadAllText(report.GetReportFilesFullPaths().Single()));
            Assert.False(wrangler.CreateUnusablePstsReport(new Dictionary<PstStatus, IList<string>> { { PstStatus.InUse, new List<string> { bad } } }, dir.Path, "unusable2.csv", false, false).Success);

            Assert.False(wrangler.CreateSourceSelectionFiletypeReport(Files(dir), dir.Path, "types.csv", false, false).Success);
            var pdf = wrangler.CreateSourceSelectionFiletypeReport(Files(dir), dir.Path, "types.pdf", false, false);
            Assert.False(pdf.Success);
            Assert.IsType<NotSupportedException>(pdf.Errors.GetErrors().Single().Exception);
        }
    }
}
