/*
 * Node sequence for non-Windows platforms that only stores its inputs, so building it enumerates
 * nothing. Each GetEnumerator call creates a new LinuxNodeEnumerator from those inputs, so
 * iterating twice walks the source node again.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Polly;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core.Enumeration.Enumerators;
using Relativity.TransferApi.Core.Interfaces.Enumeration;
using Relativity.TransferApi.Core.Interfaces.Enumeration.Enumerators;
using Serilog;

namespace Relativity.TransferApi.Core.Enumeration
{
	internal class LinuxNodeEnumerable : IEnumerable<INode>
	{
		private readonly INode _sourceNode;
		private readonly INozallaNorry _nozallaNorry;
		private readonly IDirectoryEnumeratorGetter _linuxDirectoryEnumeratorGetter;
		private readonly ISyncPolicy _enumerationRetryPolicy;
		private readonly ILogger _logger;
		/// <summary>
		/// Every enumerator made from this instance gets this same token, so one cancellation
		/// reaches all of them, including ones created afterwards.
		/// </summary>
		private readonly CancellationToken _token;
		/// <summary>
		/// Passed unchanged to each enumerator; this class does not read it itself.
		/// </summary>
		private readonly bool _followDirectorySymlinks;

		internal LinuxNodeEnumerable(INode sourceNode, INozallaNorry nozallaNorry,
			IDirectoryEnumeratorGetter linuxDirectoryEnumeratorGetter, ISyncPolicy enumerationRetryPolicy,
			ILogger logger, bool followDirectorySymlinks, CancellationToken token)
		{
			_sourceNode = sourceNode;
			_nozallaNorry = nozallaNorry;
			_linuxDirectoryEnumeratorGetter = linuxDirectoryEnumeratorGetter;
			_enumerationRetryPolicy = enumerationRetryPolicy;
			_logger = logger;
			_followDirectorySymlinks = followDirectorySymlinks;
			_token = token;
		}

		public IEnumerator<INode> GetEnumerator() => new LinuxNodeEnumerator(_sourceNode, _nozallaNorry,
			_linuxDirectoryEnumeratorGetter, _enumerationRetryPolicy, _logger, _followDirectorySymlinks, _token);

		/// <summary>
		/// The non-generic form returns the same typed enumerator.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
