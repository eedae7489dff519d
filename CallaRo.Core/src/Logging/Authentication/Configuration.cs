/*
 * Holds the telemetry endpoint address, access token, authorization scheme and instance identifier
 * used to set up log shipping. The object is read-only after construction.
 */
using CallaRo.Core.Extensions;

namespace CallaRo.Core.Logging.Authentication
{
	internal class Configuration
	{
		public Configuration(string openTelemetryAddress, string openTelemetryAccessToken, string authorizationSchema, string instanceIdentifier)
		{
			openTelemetryAddress.RequireNonNullOrEmpty(nameof(openTelemetryAddress));
			openTelemetryAccessToken.RequireNonNullOrEmpty(nameof(openTelemetryAccessToken));
			authorizationSchema.RequireNonNullOrEmpty(nameof(authorizationSchema));

			this.OpenTelemetryAddress = openTelemetryAddress;
			this.OpenTelemetryAccessToken = openTelemetryAccessToken;
			this.AuthorizationSchema = authorizationSchema;
			this.InstanceIdentifier = instanceIdentifier;
		}

		public string OpenTelemetryAddress { get; }

		public string OpenTelemetryAccessToken { get; }

		public string AuthorizationSchema { get; }

		public string InstanceIdentifier { get; }
	}
}
