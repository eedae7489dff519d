using System;


namespace Relativity.TransferApi.Core.Telemetry.Events
{
	using Relativity.TransferApi.Interfaces.Dto;
	using Relativity.TransferApi.Interfaces.Telemetry;

	/// <summary>
	/// Please note that this is an exact copy of the original ItemFailedEvent but with old name.
	/// </summary>
	[Obsolete("This is workaround for reporting failing items reasons to legacy telemetry")]
	internal class LegacyItemFailedEvent : LegacyTelemetryItem, ITelemetryEvent
	{
		/// <summary>
		/// The exception is read directly, so a failed state must carry one; the keys follow the
		/// old attribute names.
		/// </summary>
		public LegacyItemFailedEvent(TransferElementState failedItemState)
			: base(failedItemState.CorrelationId, failedItemState.Timestamp)
		{
			AddDimension("ItemFailedReason", failedItemState.Exception.Message);
			
			// exception type can be used to avoid string comparision of the exception message,
			// which is used for cache of an empty folder error message.
			AddDimension("ItemException", failedItemState.Exception.GetType().ToString());
		}

		/// <summary>
		/// This name and display name do not describe an item failure, but legacy consumers may
		/// match on them, so they should not be changed casually.
		/// </summary>
		public override string DisplayName => "Disk Reads/sec";

		public override string Name => "DiskReadsPerSec";
	}
}
