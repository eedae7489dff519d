/*
 * Builds the object graphs for Data Lake transfers by overriding the three factory hooks of
 * TransferFacade: a transfer factory, an enumeration factory and an executor factory.
 * GetTransferFactory builds HTTP pipelines, a retry policy, a blob client factory, exception
 * adapters, policy adapters and context wrappers, and combines them into a
 * DataLakeTransferFactory. That factory also gets two managers for empty directories. The upload
 * manager enumerates the local disk and creates remote directories with retry; the download
 * manager enumerates remote paths and creates local directories. The only field is the journal
 * stream provider taken from the configuration at construction; the other objects are built on
 * each call from the caller's options, direction, authentication service, logger and correlation
 * id.
 */
using System;
using Relativity.TransferApi.Azure.Cloud;
using Relativity.TransferApi.Azure.Cloud.Adapters;
using Relativity.TransferApi.Azure.Cloud.Adapters.Blob;
using Relativity.TransferApi.Azure.Cloud.Adapters.Policies;
using Relativity.TransferApi.Azure.Cloud.Blob;
using Relativity.TransferApi.Azure.Cloud.Context;
using Relativity.TransferApi.Azure.Cloud.DataLake;
using Relativity.TransferApi.Azure.Cloud.HttpHandlers;
using Relativity.TransferApi.Azure.Cloud.HttpPipelines;
using Relativity.TransferApi.Azure.Cloud.Adapters.DataLake;
using Relativity.TransferApi.Azure.Clients;
using Relativity.TransferApi.Azure.Enumeration;
using Relativity.TransferApi.Azure.Interfaces.Authentication;
using Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters;
using Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters.Blob;
using Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters.DataLake;
using Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters.Polices;
using Relativity.TransferApi.Azure.Interfaces.Cloud.Blob;
using Relativity.TransferApi.Azure.Interfaces.Cloud.DataLake;
using Relativity.TransferApi.Azure.Interfaces.Transfers;
using Relativity.TransferApi.Azure.Policies;
using Relativity.TransferApi.Azure.Policies.Metadata;
using Relativity.TransferApi.Azure.Retry;
using Relativity.TransferApi.Azure.Transfers.DataLake.Download;
using Relativity.TransferApi.Azure.Transfers.DataLake.Upload;
using Relativity.TransferApi.Azure.Utility;
using Relativity.TransferApi.Azure.Validators;
using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Enumeration;
using Relativity.TransferApi.Core.Enumeration.Adapters;
using Relativity.TransferApi.Core.Enumeration.Enumerators;
using Relativity.TransferApi.Core.Exceptions.Adapters;
using Relativity.TransferApi.Core.Transfers;
using Relativity.TransferApi.Core.Interfaces.Enumeration;
using Relativity.TransferApi.Core.Interfaces.Transfers;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Utility;
using Relativity.TransferApi.Interfaces;
using Relativity.TransferApi.Interfaces.Policies;
using Relativity.TransferApi.Interfaces.Utility.Adapters;
using Serilog;
using Relativity.TransferApi.Interfaces.Journal;
using System.IO.Abstractions;
using Relativity.TransferApi.Core.Enumeration.Native;
using Polly;
using Relativity.FilePaaS.PathValidator.Validators;
using System.Reactive.Subjects;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core.Enumeration.Enumerators.Selectors;
using Polly.Timeout;

namespace Relativity.TransferApi.Azure.Transfers.DataLake
{
    /// <summary>
    /// Supplies Data Lake implementations for the TransferFacade hooks; the same configuration is
    /// also handed to the base constructor.
    /// </summary>
    internal sealed class DataLakeTransferFacade : TransferFacade
    {
        /// <summary>
        /// Shared by the directory and file context wrapper factories of every transfer factory
        /// this instance creates.
        /// </summary>
        private readonly IJournalStreamProvider _journalProvider;

