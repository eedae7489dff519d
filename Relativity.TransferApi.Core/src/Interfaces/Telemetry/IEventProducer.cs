using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Telemetry;
using Relativity.TransferApi.Core.Telemetry.Producers;
using Relativity.TransferApi.Interfaces.Telemetry;
using System;

namespace Relativity.TransferApi.Core.Interfaces.Telemetry
{
	internal interface IEventProducer
	{
		/// <summary>
		/// Name identifies the producer; events arrive only by subscribing to EventProducer.
		/// </summary>
		string Name { get; }
		IObservable<ITelemetryEvent> EventProducer { get; }
	}
}
