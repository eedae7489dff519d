using Relativity.DataTransfer.Nodes;

namespace CallaRo.Core.Extensions
{
	internal static class NodeExtensions
	{
		/// <summary>
		///		Gets full path for the file/subdirectory including fileshare name and fileshare path for preserving the file structure.
		/// </summary>
		/// <param name="node">File or subdirectry.</param>
		/// <returns>Full fileshare path.</returns>
		public static string GetFullPath(this INode node)
			=> node.Context != NullNodeContext.Instance
				? $"{node.Context.FilesharePath.TrimEnd('/')}/{node.Context.FileshareName}{node.AbsolutePath.Replace("\\", "/")}"
				: node.AbsolutePath;
	}
}
