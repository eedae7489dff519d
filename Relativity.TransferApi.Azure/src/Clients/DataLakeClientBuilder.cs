using System;
using System.Collections.Generic;
using System.Linq;
using Relativity.TransferApi.Azure.Interfaces.Authentication;
using Relativity.TransferApi.Azure.Interfaces.Clients;
using Relativity.TransferApi.Azure.Journal;
using Relativity.TransferApi.Azure.Toggles;
using Relativity.TransferApi.Core;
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
	/// Builds a DataLake client instance based on the provided parameters.
	/// </summary>
	/// <example>
	/// The equivalent of this code:
	/// <code>
	/// static async Task Main()
	/// {
	///   try
	///   {
	///     var client = DataLakeClientBuilder.Client
	///       .WithAuthentication(authenticationProvider)
	///       .WithLogger(logger)
	///       .ReportTransferStatus(transferStatusHandler)
	///       .Build();
	///       var destination = new LocalDirectory(StorageAddress.FromFilesystemPath(CreateDirectoryAndGetPath("Destination")));
	///       var source = DataLakeStorageAddress.FromConnectionString(SourceConnectionString);
	///
	///       await client.DownloadDirectoryAsync(correlationId, source.GetDirectory("ClientRelativePath"), destination);
	///   }
	///   catch (Exception e)
	///   {
	///      Console.WriteLine("Upload was faulted {0}",e);
	///   }
	/// }
	/// </code>
	/// </example>
	public sealed class DataLakeClientBuilder : IDataLakeClientBuilder
	{
		/// <summary>
		/// Shared across all builders, since it does not depend on any per-builder state.
		/// </summary>
		private static readonly AzureAssemblyInfoProvider _ASSEMBLY_INFO_PROVIDER = new AzureAssemblyInfoProvider();

		private readonly RequiredBuilderParams<IDataLakeClientBuilder> _requiredBuilderParams;

		private IJournalStreamProvider _streamProvider;
		/// <summary>
		/// Defaults to an empty context, so the logger and configuration always receive a non-null
		/// context even when none is set.
		/// </summary>
		private RelativityContext _relativityContext = new RelativityContext();
		private ITransferStatusHandler _transferStatusHandler = new NullStatusHandler();
		private IToggleProvider _toggleProvider;
		/// <summary>
		/// Starts empty, so ConfigureFeatures is optional. Calling it again replaces the earlier
		/// toggles instead of adding to them.
		/// </summary>
		private IEnumerable<FeatureToggle> _customFeatureToggles = Enumerable.Empty<FeatureToggle>();

		private TogglesSourceFactory _togglesSourceFactory;
		/// <summary>
		/// Left at Guid.Empty when WithInstanceIdentifier is never called.
		/// </summary>
		private Guid _instanceIdentifier;

		internal DataLakeClientBuilder(RequiredBuilderParams<IDataLakeClientBuilder> requiredBuilderParams)
		{
			_requiredBuilderParams = requiredBuilderParams;
		}

		/// <summary>
		/// Returns the object to configure client instance and build upload/download agent instances used to transfer the data.
		/// </summary>
		public static IAuthenticationProviderRequiredParam<IDataLakeClientBuilder> Client =>
			new DataLakeClientRequiredParams();

		/// <summary>
		/// Uses the provided status handler to log the on-going status of the transfer. By default, <see cref="NullStatusHandler"/> is used.
		/// </summary>
		/// <param name="transferStatusHandler">The implementation of <see cref="ITransferStatusHandler"/> to report the progress and transfer result.</param>
		public IDataLakeClientBuilder ReportTransferStatus(ITransferStatusHandler transferStatusHandler)
		{
			Assertions.RequireNonNull(transferStatusHandler, nameof(transferStatusHandler));

			_transferStatusHandler = transferStatusHandler;

			return this;
		}

		/// <summary>
		/// Uses the provided transfer state journal stream provider. Transfer state will be saved/restored from this stream.
		/// The client does not open or close the stream, it loses ownership when this method is called.
		/// This allows restoring the same provider instance on multiple clients. It is the responsibility of the caller to open/close stream.
		/// By default, file in temporary folder is used.
		/// </summary>
		/// <param name="streamProvider">The journal stream provider instance.</param>
		public IDataLakeClientBuilder SaveTransferStateTo(IJournalStreamProvider streamProvider)
		{
			Assertions.RequireNonNull(streamProvider, nameof(streamProvider));

			_streamProvider = streamProvider;

			return this;
		}

		/// <summary>
		/// Uses the provided relativity context with the client. This is token information used by internal systems.
		/// </summary>
		/// <param name="relativityContext">Relativity Context that need Correlation ID, Workspace ID, User ID and Ancestors information.</param>
		public IDataLakeClientBuilder WithRelativityContext(RelativityContext relativityContext)
		{
			Assertions.RequireNonNull(relativityContext, nameof(relativityContext));

			_relativityContext = relativityContext;

			return this;
		}

		/// <param name="instanceIdentifier">Instance identifier which is used to identify the instance of TAPI or Web Api that uses the client.</param>
		public IDataLakeClientBuilder WithInstanceIdentifier(Guid instanceIdentifier)
		{
			_instanceIdentifier = instanceIdentifier;

			return this;
		}

		/// <summary>
		/// Configures the client with provided <see cref="FeatureToggle"/>. Toggles provided in this way will take precedence over other toggles sources.
		/// </summary>
		/// <param name="featureToggles">Collection of <see cref="FeatureToggle"/> to set in client.</param>
		/// <returns> The same <see cref="DataLakeClientBuilder"/> instance so that multiple calls can be chained.</returns>
		public IDataLakeClientBuilder ConfigureFeatures(params FeatureToggle[] featureToggles)
		{
			Assertions.RequireNonNull(featureToggles, nameof(featureToggles));

			_customFeatureToggles = featureToggles;

			return this;
		}

		/// <summary>
		/// Builds <see cref="DataLakeClient"/> instance.
		/// </summary>
		public ITransferClient Build()
		{
			// The logger is built first because the default journal provider, the toggle setup and
			// the client configuration all use it.
			ILogger logger = CreateLogger();

			if (_streamProvider == null)
			{
				// The default is chosen at Build time, not in the field initializer, because it
				// needs the logger that only exists now.
				_streamProvider = new FileJournalStreamProvider(logger); // default
			}

			// Toggles must be set up before AddFileTelemetrySink, which reads _toggleProvider and
			// would fail on null otherwise.
			ConfigureFeatureToggles(logger);
			// This can add a sink to the shared required params, so calling Build twice on one
			// builder can register the file sink twice.
			AddFileTelemetrySink();

			// The configuration reads TelemetrySinks after the optional file sink has been added,
			// so that sink is included.
			AzureClientConfiguration clientConfiguration = CreateAzureClientConfiguration(logger);
			return new DataLakeClient(clientConfiguration, logger);
		}

		private void AddFileTelemetrySink()
		{
			if (!_toggleProvider.IsEnabled<FileTelemetryFeature>())
			{
				return;
			}

			// Adds to the same sink list that WithTelemetry fills, so the file sink sits beside
			// any sinks the caller supplied.
			_requiredBuilderParams.WithTelemetry(new FileTelemetrySink(
				new FileTelemetryAdapter(),
				new ConfigurationProvider()));
		}

		private void ConfigureFeatureToggles(ILogger logger)
		{
			_togglesSourceFactory = new TogglesSourceFactory(new ConfigurationProvider(), _ASSEMBLY_INFO_PROVIDER, logger);
			// Each Build creates a new toggle provider from configuration, so toggles from an
			// earlier Build are not carried over.
			_toggleProvider = new InMemoryToggleProvider(logger, _togglesSourceFactory.CreateSource());

			// Custom toggles are applied last, which is how they take precedence over the
			// configured source.
			foreach (FeatureToggle toggle in _customFeatureToggles)
			{
				_toggleProvider.UpdateToggle(toggle);
			}
		}

		private AzureClientConfiguration CreateAzureClientConfiguration(ILogger logger) => new AzureClientConfiguration(
			logger,
			_requiredBuilderParams.AuthenticationProvider,
			_transferStatusHandler,
			_streamProvider,
			_requiredBuilderParams.TelemetrySinks,
			_relativityContext,
			_toggleProvider,
			_requiredBuilderParams.ClientName,
			_instanceIdentifier);

		/// <summary>
		/// Both the Serilog and the legacy logger are passed in. Only one of them may have been
		/// set, depending on which WithLogger overload was used.
		/// </summary>
		private ILogger CreateLogger() => new LoggerFactory(
			_requiredBuilderParams.Serilog,
			_requiredBuilderParams.Logger,
			_relativityContext,
			_requiredBuilderParams.ClientName).Create();
	}
}
