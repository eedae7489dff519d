/*
 * Reads one file's size on Windows by starting a native search on the path and taking the size
 * words from the first match. A failed search is logged with the Win32 error code and reported as
 * size 0 rather than thrown. The search handle is closed when the method returns.
 */
using Relativity.TransferApi.Core.Enumeration.Native;
using Relativity.TransferApi.Core.Interfaces.Enumeration;
using Relativity.TransferApi.Core.Interfaces.Enumeration.Native;
using Serilog;

namespace Relativity.TransferApi.Core.Enumeration.Native
{
    internal class WindowsNativeFileSizeProvider : IFileSizeProvider
    {
        private readonly INativeMethods _nativeMethods;
        private readonly INativeFindDataFactory _nativeFindDataFactory;
        private readonly INativeFileInfoFactory _nativeFileInfoFactory;
        private readonly ILogger _logger;

        public WindowsNativeFileSizeProvider( INativeMethods nativeMethods, INativeFileInfoFactory nativeFileInfoFactory, INativeFindDataFactory nativeFindDataFactory, ILogger logger)
        {
            _nativeMethods = nativeMethods;
            _nativeFileInfoFactory = nativeFileInfoFactory;
            _nativeFindDataFactory = nativeFindDataFactory;
            _logger = logger;
        }

        public long GetFileSize(string path)
        {
            // A fresh record is used for each call, since FindFirstFile fills it in place.
            var nativeFindData = _nativeFindDataFactory.GetNativeFindData();
            using SafeFindHandle safeFindFileHandle = _nativeMethods.FindFirstFile(path, nativeFindData);
            if (safeFindFileHandle.IsInvalid)
            {
                _logger.Information(
                    $"Failed to get file size for path with native error code {System.Runtime.InteropServices.Marshal.GetLastWin32Error()}. Returning path with 0 size.");
                return 0;
            }
            // The size comes from the record's own high and low words; no link following happens
            // here.
            var nativeFileInfo = _nativeFileInfoFactory.GetNativeFileInfo(nativeFindData);
            return nativeFileInfo.FileSize;
        }
    }
}
