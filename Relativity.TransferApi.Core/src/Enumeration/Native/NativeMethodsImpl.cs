/*
 * Thin pass-throughs to Win32 file search, attribute and size calls, plus a handle class that
 * closes a search handle when it is released. GetFileSize opens the file for shared reading and
 * asks for its 64-bit size, turning failures into a result with size 0 and the last Win32 error.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;
using Relativity.TransferApi.Core.Interfaces.Enumeration.Native;
using System.Diagnostics.CodeAnalysis;

namespace Relativity.TransferApi.Core.Enumeration.Native
{
	[ExcludeFromCodeCoverage]
    internal sealed class NativeMethodsImpl : INativeMethods
    {
        public SafeFindHandle FindFirstFile(string fileName, [In] [Out] NativeFindData data)
        {
            return NativeMethods.FindFirstFile(fileName, data);
        }
        public bool FindNextFile(SafeFindHandle hndFindFile, [In] [Out, MarshalAs(UnmanagedType.LPStruct)] NativeFindData lpFindFileData)
        {
            return NativeMethods.FindNextFile(hndFindFile, lpFindFileData);
        }
        public bool FindClose(IntPtr handle)
        {
            return NativeMethods.FindClose(handle);
        }
        
        public uint GetFileAttributes(string lpFileName)
        {
            return NativeMethods.GetFileAttributes(lpFileName);
        }
        
        public NativeGetFileSizeResult GetFileSize(string fileName)
        {
            using var shareReadHandle = NativeMethods.CreateFileW(fileName, FileAccess.Read, FileShare.Read, IntPtr.Zero, FileMode.Open,
                FileAttributes.NotContentIndexed | FileAttributes.ReparsePoint, IntPtr.Zero);
            // The last error is read right after the failing call, before any other native call
            // can overwrite it.
            if (shareReadHandle.IsInvalid)
            {
                return new NativeGetFileSizeResult(0, Marshal.GetLastWin32Error());
            }

            // The using declaration keeps the handle open until the method returns, so the raw
            // handle stays valid during the size call.
            return !NativeMethods.GetFileSizeEx(shareReadHandle.DangerousGetHandle(), out long fileSize)
                ? new NativeGetFileSizeResult(0, Marshal.GetLastWin32Error())
                : new NativeGetFileSizeResult(fileSize);
        }
    }

    /// <summary>
    /// Handle values 0 and -1 count as invalid, so a failed FindFirstFile shows up as IsInvalid;
    /// the object owns the handle and closes it through FindClose when released.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal class SafeFindHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        internal SafeFindHandle()
            : base(true)
        {
        }

        protected override bool ReleaseHandle()
        {
            return NativeMethodsFactory.Create().FindClose(handle);
        }
    }
}