        public DataLakeTransferFacade(AzureClientConfiguration azureClientConfiguration) : base(azureClientConfiguration)
        {
            _journalProvider = azureClientConfiguration.JournalStreamProvider;
        }

        protected override ITransferFactory GetTransferFactory(Guid correlationId,
                                                               TransferOptions transferOptions,
                                                               TransferDirection transferDirection,
                                                               IAuthenticationService authenticationService,
                                                               IAuthenticationTokenGuardRepository authenticationTokenGuardRepository,
                                                               ILogger logger)
        {
            // Carries the correlation id, toggles, timeout retry provider, authentication, options
            // and direction into the HTTP pipelines that the blob client factory below uses.
            var handlers = new TransferHttpPipelineProvider(
                                            correlationId,
                                            new HttpPipelineBuilder(),
                                            AzureClientConfiguration.ToggleProvider,
                                            logger,
                                            new TimeoutRetryPolicyProvider(),
                                            authenticationService,
                                            transferOptions,
                                            transferDirection);
            // The options' retry policy is adapted here only for the blob HTTP client;
            // empty-directory creation adapts the same RetryPolicy separately, and remote
            // enumeration builds its own GetPath policy without reading the options.
            var retryPolicyAdapter =  new CloudRetryPolicyAdapter(logger);
            var retryPolicy = retryPolicyAdapter.Adapt(transferOptions.RetryPolicy);
            var blobClientFactory = new CloudBlobClientFactory(
                new BlobHttpClientConfigurator(transferOptions, authenticationService, retryPolicy, logger), handlers);

            // A LocalAdapter plus the blob client factory go through
            // BlobDestinationAdapterFactory, which picks the input blob adapter from the options;
            // the result feeds BlobTransferAdapter further down.
            var cloudInputBlobAdapter = GetDestinationPathAdapter(new LocalAdapter(), blobClientFactory, transferOptions);

            // This single validator instance is shared by the TransferExceptionAdapter nested
            // inside the blob adapter and by the DataLakeExceptionAdapter created later.
            var dataLakeEmptyDirectoryPathValidator = new AzurePathCharactersValidator();
            var ioExceptionAdapter = new IoExceptionAdapter(logger);
            var blobTransferExceptionAdapter = new BlobTransferExceptionAdapter(logger, new TransferExceptionAdapter(logger, dataLakeEmptyDirectoryPathValidator));
            var invalidOperationExceptionAdapter = new InvalidOperationExceptionAdapter(logger);
            // The same time provider instance goes to both the observable context factory and the
            // core TransferContextFactory.
            var timeProvider = TapiTimeProvider.Instance;
            // One converter instance is shared by the overwrite, exclusion, attributes and
            // path-validation adapters, the context factory and the upload empty-directory request
            // creator.
            var transferItemConverter = new CloudTransferItemConverter();
            var overwritePolicyAdapter = new OverwritePolicyAdapter(transferItemConverter);
            var exclusionPolicyAdapter = new ExclusionPolicyAdapter(transferItemConverter);

            // Both attribute helpers accept only Upload and Download and throw
            // ArgumentOutOfRangeException otherwise, so an unsupported direction fails here,
            // before any of the later objects are built.
            ICustomAttributesPolicy defaultAttributesPolicy = GetAttributesPolicy(logger, transferDirection);
            var setAttributesPolicyAdapter = GetAttributesPolicyAdapter(transferDirection, logger, transferItemConverter, defaultAttributesPolicy);

            // Upload gets URL path validation; Download gets NoPathValidationPolicy (see
            // GetPathValidationPolicy).
            var pathValidationPolicy = GetPathValidationPolicy(transferDirection);
            var pathValidationPolicyAdapter = new PathValidationPolicyAdapter(transferItemConverter, pathValidationPolicy);

            var clientRequestIdProvider = new ClientRequestIdProvider(AzureClientConfiguration.InstanceIdentifier);

            // Unlike the file context factory, the directory context factory also receives the
            // exclusion policy adapter.
            var directoryContextFactory = new DirectoryTransferContextWrapperFactory(
                setAttributesPolicyAdapter,
                _journalProvider,
                overwritePolicyAdapter,
                exclusionPolicyAdapter,
                pathValidationPolicyAdapter,
                clientRequestIdProvider);

            var fileContextFactory = new FileTransferContextWrapperFactory(
                setAttributesPolicyAdapter,
                _journalProvider,
                overwritePolicyAdapter,
                pathValidationPolicyAdapter,
                clientRequestIdProvider);

            var authenticationTokenHashConverter = new AuthenticationTokenHashConverter(logger);

            // Combines the directory and file wrapper factories with the IO and blob exception
            // adapters, so contexts are created from one place whichever kind of item is
            // transferred.
            var transferContextFactory = new ObservableTransferContextFactory(
                directoryContextFactory,
                fileContextFactory,
                ioExceptionAdapter, blobTransferExceptionAdapter, timeProvider, transferItemConverter, authenticationTokenHashConverter, logger);

            var dataLakeTransferExceptionAdapter = new DataLakeExceptionAdapter(logger, dataLakeEmptyDirectoryPathValidator);
            // Gathers the blob, Data Lake, IO and invalid-operation adapters into one handler for
            // the transfer factory.
            var dataLakeExceptionHandler = new DataLakeExceptionHandler(logger, blobTransferExceptionAdapter, dataLakeTransferExceptionAdapter, ioExceptionAdapter,
                invalidOperationExceptionAdapter);

            TransferManagerWrapper transferManagerWrapper = new TransferManagerWrapper(logger, new DataMovementLoggerAdapter());

            // The transfer configuration adapter receives the facade's CrossPlatform property,
            // which the base class provides.
            var blobTransferAdapter = new BlobTransferAdapter(cloudInputBlobAdapter, new TransferConfigurationAdapter(logger, CrossPlatform), logger);

            // Both empty-directory managers are built whatever the direction. The upload manager
            // takes the direction only to pick its path policy, and because isForEmptyDirectories
            // is true that choice is NoPathValidationPolicy for every direction.
            var uploadEmptyDirectoriesTransferManager = CreateUploadEmptyDirectoriesTransferManager(
                transferOptions, transferDirection, logger, dataLakeTransferExceptionAdapter, authenticationTokenHashConverter, transferItemConverter, authenticationService, correlationId);

            var downloadEmptyDirectoriesTransferManager = CreateDownloadEmptyDirectoriesTransferManager(
                transferOptions, logger, transferItemConverter, authenticationService, correlationId);

            var transferStatusAdapter = new TransferStatusAdapter();

            var transferContextFactoryCore = new TransferContextFactory(timeProvider, logger);

            var cancellableTaskExecutorFactory = new CancellableTaskExecutorFactory(logger);

            // Receives everything built above; the token guard repository is passed through
            // unchanged from the caller.
            var dataLakeTransferFactory = new DataLakeTransferFactory(
                dataLakeExceptionHandler, blobTransferAdapter, transferManagerWrapper, transferContextFactory, transferStatusAdapter, transferContextFactoryCore,
                uploadEmptyDirectoriesTransferManager, downloadEmptyDirectoriesTransferManager,
                logger, cancellableTaskExecutorFactory, authenticationTokenGuardRepository);

            return dataLakeTransferFactory;
        }

