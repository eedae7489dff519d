using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace IxvaroOcrServer.WinAPI
{
    /// <summary>
    /// Calls into native libraries with managed parameter types.
    /// </summary>
    public static partial class SafeInvoke
    {
        /// <summary>
        /// kernel32 calls with managed parameter types (strings, StringBuilder, IntPtr handles), beside
        /// the raw-address declarations of <see cref="UnSafe.kernel32"/>; the calls that take raw
        /// addresses are passed on to those.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        public static class kernel32
        {
            [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
            public static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, int nSize, string lpFileName);

            [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
            public static extern IntPtr CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

            [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
            public static extern IntPtr CreateFileMapping(IntPtr hFile, IntPtr lpFileMappingAttributes, uint flProtect, uint dwMaximumSizeHigh, uint dwMaximumSizeLow, string lpName);

            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern IntPtr MapViewOfFile(IntPtr hFileMappingObject, uint dwDesiredAccess, uint dwFileOffsetHigh, uint dwFileOffsetLow, IntPtr dwNumberOfBytesToMap);

            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern bool UnmapViewOfFile(IntPtr lpBaseAddress);

            [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
            public static extern IntPtr FindResource(IntPtr hModule, string lpName, int lpType);

            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern IntPtr LoadResource(IntPtr hModule, IntPtr hResInfo);

            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern IntPtr LockResource(IntPtr hResData);

            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern bool CloseHandle(IntPtr hObject);

            public static void Sleep(int dwMilliseconds) => UnSafe.kernel32.Sleep(dwMilliseconds);

            public static int GetShortPathNameW(IntPtr lpszLongPath, IntPtr lpszShortPath, int cchBuffer) => UnSafe.kernel32.GetShortPathNameW(lpszLongPath, lpszShortPath, cchBuffer);

            public static int IsBadCodePtr(int lpfn) => UnSafe.kernel32.IsBadCodePtr(lpfn);
        }
    }
}
