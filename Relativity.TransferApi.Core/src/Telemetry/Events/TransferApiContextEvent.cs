/*
 * Telemetry event describing the transfer service itself: its version, the transfer mode reported
 * as the provider name, and the calling client's name.
 */
using System;

namespace Relativity.TransferApi.Core.Telemetry.Events
{
	class TransferApiContextEvent : TelemetryItem
	{
		public TransferApiContextEvent(Guid correlationId, DateTime timestamp, TransferApiContext transferApiContext) : base(correlationId, timestamp)
		{
			AddDimension("service.version", transferApiContext.Version);
			AddDimension("tapi.provider_name", transferApiContext.Mode);
			AddDimension("tapi.client.name", transferApiContext.ClientName);
		}

		public override string Name => "TransferApiContext";
	}
}
