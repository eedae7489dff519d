/*
 * Flag tests on file attributes that treat the value -1 as missing attributes, for which both
 * tests return false.
 */
using System.IO;

namespace Relativity.TransferApi.Core.Enumeration
{
	internal static class FileAttributesExtensions
	{
		private const int _NO_ATTRIBUTES = -1;

		internal static bool IsSymbolicLink(this FileAttributes fileAttributes)
		{
			// A reparse point counts as a symbolic link here.
			return fileAttributes != (FileAttributes)_NO_ATTRIBUTES &&
			       (fileAttributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint;
		}

		internal static bool IsDirectory(this FileAttributes fileAttributes)
		{
			return fileAttributes != (FileAttributes)_NO_ATTRIBUTES &&
			       (fileAttributes & FileAttributes.Directory) == FileAttributes.Directory;
		}
	}
}
