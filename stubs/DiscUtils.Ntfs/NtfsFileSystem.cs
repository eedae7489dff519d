// Stand-in for DiscUtils.Ntfs.NtfsFileSystem and NtfsOptions: the served DiscUtils has no NTFS
// reader, so opening a stream as NTFS always fails the way an unrecognised stream does.
using System;
using System.IO;
using DiscUtils.Streams;

namespace DiscUtils.Ntfs
{
    public sealed class NtfsOptions : DiscFileSystemOptions
    {
        public bool HideHiddenFiles { get; set; } = true;
        public bool HideSystemFiles { get; set; } = true;
        public bool HideMetafiles { get; set; } = true;
    }

    public sealed class NtfsFileSystem : ReadOnlyDiscFileSystem
    {
        public NtfsFileSystem(Stream stream) : base(new NtfsOptions())
        {
            // Unlike DiscUtils, whose constructor reads the NTFS volume, this always throws, so no
            // member below ever runs on a built instance.
            throw new InvalidFileSystemException("No NTFS reader is available: the stream can't be read as NTFS.");
        }

        public NtfsOptions NtfsOptions => (NtfsOptions)Options;

        private static Exception NoReader() => new NotSupportedException("No NTFS reader is available.");

        public override string FriendlyName => "Microsoft NTFS";
        public override bool CanWrite => false;
        public override long Size => throw NoReader();
        public override long UsedSpace => throw NoReader();
        public override long AvailableSpace => throw NoReader();
        public override bool DirectoryExists(string path) => throw NoReader();
        public override bool FileExists(string path) => throw NoReader();
        public override FileAttributes GetAttributes(string path) => throw NoReader();
        public override DateTime GetCreationTimeUtc(string path) => throw NoReader();
        public override DateTime GetLastAccessTimeUtc(string path) => throw NoReader();
        public override DateTime GetLastWriteTimeUtc(string path) => throw NoReader();
        public override long GetFileLength(string path) => throw NoReader();
        public override string[] GetDirectories(string path, string searchPattern, SearchOption searchOption) => throw NoReader();
        public override string[] GetFiles(string path, string searchPattern, SearchOption searchOption) => throw NoReader();
        public override string[] GetFileSystemEntries(string path) => throw NoReader();
        public override string[] GetFileSystemEntries(string path, string searchPattern) => throw NoReader();
        public override SparseStream OpenFile(string path, FileMode mode, FileAccess access) => throw NoReader();
    }
}
