/*
 * Writes files into numbered zip archives in one directory, one archive per segment.
 * ContainerSegment exposes a segment's totals and file list, and WritableContainerSegment fills
 * them as entries are written. The zip stream opens lazily on first use. Done closes the segment,
 * and Next closes it and starts the segment with the following index.
 */
using DiscoveryPortal.Common;
using DiscoveryPortal.Domain.Native;

using VELMELIA.Logging;

using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;

namespace DiscoveryPortal.DalveVan.Upload.Compression
{
    internal abstract class ContainerSegment
    {
        public FilePath ArchivePath { get; protected set; }
        public long CompressedBytes { get; protected set; }
        public long UncompressedBytes { get; protected set; }
        public string SourceFilePath { get; protected set; } = string.Empty;
        public abstract int FileCount { get; }

        public abstract IEnumerable<FilePath> Files { get; }
    }
    internal sealed class WritableContainerSegment : ContainerSegment, IDisposable
    {
        /// <summary>
        /// Opening is deferred, so no archive file is created until an entry is compressed or Done
        /// reads the archive.
        /// </summary>
        private readonly Lazy<(ZipArchive, Stream)> archiver;
        private readonly DirectoryPath directory;
        private readonly FileGroupName groupName;
        private readonly int segmentIndex;

        private readonly List<FilePath> files = new();
        private bool disposedValue;

        public WritableContainerSegment(DirectoryPath directory, FileGroupName groupName, int segmentIndex)
        {
            this.directory = directory;
            this.groupName = groupName;
            this.segmentIndex = segmentIndex;
            ArchivePath = GetFilename(directory, (string)groupName, segmentIndex);
            // Any archive left at this path is removed first, so the existence check in
            // WriteZipEntryAsync reflects only this segment's own output.
            ArchivePath.Delete();

            archiver = new Lazy<(ZipArchive, Stream)>(() =>
            {
                var output = ArchivePath.OpenWrite();
                var archiver = new ZipArchive(output, ZipArchiveMode.Create);
                return (archiver, output);
            });
            Log.Info($"Using container segment: {ArchivePath.OriginalPath}");
        }

        public override int FileCount => files.Count;
        public override IEnumerable<FilePath> Files => files;
        public bool IsDone { get; private set; }

        private ZipArchive Archive => archiver?.Value.Item1;
        private Stream ArchiveStream => archiver?.Value.Item2;

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        public void Done()
        {
            // Reading Archive forces the lazy value, so the zip file exists on disk once Done
            // returns, even when no entry was compressed.
            Archive?.Dispose();
            ArchiveStream?.Dispose();
            IsDone = true;
        }

        public WritableContainerSegment Next()
        {
            Done();
            // The new segment's constructor deletes any file already at the next index's name.
            return new WritableContainerSegment(directory, groupName, segmentIndex + 1);
        }

        public async Task<CompressedFile> WriteZipEntryAsync(
            string file,
            string relativePath,
            long uncompressedSize,
            bool skipArchive)
        {
            try
            {
                Log.Trace($"Compressing file {file} into archive folder {relativePath} in {ArchivePath.OriginalPath}");

                long compressedSize = 0;

                // Because && binds tighter than ||, a file is skipped when skipArchive is set, or
                // when it is a .ufdr file and no archive has been opened yet. A skipped file adds
                // zero compressed bytes and is remembered as SourceFilePath.
                if (skipArchive || PathUtils.GetExtension(file).Equals(".ufdr", StringComparison.OrdinalIgnoreCase) && !FileUtils.Exists(ArchivePath.OriginalPath))
                {
                    SourceFilePath = file;
                }
                else
                {
                    var beforeSize = ArchiveStream.Length;
                    await Archive.CreateEntryFromFileAsync(file, relativePath, CompressionLevel.Optimal);
                    // The compressed size is how much the output stream grew during the entry. For
                    // example, 1,000 bytes before and 369,398 after gives 368,398.
                    compressedSize = ArchiveStream.Length - beforeSize;
                }

                CompressedBytes += compressedSize;
                UncompressedBytes += uncompressedSize;

                var filePath = new FilePath(file);
                files.Add(filePath);

                return new CompressedFile(filePath, uncompressedSize, compressedSize);
            }
            catch (Exception ex)
            {
                // Any failure is rethrown with the file name added and the original kept as the
                // inner exception.
                throw new Exceptions($"Failed to compress file {file}. {ex.Message}", ex);
            }
        }

        private void Dispose(bool disposing)
        {
            if (disposedValue) return;
            if (disposing && !IsDone) Done();
            disposedValue = true;
        }

        private FilePath GetFilename(DirectoryPath directory, string groupName, int segmentIndex)
        {
            // Index 0 uses the plain group name and later indexes add a suffix. After spaces
            // become underscores, "My Group" at index 2 gives "My_Group_(2).zip".
            string name = segmentIndex == 0 ? groupName : $"{groupName} ({segmentIndex})";
            string safeName = PathUtils.ReplaceInvalidFilenameChars(name, "").Replace(' ', '_');
            return directory.ToFile($"{safeName}.zip");
        }
    }
}
