/*
 * Drives an enumeration by pulling nodes from an async enumerator provider. It can expose them
 * lazily as a sequence or run to completion and discard them.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Dasync.Collections;

using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core.Interfaces.Enumeration;

namespace Relativity.TransferApi.Core.Enumeration
{
	internal class EnumerationOrchestrator : IEnumerationOrchestrator
	{
		private readonly IAsyncEnumeratorProvider _enumeratorProvider;

		internal EnumerationOrchestrator(IAsyncEnumeratorProvider enumeratorProvider)
		{
			_enumeratorProvider = enumeratorProvider;
		}

		public IAsyncEnumerable<INode> LazyEnumerate(IEnumerable<INode> sourceNodes, CancellationToken token)
		{
			sourceNodes.RequireNonNull(nameof(sourceNodes));

			// The enumerator is obtained once, at call time, and captured by the producer below.
			// Every iteration of the returned sequence therefore draws from this same enumerator.
			IAsyncEnumerator<INode> enumerator = _enumeratorProvider.GetAsyncEnumerator(sourceNodes, token);
			return new AsyncEnumerable<INode>(async @yield =>
			{
				while (await enumerator.MoveNextAsync().ConfigureAwait(false))
				{
					await @yield.ReturnAsync(enumerator.Current).ConfigureAwait(false);
				}
			});
		}

		public async Task ExecuteEnumerateAsync(IEnumerable<INode> sourceNodes, CancellationToken token)
		{
			// The nodes themselves are discarded. Running to the end is what makes the decorators
			// record statistics and buckets and send their completion signals.
			await LazyEnumerate(sourceNodes, token).ForEachAsync(node => { }, token).ConfigureAwait(false);
		}
	}
}
