using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;
using Relativity.TransferApi.Core.Enumeration.Native;

namespace Relativity.TransferApi.Core
{
	/// <summary>
	/// The kernel32 calls used by the Windows enumeration and drive information code (Windows
	/// only; the Linux code paths never reach them).
	/// </summary>
	internal static class NativeMethods
	{
		/// <summary>
		/// Every call below needs Windows; all of them set the last error for
		/// Marshal.GetLastWin32Error.
		/// </summary>
		private const string KERNEL32 = "kernel32.dll";

		/// <summary>
		/// Returns an invalid handle when nothing matches or the path fails. The last error tells
		/// these two cases apart.
		/// </summary>
		[DllImport(KERNEL32, CharSet = CharSet.Unicode, SetLastError = true, BestFitMapping = false)]
		internal static extern SafeFindHandle FindFirstFile(string fileName, [In, Out] NativeFindData data);

		/// <summary>
		/// Returns false at the end of the listing as well as on error; ERROR_NO_MORE_FILES marks
		/// the normal end.
		/// </summary>
		[DllImport(KERNEL32, CharSet = CharSet.Unicode, SetLastError = true, BestFitMapping = false)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool FindNextFile(SafeFindHandle hndFindFile, [In, Out] NativeFindData lpFindFileData);

		/// <summary>
		/// Takes a raw IntPtr, unlike the other find calls, which take a SafeFindHandle.
		/// </summary>
		[DllImport(KERNEL32, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool FindClose(IntPtr handle);

		/// <summary>
		/// Returns INVALID_FILE_ATTRIBUTES, all bits set, when the path cannot be read.
		/// </summary>
		[DllImport(KERNEL32, CharSet = CharSet.Unicode, SetLastError = true)]
		internal static extern uint GetFileAttributes(string lpFileName);

		/// <summary>
		/// Bound to the explicit W entry point. The returned SafeFileHandle closes the handle when
		/// disposed.
		/// </summary>
		[DllImport(KERNEL32, CharSet = CharSet.Unicode, SetLastError = true)]
		internal static extern SafeFileHandle CreateFileW(
			string lpFileName,
			[MarshalAs(UnmanagedType.U4)] FileAccess dwDesiredAccess,
			[MarshalAs(UnmanagedType.U4)] FileShare dwShareMode,
			IntPtr lpSecurityAttributes,
			[MarshalAs(UnmanagedType.U4)] FileMode dwCreationDisposition,
			[MarshalAs(UnmanagedType.U4)] FileAttributes dwFlagsAndAttributes,
			IntPtr hTemplateFile);

		/// <summary>
		/// Takes a raw handle, so the owning SafeFileHandle must stay alive for the whole call.
		/// </summary>
		[DllImport(KERNEL32, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool GetFileSizeEx(IntPtr hFile, out long lpFileSize);

		/// <summary>
		/// Free bytes available to the caller can be lower than the total free bytes when disk
		/// quotas apply.
		/// </summary>
		[DllImport(KERNEL32, CharSet = CharSet.Unicode, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool GetDiskFreeSpaceEx(string lpDirectoryName, out ulong lpFreeBytesAvailable, out ulong lpTotalNumberOfBytes, out ulong lpTotalNumberOfFreeBytes);

		/// <summary>
		/// Expects a root path, such as a drive root with its trailing backslash.
		/// </summary>
		[DllImport(KERNEL32, CharSet = CharSet.Unicode, SetLastError = true)]
		internal static extern uint GetDriveType(string lpRootPathName);

		/// <summary>
		/// Buffer sizes are counted in characters and must match the capacities of the
		/// StringBuilders passed in.
		/// </summary>
		[DllImport(KERNEL32, CharSet = CharSet.Unicode, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool GetVolumeInformation(
			string rootPathName,
			StringBuilder volumeNameBuffer,
			int volumeNameSize,
			out uint volumeSerialNumber,
			out uint maximumComponentLength,
			out uint fileSystemFlags,
			StringBuilder fileSystemNameBuffer,
			int nFileSystemNameSize);
	}
}
