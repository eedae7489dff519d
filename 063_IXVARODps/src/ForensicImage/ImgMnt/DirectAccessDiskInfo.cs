using System;

using IXVARO.Dps.StreamOperations;
using IXVARO.Dps.Tsk;
using IXVARO.Dps.Tsk.Entities;
using IXVARO.Dps.Tsk.Enums;

namespace IXVARO.Dps.ForensicImage.ImgMnt
{
    /// <summary>
    /// The constructor only passes its arguments through; all behaviour comes from DiskEwfInfo.
    /// </summary>
    public class DirectAccessDiskInfo : DiskEwfInfo, IDisposable
    {
        public DirectAccessDiskInfo(EWFStream ewfStream, IDiskInfoCache diskInfoCache)
            : base(ewfStream, diskInfoCache)
        {
        }
    }
}
