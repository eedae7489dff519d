using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Interfaces.Telemetry;
using Relativity.TransferApi.Core.Interfaces.Transfers;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Telemetry;
using Relativity.TransferApi.Core.Telemetry.Producers;
using Relativity.TransferApi.Core.Telemetry.Providers;
using Relativity.TransferApi.Core.Transfers;
using Relativity.TransferApi.Core.Utility;
using Relativity.TransferApi.Interfaces.Dto;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Relativity.TransferApi.Core.Interfaces.Telemetry.Metrics
{
	internal interface IMetricProducersProvider
	{
		/// <summary>
		/// Metric producers come back IDisposable and must be disposed.
		/// </summary>
		IEnumerable<IMetricProducer> CreateMetricProducers(ITransfer transfer);
		/// <summary>
		/// Event producers carry no such duty; both kinds are made for the one transfer given.
		/// </summary>
		IEnumerable<IEventProducer> CreateEventProducers(ITransfer transfer);
	}
}
