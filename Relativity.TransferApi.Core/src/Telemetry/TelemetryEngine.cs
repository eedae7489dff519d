/*
 * Runs telemetry for one transfer. StartAsync adds the injected sink to the shared sink
 * repository, asks the provider for event and metric producers, wraps each producer in a job from
 * the factory and starts it through Register. The engine keeps every registered job in a list and
 * the metric producers in a field. StopAsync later stops all jobs concurrently, then disposes
 * those producers, so it has work only after StartAsync. Failures while starting or stopping are
 * logged, not thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Relativity.TransferApi.Core.Interfaces.Telemetry;
using Relativity.TransferApi.Core.Interfaces.Telemetry.Metrics;
using Relativity.TransferApi.Core.Interfaces.Transfers;
using Relativity.TransferApi.Core.Logging;
using Relativity.TransferApi.Core.Utility;
using Serilog;
using IntTelemetrySink = Relativity.TransferApi.Interfaces.Telemetry.ITelemetrySink;

namespace Relativity.TransferApi.Core.Telemetry
{
	internal class TelemetryEngine : ITelemetryEngine
	{
		private readonly ILogger _logger;
		private readonly IMetricProducersProvider _metricProducersProvider;
		private readonly DisposableRepository<IntTelemetrySink> _telemetrySinkRepository;
		private readonly IntTelemetrySink _metricToOpenTelemetryMetricTransformer;
		private readonly ITelemetryJobFactory _telemetryJobFactory;

		/// <summary>
		/// Holds every job passed to Register, including jobs whose Start threw, so StopAsync still
		/// tries to stop them.
		/// </summary>
		private readonly IList<ITelemetryJob> _telemetryJobs = new List<ITelemetryJob>();
		private IEnumerable<IMetricProducer> _metricsProducers = new List<IMetricProducer>();

		public TelemetryEngine(
			ILogger logger,
			ITelemetryJobFactory telemetryJobFactory,
			IMetricProducersProvider metricProducersProvider,
			DisposableRepository<IntTelemetrySink> telemetrySinkRepository,
			IntTelemetrySink metricToOpenTelemetryMetricTransformer)
		{
			_logger = logger;
			_telemetryJobFactory = telemetryJobFactory;
			_metricProducersProvider = metricProducersProvider;
			_telemetrySinkRepository = telemetrySinkRepository;
			_metricToOpenTelemetryMetricTransformer = metricToOpenTelemetryMetricTransformer;
		}

		public Task StartAsync(ITransfer transfer)
		{
			try
			{
				// An exception here or in the loop is logged; jobs registered before it stay in
				// the list and later ones never start.
				_telemetrySinkRepository.Add(_metricToOpenTelemetryMetricTransformer);

				foreach (var telemetryJob in GetStartupJobs(transfer))
				{
					Register(telemetryJob);
				}
			}
			catch (Exception e)
			{
				_logger.Error(e, "Failed to start telemetry.");
			}

			return Task.CompletedTask;
		}

		public void Register(ITelemetryJob telemetryJob)
		{
			// The job is added before Start so it is in the list even if starting fails.
			_telemetryJobs.Add(telemetryJob);
			try
			{
				telemetryJob.Start();
			}
			catch (Exception e)
			{
				_logger.ForContext(LoggerProperty.Type, telemetryJob?.GetType()).Error(e,
					"Failed to start telemetry job.");
			}
		}

		public async Task StopAsync()
		{
			await StopJobs().ConfigureAwait(false);
			DisposeMetrics();
		}

		private void DisposeMetrics()
		{
			foreach (var metricsProducer in _metricsProducers)
			{
				metricsProducer.Dispose();
			}
		}

		private async Task StopJobs()
		{
			// Each job's errors are caught inside its own lambda, so Task.WhenAll does not fault
			// and every other job still finishes stopping.
			await Task.WhenAll(_telemetryJobs.Select(async job =>
			{
				try
				{
					await job.StopAsync().ConfigureAwait(false);
				}
				catch (Exception e)
				{
					_logger.ForContext(LoggerProperty.Type, job?.GetType()).Error(e, "Failed to stop telemetry job.");
				}
			})).ConfigureAwait(false);
		}

		private IEnumerable<ITelemetryJob> GetStartupJobs(ITransfer transfer)
		{
			_metricsProducers = _metricProducersProvider.CreateMetricProducers(transfer);
			var metricJobs = _metricsProducers.Select(x => _telemetryJobFactory.CreateDefault(x));
			// Event producers get one-time jobs and come first in the sequence, so they start
			// before the metric jobs, which get default jobs.
			return _metricProducersProvider.CreateEventProducers(transfer).Select(x => _telemetryJobFactory.CreateOneTime(x)).Concat(metricJobs);
		}
	}
}
