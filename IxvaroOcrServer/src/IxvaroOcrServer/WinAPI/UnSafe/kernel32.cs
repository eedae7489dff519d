/*
 * Declares stdcall P/Invoke bindings into kernel32.dll for file and directory operations, memory
 * and string copies, code-page conversion, locale and profile-file access, and timing. The A entry
 * points take VBByRefStr strings, which the call writes into and which are then copied back. The
 * string passed must therefore already be at least as long as the size argument given with it.
 * Every binding sets SetLastError except the five CopyMemory overloads that bind RtlMoveMemory.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Security;
using static IxvaroOcrServer.Persistence.Expervision;
using IxvaroOcrServer.Structures;

namespace IxvaroOcrServer.WinAPI.UnSafe
{
    #pragma warning disable 1591

    /// <summary>
    /// SuppressUnmanagedCodeSecurity skips the runtime's unmanaged-code permission stack walk on
    /// each call into these bindings.
    /// </summary>
    [SuppressUnmanagedCodeSecurity()]
    public static class kernel32
    {
        /// <summary>
        /// The wide-character entry points in this class take the path as an address rather than a
        /// string, so callers must pin and pass a pointer themselves. All but GetShortPathNameW take
        /// it as an int, which only works in a 32-bit process.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern int DeleteFileW(int lpFileName);

        /// <summary>
        /// Binds FormatMessageA. The result is the number of characters written into lpBuffer, not
        /// counting the terminator, or 0 on failure. Arguments passes the address of a single int.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "FormatMessageA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern int FormatMessage(int dwFlags, IntPtr lpSource, int dwMessageId, int dwLanguageId, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpBuffer, int nSize, ref int Arguments);

        /// <summary>
        /// The Win32 failure value INVALID_FILE_ATTRIBUTES (0xFFFFFFFF) arrives in this int as -1.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetFileAttributesW(int lpFileName);

        /// <summary>
        /// Returns the low 32 bits of the size and writes the high 32 into lpFileSizeHigh; for
        /// example, a 5 GiB file gives high 1 and low 1073741824.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetFileSize(int hFile, ref int lpFileSizeHigh);

        /// <summary>
        /// The 64-bit size (a LARGE_INTEGER) is marshalled into a long.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool GetFileSizeEx(int hFile, ref long lpFileSize);


        /// <summary>
        /// Because these bindings set SetLastError, the runtime also saves each call's error code
        /// for Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetLastError();


        /// <summary>
        /// cchBuffer counts characters. The result is the length copied without the terminator, or
        /// the size needed including it when the buffer is too small, or 0 on failure.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetShortPathNameW(IntPtr lpszLongPath, IntPtr lpszShortPath, int cchBuffer);

        /// <summary>
        /// Returns the directory length without the terminator. A result larger than nSize means
        /// the buffer was too small.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetSystemDirectoryA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetSystemDirectory([MarshalAs(UnmanagedType.VBByRefStr)] ref string lpBuffer, int nSize);

        /// <summary>
        /// Unlike GetSystemDirectory and GetWindowsDirectory, the buffer length comes before the
        /// buffer here.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetTempPathA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetTempPath(int nBufferLength, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpBuffer);

        /// <summary>
        /// Returns milliseconds since boot. As an int this goes negative after about 24.9 days
        /// (2^31 ms) and wraps after about 49.7 days. Unchecked differences of two readings stay
        /// correct only for intervals under about 24.9 days.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetTickCount();

        /// <summary>
        /// Follows the same buffer and result rules as GetSystemDirectory.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetWindowsDirectoryA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetWindowsDirectory([MarshalAs(UnmanagedType.VBByRefStr)] ref string lpBuffer, int nSize);

        /// <summary>
        /// A nonzero result means success. The call fails when the destination already exists.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern int MoveFileW(int lpExistingFileName, int lpNewFileName);

        /// <summary>
        /// Copies Length bytes from the int address Source into dest; the two ranges may overlap.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern void MoveMemory(IntPtr dest, int Source, int Length);

        /// <summary>
        /// Removes only an empty directory; a nonzero result means success.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern int RemoveDirectoryW(int lpPathName);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern int SetFileAttributesW(int lpFileName, int dwFileAttributes);
        
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern int CloseHandle(int hObject);

        /// <summary>
        /// Binds CopyFileA. A nonzero bFailIfExists makes the copy fail when the target exists,
        /// while 0 overwrites the target.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "CopyFileA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern int CopyFile([MarshalAs(UnmanagedType.VBByRefStr)] ref string lpExistingFileName, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpNewFileName, int bFailIfExists);

        /// <summary>
        /// Passing 0 for lpProgressRoutine gives no progress callback. pbCancel is watched during
        /// the copy, and setting it nonzero cancels the copy.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern int CopyFileExW(int lpExistingFileName, int lpNewFileName, int lpProgressRoutine, IntPtr lpData, ref int pbCancel, int dwCopyFlags);

        /// <summary>
        /// This overload and the next four fill the out record with cbCopy bytes read from the int
        /// address hpvSource. cbCopy must not exceed the record's unmanaged size as given by
        /// Marshal.SizeOf.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern void CopyMemory(out REPage hpvDest, int hpvSource, int cbCopy);

        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern void CopyMemory(out RERegion hpvDest, int hpvSource, int cbCopy);

        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern void CopyMemory(out RELine hpvDest, int hpvSource, int cbCopy);

        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern void CopyMemory(out REWord hpvDest, int hpvSource, int cbCopy);

        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern void CopyMemory(out REChar hpvDest, int hpvSource, int cbCopy);

        /// <summary>
        /// Shares the CopyMemory name but binds to lstrcpy in kernel32.dll, so it copies a
        /// null-terminated string, not a byte count.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "lstrcpy", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern int CopyMemory(IntPtr lpstring1, IntPtr lpstring2);

        /// <summary>
        /// The record is passed by reference, so one must always be supplied. Its nLength holds the
        /// record size, which is 12 bytes for its three ints.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern int CreateDirectoryW(int lpPathName, ref SECURITY_ATTRIBUTES lpSecurityAttributes);

        /// <summary>
        /// The Win32 failure value INVALID_HANDLE_VALUE arrives in this int as -1.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern int CreateFileW(int lpFileName, int dwDesiredAccess, int dwShareMode, ref int lpSecurityAttributes, int dwCreationDisposition, int dwFlagsAndAttributes, int hTemplateFile);


        /// <summary>
        /// Returns 65001, the value of Constants.CP_UTF8, when the system ANSI code page is UTF-8.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetACP();

        /// <summary>
        /// lpLCData must hold cchData characters. Passing 0 for cchData returns the size needed
        /// instead of writing anything.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetLocaleInfoA(int Locale, int LCType, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpLCData, int cchData);

        /// <summary>
        /// Binds GetPrivateProfileStringA. lpKeyName is an IntPtr, so IntPtr.Zero can be passed,
        /// which returns every key name in the section, each null-terminated.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileStringA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetPrivateProfileString([MarshalAs(UnmanagedType.VBByRefStr)] ref string lpApplicationName, IntPtr lpKeyName, 
            [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpDefault, 
            [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpReturnedString, int nSize, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpFileName);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetSystemDefaultLCID();

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern int IsBadCodePtr(int lpfn);

        /// <summary>
        /// A cchMultiByte of -1 treats the input as null-terminated. A cchWideChar of 0 returns the
        /// needed length without writing.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern int MultiByteToWideChar(int CodePage, int dwFlags, int lpMultiByteStr, int cchMultiByte, int lpWideCharStr, int cchWideChar);
        
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern void Sleep(int dwMilliseconds);

        /// <summary>
        /// A cchMultiByte of 0 returns the byte count needed. lpUsedDefaultChar comes back nonzero
        /// when some character had no mapping and the default character was used.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern int WideCharToMultiByte(int CodePage, int dwFlags, int lpWideCharStr, int cchWideChar, int lpMultiByteStr, int cchMultiByte, int lpDefaultChar, ref int lpUsedDefaultChar);

        /// <summary>
        /// Binds WritePrivateProfileStringA. A zero lpKeyName deletes the whole section, and a zero
        /// lpString deletes just that key.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "WritePrivateProfileStringA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern int WritePrivateProfileString([MarshalAs(UnmanagedType.VBByRefStr)] ref string lpApplicationName, IntPtr lpKeyName, IntPtr lpString, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpFileName);

    }
}
