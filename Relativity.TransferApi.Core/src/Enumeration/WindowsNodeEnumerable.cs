/*
 * Node sequence for Windows that only stores its inputs, so constructing it enumerates nothing.
 * Each GetEnumerator call creates a new WindowsNodeEnumerator from those inputs, so every
 * iteration starts again from the source node.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Polly;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core.Enumeration.Enumerators;
using Relativity.TransferApi.Core.Interfaces.Enumeration;
using Relativity.TransferApi.Core.Interfaces.Enumeration.Native;
using Serilog;

namespace Relativity.TransferApi.Core.Enumeration
{
	internal class WindowsNodeEnumerable : IEnumerable<INode>
	{
		private readonly ILogger _logger;
		private readonly INativeMethods _nativeMethods;
		private readonly INozallaNorry _nozallaNorry;
		private readonly INode _sourceNode;
		/// <summary>
		/// One token serves every enumerator made from this instance, including ones created later,
		/// so cancelling it reaches all of them.
		/// </summary>
		private readonly CancellationToken _token;
		private readonly ISyncPolicy _enumerationRetryPolicy;

		internal WindowsNodeEnumerable(INode sourceNode, INozallaNorry nozallaNorry, INativeMethods nativeMethods,
			ISyncPolicy enumerationRetryPolicy, ILogger logger, CancellationToken token)
		{
			_sourceNode = sourceNode;
			_nozallaNorry = nozallaNorry;
			_nativeMethods = nativeMethods;
			_enumerationRetryPolicy = enumerationRetryPolicy;
			_logger = logger;
			_token = token;
		}

		public IEnumerator<INode> GetEnumerator()
		{
			return new WindowsNodeEnumerator(_sourceNode, _nozallaNorry, _nativeMethods, _enumerationRetryPolicy,
				_logger, _token);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			// Returns the same typed enumerator as the generic method.
			return GetEnumerator();
		}
	}
}
