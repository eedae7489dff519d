/*
 * Builds the two OpenTelemetry pipelines a sink uses: a dedicated Serilog logger that ships events
 * as OTLP log records over HTTP/protobuf, and a meter provider that periodically exports metrics
 * from the configured meter. Both authenticate with a header that is named by the authorization
 * schema and carries the API key. Both tag their output with the base attribute dictionary.
 */
using System;
using System.Collections.Generic;
using OpenTelemetry;
using OpenTelemetry.Exporter;
using OpenTelemetry.Metrics;
using OpenTelemetry.Resources;
using Serilog;
using Serilog.Sinks.OpenTelemetry;

namespace CallaRo.TelemetrySinks.OpenTelemetry
{
	internal static class OpenTelemetryExporterFactory
	{
		public static IOpenTelemetrySerilogWrapper CreateEventExporter(OpenTelemetryConfiguration configuration,
			IReadOnlyDictionary<string, object> eventAttributes)
		{
			Serilog.Core.Logger loggerConfiguration = new LoggerConfiguration().MinimumLevel.Information().WriteTo
				.OpenTelemetry(x =>
				{
					x.Endpoint = configuration.EndpointForEvents;
					x.Headers.Add(configuration.AuthenticationSchema, configuration.ApiKey);
					x.Protocol = OtlpProtocol.HttpProtobuf;
					// Caller attributes become resource attributes, so they travel with every
					// event this logger writes.
					x.ResourceAttributes = BuildResourceAttributes(eventAttributes);
					x.IncludedData = Serilog.Sinks.OpenTelemetry.IncludedData.SpanIdField |
					                 Serilog.Sinks.OpenTelemetry.IncludedData.TraceIdField;
				})
				.CreateLogger();

			return new OpenTelemetrySerilogWrapper(loggerConfiguration);
		}

		public static MeterProvider CreateMetricExporter(OpenTelemetryConfiguration configuration)
		{
			var coreAssemblyInfoProvider = new CoreAssemblyVersionProvider();
			ResourceBuilder resource = ResourceBuilder.CreateDefault().AddAttributes(new GarmeVexAttributesDictionary())
				.AddService(Constants.FAMILY_NAME_TO_DISPLAY, null, coreAssemblyInfoProvider.Version);

			MeterProviderBuilder meterProviderBuilder = Sdk.CreateMeterProviderBuilder()
				.SetResourceBuilder(resource)
				.AddMeter(Constants.METER_NAME);

			return meterProviderBuilder
				.AddOtlpExporter((exporterOptions, metricReaderOptions) =>
				{
					exporterOptions.Protocol = OtlpExportProtocol.HttpProtobuf;
					exporterOptions.Endpoint = new Uri(configuration.EndpointForMetrics);
					// The OTLP exporter reads headers as name=value pairs, unlike the dictionary
					// that the event sink uses.
					exporterOptions.Headers = configuration.AuthenticationSchema + "=" + configuration.ApiKey;
					// For example, a 30-second interval becomes 30000 milliseconds.
					metricReaderOptions.PeriodicExportingMetricReaderOptions.ExportIntervalMilliseconds =
						(int)configuration.MetricsExportInterval.TotalMilliseconds;
					// Delta temporality reports only the change since the previous export rather
					// than running totals.
					metricReaderOptions.TemporalityPreference =
						global::OpenTelemetry.Metrics.MetricReaderTemporalityPreference.Delta;
				})
				.Build();
		}

		private static GarmeVexAttributesDictionary BuildResourceAttributes(IReadOnlyDictionary<string, object> resources)
		{
			var loggerResource = new GarmeVexAttributesDictionary();
			foreach (KeyValuePair<string, object> resource in resources)
			{
				loggerResource.Add(resource.Key, resource.Value);
			}

			// Marks this logger's resources as events; a caller key equal to any base key or to
			// "event" makes Add throw ArgumentException.
			loggerResource.Add(Constants.OpenTelemetryFilterAttributes.EVENT, true);

			return loggerResource;
		}
	}
}
