/*
 * Runs one transfer job end to end for the facades that derive from it. ExecuteAsync fetches
 * configuration for the job id, builds a logger factory, job factory and progress-step repository
 * from it, asks the caller's callback for the job, wraps the caller's progress handler in
 * aggregators, and lets a job executor run the job to a result. Configuration is fetched again on
 * every call; only the client name, authentication provider, workspace id and configuration
 * provider persist across calls.
 */
using CallaRo.Core.Logging;
using CallaRo.Core.Logging.Authentication;
using CallaRo.Core.Transfer.Job;
using CallaRo.Core.Transfer.ProgressReporting;
using CallaRo.Interfaces.Authentication;
using CallaRo.Interfaces.ProgressReporting;
using CallaRo.TelemetrySinks.OpenTelemetry;
using System;
using System.Threading;
using System.Threading.Tasks;
using CallaRo.Azure.Transfer.Job;
using CallaRo.Azure.Transfer.Tapi;
using CallaRo.Azure.Transfer.Tapi.ProgressAdapters;
using CallaRo.Core.Interfaces.Logging.Authentication;
using CallaRo.Core.Interfaces.Telemetry;
using CallaRo.Core.Telemetry;

namespace CallaRo.Azure.Transfer
{
	internal class TransferFacadeBase
	{
		private readonly string _clientName;

		private readonly ITransferServiceConfigurationProvider _transferServiceConfigurationProvider;

		/// <summary>
		/// Protected so derived facades can build their own backend connectors with the same
		/// credentials.
		/// </summary>
		protected readonly IRelativityAuthenticationProvider RelativityAuthenticationProvider;
		private readonly int _workspaceId;

		protected TransferFacadeBase(
			string clientName,
			IRelativityAuthenticationProvider relativityAuthenticationProvider,
			int workspaceId)
		{
			// This file logger provider goes only to the configuration provider and is not kept as
			// a field.
			var fileLoggerProvider = new FileLoggerProvider();
			_clientName = clientName;
			RelativityAuthenticationProvider = relativityAuthenticationProvider;
			_workspaceId = workspaceId;

			_transferServiceConfigurationProvider = new TransferServiceConfigurationProvider(
				relativityAuthenticationProvider, fileLoggerProvider);
		}

		protected async Task<TransferJobResult> ExecuteAsync(
			Func<TransferJobFactory, Serilog.ILogger, Task<ITransferJob>> jobCreator,
			ITransferProgressHandler progressHandler,
			Guid transferJobId,
			CancellationToken token)
		{
			Configuration configuration = await _transferServiceConfigurationProvider.GetConfigurationAsync(transferJobId)
				.ConfigureAwait(false);

			using LoggerFactory loggerFactory = new LoggerFactory(configuration, _clientName, transferJobId, _workspaceId);

			Serilog.ILogger logger = loggerFactory.TransferSdkLogger;

			OpenTelemetrySinkFactory openTelemetrySinkFactory = new OpenTelemetrySinkFactory();
			// One repository instance is passed to both the job factory and the progress
			// aggregator, so both work on the same step collection.
			ProgressStepsRepository progressStepsRepository = new ProgressStepsRepository();
			TransferJobFactory jobFactory = new TransferJobFactory(RelativityAuthenticationProvider, loggerFactory, openTelemetrySinkFactory, progressStepsRepository, configuration, _clientName, _workspaceId);
			// The callback receives the SDK logger, which TransferJobFacade uses for its path
			// lookup before creating the job.
			ITransferJob job = await jobCreator(jobFactory, logger);

			var statisticsAggregator = new StatisticsAggregator(transferJobId);
			var progressAggregator = new ProgressAggregator(progressHandler, job, progressStepsRepository, statisticsAggregator, loggerFactory.TransferSdkLogger);
			ITelemetryService telemetryService = CreateTelemetryService(loggerFactory.OpenTelemetryLogger, loggerFactory.TransferSdkLogger);

			var jobExecutor = new Job.JobExecutor(job, progressAggregator, telemetryService, loggerFactory.TransferSdkLogger);

			// Awaited inside the using scope, so the logger factory is disposed only after the job
			// has finished.
			return await jobExecutor.ExecuteAsync(token).ConfigureAwait(false);
		}

		private static ITelemetryService CreateTelemetryService(Serilog.Core.Logger openTelemetryLogger, Serilog.ILogger logger)
		{
			return new TelemetryService(
				new Core.Telemetry.OpenTelemetrySerilogWrapper(openTelemetryLogger),
				logger);
		}
	}
}
