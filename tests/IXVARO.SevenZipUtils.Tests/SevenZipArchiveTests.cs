using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using IXVARO.SevenZipUtils.SevenZipLib;
using Xunit;

namespace IXVARO.SevenZipUtils.Tests
{
    // data/*.7z hold NSRLFile.txt ("hello nsrl\n"), files\Audio\a.mp3 ("audio-bytes") and, in
    // plain.7z, report.xml; the -enc ones are protected with "Secret1" (header-enc also hides the listing).
    public class SevenZipArchiveTests
    {
        // CodeBase, not Location: the runner may run a shadow copy without the data folder.
        private static string Data(string name) => Path.Combine(Path.GetDirectoryName(new System.Uri(typeof(SevenZipArchiveTests).Assembly.CodeBase).LocalPath), "data", name);

        [Fact]
        public void OpenAndExtractBatch_WritesEachRequestedEntryToTheStreamTheStartHandlerGives()
        {
            using var input = File.OpenRead(Data("plain.7z"));
            using var archive = new SevenZipArchive();
            archive.Open(input, "");

            var files = archive.Entries.Where(e => !e.IsDirectory).ToList();
            Assert.Equal(new[] { "NSRLFile.txt", @"files\Audio\a.mp3", "report.xml" }, files.Select(e => e.FileName));
            // Each entry's Index is its position in Entries, and the name there is the same string
            // instance, not just an equal one.
            Assert.All(archive.Entries, e => Assert.Same(e.FileName, archive.Entries[e.Index].FileName));

            var outputs = new List<MemoryStream>();
            var results = new List<OperationResult>();
            // Each started entry gets a fresh stream, kept in start order, so outputs[0] and
            // outputs[1] line up with the indices passed below.
            archive.ExtractBatchStart += (s, e) => { var ms = new MemoryStream(); outputs.Add(ms); e.OutputStream = ms; };
            archive.ExtractBatchComplete += (s, e) => results.Add(e.Result);
            // Only the first two files are asked for, so report.xml raises no events and leaves
            // two results.
            archive.ExtractBatch(files.Take(2).Select(e => (uint)e.Index).ToArray());

            Assert.Equal(new List<OperationResult> { OperationResult.OK, OperationResult.OK }, results);
            Assert.Equal("hello nsrl\n", Encoding.ASCII.GetString(outputs[0].ToArray()));
            Assert.Equal("audio-bytes", Encoding.ASCII.GetString(outputs[1].ToArray()));
            // "hello nsrl\n" is 10 characters plus the newline, 11 bytes.
            Assert.Equal(11UL, files[0].Size);
        }

        [Fact]
        public void Passwords_EncryptedContentNeedsTheRightOneAndEncryptedListingRefusesToOpenWithoutIt()
        {
            using (var input = File.OpenRead(Data("content-enc.7z")))
            using (var archive = new SevenZipArchive())
            {
                archive.Open(input, "");
                var entry = archive.Entries.First(e => e.FileName == "NSRLFile.txt");
                Assert.True(entry.Encrypted);
                // The listing opened with no password and shows the entry as encrypted, but its
                // content still needs one.
                Assert.Equal(OperationResult.IncorrectPassword, archive.ExtractToStream((uint)entry.Index, new MemoryStream()));
                Assert.Equal(OperationResult.IncorrectPassword, archive.ExtractToStream((uint)entry.Index, new MemoryStream(), "wrong"));
                var ok = new MemoryStream();
                Assert.Equal(OperationResult.Success, archive.ExtractToStream((uint)entry.Index, ok, "Secret1"));
                Assert.Equal("hello nsrl\n", Encoding.ASCII.GetString(ok.ToArray()));
            }

            using (var input = File.OpenRead(Data("header-enc.7z")))
            using (var archive = new SevenZipArchive())
            {
                // A hidden listing fails Open itself. The code rides on the exception, and an
                // empty password fails the same way as a wrong one.
                Assert.Equal(OperationResult.IncorrectPassword, Assert.Throws<SevenZipLibException>(() => archive.Open(input, "")).OperationResult);
                Assert.Equal(OperationResult.IncorrectPassword, Assert.Throws<SevenZipLibException>(() => archive.Open(input, "wrong")).OperationResult);
                // The same instance opens again once the password is right.
                archive.Open(input, "Secret1");
                var entry = archive.Entries.First(e => e.FileName.EndsWith("a.mp3"));
                var ms = new MemoryStream();
                // No password is passed here: the one given to Open also unlocks the content.
                Assert.Equal(OperationResult.OK, archive.ExtractToStream((uint)entry.Index, ms));
                Assert.Equal("audio-bytes", Encoding.ASCII.GetString(ms.ToArray()));
            }
        }

        [Fact]
        public void Open_ReadsZipToo_AndRefusesANonArchiveAsDataError()
        {
            using (var input = File.OpenRead(Data("plain.zip")))
            using (var archive = new SevenZipArchive())
            {
                archive.Open(input, "");
                // Zip entry names come back with backslash separators, the same as 7z.
                Assert.Contains(archive.Entries, e => e.FileName == @"files\Audio\a.mp3" && !e.IsDirectory);
            }

            using (var junk = new MemoryStream(Encoding.ASCII.GetBytes("not an archive at all, just some text")))
            using (var archive = new SevenZipArchive())
            {
                var x = Assert.Throws<SevenZipLibException>(() => archive.Open(junk, ""));
                Assert.Equal(OperationResult.DataError, x.OperationResult);
                // A failed Open leaves Entries empty rather than null.
                Assert.Empty(archive.Entries);
            }
        }
    }
}
