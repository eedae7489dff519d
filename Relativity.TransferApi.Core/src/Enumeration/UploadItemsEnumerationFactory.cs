/*
 * Builds the orchestrator for enumerating an explicit list of upload items. It starts from a
 * list-based enumerator provider with a new CachedNozallaNorry and the platform's file size
 * provider. The builder then adds the request's exclusion policy, enumeration statistics and
 * size-bucket reporting.
 */
using System;
using Relativity.TransferApi.Core.Enumeration.Adapters;
using Relativity.TransferApi.Core.Interfaces.Enumeration;
using Serilog;

namespace Relativity.TransferApi.Core.Enumeration
{
	internal class UploadItemsEnumerationFactory : IEnumerationFactory
	{
		private readonly ILogger _logger;
		private readonly IFileSizeProviderFactory _fileSizeProviderFactory;

		public UploadItemsEnumerationFactory(IFileSizeProviderFactory fileSizeProviderFactory, ILogger logger)
		{
			_fileSizeProviderFactory = fileSizeProviderFactory;
			_logger = logger;
		}

		public IEnumerationOrchestrator Create(EnumerationRequest enumerationRequest,
			IObserver<Dto.EnumerationStatistic> enumerationSubject,
			IObserver<Relativity.DataTransfer.Nodes.IDirectory> emptyDirectoriesSubject,
			IObserver<IBucketsProvider> bucketsObserver)
		{
			// Every Create call builds fresh providers, so no CachedNozallaNorry or file size
			// provider is shared between orchestrators.
			return new EnumerationBuilder(
					new ListOfItemsEnumeratorProvider(new CachedNozallaNorry(),
						_fileSizeProviderFactory.GetFileSizeProvider(), _logger), _logger)
				.WithFileExclusionPolicy(enumerationRequest.ExclusionPolicy)
				.WithStatistics(enumerationSubject)
				.WithDataFragmentationReported(bucketsObserver)
				.Create();
		}
	}
}
