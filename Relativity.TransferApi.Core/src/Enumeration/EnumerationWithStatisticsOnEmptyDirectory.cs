/*
 * Wraps another enumerator provider so that each directory node passing through the enumeration is
 * reported to an observer. The observer is also told the enumeration has completed once the
 * wrapped sequence finishes.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core.Enumeration.Operators;
using Relativity.TransferApi.Core.Interfaces.Enumeration;

namespace Relativity.TransferApi.Core.Enumeration
{
	internal class EnumerationWithStatisticsOnEmptyDirectory : IAsyncEnumeratorProvider
	{
		private readonly IAsyncEnumeratorProvider _enumeratorProvider;
		private readonly IObserver<IDirectory> _emptyDirectoriesObserver;

		public EnumerationWithStatisticsOnEmptyDirectory(IAsyncEnumeratorProvider enumeratorProvider,
			IObserver<IDirectory> emptyDirectoriesObserver)
		{
			_enumeratorProvider = enumeratorProvider;
			_emptyDirectoriesObserver = emptyDirectoriesObserver;
		}

		public IAsyncEnumerator<INode> GetAsyncEnumerator(IEnumerable<INode> nodes, CancellationToken token)
		{
			return _enumeratorProvider.GetAsyncEnumerator(nodes, token)
				.OnNext(node =>
				{
					if (node is IDirectory directory)
					{
						// Only IDirectory nodes are forwarded and files are skipped. Each
						// directory is reported as the consumer advances past it, not ahead of
						// time.
						_emptyDirectoriesObserver.OnNext(directory);
					}
				}, token)
				.OnFinish(() => { _emptyDirectoriesObserver.OnCompleted(); }, token);
		}
	}
}
