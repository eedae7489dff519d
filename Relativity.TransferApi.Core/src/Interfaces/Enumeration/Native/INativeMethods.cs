using Microsoft.Win32.SafeHandles;
using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Enumeration;
using Relativity.TransferApi.Core.Enumeration.Native;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace Relativity.TransferApi.Core.Interfaces.Enumeration.Native
{
	internal interface INativeMethods
	{
		/// <summary>
		/// fileName is the search pattern; the returned handle is what FindNextFile takes.
		/// </summary>
		SafeFindHandle FindFirstFile(string fileName, NativeFindData data);
		bool FindNextFile(SafeFindHandle hndFindFile, NativeFindData lpFindFileData);
		bool FindClose(IntPtr handle);
		/// <summary>
		/// Returns the raw attribute bits as a uint, not a FileAttributes value.
		/// </summary>
		uint GetFileAttributes(string lpFileName);
		NativeGetFileSizeResult GetFileSize(string fileName);
	}
}
