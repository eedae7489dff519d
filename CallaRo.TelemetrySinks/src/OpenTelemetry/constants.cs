/*
 * Shared keys, endpoint paths and fixed values for the OpenTelemetry exporters and log enrichment.
 */
namespace CallaRo.TelemetrySinks.OpenTelemetry
{
	internal static class Constants
	{
		public static class OpenTelemetryAddresses
		{
			/// <summary>
			/// Absolute paths, so they replace any path the host URI carries.
			/// </summary>
			public const string LOGS_ADDRESS = "/garmevex/v1/logs";
			public const string METRICS_ADDRESS = "/garmevex/v1/metrics";
		}

		public static class OpenTelemetryFilterAttributes
		{
			/// <summary>
			/// The standard OpenTelemetry resource key for the service name.
			/// </summary>
			public const string SERVICE_NAME_KEY = "service.name";
			public const string EVENT = "event";
		}

		public static class GarmeVex
		{
			public const string AppGuid = "application.guid";
			public const string AppVersion = "application.version";
			public const string TeamId = "r1.team.id";
		}

		public static class Team
		{
			public const string ID = "PTCI-1615";
		}

		public const string APP_GUID = "00000000-0000-0000-0000-000000000000";
		public const string FAMILY_NAME_TO_DISPLACE = "transfer-sdk-client";
		public const string FAMILY_NAME_TO_DISPLAY = "transfer-sdk-client";

		/// <summary>
		/// Only instruments created on a meter with this name are exported by the meter provider.
		/// </summary>
		public const string METER_NAME = "transfer-api-azure";
	}
}
