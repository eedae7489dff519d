using System;
using System.IO;
using System.Linq;
using DiscoveryPortal.Common;
using Xunit;

namespace DiscoveryPortal.Common.Tests
{
    public class PathsTests
    {
        [Fact]
        public void Portal_locations_and_typed_paths_work_together()
        {
            // Machine locations sit under CommonApplicationData plus two fixed folder names. The
            // user store uses LocalApplicationData instead.
            string machineRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PriviDor", "DiscoveryPortal");
            Assert.Equal(Path.Combine(machineRoot, "DiscoveryPortal.json"), Paths.MachineConfigFile.FullPath);
            Assert.Equal(Path.Combine(machineRoot, "DiscoveryPortal.store"), Paths.MachineStoreFile.FullPath);
            Assert.Equal(Path.Combine(machineRoot, "Jobs"), Paths.JobDataStoreFolder.FullPath);
            Assert.Equal(Path.Combine(machineRoot, "Logs"), Paths.LogFileDirectory.FullPath);
            Assert.Equal(
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PriviDor", "DiscoveryPortal", "DiscoveryPortal.store"),
                Paths.UserStoreFile.FullPath);

            // The Guid folder keeps concurrent runs apart. The finally block deletes that folder,
            // which is the parent of "a".
            var root = DirectoryPath.Create(Path.GetTempPath(), "dp-paths-" + Guid.NewGuid().ToString("N"), "a");
            try
            {
                Assert.True(root.EnsureExists());
                // EnsureExists returns true only when it creates the folder; the second call finds
                // it already there.
                Assert.False(new DirectoryPath(root.OriginalPath).EnsureExists());

                var file = root.ToFile("note.txt");
                file.WriteAllText("héllo");
                Assert.True(file.Exists);
                // "héllo" is 6 bytes in UTF-8 (é takes 2), plus a 3-byte BOM, giving 9.
                Assert.Equal(9, file.Size); // UTF-8 with its BOM
                Assert.Equal("héllo", file.ReadAllText());
                Assert.Equal("note", file.GetFileNameWithoutExtension());
                Assert.Equal(".txt", file.Extension);
                Assert.Equal(root.FullPath, PathUtils.GetDirectory(file.FullPath).FullPath);

                var copy = root.CombineDirectory("b").ToFile("copy.txt");
                // CombineDirectory only builds the path, so "b" must be created before the copy.
                copy.Directory.EnsureExists();
                file.CopyTo(copy);
                Assert.Equal("héllo", copy.ReadAllText());
                // Overwriting clears a read-only target first.
                copy.SetAttributes(FileAttributes.ReadOnly);
                // The source is rewritten so that the overwrite can be seen in the target.
                file.WriteAllText("second");
                file.CopyTo(copy, true);
                Assert.Equal("second", copy.ReadAllText());

                // Only the file name "moved.txt" is taken; the folder comes from root.
                var moved = root.WithFileNameFrom(new FilePath("/elsewhere/moved.txt"));
                file.MoveTo(moved);
                Assert.False(file.Exists);
                Assert.True(moved.Exists);

                // Searching from the Guid folder with AllDirectories finds a/moved.txt and
                // a/b/copy.txt. note.txt is gone after the move.
                var all = new DirectoryPath(Path.GetDirectoryName(root.FullPath)).GetFiles("*.txt", SearchOption.AllDirectories)
                    .Select(f => f.FileName).OrderBy(n => n).ToArray();
                Assert.Equal(new[] { "copy.txt", "moved.txt" }, all);

                // From a/c (which need not exist) the path goes up one level and then into b:
                // ../b/copy.txt.
                Assert.Equal(Path.Combine("..", "b", "copy.txt"),
                    PathUtils.GetRelativePath(Path.Combine(root.FullPath, "c"), Path.Combine(root.FullPath, "b", "copy.txt"), StringComparison.OrdinalIgnoreCase));
                // A trailing separator on the target still counts as the same folder.
                Assert.Equal(".", PathUtils.GetRelativePath(root.FullPath, root.FullPath + Path.DirectorySeparatorChar, StringComparison.Ordinal));
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(root.FullPath), true);
            }
        }

        [Fact]
        public void Typed_paths_reject_missing_segments()
        {
            // A base path with no segments, or no arguments at all, is refused. A missing file
            // name throws ArgumentNullException instead.
            Assert.Throws<ArgumentException>(() => DirectoryPath.Create("/tmp"));
            Assert.Throws<ArgumentException>(() => DirectoryPath.CreateFullPath());
            Assert.Throws<ArgumentNullException>(() => DirectoryPath.TempPath().ToFile());
            Assert.Throws<ArgumentNullException>(() => DirectoryPath.TempPath().WithFileNameFrom(null));
            // The special-folder form allows no segments and gives the folder itself.
            Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                DirectoryPath.Create(Environment.SpecialFolder.CommonApplicationData).FullPath.TrimEnd(Path.DirectorySeparatorChar));
        }

        [Fact]
        public void FileUtils_reads_and_writes_through_the_safe_path()
        {
            string dir = Path.Combine(Path.GetTempPath(), "dp-fileutils-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string file = Path.Combine(dir, "a.txt");
                FileUtils.WriteAllLines(file, new[] { "one", "two" });
                // WriteAllLines ends every line, so the appended text starts a third line.
                FileUtils.AppendAllText(file, "three");
                Assert.True(FileUtils.Exists(file));
                Assert.Equal(new[] { "one", "two", "three" }, FileUtils.ReadAllLines(file));

                FileUtils.Copy(file, Path.Combine(dir, "b.txt"));
                FileUtils.Move(Path.Combine(dir, "b.txt"), Path.Combine(dir, "c.txt"));
                Assert.Equal(FileUtils.ReadAllBytes(file), FileUtils.ReadAllBytes(Path.Combine(dir, "c.txt")));

                FileUtils.Delete(file);
                Assert.False(FileUtils.Exists(file));
                // After the move and delete, only the moved copy remains.
                Assert.Equal(new[] { "c.txt" }, Directory.GetFiles(dir).Select(Path.GetFileName));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
