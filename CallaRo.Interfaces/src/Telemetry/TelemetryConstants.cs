namespace CallaRo.Interfaces.Telemetry
{
	/// <summary>
	/// Attribute keys every telemetry event carries.
	/// </summary>
	public static class TelemetryConstants
	{
		/// <summary>The key of the transfer job id.</summary>
		public const string DataTransferJobIdKey = "job.id";

		/// <summary>The key of the event name (semantic attribute).</summary>
		public const string Name = "name";

		/// <summary>The key of the event name.</summary>
		public const string EventName = "event.name";
	}
}
