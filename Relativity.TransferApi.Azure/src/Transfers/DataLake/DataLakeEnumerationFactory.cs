/*
 * Builds the orchestrator that enumerates remote Data Lake paths. Each CreateRemoteEnumeration
 * call creates a new DataLakeFileSystem from the injected authentication service, path item
 * adapter and HTTP pipeline provider. It wires that file system through a RemoteNodeProducer into
 * a RemoteEnumeratorProvider and hands the result to an EnumerationBuilder configured from the
 * request and the caller's observers. Logger, Behavior and the symlink flag are held by the base
 * EnumerationFactory.
 */
using System;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Azure.Enumeration;
using Relativity.TransferApi.Azure.Interfaces.Authentication;
using Relativity.TransferApi.Azure.Interfaces.Cloud.HttpHandlers;
using Relativity.TransferApi.Azure.Interfaces.Enumeration;
using Relativity.TransferApi.Azure.Retry;
using Relativity.TransferApi.Core.Enumeration;
using Relativity.TransferApi.Core.Enumeration.Dto;
using Relativity.TransferApi.Core.Enumeration.Enumerators;
using Relativity.TransferApi.Core.Interfaces.Enumeration;
using Relativity.TransferApi.Interfaces;
using Serilog;

namespace Relativity.TransferApi.Azure.Transfers.DataLake
{
    internal class DataLakeEnumerationFactory : EnumerationFactory
    {
        private readonly IHttpPipelineProvider _httpPipelineProvider;

        private readonly IPathItemAdapter _pathItemAdapter;

        private readonly IAuthenticationService _authenticationService;

        public DataLakeEnumerationFactory(IAuthenticationService authenticationService,
            IPathItemAdapter pathItemAdapter,
            ILogger logger,
            TransferBehavior behavior,
            bool followDirectorySymlinks,
            IHttpPipelineProvider httpPipelineProvider)
            : base(logger, behavior, followDirectorySymlinks)
        {
            _authenticationService = authenticationService;
            _pathItemAdapter = pathItemAdapter;
            _httpPipelineProvider = httpPipelineProvider;
        }

        /// <inheritdoc />
        protected override IEnumerationOrchestrator CreateRemoteEnumeration(EnumerationRequest enumerationRequest,
            IObserver<EnumerationStatistic> enumerationSubject,
            IObserver<IDirectory> emptyDirectoriesSubject,
            IObserver<IBucketsProvider> bucketsObserver)
        {
            // A new file system and a new retry policy from GetPathAsyncRetryPolicyProvider are
            // made on every call, so separate enumerations never share a file system or retry
            // policy instance.
            var fileSystem = new DataLakeFileSystem(_authenticationService, _pathItemAdapter, _httpPipelineProvider,
                new GetPathAsyncRetryPolicyProvider(Logger).Create());

            // This one channels provider is passed to both the node producer and the enumerator
            // provider, so both work against the same instance.
            var enumerationChannelsProvider = new EnumerationChannelsProvider();

            // Options are applied in the order shown before Create builds the orchestrator. The
            // exclusion policy comes from the request, and the three observers receive statistics,
            // empty directories and bucket providers.
            return new EnumerationBuilder(
                    new RemoteEnumeratorProvider(
                        new RemoteNodeProducer(fileSystem, enumerationChannelsProvider, Logger),
                        enumerationChannelsProvider,
                        Logger)
                    , Logger)
                .WithFileExclusionPolicy(enumerationRequest.ExclusionPolicy)
                .WithStatistics(enumerationSubject)
                .WithEmptyDirectoriesReported(emptyDirectoriesSubject)
                .WithDataFragmentationReported(bucketsObserver)
                .WithTransferOptionsBehavior(Behavior)
                .Create();
        }
    }
}
