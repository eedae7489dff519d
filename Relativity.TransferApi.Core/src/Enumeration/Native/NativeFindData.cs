/*
 * Managed mirror of the Win32 WIN32_FIND_DATA record that FindFirstFile and FindNextFile fill in.
 * It is a class with sequential layout, so its fields must stay in this order, and one instance is
 * passed by reference and filled in place.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;

namespace Relativity.TransferApi.Core.Enumeration.Native
{
    [BestFitMapping(false)]
    [Serializable]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1307:AccessibleFieldsMustBeginWithUpperCaseLetter", Justification = "Win32 struct contains fields with an underscore in their name.")]
    [SuppressMessage("ReSharper", "InconsistentNaming", Justification = "Win32 struct contains fields with an underscore in their name.")]
    [SuppressMessage("ReSharper", "IdentifierTypo", Justification = "Win32 struct contains fields with an underscore in their name.")]
    [ExcludeFromCodeCoverage]
    internal sealed class NativeFindData
    {
        public FileAttributes dwFileAttributes;
        /// <summary>
        /// Each FILETIME is split into its low and high 32-bit words; ToFileTime rejoins the last
        /// write pair.
        /// </summary>
        public uint           ftCreationTime_dwLowDateTime;
        public uint           ftCreationTime_dwHighDateTime;
        public uint           ftLastAccessTime_dwLowDateTime;
        public uint           ftLastAccessTime_dwHighDateTime;
        public uint           ftLastWriteTime_dwLowDateTime;
        public uint           ftLastWriteTime_dwHighDateTime;
        public uint           nFileSizeHigh;
        public uint           nFileSizeLow;
        public int            dwReserved0;
        public int            dwReserved1;

        /// <summary>
        /// Fixed inline buffers of 260 and 14 characters match the name arrays of the native
        /// record.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string cFileName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
        public string cAlternateFileName;
    }
}
