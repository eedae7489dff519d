/*
 * Builds the hardware metric producers for one transfer, giving each the same correlation id,
 * collection frequency, clock, performance counter factory and logger. Create is an iterator, so
 * no producer is constructed until the sequence is enumerated. Each new enumeration constructs a
 * fresh set of producer instances, which is why callers that need a stable set materialize it
 * once.
 */
using Relativity.TransferApi.Core.Interfaces.Telemetry;
using Relativity.TransferApi.Core.Interfaces.Telemetry.Metrics;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Telemetry.Producers;
using Serilog;
using System;
using System.Collections.Generic;

namespace Relativity.TransferApi.Core.Telemetry.Providers
{
	internal class HardwareMetricProducersProvider : IHardwareMetricProducersProvider
	{
		private readonly IPerformanceCounterFactory _performanceCounterFactory;
		private readonly IProcessInfoProvider _processInfoProvider;
		private readonly ITimeProvider _timeProvider;
		private readonly ILogger _logger;

		public HardwareMetricProducersProvider(ITimeProvider timeProvider, IProcessInfoProvider processInfoProvider, IPerformanceCounterFactory performanceCounterFactory, ILogger logger)
		{
			_timeProvider = timeProvider;
			_processInfoProvider = processInfoProvider;
			_performanceCounterFactory = performanceCounterFactory;
			_logger = logger;
		}

		public IEnumerable<IMetricProducer> Create(Guid correlationId)
		{
			// Every producer samples at this one shared frequency, so all hardware metrics for a
			// transfer line up on the same collection interval.
			TimeSpan frequency = TelemetryConstants.COLLECT_METRICS_FREQUENCY;
			yield return new CpuTotalMachineUsageMetricProducer(_timeProvider, _performanceCounterFactory, correlationId, frequency, _logger);
			yield return new CpuTapiUsageMetricProducer(_timeProvider, _performanceCounterFactory, _processInfoProvider, correlationId, frequency, _logger);
			yield return new RamTapiProcessUsageMetricProducer(_timeProvider, _performanceCounterFactory, _processInfoProvider, correlationId, frequency, _logger);
			yield return new HttpWebRequestsCreatedPerSecondByProcessMetricProducer(_timeProvider, _performanceCounterFactory, _processInfoProvider, correlationId, frequency, _logger);
		}
	}
}
