/*
 * Immutable description of one upload archive passed between stages, which return copies made with
 * with. SourceFilePath defaults to empty, and consumers then fall back to ArchivePath.
 */
using System;
using System.Collections.Generic;
using DiscoveryPortal.Common;

namespace DiscoveryPortal.DalveVan.Upload
{
    public record UploadContainer
    {
        public FilePath ArchivePath { get; init; }

        public long CompressedBytes { get; init; }

        public int FileCount { get; init; }

        public IEnumerable<FilePath> Files { get; init; }

        public long UncompressedBytes { get; init; }

        public Uri UploadUri { get; init; }

        public string UserName { get; init; }

        public string Password { get; init; }

        public string SourceFilePath { get; init; } = string.Empty;
    }
}
