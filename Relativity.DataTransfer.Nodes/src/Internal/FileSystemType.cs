/*
 * Detects the host operating system once, at type initialization; Linux and macOS both count as
 * Unix-based.
 */
using System.Runtime.InteropServices;

namespace Relativity.DataTransfer.Nodes.Internal
{
	internal static class FileSystemType
	{
		public static readonly bool IsWindowsBased = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
		public static readonly bool IsUnixBased = RuntimeInformation.IsOSPlatform(OSPlatform.Linux) || RuntimeInformation.IsOSPlatform(OSPlatform.OSX);
	}
}
