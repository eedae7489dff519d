using System;
using Relativity.DataTransfer.Nodes;
using Relativity.DataTransfer.Nodes.Internal;

namespace Relativity.TransferApi.Azure.Nodes
{
	/// <summary>
	/// The one root above every storage container node.
	/// </summary>
	internal sealed class AzureBlobsRoot : Root
	{
		private static readonly Lazy<IRoot> _instance = new Lazy<IRoot>(() => new AzureBlobsRoot());

		private AzureBlobsRoot()
			: base("AzureBlobs")
		{
		}

		public static IRoot Instance => _instance.Value;
	}
}
