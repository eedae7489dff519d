/*
 * Feeds files into the active zip segment and rolls over to a new segment on request, returning a
 * summary of the finished one as an UploadContainer. The caller checks IsContainerFull after
 * writes and then calls CompleteAndCreateNext. Every segment created, including the active one, is
 * added to containerSegments through the ActiveSegment setter.
 */
using DiscoveryPortal.Common;
using DiscoveryPortal.Domain.Native;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DiscoveryPortal.DalveVan.Upload.Compression
{
    internal sealed class ContainerWriter
    {
        private readonly long partitionSize;

        private WritableContainerSegment activeSegment;
        private List<ContainerSegment> containerSegments = new();

        public ContainerWriter(DirectoryPath directory, FileGroupName groupName, long partitionSize)
        {
            ActiveSegment = new WritableContainerSegment(directory, groupName, 0);
            this.partitionSize = partitionSize;
        }

        public bool ActiveContainerHasFiles => ActiveSegment.FileCount > 0;
        /// <summary>
        /// A partition size of 0 disables splitting. The check runs after entries are added, so a
        /// segment can pass the limit: with a 100 MB limit, a 98 MB segment plus a 5 MB entry
        /// reaches 103 MB before rolling over.
        /// </summary>
        public bool IsContainerFull => partitionSize != 0 && ActiveSegment.CompressedBytes >= partitionSize;
        private WritableContainerSegment ActiveSegment
        {
            get => activeSegment;
            set
            {
                activeSegment = value;
                containerSegments.Add(activeSegment);
            }
        }

        public UploadContainer CompleteAndCreateNext()
        {
            // Done closes the archive before the totals and file list are copied into the summary.
            ActiveSegment.Done();
            var container = new UploadContainer
            {
                ArchivePath = ActiveSegment.ArchivePath,
                CompressedBytes = ActiveSegment.CompressedBytes,
                FileCount = ActiveSegment.FileCount,
                Files = ActiveSegment.Files.ToList(),
                UncompressedBytes = ActiveSegment.UncompressedBytes,
                SourceFilePath = ActiveSegment.SourceFilePath
            };

            ActiveSegment = ActiveSegment.Next();
            return container;
        }

        public Task<CompressedFile> WriteZipEntryAsync(FileGroup fileGroup, string file, bool skipArchive)
        {
            var uncompressedSize = PathUtils.GetFileSize(file);
            // Entry names are relative to the group path, so with group path C:\data the file
            // C:\data\a\b.txt is stored as a\b.txt.
            var relativePath = PathUtils.GetRelativePath(GetCommonPath(fileGroup, file), file, StringComparison.OrdinalIgnoreCase);
            return ActiveSegment.WriteZipEntryAsync(file, relativePath, uncompressedSize, skipArchive);
        }

        private string GetCommonPath(FileGroup fileGroup, string file)
        {
            if (string.IsNullOrEmpty((string)fileGroup.Path))
            {
                // With no group path, the file's own directory is the base, so the entry name is
                // just the file name, such as b.txt.
                return new FilePath(file).Directory.FullPath;
            }

            return (string)fileGroup.Path;
        }
    }
}
