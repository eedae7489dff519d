/*
 * Assembles an enumeration pipeline: chained With calls collect optional collaborators, and Create
 * wraps the starting enumerator provider in a stack of decorators and hands the outermost one to
 * an EnumerationOrchestrator. The With methods only store values, so the order in which callers
 * chain them has no effect; Create alone fixes the layering. Passing null to any With method
 * leaves that layer out. The transfer behavior layer is the exception and is always added.
 */
namespace Relativity.TransferApi.Core.Enumeration
{
	using System;

	using Serilog;

	using TransferApi.Core.Enumeration.Adapters;
	using TransferApi.Core.Enumeration.Dto;
	using TransferApi.Core.Interfaces.Enumeration;
	using TransferApi.Interfaces;
	using TransferApi.Interfaces.Policies;

	internal sealed class EnumerationBuilder : IEnumerationBuilder
	{
		/// <summary>
		/// Each public constructor sets exactly one of these two. Create uses the async provider
		/// when it is set and otherwise wraps the sync one in an adapter.
		/// </summary>
		private readonly IAsyncEnumeratorProvider _initialAsyncEnumerator;
		private readonly IEnumeratorProvider _initialEnumerator;
		private readonly ILogger _logger;
		/// <summary>
		/// Stays at its default value if WithTransferOptionsBehavior is never called, and Create
		/// still applies it.
		/// </summary>
		private TransferBehavior _behavior;
		private IObserver<IBucketsProvider> _bucketsObserver;
		private IObserver<DataTransfer.Nodes.IDirectory> _emptyDirectoriesObserver;
		private IFileExclusionPolicy _fileExclusionPolicy;
		private IObserver<EnumerationStatistic> _statisticObserver;

		public EnumerationBuilder(IEnumeratorProvider enumerator, ILogger logger)
			: this(enumerator, null, logger)
		{
		}

		public EnumerationBuilder(IAsyncEnumeratorProvider enumerator, ILogger logger)
			: this(null, enumerator, logger)
		{
		}

		private EnumerationBuilder(IEnumeratorProvider enumerator, IAsyncEnumeratorProvider asyncEnumerator, ILogger logger)
		{
			_initialEnumerator = enumerator;
			_initialAsyncEnumerator = asyncEnumerator;
			_logger = logger;
		}

		public IEnumerationBuilder WithFileExclusionPolicy(IFileExclusionPolicy fileExclusionPolicy)
		{
			_logger.Verbose("Enumeration enriched with an exclusion policy");
			_fileExclusionPolicy = fileExclusionPolicy;
			return this;
		}

		public IEnumerationBuilder WithStatistics(IObserver<EnumerationStatistic> statisticObserver)
		{
			_logger.Verbose("Enumeration enriched with statistics");
			_statisticObserver = statisticObserver;
			return this;
		}

		public IEnumerationBuilder WithDataFragmentationReported(IObserver<IBucketsProvider> bucketsObserver)
		{
			_bucketsObserver = bucketsObserver;

			return this;
		}

		public IEnumerationBuilder WithTransferOptionsBehavior(TransferBehavior behavior)
		{
			_behavior = behavior;
			return this;
		}

		public IEnumerationBuilder WithEmptyDirectoriesReported(IObserver<DataTransfer.Nodes.IDirectory> emptyDirectoriesObserver)
		{
			_logger.Verbose("Enumeration enriched with empty directory reporting");
			_emptyDirectoriesObserver = emptyDirectoriesObserver;
			return this;
		}

		public IEnumerationOrchestrator Create()
		{
			IAsyncEnumeratorProvider enumeratorProvider = _initialAsyncEnumerator ?? new AsyncEnumeratorProviderAdapter(_initialEnumerator);

			// This is the innermost decorator, placed directly over the raw enumerator, so every
			// later layer sees nodes after the behavior layer has handled them.
			enumeratorProvider = new EnumerationWithTransferBehavior(enumeratorProvider, _behavior);

			if (_fileExclusionPolicy != null)
			{
				enumeratorProvider = new EnumerationWithExclusionPolicy(enumeratorProvider, _fileExclusionPolicy);
			}

			// Statistics wrap the exclusion layer, so they count what that layer yields rather
			// than the raw enumeration.
			if (_statisticObserver != null)
			{
				enumeratorProvider = new EnumerationWithStatistics(enumeratorProvider, _statisticObserver);
			}

			if (_emptyDirectoriesObserver != null)
			{
				enumeratorProvider = new EnumerationWithStatisticsOnEmptyDirectory(enumeratorProvider, _emptyDirectoriesObserver);
			}

			// Buckets are the outermost layer. Each Create builds a fresh SizeBucketsRepository,
			// so sizes from separate pipelines are never combined.
			if (_bucketsObserver != null)
			{
				var repository = new SizeBucketsRepository();
				enumeratorProvider = new EnumerationWithBuckets(enumeratorProvider, repository, _bucketsObserver);
			}

			return new EnumerationOrchestrator(enumeratorProvider);
		}
	}
}
