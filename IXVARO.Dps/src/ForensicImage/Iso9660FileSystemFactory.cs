using System.IO;
using DiscUtils;
using DiscUtils.Iso9660;
using DiscUtils.Vfs;
using FileSystemInfo = DiscUtils.FileSystemInfo;

namespace IXVARO.Dps.ForensicImage
{
    /// <summary>
    /// Lets file system detection find ISO 9660 volumes: the served DiscUtils.Iso9660 reads them
    /// (CDReader) but registers no detector of its own, as the file system packages that are not
    /// served (FAT, NTFS) do.
    /// </summary>
    [VfsFileSystemFactory]
    internal sealed class Iso9660FileSystemFactory : VfsFileSystemFactory
    {
        public override FileSystemInfo[] Detect(Stream stream, VolumeInfo volumeInfo)
        {
            return CDReader.Detect(stream)
                ? new FileSystemInfo[] { new VfsFileSystemInfo("ISO9660", "ISO 9660 (CD-ROM)", (s, v, p) => new CDReader(s, true)) }
                : new FileSystemInfo[0];
        }
    }
}
