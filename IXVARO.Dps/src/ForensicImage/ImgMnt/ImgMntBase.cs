using System;
using DiscUtils;

namespace IXVARO.Dps.ForensicImage.ImgMnt
{
    /// <summary>
    /// What is known of a disk image's disks, kept between mounts.
    /// </summary>
    public interface IDiskInfoCache
    {
    }

    /// <summary>
    /// A disk of an E01 image, read through its EWF stream; disposing it closes the stream.
    /// </summary>
    public class DiskEwfInfo : IDisposable
    {
        private readonly EWFStream ewfStream;
        private readonly IDiskInfoCache diskInfoCache;

        public DiskEwfInfo(EWFStream ewfStream, IDiskInfoCache diskInfoCache)
        {
            this.ewfStream = ewfStream;
            this.diskInfoCache = diskInfoCache;
        }

        public void Dispose()
        {
            ewfStream?.Dispose();
        }
    }

    /// <summary>
    /// A volume of a disk image, by its index on the disk.
    /// </summary>
    public class DiscVolumeInfo
    {
        private readonly VirtualDisk disk;
        private readonly VolumeInfo volumeInfo;
        private readonly bool directAccess;
        private readonly int index;

        public DiscVolumeInfo(VirtualDisk disk, VolumeInfo volumeInfo, bool directAccess, int index)
        {
            this.disk = disk;
            this.volumeInfo = volumeInfo;
            this.directAccess = directAccess;
            this.index = index;
        }
    }
}
