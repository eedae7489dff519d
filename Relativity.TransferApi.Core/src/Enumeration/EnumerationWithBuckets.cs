/*
 * Decorator that feeds the size of every file node into a buckets repository as nodes pass
 * through, then publishes the repository once enumeration finishes.
 */
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading;

using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core.Enumeration.Operators;
using Relativity.TransferApi.Core.Interfaces.Enumeration;
using Relativity.TransferApi.Core.Utility;

namespace Relativity.TransferApi.Core.Enumeration
{
	using System;

	internal sealed class EnumerationWithBuckets : IAsyncEnumeratorProvider
	{
		private readonly IObserver<IBucketsProvider> _bucketsObserver;
		private readonly IBucketsRepository _bucketsRepository;
		private readonly IAsyncEnumeratorProvider _enumeratorProvider;

		public EnumerationWithBuckets(
			IAsyncEnumeratorProvider enumeratorProvider,
			IBucketsRepository bucketsRepository,
			IObserver<IBucketsProvider> bucketsObserver)
		{
			_enumeratorProvider = enumeratorProvider;
			_bucketsRepository = bucketsRepository;
			_bucketsObserver = bucketsObserver;
		}

		public IAsyncEnumerator<INode> GetAsyncEnumerator(IEnumerable<INode> nodes, CancellationToken token)
		{
			return _enumeratorProvider
				.GetAsyncEnumerator(nodes, token)
				.OnNext(node =>
					{
						// Directories and other non-file nodes pass through without touching the
						// repository.
						if (!(node is IFile file))
						{
							return;
						}

						_bucketsRepository.Update((ulong)file.Size);
					}, token)
				.OnFinish(() =>
				{
					// Observable.Return sends the repository once and then completes the observer.
					// That completion is what lets LastOrDefaultAsync in EnumerationJob log the
					// buckets.
					Observable.Return(_bucketsRepository).Subscribe(_bucketsObserver);
				}, token);
		}
	}
}
