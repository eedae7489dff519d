/*
 * Wraps a node sequence in a lazy enumerator that drops null entries and rebuilds each node with a
 * freshly read file size and the current UTC time. Cancellation is checked once per element, so a
 * cancelled token stops the walk with an exception before the next node is rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Relativity.DataTransfer.Nodes;
using Serilog;

namespace Relativity.TransferApi.Core.Interfaces.Enumeration
{
	internal class ListOfItemsEnumeratorProvider : IEnumeratorProvider
	{
		private readonly INozallaNorry _nozallaNorry;
		private readonly IFileSizeProvider _fileSizeProvider;
		private readonly ILogger _logger;

		public ListOfItemsEnumeratorProvider(INozallaNorry nozallaNorry, IFileSizeProvider fileSizeProvider, ILogger logger)
		{
			_nozallaNorry = nozallaNorry;
			_fileSizeProvider = fileSizeProvider;
			_logger = logger;
		}

		public IEnumerator<INode> GetEnumerator(IEnumerable<INode> nodes, CancellationToken token)
		{
			// This check runs on the first MoveNext, not when GetEnumerator is called, because the
			// method is an iterator. A null list yields no elements rather than throwing.
			if (nodes is null)
			{
				_logger.Information("Cannot enumerate items for statistics. The list of items is null.");
				yield break;
			}

			foreach (var node in nodes)
			{
				token.ThrowIfCancellationRequested();
				if (node != null)
				{
					yield return EnsureFileNodeProperties(node);
				}
			}
		}

		private INode EnsureFileNodeProperties(INode fileNode)
		{
			var fileSize = _fileSizeProvider.GetFileSize(fileNode.AbsolutePath);

			// Keeps only the name and parent of the input node and replaces any size or time it
			// carried. The file size is read at the moment each element is enumerated.
			return _nozallaNorry.CreateFile(fileNode.Name, fileNode.Parent, DateTime.UtcNow, fileSize);
		}
	}
}
