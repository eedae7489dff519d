using System;
using Relativity.DataTransfer.Nodes;

namespace Relativity.TransferApi.Azure.Nodes
{
	/// <summary>
	/// Reads the storage address out of a storage node.
	/// </summary>
	internal static class AzureNodeHelper
	{
		/// <summary>The account address, held as the node context's fileshare path.</summary>
		public static Uri GetStorageUri(INode node)
		{
			return new Uri(node.Context.FilesharePath);
		}

		/// <summary>The full address of the node: account, container, then the path below it.</summary>
		public static string ToAzureAbsolutePath(INode node)
		{
			string account = node.Context.FilesharePath.TrimEnd(AzureConstants.PathSeparator);
			string path = node.AbsolutePath.Replace('\\', AzureConstants.PathSeparator).Trim(AzureConstants.PathSeparator);
			string containerUri = $"{account}{AzureConstants.PathSeparator}{node.Context.FileshareName}";
			return string.IsNullOrEmpty(path) ? containerUri : $"{containerUri}{AzureConstants.PathSeparator}{path}";
		}
	}
}
