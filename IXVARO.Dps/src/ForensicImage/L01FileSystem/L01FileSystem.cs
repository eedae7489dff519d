using System;
using System.IO;
using DiscUtils;
using DiscUtils.Streams;

namespace IXVARO.Dps.ForensicImage.L01FileSystem
{
    /// <summary>
    /// The file system of a logical evidence file (L01): an EWF image whose media type is
    /// logical. Its files are reached through libewf's file-entry functions, which the EWF
    /// binding here does not offer, so opening one fails as an unreadable file system does.
    /// </summary>
    public sealed class L01FileSystem : ReadOnlyDiscFileSystem
    {
        public L01FileSystem(EWFStream stream) : base(new DiscFileSystemOptions())
        {
            throw new InvalidFileSystemException("The EWF binding has no file-entry functions: the L01 file system can't be read.");
        }

        /// <summary>
        /// True for an EWF stream whose media type is logical.
        /// </summary>
        public static bool Detect(Stream stream) => stream is EWFStream ewf && ewf.IsL01Stream();

        private static Exception NoReader() => new NotSupportedException("No L01 file-entry reader is available.");

        public override string FriendlyName => "L01 File System";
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
