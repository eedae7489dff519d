namespace Relativity.TransferApi.Core.Telemetry.Events
{
	using Relativity.TransferApi.Interfaces.Dto;
	using Relativity.TransferApi.Interfaces.Telemetry;

	/// <summary>
	/// Represents an event that is created when exception occurred in transfer operation.
	/// </summary>
	internal class ItemFailedEvent : TelemetryItem, ITelemetryEvent
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ItemFailedEvent" /> class.
		/// It is needed for the reporting as it might help to finger out if failing items are caused by the same underlying reason.
		/// </summary>
		/// <param name="failedElementState">The element state that failed.</param>
		public ItemFailedEvent(TransferElementState failedElementState)
			: base(failedElementState.CorrelationId, failedElementState.Timestamp)
		{
			// we are adding exception message as it might help to troubleshoot in case of similar exceptions
			AddDimension("exception.message", failedElementState.Exception.Message);

			// exception type can be used to avoid string comparision of an exception message,
			// which is used for cache of an empty folder error message.
			AddDimension("exception.type", failedElementState.Exception.GetType().ToString());
		}

		/// <summary>
		/// Event name under the current schema; the legacy counterpart uses different keys.
		/// </summary>
		public override string Name => "ItemFailed";
	}
}
