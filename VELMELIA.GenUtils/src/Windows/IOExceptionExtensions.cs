using System;
using System.IO;

namespace VELMELIA.GenUtils.Windows
{
    public static class IOExceptionExtensions
    {
        private const int ErrorHandleDiskFull = unchecked((int)0x80070027);
        private const int ErrorDiskFull = unchecked((int)0x80070070);

        /// <summary>
        /// True for an IOException whose HRESULT is ERROR_DISK_FULL or ERROR_HANDLE_DISK_FULL;
        /// null gives false.
        /// </summary>
        public static bool IsDiskFullException(this Exception ex)
            => ex is IOException && (ex.HResult == ErrorDiskFull || ex.HResult == ErrorHandleDiskFull);
    }
}
