/*
 * Validates the host address and API key and derives the OTLP endpoints, the bare host name, the
 * header parts and the metric export interval that the exporter factory uses. The constructor
 * throws ArgumentException for an empty host or key and InvalidOperationException when the host is
 * not an absolute URI. The authorization schema and the attributes are taken as given.
 */
using System;
using System.Collections.Generic;
using CallaRo.Core;
using CallaRo.Core.Properties;
using CallaRo.TelemetrySinks.Utility;

namespace CallaRo.TelemetrySinks.OpenTelemetry
{
	internal sealed class OpenTelemetryConfiguration
	{
		public OpenTelemetryConfiguration(string host, string apiKey, string authorizationSchema,
			IReadOnlyDictionary<string, object> eventAttributes)
		{
			host.RequireNonNullOrEmpty(nameof(Host));
			apiKey.RequireNonNullOrEmpty(nameof(ApiKey));

			Uri baseUri = ExtractBaseAddress(host);

			Host = baseUri.Host;
			// Each address constant begins with a slash, so it replaces any path in the host value
			// and keeps only the scheme, host and port.
			EndpointForLogs = new Uri(baseUri, Constants.OpenTelemetryAddresses.LOGS_ADDRESS).ToString();
			EndpointForEvents = new Uri(baseUri, Constants.OpenTelemetryAddresses.LOGS_ADDRESS).ToString();
			EndpointForMetrics = new Uri(baseUri, Constants.OpenTelemetryAddresses.METRICS_ADDRESS).ToString();
			ApiKey = apiKey;
			AuthenticationSchema = authorizationSchema;
			MetricsExportInterval = Core.Constants.COLLECT_METRICS_FREQUENCY;
			EventAttributes = eventAttributes;
		}

		public string ApiKey { get; private set; }

		public string AuthenticationSchema { get; private set; }

		public string Host { get; private set; }

		public string EndpointForLogs { get; private set; }

		public string EndpointForEvents { get; private set; }

		public string EndpointForMetrics { get; private set; }

		public TimeSpan MetricsExportInterval { get; private set; }

		public IReadOnlyDictionary<string, object> EventAttributes { get; private set; }

		private static Uri ExtractBaseAddress(string host)
		{
			if (!Uri.TryCreate(host, UriKind.Absolute, out Uri baseUri))
			{
				throw new InvalidOperationException(string.Format(Resources.FailedToExtractGarmeVexBaseAddress, host));
			}

			return baseUri;
		}
	}
}
