namespace Relativity.TransferApi.Core.Telemetry.Events
{
	using System;

	using Relativity.TransferApi.Interfaces.Dto;
	using Relativity.TransferApi.Interfaces.Telemetry;

	/// <summary>
	/// The information about Relativity versions, tenant names etc.
	/// </summary>
	[Obsolete("Legacy telemetry uses attribute names non-compliant with GarmeVex schema and shouldn't be used." +
	          "Use class with no 'Legacy' prefix instead. For more information see REL-690695.")]
	internal class LegacyRelativityContextEvent : LegacyTelemetryItem, ITelemetryEvent
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="LegacyRelativityContextEvent"/> class.
		/// </summary>
		/// <param name="correlationId">Correlation Id.</param>
		/// <param name="timestamp">Transfer operation timestamp.</param>
		/// <param name="relativityContext">Relativity context that contains information about Relativity instances and tenants.</param>
		public LegacyRelativityContextEvent(Guid correlationId, DateTime timestamp, RelativityContext relativityContext)
			: base(correlationId, timestamp)
		{
			// The keys are the old-schema attribute names, and each pair describes one side of the
			// transfer.
			AddDimension("RelativitySourceVersion", relativityContext.Source.Version);
			AddDimension("RelativitySourceTenantName", relativityContext.Source.TenantName);
			AddDimension("RelativitySourceTenantId", relativityContext.Source.TenantId);
			AddDimension("RelativityDestinationVersion", relativityContext.Destination.Version);
			AddDimension("RelativityDestinationTenantName", relativityContext.Destination.TenantName);
			AddDimension("RelativityDestinationTenantId", relativityContext.Destination.TenantId);
		}

		public override string DisplayName => "Relativity Context";

		public override string Name => "RelativityContext";
	}
}
