using System;

using Relativity.TransferApi.Interfaces.Telemetry;

namespace Relativity.TransferApi.Core.Telemetry.Events
{
	/// <summary>
	/// The legacy information about which TransferApi version is used and what is the client name.
	/// </summary>
	[Obsolete("Legacy telemetry uses attribute names non-compliant with GarmeVex schema and shouldn't be used." +
			"Use class with no 'Legacy' prefix instead. For more information see REL-690695.")]
	internal class LegacyTransferApiContextEvent : LegacyTelemetryItem, ITelemetryEvent
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="LegacyTransferApiContextEvent"/> class.
		/// </summary>
		/// <param name="correlationId">Correlation Id.</param>
		/// <param name="timestamp">Transfer operation timestamp.</param>
		/// <param name="transferApiContext">TransferApi (TransferCLI) context.</param>
		public LegacyTransferApiContextEvent(Guid correlationId, DateTime timestamp, TransferApiContext transferApiContext)
			: base(correlationId, timestamp)
		{
			AddDimension("TransferApiVersion", transferApiContext.Version);
			AddDimension("TransferApiMode", transferApiContext.Mode);
			// Stored as the client name, so legacy reports can be grouped by calling application.
			AddDimension("ClientApplicationName", transferApiContext.ClientName);
		}

		public override string DisplayName => "Transfer API Context";

		public override string Name => "TransferApiContext";
	}
}
