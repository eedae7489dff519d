using System;
using System.Reactive.Linq;
using Relativity.TransferApi.Core.Interfaces.Telemetry;
using Relativity.TransferApi.Core.Telemetry.Metrics.Machine;
using Relativity.TransferApi.Interfaces.Telemetry;

namespace Relativity.TransferApi.Core.Telemetry.Producers
{
	/// <summary>
	/// Responsible for producing <see cref="LegacyMachineContextEvent"/> object.
	/// </summary>
	[Obsolete("Legacy telemetry uses attribute names non-compliant with GarmeVex schema and shouldn't be used." +
		"Use class with no 'Legacy' prefix instead. For more information see REL-690695.")]
	internal class LegacyMachineContextEventProducer : EventProducerBase, ILegacyEventProducer
	{
		/// <summary>
		/// Creates new instance of this event producer.
		/// </summary>
		/// <param name="correlationId">Unique transfer activity identity.</param>
		/// <param name="timestamp">UTC timestamp available.</param>
		/// <param name="machineContext">Health of this machine.</param>
		public LegacyMachineContextEventProducer(Guid correlationId, DateTime timestamp, MachineContext machineContext)
		{
			// Emits exactly one event and completes, which lets the combined producer's Any/ToTask
			// pick it up.
			EventProducer = Observable.Return(new LegacyMachineContextEvent(correlationId, timestamp, machineContext));
		}

		public override IObservable<ITelemetryEvent> EventProducer { get; }
	}
}
