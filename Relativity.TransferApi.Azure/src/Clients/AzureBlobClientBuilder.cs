/*
 * Collects optional settings for an Azure blob transfer client through chained calls and turns
 * them into an AzureBlobClient when Build is called. Each setter rejects null, stores the value in
 * a field and returns the same builder. Build creates the logger and adds a file journal provider
 * if none was set. It then loads feature toggles and, if the file telemetry toggle is on,
 * registers a file telemetry sink on the required parameters. Finally it packs everything into an
 * AzureClientConfiguration. Fields are read only at Build time, so setters must be called before
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Relativity.TransferApi.Azure.Interfaces.Authentication;
using Relativity.TransferApi.Azure.Interfaces.Clients;
using Relativity.TransferApi.Azure.Journal;
using Relativity.TransferApi.Azure.Toggles;
using Relativity.TransferApi.Core.Interfaces.Toggles;
using Relativity.TransferApi.Core.Logging;
using Relativity.TransferApi.Core.Telemetry.Sinks.File;
using Relativity.TransferApi.Core.Toggles;
using Relativity.TransferApi.Core.Transfers;
using Relativity.TransferApi.Core.Utility;
using Relativity.TransferApi.Interfaces;
using Relativity.TransferApi.Interfaces.Clients;
using Relativity.TransferApi.Interfaces.Dto;
using Relativity.TransferApi.Interfaces.Journal;
using Relativity.TransferApi.Interfaces.Telemetry;
using Relativity.TransferApi.Interfaces.Toggles;
using Serilog;

namespace Relativity.TransferApi.Azure.Clients
{
    /// <summary>
    /// Azure client builder.
    /// </summary>
    [Obsolete("Use DataLakeClientBuilder instead.")]
    public sealed class AzureBlobClientBuilder : IAzureBlobClientBuilder
    {
        /// <summary>
        /// Shared by all builder instances and handed to the toggle source factory on each Build.
        /// </summary>
        private static readonly AzureAssemblyInfoProvider _ASSEMBLY_INFO_PROVIDER = new AzureAssemblyInfoProvider();
        private readonly RequiredBuilderParams<IAzureBlobClientBuilder> _requiredBuilderParams;
        private IJournalStreamProvider _streamProvider;
        /// <summary>
        /// Starts empty, so ConfigureFeatureToggles can loop over it even when ConfigureFeatures is
        /// never called.
        /// </summary>
        private IEnumerable<FeatureToggle> _customFeatureToggles = Enumerable.Empty<FeatureToggle>();
        private RelativityContext _relativityContext = new RelativityContext();
        /// <summary>
        /// Default handler used when ReportTransferStatus is not called.
        /// </summary>
        private ITransferStatusHandler _transferStatusHandler = new NullStatusHandler();
        /// <summary>
        /// Stays null until ConfigureFeatureToggles runs inside Build; AddFileTelemetrySink reads
        /// it.
        /// </summary>
        private IToggleProvider _toggleProvider;
        private TogglesSourceFactory _togglesSourceFactory;

        internal AzureBlobClientBuilder(RequiredBuilderParams<IAzureBlobClientBuilder> requiredBuilderParams)
        {
            _requiredBuilderParams = requiredBuilderParams;
        }

        /// <summary>
        /// Gets the client builder parameter.
        /// </summary>
        public static IAuthenticationProviderRequiredParam<IAzureBlobClientBuilder> Client => new AzureBlobClientRequiredParams();

        /// <inheritdoc />
        public IAzureBlobClientBuilder ReportTransferStatus(ITransferStatusHandler transferStatusHandler)
        {
            Core.Assertions.RequireNonNull(transferStatusHandler, nameof(transferStatusHandler));
            _transferStatusHandler = transferStatusHandler;
            return this;
        }

        /// <inheritdoc />
        public IAzureBlobClientBuilder SaveTransferStateTo(IJournalStreamProvider streamProvider)
        {
            Core.Assertions.RequireNonNull(streamProvider, nameof(streamProvider));
            _streamProvider = streamProvider;
            return this;
        }

        /// <inheritdoc />
        public IAzureBlobClientBuilder WithRelativityContext(RelativityContext relativityContext)
        {
            Core.Assertions.RequireNonNull(relativityContext, nameof(relativityContext));
            _relativityContext = relativityContext;
            return this;
        }

        /// <inheritdoc />
        public ITransferClientBuilder ConfigureFeatures(params FeatureToggle[] featureToggles)
        {
            Core.Assertions.RequireNonNull(featureToggles, nameof(featureToggles));
            // Replaces rather than appends, so a second call discards the toggles passed in the
            // first.
            _customFeatureToggles = featureToggles;
            return this;
        }

        /// <summary>
        /// Build azure client with config from builder.
        /// </summary>
        /// <returns>Instance of <see cref="AzureBlobClient"/>.</returns>
        public ITransferClient Build()
        {
            ILogger logger = CreateLogger();
            // A provider given to SaveTransferStateTo takes precedence; otherwise a file-based one
            // is created and kept in the field, so later Build calls reuse it.
            if (_streamProvider == null)
            {
                _streamProvider = new FileJournalStreamProvider(logger);
            }

            // Must run before AddFileTelemetrySink, which calls IsEnabled on _toggleProvider and
            // needs it set here.
            ConfigureFeatureToggles(logger);
            AddFileTelemetrySink();
            return new AzureBlobClient(CreateAzureClientConfiguration(logger), logger);
        }

        private void AddFileTelemetrySink()
        {
            if (!_toggleProvider.IsEnabled<FileTelemetryFeature>())
            {
                return;
            }

            // The sink goes onto the required parameters, so it reaches the client configuration
            // through TelemetrySinks.
            _requiredBuilderParams.WithTelemetry(new FileTelemetrySink(new FileTelemetryAdapter(), new ConfigurationProvider()));
        }

        private void ConfigureFeatureToggles(ILogger logger)
        {
            _togglesSourceFactory = new TogglesSourceFactory(new ConfigurationProvider(), _ASSEMBLY_INFO_PROVIDER, logger);
            _toggleProvider = new InMemoryToggleProvider(logger, _togglesSourceFactory.CreateSource());
            // Custom toggles are applied one by one after the provider has been loaded from the
            // configured source.
            foreach (FeatureToggle customToggle in _customFeatureToggles)
            {
                _toggleProvider.UpdateToggle(customToggle);
            }
        }

        private AzureClientConfiguration CreateAzureClientConfiguration(ILogger logger)
        {
            // Runs after AddFileTelemetrySink, so TelemetrySinks is read once any file sink for
            // this Build has been added.
            return new AzureClientConfiguration(logger, _requiredBuilderParams.AuthenticationProvider, _transferStatusHandler, _streamProvider,
                _requiredBuilderParams.TelemetrySinks, _relativityContext, _toggleProvider, _requiredBuilderParams.ClientName, Guid.Empty);
        }

        private ILogger CreateLogger()
        {
            // Uses the Relativity context held at Build time, so WithRelativityContext affects
            // logging only if called before Build.
            return new LoggerFactory(_requiredBuilderParams.Serilog, _requiredBuilderParams.Logger, _relativityContext, _requiredBuilderParams.ClientName).Create();
        }
    }
}
