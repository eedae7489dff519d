using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using valmeNix;
using Xunit;

namespace valmeNix.Tests
{
    // The helper builds its paths with "\" as on Windows; under Mono it runs with MONO_IOMAP=all
    // (as .ci/run sets it), which makes "\" a path separator.
    public class ZipHelperTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own folder under the temp path, so tests running in parallel
        /// never share files.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "valmeNix-" + Guid.NewGuid().ToString("N"));

        public ZipHelperTests()
        {
            Directory.CreateDirectory(root);
        }

        public void Dispose()
        {
            // Deletion errors are ignored so that a failed cleanup never fails a test.
            try { Directory.Delete(root, true); } catch { }
        }

        private string MakeFolder(string name)
        {
            string folder = Path.Combine(root, name);
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "a.txt"), "alpha");
            // "bravo " repeated 200 times gives a 1200-character file in a subfolder, which is
            // compared in full after extraction.
            File.WriteAllText(Path.Combine(folder, "sub", "b.txt"), string.Concat(Enumerable.Repeat("bravo ", 200)));
            // Thumbs.db is on the helper's default exclusion list, so it is counted but never
            // packed.
            File.WriteAllText(Path.Combine(folder, "Thumbs.db"), "thumbs");
            return folder;
        }

        [Fact]
        public void Zips_a_folder_with_a_password_and_extracts_it_again()
        {
            string folder = MakeFolder("docs");
            string zipFile = Path.Combine(root, "out", "docs.zip");
            var zip = new clsSharpZipLib();
            var percents = new List<int>();
            closeZipEventArgs closed = null;
            // FolderContentsCount sees three files, so the two packed files report 1 * 100 / 3 =
            // 33 and 2 * 100 / 3 = 66.
            zip.progress += (s, e) => percents.Add(e.percentComplete);
            zip.CloseZipEvent += (s, e) => closed = e;

            zip.zipFolder(folder, zipFile, "secret");

            Assert.NotNull(closed);
            // The reported byte count is the archive's size on disk after it was closed.
            Assert.Equal(new FileInfo(zipFile).Length, closed.byteCount);
            using (var zf = new ZipFile(zipFile))
            {
                var names = zf.Cast<ZipEntry>().Select(e => e.Name).OrderBy(n => n).ToArray();
                // Thumbs.db is on the exclusion list; names are relative to the folder.
                Assert.Equal(new[] { "a.txt", "sub/b.txt" }, names);
                Assert.All(zf.Cast<ZipEntry>(), e => Assert.True(e.IsCrypted));
            }
            // Two of the three files counted were packed.
            Assert.Equal(new[] { 33, 66 }, percents);

            string outFolder = Path.Combine(root, "unpacked");
            // The output folder has no trailing separator; ExtractZipFile appends one itself.
            zip.ExtractZipFile(zipFile, "secret", outFolder);
            Assert.Equal("alpha", File.ReadAllText(Path.Combine(outFolder, "a.txt")));
            Assert.Equal(File.ReadAllText(Path.Combine(folder, "sub", "b.txt")), File.ReadAllText(Path.Combine(outFolder, "sub", "b.txt")));

            // The wrong password does not open the entries.
            Assert.ThrowsAny<Exception>(() => zip.ExtractZipFile(zipFile, "wrong", Path.Combine(root, "bad")));
        }

        [Fact]
        public void Split_zip_records_the_folder_name_and_spreads_every_file_over_numbered_parts()
        {
            string folder = MakeFolder("case");
            for (int i = 0; i < 4; i++)
            {
                // Random bytes barely compress, so each of these files pushes a part past the
                // 2000-byte limit. The seed keeps every run the same.
                var bytes = new byte[3000];
                new Random(i).NextBytes(bytes);
                File.WriteAllBytes(Path.Combine(folder, "sub", "r" + i + ".bin"), bytes);
            }
            string zipFile = Path.Combine(root, "out", "case.zip");
            var zip = new clsSharpZipLib();
            var opened = new List<string>();
            var closed = new List<closeZipEventArgs>();
            zip.newZipEvent += (s, e) => opened.Add(e.newZipFileName);
            zip.CloseZipEvent += (s, e) => closed.Add(e);

            // The recorded folder name is found after the last "\", as in a Windows path.
            zip.zipFolder(folder.Replace('/', '\\'), zipFile, null, true, 2000);

            Assert.True(closed.Count > 1);
            // Every part that was opened is closed again, in the same order.
            Assert.Equal(opened, closed.Select(c => c.zipFileName));
            // The first extra part takes the " (1)" suffix. Backslashes are turned into "/" so
            // GetFileName also works off Windows.
            Assert.Equal("case (1).zip", Path.GetFileName(closed[1].zipFileName.Replace('\\', '/')));
            var entries = new List<string>();
            foreach (var part in closed)
            {
                Assert.Equal(new FileInfo(part.zipFileName).Length, part.byteCount);
                using (var zf = new ZipFile(part.zipFileName))
                {
                    entries.AddRange(zf.Cast<ZipEntry>().Select(e => e.Name));
                }
            }
            // Every file once, under the recorded folder name; Thumbs.db left out.
            var expected = new[] { "case/a.txt", "case/sub/b.txt", "case/sub/r0.bin", "case/sub/r1.bin", "case/sub/r2.bin", "case/sub/r3.bin" };
            // Ordinal sorting keeps the expected order independent of the current culture.
            Assert.Equal(expected, entries.OrderBy(e => e, StringComparer.Ordinal));
        }

        [Fact]
        public void Split_zip_with_a_password_encrypts_the_later_parts_too()
        {
            string folder = MakeFolder("locked");
            File.WriteAllBytes(Path.Combine(folder, "sub", "r.bin"), new byte[3000]);
            string zipFile = Path.Combine(root, "out", "locked.zip");
            var zip = new clsSharpZipLib();
            var closed = new List<string>();
            zip.CloseZipEvent += (s, e) => closed.Add(e.zipFileName);

            // A limit of 1 byte starts a new part before every file after the first, so each new
            // stream must get the password again.
            zip.zipFolder(folder, zipFile, "secret", false, 1);

            Assert.True(closed.Count > 1);
            foreach (var part in closed)
            {
                using (var zf = new ZipFile(part))
                {
                    Assert.All(zf.Cast<ZipEntry>(), e => Assert.True(e.IsCrypted));
                }
            }
        }
    }
}
