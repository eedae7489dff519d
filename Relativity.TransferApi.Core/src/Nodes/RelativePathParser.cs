/*
 * Builds chains of directory and file nodes under a given drive node from relative path strings,
 * and normalizes the separators in path strings. Both builders first run FormatPath, then peel
 * segments off a StringBuilder one at a time. Each new node becomes the parent of the next one.
 */
using System.Text;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core.Extensions;
using Relativity.TransferApi.Core.Utility;
using SystemIoPath = System.IO.Path;

namespace Relativity.TransferApi.Core.Nodes
{
	/// <summary>
	/// Helper class for converting relative paths to nodes.
	/// </summary>
	internal static class RelativePathParser
	{
		/// <summary>
		/// The size given to files built from a path alone, since no file on disk is read.
		/// </summary>
		private const int _UNKNOWN_FILE_SIZE = -1;

		public static IDirectory PathToDirectory(IDirectory drive, string path)
		{
			string formattedPath = FormatPath(path);
			var pathSegments = new StringBuilder(formattedPath);

			INode currentDirDir = drive;
			IDirectory directory = null;

			// Each GetSegment call takes one segment off pathSegments, so the loop ends once all
			// segments are used. An empty path skips the loop, and the method returns null.
			while (pathSegments.Length > 0)
			{
				string directoryNodeName = pathSegments.GetSegment(SystemIoPath.DirectorySeparatorChar);
				directory = new DirectoryNode(directoryNodeName, currentDirDir, TapiTimeProvider.Instance.LocalNow);
				currentDirDir = directory;
			}

			return directory;
		}

		/// <summary>
		/// Converts given path to file with given drive as first part of path.
		/// </summary>
		/// <param name="drive">The node representing a drive.</param>
		/// <param name="path">The file path.</param>
		/// <returns>Returns the instance of <see cref="IFile"/>.</returns>
		public static IFile PathToFile(IDirectory drive, string path)
		{
			string formattedPath = FormatPath(path);
			var pathSegments = new StringBuilder(formattedPath);

			INode currentDirDir = drive;
			string fileName;

			while (true)
			{
				fileName = pathSegments.GetSegment(PathConstants.DirectorySeparatorAsChar);
				// A segment followed by more text is a directory, and the segment that empties the
				// builder becomes the file name. For example, segments a, b and c.txt give
				// DirectoryNodes a then b under drive, and a FileNode named c.txt.
				if (pathSegments.Length > 0)
				{
					currentDirDir = new DirectoryNode(fileName, currentDirDir, TapiTimeProvider.Instance.LocalNow);
				}
				else
				{
					break;
				}
			}

			return new FileNode(fileName, currentDirDir, TapiTimeProvider.Instance.LocalNow, _UNKNOWN_FILE_SIZE);
		}

		public static string FormatPath(string path)
		{
			// Rewrites the other platform's separator as DirectorySeparatorAsChar; a null path
			// throws on Replace.
			char pathSeparatorToReplace = CrossPlatform.Instance.IsWindows ? PathConstants.UnixSingleCharDirectorySeparator : PathConstants.WindowsSingleCharDirectorySeparator;
			return path.Replace(pathSeparatorToReplace, PathConstants.DirectorySeparatorAsChar);
		}

		public static string FormatUriPath(string path)
		{
			return path.Replace(PathConstants.WindowsSingleCharDirectorySeparator, PathConstants.UnixSingleCharDirectorySeparator);
		}

		public static string FormatPathAsRelative(string path)
		{
			return TrimLeadingSeparator(FormatPath(path));
		}

		public static string TrimLeadingSeparator(string path)
		{
			// TrimStart removes every leading separator, not just the first one.
			return path.TrimStart(SystemIoPath.DirectorySeparatorChar);
		}
	}
}
