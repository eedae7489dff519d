/*
 * Base for event producers that names each producer after its runtime type.
 */
using System;
using Relativity.TransferApi.Core.Interfaces.Telemetry;
using Relativity.TransferApi.Interfaces.Telemetry;

namespace Relativity.TransferApi.Core.Telemetry.Producers
{
	/// <summary>
	/// Abstraction of event producers
	/// </summary>
	internal abstract class EventProducerBase : IEventProducer
	{
		/// <summary>
		/// Derived classes report their own type name, such as HttpStatisticsEventProducer.
		/// </summary>
		public string Name => GetType().Name;

		public abstract IObservable<ITelemetryEvent> EventProducer { get; }
	}
}
