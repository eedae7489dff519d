using System;
using System.IO;

namespace IXVARO.Eda.Licensing.Util.File
{
    /// <summary>
    /// Gives the link time of an executable: the TimeDateStamp of its PE file header, in UTC.
    /// </summary>
    internal class LinkerFileDateGet : IFileDateGet
    {
        private const int PeHeaderOffsetPosition = 0x3C;
        private const int TimeDateStampOffset = 8;

        public DateTime GetDate(string filepath)
        {
            using (var reader = new BinaryReader(System.IO.File.OpenRead(filepath)))
            {
                // Offset 0x3C of the DOS header holds a 32-bit file offset to the PE header. A
                // negative value makes Seek throw, and one past the end makes the next read throw.
                reader.BaseStream.Seek(PeHeaderOffsetPosition, SeekOrigin.Begin);
                var peHeaderOffset = reader.ReadInt32();
                reader.BaseStream.Seek(peHeaderOffset, SeekOrigin.Begin);
                // The four-byte signature at that offset must match this value, or the file is
                // rejected before any header field is trusted.
                if (reader.ReadUInt32() != 0x00004550)
                {
                    throw new BadImageFormatException("Not a PE file.", filepath);
                }

                // TimeDateStamp counts seconds since 1970 UTC. For example, 86400 gives 2 January
                // 1970 00:00 UTC.
                reader.BaseStream.Seek(peHeaderOffset + TimeDateStampOffset, SeekOrigin.Begin);
                var secondsSince1970 = reader.ReadUInt32();
                return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(secondsSince1970);
            }
        }
    }
}
