/*
 * Returns a node's AbsolutePath as the string form of a local transfer source.
 */
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters;

namespace Relativity.TransferApi.Azure.Cloud.Adapters
{
	internal class LocalAdapter : ILocalAdapter
	{
		public string Adapt(INode source)
		{
			return source.AbsolutePath;
		}
	}
}
