/*
 * Volume information for one volume of a virtual disk, passing true as the base's third argument.
 */
using DiscUtils;

namespace IXVARO.Dps.ForensicImage.ImgMnt
{
    public class DirectAccessVolumeInfo : DiscVolumeInfo
    {
        public DirectAccessVolumeInfo(VirtualDisk disk, VolumeInfo volumeInfo, int index)
            : base(disk, volumeInfo, true, index)
        {
        }
    }
}
