using System;
using System.Reactive.Linq;
using Relativity.TransferApi.Core.Telemetry.Metrics.Machine;
using Relativity.TransferApi.Interfaces.Telemetry;

namespace Relativity.TransferApi.Core.Telemetry.Producers
{
	/// <summary>
	/// Responsible for producing <see cref="MachineContextEvent"/> object.
	/// </summary>
	internal class MachineContextEventProducer : EventProducerBase
	{
		/// <summary>
		/// Creates new instance of this event producer.
		/// </summary>
		/// <param name="correlationId">Unique transfer activity identity.</param>
		/// <param name="timestamp">UTC timestamp available.</param>
		/// <param name="machineContext">Health of this machine.</param>
		public MachineContextEventProducer(Guid correlationId, DateTime timestamp, MachineContext machineContext)
		{
			// Emits one event built from the supplied machine context, then completes.
			EventProducer = Observable.Return(new MachineContextEvent(correlationId, timestamp, machineContext));
		}

		public override IObservable<ITelemetryEvent> EventProducer { get; }
	}
}
