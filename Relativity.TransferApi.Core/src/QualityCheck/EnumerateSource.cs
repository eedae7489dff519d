/*
 * Produces the source-side stream of nodes for quality checking by running the transfer's source
 * through enumeration machinery configured from TransferOptions. ExecuteAsync builds a fresh
 * orchestrator on every call and returns its lazy enumeration, so nodes are found as the consumer
 * pulls them and the token reaches the enumeration.
 */
using Polly;
using Relativity.DataTransfer.Nodes;
using Serilog;
using System.Collections.Generic;
using System.Threading;
using Relativity.TransferApi.Core.Enumeration;
using Relativity.TransferApi.Core.Enumeration.Adapters;
using Relativity.TransferApi.Core.Enumeration.Enumerators;
using Relativity.TransferApi.Core.Enumeration.Enumerators.Selectors;
using Relativity.TransferApi.Core.Enumeration.Native;
using Relativity.TransferApi.Core.Interfaces.AsyncPipeline;
using Relativity.TransferApi.Core.Interfaces.Enumeration;
using Relativity.TransferApi.Core.Interfaces.Enumeration.Enumerators;
using Relativity.TransferApi.Core.Utility;
using Relativity.TransferApi.Interfaces;

namespace Relativity.TransferApi.Core.QualityCheck
{
	class EnumerateSource : IPullFunction<INode>
	{
		private readonly IEnumerable<INode> _source;
		private readonly TransferOptions _transferOptions;
		private readonly ILogger _logger;

		public EnumerateSource(IEnumerable<INode> source, TransferOptions transferOptions, ILogger logger)
		{
			_source = source;
			_transferOptions = transferOptions;
			_logger = logger;
		}

		public IAsyncEnumerable<INode> ExecuteAsync(CancellationToken token)
		{
			IEnumerationOrchestrator enumerationOrchestrator = GetSourceItems(_transferOptions);
			return enumerationOrchestrator.LazyEnumerate(_source, token);
		}

		/// <summary>
		/// Assembles the chain bottom-up: a retry policy adapted from the options, a node
		/// enumerable factory that uses it, a selector chosen by the Recursive flag, a parallel
		/// enumerator combining both, and finally a builder that adds the exclusion policy.
		/// </summary>
		private IEnumerationOrchestrator GetSourceItems(TransferOptions transferOptions)
		{
			var singleEnumerationRetryPolicyAdapter = new SingleEnumerationRetryPolicyAdapter(_logger);
			// Adapts the transfer's retry policy into a synchronous Polly policy, which is then
			// handed to the node enumerable factory.
			ISyncPolicy policy = singleEnumerationRetryPolicyAdapter.AdaptToSyncPolicy(transferOptions.RetryPolicy);

			var nodeEnumerableFactory = new NodeEnumerableFactory(
				new CachedNozallaNorry(),
				NativeMethodsFactory.Create(),
				CrossPlatform.Instance,
				policy,
				_logger,
				transferOptions.FollowDirectorySymlinks);

			// The Recursive option decides which node selector the factory creates and so which
			// child nodes are followed.
			var enumerationNodeSelectorFactory = new EnumerationNodeSelectorFactory(transferOptions.Recursive);
			IEnumerationNodeSelector enumerationNodeSelector = enumerationNodeSelectorFactory.Create();

			var enumeratorProvider = new ParallelEnumerator(nodeEnumerableFactory, enumerationNodeSelector, _logger);

			var enumerationBuilder = new EnumerationBuilder(enumeratorProvider, _logger);
			return enumerationBuilder
					.WithFileExclusionPolicy(transferOptions.ExclusionPolicy)
					.Create();
		}
	}
}
