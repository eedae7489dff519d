namespace Relativity.TransferApi.Core.Telemetry.Events
{
	using System;
	using System.Collections.Generic;

	using Relativity.TransferApi.Interfaces.Dto;
	using Relativity.TransferApi.Interfaces.Telemetry;

	/// <summary>
	/// The combined result of data transfer operation. It contains data from both succeeded and failed transfers.
	/// </summary>
	internal class CombinedTransferResultEvent : TelemetryItem, ITelemetryEvent
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="CombinedTransferResultEvent"/> class.
		/// It adds ONE additional dimension to the list, see comments inline.
		/// </summary>
		/// <param name="correlationId">Trace id of the transfer operation.</param>
		/// <param name="timestamp">Timestamp of the transfer operation.</param>
		/// <param name="dimensions">Dimensions or key-value pairs that are specific to the <see cref="CombinedTransferResultEvent"/>.</param>
		public CombinedTransferResultEvent(Guid correlationId, DateTime timestamp, IReadOnlyDictionary<string, object> dimensions)
			: base(correlationId, timestamp)
		{
			// The caller's dimensions are added first, so the fixed flag below is added on top of
			// them.
			AddDimension(dimensions);

			// Here we add additional key "garmevex.data_retention.export_for_reporting" that will be then added by TransferApi.CLI to the custom attributes, so we are able to aggregate results by
			// client_name and job_id DEFINED in relation to reporting. Those fields will be then copied to TelemetrySignozSink via relocation schema and "garmevex" prefix being removed.
			// This has been defined in AIRC tickets REL-647139, REL-643740.
			//
			// As Sink will check dimensions for this value, this guard was added:
			// $REL-690793, Transfer.Api: explicitly specify dimensions within CombinedTransferResultEvent instead of relying on meta data.
			AddDimension("garmevex.data_retention.export_for_reporting", true);
		}

		/// <summary>
		/// Shares its name with the legacy combined event, so sinks can treat the two alike.
		/// </summary>
		public override string Name => "CombinedTransferResult";
	}
}
