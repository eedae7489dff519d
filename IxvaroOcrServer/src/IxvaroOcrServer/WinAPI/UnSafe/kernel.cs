using System;
using System.Runtime.InteropServices;
using System.Security;

namespace IxvaroOcrServer.WinAPI.UnSafe
{
    [SuppressUnmanagedCodeSecurity()]
    public static class kernel
    {
        /// <summary>
        /// Binds to kernel32.dll and passes both strings as raw pointers, so
        /// the caller owns both buffers.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "lstrcpy", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern int lstrcpy(IntPtr lpstring1, IntPtr lpstring2);
    }
}
