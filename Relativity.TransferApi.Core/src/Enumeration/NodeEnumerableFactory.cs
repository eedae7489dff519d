/*
 * Creates the node sequence for a source node, choosing the platform at call time. Outside Windows
 * it builds a Linux enumerable whose directory-enumerator getter is wrapped in the retry policy,
 * and passes that same policy and the symlink flag alongside it. On Windows it builds a Windows
 * enumerable from the native methods, without the symlink flag.
 */
using System.Collections.Generic;
using System.Threading;
using Polly;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core.Enumeration.Enumerators;
using Relativity.TransferApi.Core.Interfaces.Enumeration;
using Relativity.TransferApi.Core.Interfaces.Enumeration.Enumerators;
using Relativity.TransferApi.Core.Interfaces.Enumeration.Native;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Serilog;

namespace Relativity.TransferApi.Core.Enumeration
{
	internal class NodeEnumerableFactory : INodeEnumerableFactory
	{
		private readonly ILogger _logger;
		private readonly ICrossPlatform _crossPlatform;
		private readonly INativeMethods _nativeMethods;
		private readonly INozallaNorry _nozallaNorry;
		private readonly ISyncPolicy _enumerationRetryPolicy;
		private readonly bool _followDirectorySymlinks;

		public NodeEnumerableFactory(INozallaNorry nozallaNorry, INativeMethods nativeMethods,
			ICrossPlatform crossPlatform,
			ISyncPolicy enumerationRetryPolicy, ILogger logger, bool followDirectorySymlinks)
		{
			_nozallaNorry = nozallaNorry;
			_nativeMethods = nativeMethods;
			_crossPlatform = crossPlatform;
			_enumerationRetryPolicy = enumerationRetryPolicy;
			_logger = logger;
			_followDirectorySymlinks = followDirectorySymlinks;
		}

		/// <summary>
		/// Nothing is enumerated here. The returned sequence is walked only when iterated, using
		/// the token captured now.
		/// </summary>
		public IEnumerable<INode> Create(INode sourceNode, CancellationToken token)
		{
			if (!_crossPlatform.IsWindows)
			{
				return new LinuxNodeEnumerable(sourceNode, _nozallaNorry, CreateNodeEnumeratorGetter(_enumerationRetryPolicy),
					_enumerationRetryPolicy, _logger, _followDirectorySymlinks, token);
			}
			else
			{
				return new WindowsNodeEnumerable(sourceNode, _nozallaNorry, _nativeMethods, _enumerationRetryPolicy, _logger,
					token);
			}
		}

		/// <summary>
		/// A new retry-wrapped getter is built on every non-Windows Create call.
		/// </summary>
		private static IDirectoryEnumeratorGetter CreateNodeEnumeratorGetter(ISyncPolicy enumerationRetryPolicy) =>
			new DirectoryEnumeratorGetterWithRetryPolicy(new LinuxDirectoryEnumeratorGetter(), enumerationRetryPolicy);
	}
}
