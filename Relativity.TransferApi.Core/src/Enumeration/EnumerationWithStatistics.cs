/*
 * Decorator that keeps running totals of files, bytes and directory nodes. After every node it
 * pushes a cumulative snapshot to the observer, and it completes the observer when enumeration
 * finishes.
 */
using System.Collections.Generic;
using System.Threading;

using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core.Enumeration.Dto;
using Relativity.TransferApi.Core.Enumeration.Operators;
using Relativity.TransferApi.Core.Interfaces.Enumeration;

namespace Relativity.TransferApi.Core.Enumeration
{
	using System;

	internal class EnumerationWithStatistics : IAsyncEnumeratorProvider
	{
		private readonly IObserver<EnumerationStatistic> _enumerationStatisticsObserver;
		private readonly IAsyncEnumeratorProvider _enumeratorProvider;
		/// <summary>
		/// The totals are instance fields and are not reset between GetAsyncEnumerator calls. A
		/// second enumeration from the same instance therefore continues from the earlier totals.
		/// </summary>
		private long _totalBytes;
		private long _totalEmptyDirectories;
		private long _totalFiles;

		public EnumerationWithStatistics(IAsyncEnumeratorProvider enumeratorProvider, IObserver<EnumerationStatistic> enumerationStatisticsObserver)
		{
			_enumeratorProvider = enumeratorProvider;
			_enumerationStatisticsObserver = enumerationStatisticsObserver;
		}

		public IAsyncEnumerator<INode> GetAsyncEnumerator(IEnumerable<INode> nodes, CancellationToken token)
		{
			return _enumeratorProvider.GetAsyncEnumerator(nodes, token)
				.OnNext(node =>
				{
					switch (node)
					{
						case IFile file:
							_totalFiles++;
							_totalBytes += file.Size;
							break;
						// Every directory that reaches this layer is counted as an empty
						// directory.
						case IDirectory _:
							_totalEmptyDirectories++;
							break;
					}

					// A snapshot is sent for every node, including nodes that change no total. For
					// a 100-byte file, then a directory, then a 50-byte file, the snapshots are
					// (1, 100, 0), (1, 100, 1) and (2, 150, 1).
					_enumerationStatisticsObserver.OnNext(new EnumerationStatistic(_totalFiles, _totalBytes, _totalEmptyDirectories));
				}, token)
				.OnFinish(
					() => _enumerationStatisticsObserver.OnCompleted()
					, token);
		}
	}
}
