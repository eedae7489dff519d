using System;
using System.Collections.Generic;

using Relativity.TransferApi.Interfaces.Dto;
using Relativity.TransferApi.Interfaces.Telemetry;

namespace Relativity.TransferApi.Core.Telemetry.Events
{
	/// <summary>
	/// The combined result of data transfer operation. It contains data from both succeeded and failed transfers.
	/// </summary>
	[Obsolete("Legacy telemetry uses attribute names non-compliant with GarmeVex schema and shouldn't be used." +
	          "Use class with no 'Legacy' prefix instead. For more information see REL-690695.")]
	internal class LegacyCombinedTransferResultEvent : LegacyTelemetryItem, ITelemetryEvent
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="LegacyCombinedTransferResultEvent"/> class.
		/// It adds ONE additional dimension to the list, see comments inline.
		/// </summary>
		/// <param name="correlationId">Trace id of the transfer operation.</param>
		/// <param name="timestamp">Timestamp of the transfer operation.</param>
		/// <param name="dimensions">Dimensions or key-value pairs that are specific to the <see cref="LegacyCombinedTransferResultEvent"/>.</param>
		public LegacyCombinedTransferResultEvent(Guid correlationId, DateTime timestamp, IReadOnlyDictionary<string, object> dimensions)
			: base(correlationId, timestamp)
		{
			// Copies the caller's dimensions first, so the check below can see whether the flag
			// was already supplied.
			AddDimension(dimensions);

			// Here we add additional key "garmevex.data_retention.export_for_reporting" that will be then added by TransferApi.CLI to the custom attributes, so we are able to aggregate results by
			// client_name and job_id DEFINED in relation to reporting. Those fields will be then copied to TelemetrySignozSink via relocation schema and "garmevex" prefix being removed.
			// This has been defined in AIRC tickets REL-647139, REL-643740.
			//
			// As Sink will check wetter dimensions contains this value (see CombinedTransferResultExporter), following guard was added:
			// $REL-690793, Transfer.Api: explicitly specify dimensions within CombinedTransferResultEvent instead of relying on meta data.

			// This can be removed when dependency with old schema reporting is ripped out from the Transfer API,
			// for more information follow REL-690701
			if (!dimensions.ContainsKey("garmevex.data_retention.export_for_reporting"))
			{
				AddDimension("garmevex.data_retention.export_for_reporting", true);
			}
		}

		/// <summary>
		/// Display name read by legacy consumers; the current-schema event has no such override
		/// here.
		/// </summary>
		public override string DisplayName => "Combined Transfer Result";

		public override string Name => "CombinedTransferResult";
	}
}
