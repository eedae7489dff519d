/*
 * Chooses a Windows drive node: a remote drive when any context other than the NullNodeContext
 * singleton is given, otherwise a UNC or local drive named after the path's first segment.
 */
using Relativity.DataTransfer.Nodes.Internal.Helpers;
using System;
using System.Text;

namespace Relativity.DataTransfer.Nodes.Internal.Utilities
{
	internal class WindowsDriveNodeResolver
	{
		public static IDrive Resolve(string path, INodeContext context, StringBuilder stringBuilder)
		{
			if (!ReferenceEquals(NullNodeContext.Instance, context))
				return new RemoteDrive(context);

			// Removes the first segment from the caller's builder, so later parsing of that
			// builder starts after the root.
			var rootName = GetRootName(stringBuilder);

			if (IsUncPath(path))
				return new UncDrive(PathConstants.UncPathShortPrefix + rootName);

			return new LocalDrive($"{rootName}{PathConstants.DirectorySeparatorAsChar}");
		}

		private static string GetRootName(StringBuilder stringBuilder)
		{
			return stringBuilder.CutOffBy(PathConstants.DirectorySeparatorAsChar);
		}

		private static bool IsUncPath(string path)
		{
			return path.StartsWith(PathConstants.UncPathShortPrefix, StringComparison.Ordinal);
		}
	}
}
