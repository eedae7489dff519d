using System;

namespace IXVARO.SevenZipUtils.SevenZipLib
{
    /// <summary>
    /// One item of an opened archive. Index is its position in SevenZipArchive.Entries and is what
    /// ExtractToStream / ExtractBatch take. FileName is the full path inside the archive with '\'
    /// between folders, as 7-Zip reports it on Windows.
    /// </summary>
    public struct SevenZipEntry
    {
        public int Index { get; internal set; }
        public string FileName { get; internal set; }
        public ulong Size { get; internal set; }
        public ulong PackedSize { get; internal set; }
        public DateTime LastWriteTime { get; internal set; }
        public DateTime CreationTime { get; internal set; }
        public DateTime LastAccessTime { get; internal set; }
        public uint Crc { get; internal set; }
        public bool IsDirectory { get; internal set; }
        public bool IsSolid { get; internal set; }
        public bool Encrypted { get; internal set; }
        public string Comment { get; internal set; }
    }
}
