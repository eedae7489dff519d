using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Telemetry;
using Relativity.TransferApi.Core.Telemetry.Jobs;
using Serilog;
using System;

namespace Relativity.TransferApi.Core.Interfaces.Telemetry
{
	internal interface ITelemetryJobFactory
	{
		/// <summary>
		/// Metric producers get the default job; event producers get either a one-time job or a
		/// direct one.
		/// </summary>
		ITelemetryJob CreateDefault(IMetricProducer metricProducer);
		ITelemetryJob CreateOneTime(IEventProducer eventProducer);
		ITelemetryJob CreateDirectEventJob(IEventProducer eventProducer);
	}
}
