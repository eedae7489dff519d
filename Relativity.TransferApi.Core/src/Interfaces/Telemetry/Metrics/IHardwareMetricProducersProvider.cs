using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Interfaces.Telemetry;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Telemetry;
using Relativity.TransferApi.Core.Telemetry.Producers;
using Relativity.TransferApi.Core.Telemetry.Providers;
using Serilog;
using System;
using System.Collections.Generic;

namespace Relativity.TransferApi.Core.Interfaces.Telemetry.Metrics
{
	internal interface IHardwareMetricProducersProvider
	{
		/// <summary>
		/// Producers for one transfer, told apart only by correlation id; each is IDisposable, so
		/// the caller disposes what it takes.
		/// </summary>
		IEnumerable<IMetricProducer> Create(Guid correlationId);
	}
}
