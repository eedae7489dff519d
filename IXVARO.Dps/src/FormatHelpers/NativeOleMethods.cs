namespace IXVARO.Dps.FormatHelpers
{
    using global::System;
    using global::System.IO;
    using global::System.Linq;
    using global::System.Runtime.InteropServices;

    using VELMELIA.GenUtils.Extensions;

    using VELMELIA.GenUtils.Windows;

    using Independentsoft.IO.StructuredStorage;

    /// <summary>
    /// Thin P/Invoke wrappers over the OLE32 structured storage API and helpers that move bytes
    /// between managed arrays and an ILockBytes held in memory.
    /// </summary>
    internal static class NativeOleMethods
    {
        /// <summary>
        /// The HRESULT is returned as an int and no exception is raised on failure, so callers must
        /// check it themselves if they need to detect errors.
        /// </summary>
        [DllImport("ole32.dll", CharSet = CharSet.Auto, SetLastError = false, ExactSpelling = false)]
        public static extern int StgOpenStorageOnILockBytes(ILockBytes plkbyt, IStorage pStgPriority, STGM grfMode, IntPtr snbEnclude, uint reserved, out IStorage ppstgOpen);

        /// <summary>
        /// Create a lock byte objects - held in memory.
        /// </summary>
        /// <param name="hGlobal">Any initial memory, typically IntPtr.Zero</param>
        /// <param name="fDeleteOnRelease">True to release memory when the interface goes, typically false.</param>
        /// <param name="ppLkbyt">The lock object interface</param>
        /// <returns>Status code.</returns>
        [DllImport("ole32.dll", CharSet = CharSet.Auto, SetLastError = false, ExactSpelling = false)]
        public static extern int CreateILockBytesOnHGlobal(IntPtr hGlobal, [MarshalAs(UnmanagedType.Bool)] bool fDeleteOnRelease, out ILockBytes ppLkbyt);

        /// <summary>
        /// Opens a compound file by path. The name is marshalled as a wide string to match the
        /// Unicode entry point.
        /// </summary>
        [DllImport("ole32.dll", CharSet = CharSet.Auto, SetLastError = false, ExactSpelling = false)]
        public static extern int StgOpenStorage([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, IStorage pstgPriority, STGM grfMode, IntPtr snbExclude, uint reserved, out IStorage ppstgOpen);

        /// <summary>
        /// Create a new compound file storage object on top of the given ILockBytes and expose it through the IStorage interface.
        /// </summary>
        [DllImport("ole32.dll", CharSet = CharSet.Auto, SetLastError = false, ExactSpelling = false)]
        public static extern int StgCreateDocfileOnILockBytes(ILockBytes plkbyt, STGM grfMode, int reserved, out IStorage ppstgOpen);

        /// <summary>
        /// Fill some memory with a byte
        /// </summary>
        /// <param name="destination">Memory to fill</param>
        /// <param name="length">Number of bytes to fill</param>
        /// <param name="fill">Fill value</param>
        [DllImport("kernel32.dll", EntryPoint = "RtlFillMemory", CharSet = CharSet.Auto, SetLastError = false, ExactSpelling = false)]
        public static extern void FillMemory(IntPtr destination, uint length, byte fill);

        /// <summary>
        /// Creates a compound file on disk by path. When pwcsName is null, OLE creates a temporary
        /// file instead.
        /// </summary>
        [DllImport("ole32.dll", CharSet = CharSet.Auto, SetLastError = false, ExactSpelling = false)]
        public static extern int StgCreateDocfile([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, STGM grfMode, uint reserved, out IStorage ppstgOpen);

        /// <summary>
        /// Copies the whole buffer into the lock bytes starting at offset zero. Any existing
        /// content past buffer.Length is not truncated.
        /// </summary>
        public static void WriteLockBytes(ILockBytes lockBytes, byte[] buffer)
        {
            // Starts at zero so the finally block frees only what was actually allocated, even if
            // AllocHGlobal throws.
            var ptrData = IntPtr.Zero;
            
            try
            {
                var count = buffer.Length;
                // The data is staged in unmanaged memory because ILockBytes.WriteAt takes a raw
                // pointer rather than a managed array.
                ptrData = Marshal.AllocHGlobal(count);
                Marshal.Copy(buffer, 0, ptrData, count);

                // Write data to the lock bytes
                UIntPtr pcbWritten;
                // The number of bytes written is not checked, so a short write goes unnoticed
                // here.
                lockBytes.WriteAt(0, ptrData, count, out pcbWritten);
            }
            finally
            {
                if (ptrData != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(ptrData);
                    ptrData = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Returns the full current content of the lock bytes as a managed array. Its size is taken
        /// from Stat, so the result reflects the last commit.
        /// </summary>
        public static byte[] ReadLockBytes(ILockBytes lockBytes)
        {
            // Allocate memory to load the whole file into
            var ptrDataNormalized = IntPtr.Zero;

            try
            {
                // Get statistics for documentfile
                System.Runtime.InteropServices.ComTypes.STATSTG statstg;
                // A grfStatFlag of zero asks Stat to fill in the name as well. Only cbSize is used
                // from the result.
                lockBytes.Stat(out statstg, 0);

                // Create some unmanaged memory to hold the file and read it in
                var count = (int)statstg.cbSize;
                ptrDataNormalized = Marshal.AllocHGlobal(count);

                UIntPtr pcbRead;
                // Reading starts at offset zero so the returned array is byte-for-byte the whole
                // storage image.
                lockBytes.ReadAt(0, ptrDataNormalized, count, out pcbRead);

                // Copy into a byte array for return
                var normalizedDocFile = new byte[count];
                Marshal.Copy(ptrDataNormalized, normalizedDocFile, 0, count);

                return normalizedDocFile;
            }
            finally
            {
                // Free unmanaged memory buffers
                if (ptrDataNormalized != IntPtr.Zero)
                {
                    // The managed copy has already been made, so the unmanaged buffer is freed on
                    // both success and exception.
                    Marshal.FreeHGlobal(ptrDataNormalized);
                }
            }
        }
    }
}
