using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Data.Wrangler.API.Common;
using Data.Wrangler.API.Enums;
using Data.Wrangler.API.Interfaces.DataObjects;
using Data.Wrangler.API.Interfaces.Monitors;
using Data.Wrangler.API.Status;
using Xunit;

namespace Data.Wrangler.API.Tests
{
    public class SourceFileWranglerTests
    {
        /// <summary>
        /// Keeps only what the tests check: whether Started ran, how many updates came, and the
        /// final status.
        /// </summary>
        private class RetrieveMonitor : IRetrieveFilesMonitor
        {
            public int Updates;
            public bool Started_;
            public RetrieveFilesStatus Completed;
            public void SetCompletedStatus(RetrieveFilesStatus status) { Completed = status; }
            public void Started() { Started_ = true; }
            public void UpdateStatus(RetrieveFilesStatus status) { Updates++; }
        }

        private class CopyMonitor : ICopyFilesMonitor
        {
            public int Updates;
            public void SetCompletedStatus(CopyFilesStatus status) { }
            public void Started() { }
            public void UpdateStatus(CopyFilesStatus status) { Updates++; }
        }

        /// <summary>
        /// Makes three files under two custodian folders. One of them is a level deeper, so the
        /// search must recurse.
        /// </summary>
        private static void MakeSources(TempDir dir, out string root)
        {
            root = dir.Sub("sources");
            var a = dir.Sub("sources", "Alice");
            var b = dir.Sub("sources", "Bob", "old");
            File.WriteAllBytes(Path.Combine(a, "report.pdf"), Encoding.ASCII.GetBytes("%PDF-1.4\n1 0 obj<<>>endobj\ntrailer<<>>\n%%EOF\n"));
            File.WriteAllText(Path.Combine(a, "note.eml"), "From: a@example.com\r\nTo: b@example.com\r\nSubject: hi\r\nMessage-ID: <1@x>\r\nDate: Mon, 1 Jan 2024 10:00:00 +0000\r\n\r\nbody\r\n");
            // A PDF hiding behind a text extension: content identification would change its type.
            File.WriteAllBytes(Path.Combine(b, "renamed.txt"), Encoding.ASCII.GetBytes("%PDF-1.4\n1 0 obj<<>>endobj\ntrailer<<>>\n%%EOF\n"));
        }

        [Fact]
        public void RetrieveSources_finds_files_by_custodian_with_types_and_copy_writes_them_out()
        {
            using var dir = new TempDir();
            MakeSources(dir, out var root);
            var wrangler = new SourceFileWrangler();
            var monitor = new RetrieveMonitor();

            // The overload that takes a monitor. The monitor must be told when the retrieve
            // starts.
            var result = wrangler.RetrieveSources(new List<string> { root }, 50, 1, true, false, null, 0, new CancelToken(), monitor);

            // The joined error descriptions make a failure explain itself.
            Assert.True(result.Success, string.Join("; ", result.Errors.GetErrors().Select(e => e.Description)));
            // Three files means the nested Bob\old folder was searched.
            Assert.Equal(3, result.FileCount);
            Assert.True(monitor.Started_);
            var files = result.RetrievedFilesById.Values.ToList();
            // The file-identification engine verifies no key (the blank key of
            // FileIdentificationEngine), so content identification is refused for each file: a
            // warning each, and every file keeps its type by extension.
            Assert.Equal(3, result.Warnings.Count(w => w.Contains("FileIdentificationException")));
            var renamed = files.Single(f => f.FullPath.EndsWith("renamed.txt"));
            // renamed.txt holds PDF bytes but stays Plain_Text and unflagged, because content
            // identification was refused.
            Assert.Equal(Filetype.Plain_Text, renamed.Filetype);
            Assert.False(renamed.FiletypeChanged);
            Assert.Equal(Filetype.EML, files.Single(f => f.FullPath.EndsWith("note.eml")).Filetype);

            // The copy root is cut from the path at a backslash (Windows paths); here the files
            // keep their path below the file-system root instead.
            files.ForEach(f => f.FileCopyRoot = null);
            var output = dir.Sub("out");
            var copyMonitor = new CopyMonitor();
            var copy = wrangler.CopyFilesToOutput(files.Cast<IFileData>().ToList(), output, new CancelToken(), copyMonitor);
            Assert.True(copy.Success, string.Join("; ", copy.Errors.GetErrors().Select(e => e.Description)));
            Assert.Equal(3, copy.FilesCopied);
            // The files are counted recursively because they keep their folders below the output
            // root.
            Assert.Equal(3, Directory.GetFiles(output, "*", SearchOption.AllDirectories).Length);
        }

        [Fact]
        public void RetrieveSources_without_an_exclusion_map_finds_every_file()
        {
            using var dir = new TempDir();
            MakeSources(dir, out var root);
            // The overload with no exclusion map finds the same three files.
            var result = new SourceFileWrangler().RetrieveSources(new List<string> { root }, null, 50, true, false);

            Assert.True(result.Success);
            Assert.Equal(3, result.FileCount);
        }

        [Fact]
        public void RetrieveSources_cancelled_before_start_returns_cancelled_result_with_no_files()
        {
            using var dir = new TempDir();
            MakeSources(dir, out var root);
            // The cancel is requested before the call. The result is flagged cancelled and holds
            // no files.
            var result = new SourceFileWrangler().RetrieveSources(new List<string> { root }, 50, true, false, null, 0, new CancelToken { RequestCancel = true });

            Assert.True(result.Cancelled);
            Assert.Empty(result.RetrievedFilesById);
        }
    }
}
