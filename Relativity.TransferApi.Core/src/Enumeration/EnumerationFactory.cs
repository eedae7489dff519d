/*
 * Chooses how to enumerate a request by its direction. Uploads are enumerated locally through a
 * parallel enumerator built on native file-system access and the request's retry policy. Every
 * other direction goes to CreateRemoteEnumeration, which this class rejects and subclasses may
 * override. The local pipeline is assembled with EnumerationBuilder, which receives the request's
 * exclusion policy, the caller's observers and the configured transfer behavior.
 */
using System;

using Relativity.TransferApi.Core.Enumeration.Adapters;
using Relativity.TransferApi.Core.Enumeration.Dto;
using Relativity.TransferApi.Core.Enumeration.Enumerators;
using Relativity.TransferApi.Core.Enumeration.Enumerators.Selectors;
using Relativity.TransferApi.Core.Enumeration.Native;
using Relativity.TransferApi.Core.Interfaces.Enumeration;
using Relativity.TransferApi.Core.Interfaces.Enumeration.Enumerators;
using Relativity.TransferApi.Core.Utility;
using Relativity.TransferApi.Interfaces;

using Serilog;

namespace Relativity.TransferApi.Core.Enumeration
{
	using Relativity.DataTransfer.Nodes;
	using Relativity.TransferApi.Core.Transfers;

	internal class EnumerationFactory : IEnumerationFactory
	{
		private readonly bool _followDirectorySymlinks;
		/// <summary>
		/// These are protected so that derived factories implementing remote enumeration can reuse
		/// the same behavior and logger.
		/// </summary>
		protected readonly TransferBehavior Behavior;
		protected readonly ILogger Logger;

		public EnumerationFactory(ILogger logger, TransferBehavior behavior, bool followDirectorySymlinks)
		{
			Logger = logger;
			Behavior = behavior;
			_followDirectorySymlinks = followDirectorySymlinks;
		}

		public IEnumerationOrchestrator Create(EnumerationRequest enumerationRequest, IObserver<EnumerationStatistic> enumerationSubject, IObserver<IDirectory> emptyDirectoriesSubject, IObserver<IBucketsProvider> bucketsObserver)
		{
			// Only TransferDirection.Upload selects the local path; any other value ends up in the
			// remote branch.
			return enumerationRequest.Direction != TransferDirection.Upload ?
				CreateRemoteEnumeration(enumerationRequest, enumerationSubject, emptyDirectoriesSubject, bucketsObserver) :
				CreateLocalEnumeration(enumerationRequest, enumerationSubject, emptyDirectoriesSubject, bucketsObserver);
		}

		protected virtual IEnumerationOrchestrator CreateRemoteEnumeration(EnumerationRequest enumerationRequest, IObserver<EnumerationStatistic> enumerationSubject, IObserver<IDirectory> emptyDirectoriesSubject, IObserver<IBucketsProvider> bucketsObserver)
		{
			// This is the base behavior for non-upload requests, and a subclass must override it
			// to support them.
			throw new NotSupportedException("Remote enumeration is not supported for this type of storage");
		}

		private IEnumerationOrchestrator CreateLocalEnumeration(EnumerationRequest enumerationRequest, IObserver<EnumerationStatistic> enumerationSubject, IObserver<IDirectory> emptyDirectoriesSubject, IObserver<IBucketsProvider> bucketsObserver)
		{
			// The request's retry definition is turned into a synchronous policy through
			// AdaptToSyncPolicy before the node enumerable factory receives it.
			var retryPolicyAdapter = new SingleEnumerationRetryPolicyAdapter(Logger);

			var nodeEnumerableFactory = new NodeEnumerableFactory(
				new CachedNozallaNorry(), NativeMethodsFactory.Create(),
				CrossPlatform.Instance, retryPolicyAdapter.AdaptToSyncPolicy(enumerationRequest.RetryPolicy), Logger, _followDirectorySymlinks);

			// The request's Recursive flag decides which node selector the parallel enumerator
			// uses.
			var selectorFactory = new EnumerationNodeSelectorFactory(enumerationRequest.Recursive);
			IEnumerationNodeSelector enumerationNodeSelector = selectorFactory.Create();

			// The cast picks the builder constructor for synchronous providers, which Create later
			// wraps in an async adapter. Any null observer or exclusion policy passed here leaves
			// its layer out of the pipeline.
			return new EnumerationBuilder((IEnumeratorProvider)new ParallelEnumerator(nodeEnumerableFactory, enumerationNodeSelector, Logger), Logger)
			   .WithFileExclusionPolicy(enumerationRequest.ExclusionPolicy)
			   .WithStatistics(enumerationSubject)
			   .WithEmptyDirectoriesReported(emptyDirectoriesSubject)
			   .WithDataFragmentationReported(bucketsObserver)
			   .WithTransferOptionsBehavior(Behavior)
			   .Create();
		}
	}
}
