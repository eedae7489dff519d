using Relativity.TransferApi.Core.Interfaces.Dto;
using Relativity.TransferApi.Core.Enumeration.Dto;
using Relativity.TransferApi.Core.Dto;
using Relativity.TransferApi.Core.Transfers;
using Relativity.TransferApi.Interfaces;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core.Interfaces.Transfers;
using Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting;
using Relativity.TransferApi.Core.Interfaces.QualityCheck;
using System.Threading;
using System.Threading.Tasks;
using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Interfaces.Enumeration;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Telemetry;
using Relativity.TransferApi.Core.Telemetry.Metrics;
using Relativity.TransferApi.Core.Telemetry.Metrics.ProgressReporting;
using Relativity.TransferApi.Core.Telemetry.Producers;
using Relativity.TransferApi.Core.Telemetry.Producers.ProgressReporting;
using Relativity.TransferApi.Interfaces.Dto;
using Relativity.TransferApi.Interfaces.Telemetry;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;

namespace Relativity.TransferApi.Core.Interfaces.Telemetry
{
	/// <summary>
	/// Disposable: whoever owns a producer disposes it once no more metrics are wanted, apart from
	/// any subscription to MetricProducer.
	/// </summary>
	internal interface IMetricProducer : IDisposable
	{
		/// <summary>
		/// Metrics are pushed to subscribers rather than pulled; each subscription is a separate
		/// handle that its subscriber disposes.
		/// </summary>
		IObservable<ITelemetryMetric> MetricProducer { get; }
	}
}
