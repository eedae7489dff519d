/*
 * Filters the inner provider's nodes by the configured transfer behavior. Files are kept in every
 * case, and directories are kept only when the behavior is AllItems.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core.Enumeration.Operators;
using Relativity.TransferApi.Core.Interfaces.Enumeration;
using Relativity.TransferApi.Interfaces;

namespace Relativity.TransferApi.Core.Enumeration
{
	internal sealed class EnumerationWithTransferBehavior : IAsyncEnumeratorProvider
	{
		private readonly TransferBehavior _behavior;
		private readonly IAsyncEnumeratorProvider _enumeratorProvider;

		public EnumerationWithTransferBehavior(IAsyncEnumeratorProvider enumeratorProvider, TransferBehavior behavior)
		{
			_enumeratorProvider = enumeratorProvider;
			_behavior = behavior;
		}

		public IAsyncEnumerator<INode> GetAsyncEnumerator(IEnumerable<INode> nodes, CancellationToken token)
		{
			// Because && binds tighter than ||, the test reads as "file, or directory with
			// AllItems", and any other node type is dropped. The synchronous result is wrapped in
			// an already completed ValueTask.
			return _enumeratorProvider.GetAsyncEnumerator(nodes, token)
				.Where((node, _) => new ValueTask<bool>(node is IFile ||
				               node is IDirectory && _behavior == TransferBehavior.AllItems), token);
		}
	}
}
