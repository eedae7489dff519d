using System;

namespace IXVARO.RarUtils
{
    /// <summary>The header of one file in a RAR archive.</summary>
    public class RARFileInfo
    {
        public RARFileInfo(string fileName, DateTime fileTime, long packedSize, long unpackedSize, int oneBasedIndex)
        {
            FileName = fileName;
            FileTime = fileTime;
            PackedSize = packedSize;
            UnpackedSize = unpackedSize;
            OneBasedIndex = oneBasedIndex;
        }

        /// <summary>The file's path in the archive.</summary>
        public string FileName { get; }

        public DateTime FileTime { get; }

        public long PackedSize { get; }

        public long UnpackedSize { get; }

        /// <summary>The file's position in the archive's file list, counting from 1.</summary>
        public int OneBasedIndex { get; }
    }
}
