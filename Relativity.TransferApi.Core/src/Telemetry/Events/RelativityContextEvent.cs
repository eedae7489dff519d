/*
 * Telemetry event describing the source and destination tenants of a transfer: version, name and
 * id for each, under matching source and destination dimension names. Both Source and Destination
 * of the context are dereferenced, so neither may be null.
 */
using Relativity.TransferApi.Interfaces.Dto;
using System;

namespace Relativity.TransferApi.Core.Telemetry.Events
{
	class RelativityContextEvent : TelemetryItem
	{
		public RelativityContextEvent(Guid correlationId, DateTime timestamp, RelativityContext relativityContext) : base(correlationId, timestamp)
		{
			AddDimension("tapi.source.tenant_version", relativityContext.Source.Version);
			AddDimension("tapi.source.tenant_name", relativityContext.Source.TenantName);
			AddDimension("tapi.source.tenant_guid", relativityContext.Source.TenantId);

			AddDimension("tapi.destination.tenant_version", relativityContext.Destination.Version);
			AddDimension("tapi.destination.tenant_name", relativityContext.Destination.TenantName);
			AddDimension("tapi.destination.tenant_guid", relativityContext.Destination.TenantId);
		}

		public override string Name => "RelativityContext";
	}
}
