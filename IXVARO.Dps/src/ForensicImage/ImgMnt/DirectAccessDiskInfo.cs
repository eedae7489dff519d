/*
 * Disk information for an EWF image stream, built entirely by the DiskEwfInfo base.
 */
using System;


namespace IXVARO.Dps.ForensicImage.ImgMnt
{
    public class DirectAccessDiskInfo : DiskEwfInfo, IDisposable
    {
        public DirectAccessDiskInfo(EWFStream ewfStream, IDiskInfoCache diskInfoCache)
            : base(ewfStream, diskInfoCache)
        {
        }
    }
}
