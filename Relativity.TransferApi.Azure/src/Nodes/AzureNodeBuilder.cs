using System;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Azure.Interfaces.Nodes;
using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Nodes;

namespace Relativity.TransferApi.Azure.Nodes
{
	/// <summary>
	/// Builds storage nodes: the container and account address first, then the path below the
	/// container. The container name is the node context's fileshare name and the account address
	/// its fileshare path.
	/// </summary>
	public sealed class AzureNodeBuilder : IContextBuilder, INodeBuilder
	{
		private IDirectory _container;
		private string _relativePath;

		private AzureNodeBuilder()
		{
		}

		/// <summary>Gets a new builder of blob storage nodes.</summary>
		public static IContextBuilder Blob => new AzureNodeBuilder();

		public INodeBuilder WithContext(string containerName, Uri accountBaseAddress)
		{
			Assertions.RequireNonNull(containerName, nameof(containerName));
			Assertions.RequireNonNull(accountBaseAddress, nameof(accountBaseAddress));

			var context = new NodeContext(containerName, 0, accountBaseAddress.ToString());
			_container = new AzureBlobContainer(context);
			return this;
		}

		public INodeBuilder WithRelativePath(string relativePath)
		{
			Assertions.RequireNonNull(relativePath, nameof(relativePath));
			_relativePath = relativePath;
			return this;
		}

		public IDirectory CreateDirectory()
		{
			// No path, or one made only of separators, is the container itself.
			return RelativePathParser.PathToDirectory(_container, _relativePath ?? string.Empty) ?? _container;
		}

		public IFile CreateFile()
		{
			Assertions.RequireNotEmpty(_relativePath);
			return RelativePathParser.PathToFile(_container, _relativePath);
		}
	}
}