        protected override IEnumerationFactory GetEnumerationFactory(IAuthenticationService authenticationService, ILogger logger, TransferOptions transferOptions,
            Guid correlationId)
        {
            // Built the same way as in CreateRemoteEnumeration but as separate instances, and
            // without a retry policy.
            var pathItemAdapter = new PathItemAdapter(new CachedNozallaNorry());
            var handlerProvider = new EnumerationHttpPipelineProvider(
                new HttpPipelineBuilderDecorator(new HttpPipelineBuilder()),
                correlationId, authenticationService, logger);
            // The options' Behavior and FollowDirectorySymlinks flag are the only option values
            // the enumeration factory receives.
            var enumerationFactory = new DataLakeEnumerationFactory(authenticationService, pathItemAdapter, logger, transferOptions.Behavior, transferOptions.FollowDirectorySymlinks, handlerProvider);
            return enumerationFactory;
        }

        protected override ITransferExecutorFactory GetTransferExecutorFactory(ILogger logger)
        {
            return new DataLakeTransferExecutorFactory(logger);
        }

        /// <summary>
        /// Chooses the attributes policy adapter by direction: Upload gives
        /// UploadSetAttributesPolicyAdapter, Download gives DownloadSetAttributesPolicyAdapter, and
        /// any other value throws with the direction's text as the message.
        /// </summary>
        private static ISetAttributesPolicyAdapter GetAttributesPolicyAdapter(TransferDirection transferDirection, ILogger logger, ITransferItemConverter transferItemConverter, ICustomAttributesPolicy defaultAttributesPolicy)
        {
            ISetAttributesPolicyAdapter setAttributesPolicyAdapter;
            switch (transferDirection)
            {
                case TransferDirection.Upload:
                    setAttributesPolicyAdapter = new UploadSetAttributesPolicyAdapter(transferItemConverter, defaultAttributesPolicy, logger);
                    break;
                case TransferDirection.Download:
                    setAttributesPolicyAdapter = new DownloadSetAttributesPolicyAdapter(transferItemConverter, defaultAttributesPolicy, logger);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(transferDirection), transferDirection.ToString());
            }

