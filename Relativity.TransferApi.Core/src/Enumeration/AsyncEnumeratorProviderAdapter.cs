/*
 * Exposes a synchronous enumerator provider through the asynchronous provider interface: the
 * wrapped provider builds the node enumerator and the ToAsyncEnumerator operator wraps it.
 */
using System.Collections.Generic;
using System.Threading;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core.Enumeration.Operators;
using Relativity.TransferApi.Core.Interfaces.Enumeration;

namespace Relativity.TransferApi.Core.Enumeration
{
	internal class AsyncEnumeratorProviderAdapter : IAsyncEnumeratorProvider
	{
		private readonly IEnumeratorProvider _enumeratorProvider;

		internal AsyncEnumeratorProviderAdapter(IEnumeratorProvider enumeratorProvider)
		{
			_enumeratorProvider = enumeratorProvider;
		}

		public IAsyncEnumerator<INode> GetAsyncEnumerator(IEnumerable<INode> nodes, CancellationToken token)
		{
			// The same token goes to both calls, so cancellation reaches both the enumeration and
			// the async iteration.
			return _enumeratorProvider.GetEnumerator(nodes, token).ToAsyncEnumerator(token);
		}
	}
}
