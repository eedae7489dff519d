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
        public void Unusable_psts_report_lists_files_whose_status_matches()
        {
            using var dir = new TempDir();
            var wrangler = new ReportWrangler();
            var bad = Path.Combine(dir.Path, "broken.pst");
            File.WriteAllText(bad, "not a store");

            var report = wrangler.CreateUnusablePstsReport(new Dictionary<PstStatus, IList<string>> { { PstStatus.Corrupted, new List<string> { bad } } }, dir.Path, "unusable.csv", false, false);
            Assert.True(report.Success, string.Join("; ", report.Errors.GetErrors().Select(e => e.Description)));
            Assert.Contains("broken.pst\"", File.ReadAllText(report.GetReportFilesFullPaths().Single()));
            Assert.False(wrangler.CreateUnusablePstsReport(new Dictionary<PstStatus, IList<string>> { { PstStatus.InUse, new List<string> { bad } } }, dir.Path, "unusable2.csv", false, false).Success);
        }

        [Fact]
        public void Filetype_report_is_written_as_a_pdf_with_a_row_per_type_totals_and_bars()
        {
            using var dir = new TempDir();
            var wrangler = new ReportWrangler();
            var files = Files(dir);
            var day = new DateTime(2021, 3, 4);
            files[Filetype.PDF][0].CreationTime = day;
            var doc = new FileData(Filetype.Microsoft_Word) { FullPath = Path.Combine(dir.Path, "b.docx"), Size = 24, CreationTime = day.AddDays(1) };
            var doc2 = new FileData(Filetype.Microsoft_Word) { FullPath = Path.Combine(dir.Path, "c.docx"), Size = 40, CreationTime = day.AddDays(2) };
            files[Filetype.Microsoft_Word] = new List<IFileData> { doc, doc2 };

            Assert.False(wrangler.CreateSourceSelectionFiletypeReport(files, dir.Path, "types.csv", false, false).Success);
            var pdf = wrangler.CreateSourceSelectionFiletypeReport(files, dir.Path, "types.pdf", false, false);
            Assert.True(pdf.Success, string.Join("; ", pdf.Errors.GetErrors().Select(e => e.Description + e.Exception)));

            var bytes = File.ReadAllBytes(pdf.GetReportFilesFullPaths().Single());
            var text = System.Text.Encoding.GetEncoding(28591).GetString(bytes);
            Assert.StartsWith("%PDF-", text);
            // Page 1 is the table; pages 2 and 3 are the count and size bars.
            Assert.Equal(3, System.Text.RegularExpressions.Regex.Matches(text, @"/Type /Page\b").Count);
            var lines = System.Text.RegularExpressions.Regex.Matches(text, @"\((.*)\) '").Cast<System.Text.RegularExpressions.Match>().Select(m => m.Groups[1].Value).ToList();
            Assert.Contains("Source Selection File Type Report", lines);
            Assert.Contains(lines, l => l.StartsWith("PDF ") && l.Contains(" 1 ") && l.Contains(day.ToString("d")));
            Assert.Contains(lines, l => l.StartsWith("Microsoft Word ") && l.Contains(" 2 ") && l.EndsWith(day.AddDays(2).ToString("d")));
            // The totals row: three files, the oldest and newest dates of all.
            Assert.Contains(lines, l => l.TrimStart().StartsWith("3 ") && l.Contains(day.ToString("d")) && l.EndsWith(day.AddDays(2).ToString("d")));
            Assert.Contains(lines, l => l.StartsWith("Microsoft Word") && l.Contains("#") && l.EndsWith(string.Format("{0:p2}", 2.0 / 3)));
            Assert.Contains(lines, l => l.StartsWith("Microsoft Word") && l.EndsWith(string.Format("{0:p2}", 64.0 / 72)));
            Assert.Contains("\x96 3 \x96", lines.Select(l => l.Trim()));
        }
    }
}