            return setAttributesPolicyAdapter;
        }

        /// <summary>
        /// Not static because the upload branch reads the facade's CrossPlatform property; it uses
        /// the same direction rule as GetAttributesPolicyAdapter.
        /// </summary>
        private ICustomAttributesPolicy GetAttributesPolicy(ILogger logger, TransferDirection transferDirection)
        {
            ICustomAttributesPolicy defaultAttributesPolicy;
            switch (transferDirection)
            {
                case TransferDirection.Upload:
                    defaultAttributesPolicy = new BedrockAttributesUploadPolicy(
                        new FileInfoFactory(CrossPlatform, logger));
                    break;
                case TransferDirection.Download:
                    // The download policy takes the attribute-setting policy that
                    // SetAttributePolicyProvider creates for this logger.
                    defaultAttributesPolicy = new BedrockAttributesDownloadPolicy(logger, new SetAttributePolicyProvider().Create(logger));
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(transferDirection), transferDirection.ToString());
            }

            return defaultAttributesPolicy;
        }

        /// <summary>
        /// Thin wrappers over static factories, kept next to the destination adapter helper for
        /// symmetry of the two empty-directory paths.
        /// </summary>
        private static IDataLakeReferenceAdapter GetUploadEmptyDirectoryDestinationPathAdapter()
        {
            return UploadEmptyDirectoryDestinationAdapterFactory.Create();
        }

        private static IDataLakeReferenceAdapter GetDownloadEmptyDirectoryDestinationPathAdapter()
        {
            return DownloadEmptyDirectoryDestinationAdapterFactory.Create();
        }

        /// <summary>
        /// A new BlobDestinationAdapterFactory is built on each call; only its Create result is
        /// kept.
        /// </summary>
        private static ICloudInputBlobAdapter GetDestinationPathAdapter(ILocalAdapter localAdapter, ICloudBlobClientFactory cloudBlobClientFactory, TransferOptions transferOptions)
        {
            var blobDestinationAdapterFactory = new BlobDestinationAdapterFactory(localAdapter, cloudBlobClientFactory);
            return blobDestinationAdapterFactory.Create(transferOptions);
        }

        /// <summary>
        /// Builds the upload side in order: local enumeration, a retry policy adapted from the
        /// options, a destination path adapter, a Data Lake client on its own pipeline, a retrying
        /// directory creator, a request creator and the path policy.
        /// </summary>
        private static UploadEmptyDirectoriesTransferManager CreateUploadEmptyDirectoriesTransferManager(TransferOptions transferOptions, TransferDirection transferDirection, ILogger logger, DataLakeExceptionAdapter dataLakeTransferExceptionAdapter, IAuthenticationTokenHashConverter authenticationTokenHashConverter,
            ITransferItemConverter transferItemConverter, IAuthenticationService authenticationService, Guid correlationId)
        {
            var localEnumeration = CreateLocalEnumeration(transferOptions, logger);

            var uploadRetryPolicyAdapter = new EmptyDirectoryCreationRetryPolicyAdapter(logger);
            // The same RetryPolicy that feeds the blob client is turned here into an async policy
            // through a different adapter, used only for creating empty directories.
            var policy = uploadRetryPolicyAdapter.AdaptToAsyncPolicy(transferOptions.RetryPolicy);

            var destinationPathAdapter = GetUploadEmptyDirectoryDestinationPathAdapter();

            var httpPipelineBuilder = new EmptyDirectoriesHttpPipelineProvider(
                    new HttpPipelineBuilderDecorator(new HttpPipelineBuilder()),
                    authenticationService, logger, correlationId);
            var client = new Cloud.DataLake.DataLakeClient(httpPipelineBuilder);
            // The inner creator does the actual call through the client and URL encoder; the outer
            // decorator applies the async policy, so each directory creation is retried under the
            // options' rules.
            IEmptyDirectoryCreator emptyDirectoryCreator =
                new DataLakeEmptyDirectoryCreatorWithRetry(
                new DataLakeEmptyDirectoryCreator(
                    authenticationService,
                    dataLakeTransferExceptionAdapter,
                    client,
                    authenticationTokenHashConverter,
                    new DataLakeUrlEncoder()),
                policy);

            var fileTransferRequestCreator = new UploadEmptyDirectoryRequestCreator(destinationPathAdapter, transferItemConverter, transferOptions);

            // Passing true always yields NoPathValidationPolicy, whatever transferDirection holds.
            var pathValidationPolicy = GetPathValidationPolicy(transferDirection, isForEmptyDirectories: true);

            var uploadEmptyDirectoriesTransferManager = new UploadEmptyDirectoriesTransferManager(
                localEnumeration,
                emptyDirectoryCreator,
                pathValidationPolicy,
                fileTransferRequestCreator,
                logger);
            return uploadEmptyDirectoriesTransferManager;
        }

        /// <summary>
        /// Builds the download side: remote enumeration finds empty directories, the request
        /// creator maps them to local paths, and LocalDirectoryCreator makes them.
        /// </summary>
        private DownloadEmptyDirectoriesTransferManager CreateDownloadEmptyDirectoriesTransferManager(
            TransferOptions transferOptions,
            ILogger logger,
            ITransferItemConverter transferItemConverter,
            IAuthenticationService authenticationService,
            Guid correlationId)
        {

            // Uses the real System.IO.Abstractions FileSystem, so directories are created on the
            // actual local disk.
            var localDirectoryCreator = new LocalDirectoryCreator(new FileSystem(), logger);
            var fileTransferRequestCreator = new DownloadEmptyDirectoryRequestCreator(
                GetDownloadEmptyDirectoryDestinationPathAdapter(), transferItemConverter, transferOptions);

            var remoteEnumerator = CreateRemoteEnumeration(logger, authenticationService, correlationId, transferOptions);

            var downloadEmptyDirectoriesTransferManager = new DownloadEmptyDirectoriesTransferManager(
                logger,
                remoteEnumerator,
                localDirectoryCreator,
                fileTransferRequestCreator);
            return downloadEmptyDirectoriesTransferManager;
        }

        /// <summary>
        /// Enumerates the local source tree with a parallel enumerator and a recursive selector,
        /// wrapped by EnumerationBuilder with fragmentation reporting and the options' Behavior.
        /// </summary>
        private static IEnumerationOrchestrator CreateLocalEnumeration(TransferOptions transferOptions, ILogger logger)
        {
            // Unlike the remote enumeration, local enumeration retries with a policy derived from
            // the options' RetryPolicy.
            var retryPolicy = CreateEnumerationRetryPolicy(transferOptions.RetryPolicy, logger);

            // Because this method is static, it uses the CrossPlatform.Instance singleton rather
            // than the facade's CrossPlatform property; the symlink flag comes from the options.
            var parallelEnumerator = new ParallelEnumerator(
                new NodeEnumerableFactory(new CachedNozallaNorry(), NativeMethodsFactory.Create(), Relativity.TransferApi.Core.Utility.CrossPlatform.Instance, retryPolicy, logger, transferOptions.FollowDirectorySymlinks), 
                new RecursiveEnumerationSelector(),
                logger);

            // A fresh subject per orchestrator; the facade keeps no reference to it after Create.
            var bucketsSubject = new Subject<IBucketsProvider>();

            var enumerationBuilder = new EnumerationBuilder(parallelEnumerator, logger)
                                     .WithDataFragmentationReported(bucketsSubject)
                                     .WithTransferOptionsBehavior(transferOptions.Behavior);

            return enumerationBuilder.Create();
        }

        /// <summary>
        /// Builds the remote enumeration: a DataLakeFileSystem with its own GetPath retry policy
        /// feeds a node producer, and an enumerator provider reads from it; the result is wrapped
        /// the same way as the local enumeration.
        /// </summary>
        private static IEnumerationOrchestrator CreateRemoteEnumeration(
            ILogger logger, 
            IAuthenticationService authenticationService,
            Guid correlationId,
            TransferOptions transferOptions)
        {
            var policy = new GetPathAsyncRetryPolicyProvider(logger)
                         .Create();
            var pathItemAdapter = new PathItemAdapter(new CachedNozallaNorry());
            var handlerProvider = new EnumerationHttpPipelineProvider(new HttpPipelineBuilderDecorator(new HttpPipelineBuilder()), correlationId, authenticationService, logger);
            var remoteFileSystem = new DataLakeFileSystem(authenticationService, pathItemAdapter, handlerProvider, policy);

            // One channels provider instance is handed to both the producer and the enumerator
            // provider, so both are built on the same provider.
            var channelsProvider = new EnumerationChannelsProvider();
            var nodeProducer = new RemoteNodeProducer(
                remoteFileSystem,
                channelsProvider,
                logger);

            var asyncEnumeratorProvider = new RemoteEnumeratorProvider(
                nodeProducer,
                channelsProvider,
                logger);

            var bucketsSubject = new Subject<IBucketsProvider>();
            var enumerationBuilder = new EnumerationBuilder(asyncEnumeratorProvider, logger)
                                     .WithDataFragmentationReported(bucketsSubject)
                                     .WithTransferOptionsBehavior(transferOptions.Behavior);

            var enumerationOrchestrator = enumerationBuilder.Create();
            return enumerationOrchestrator;
        }

        /// <summary>
        /// Returns CustomUrlPathValidationPolicy only when the direction is not Download and the
        /// call is not for empty directories. For example, (Upload, false) gives the URL policy,
        /// (Upload, true) gives NoPathValidationPolicy, and (Download, either) gives
        /// NoPathValidationPolicy.
        /// </summary>
        private static IPathValidationPolicy GetPathValidationPolicy(TransferDirection transferDirection, bool isForEmptyDirectories = false)
        {
            IPathValidationPolicy pathValidationPolicy;
            if (transferDirection != TransferDirection.Download && !isForEmptyDirectories)
            {
                pathValidationPolicy = new CustomUrlPathValidationPolicy(new AdlsValidators());
            }
            else
            {
                pathValidationPolicy = new NoPathValidationPolicy();
            }
            return pathValidationPolicy;
        }
    }
}
