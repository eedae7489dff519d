/*
 * Builds the Serilog pipelines for one transfer job. A base logger writes asynchronously to a
 * size- and day-rolled compact JSON file in the job's own directory and to the OTLP logs endpoint.
 * The transfer SDK logger adds job, run, client and exception details and forwards its events to
 * the base logger; the TAPI logger forwards events unchanged. A separate OpenTelemetry logger
 * ships Information-level events with resource attributes and its own header. Disposing the
 * factory disposes all four loggers.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using CallaRo.Core.Extensions;
using CallaRo.Core.Logging.Authentication;
using CallaRo.Core.Logging.Enrichment;
using CallaRo.Core.Telemetry;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Serilog.Exceptions;
using Serilog.Exceptions.Core;
using Serilog.Exceptions.Destructurers;
using Serilog.Exceptions.Filters;
using Serilog.Formatting.Compact;
using Serilog.Sinks.OpenTelemetry;

namespace CallaRo.Core.Logging
{
	[ExcludeFromCodeCoverage]
	internal sealed class LoggerFactory : IDisposable
	{
		/// <summary>
		/// When the file reaches this size, rollOnFileSizeLimit starts a new numbered file rather
		/// than stopping writes.
		/// </summary>
		private const long _LOG_SIZE_LIMIT = 100 * 1024 * 1024; // 100 MB

		private readonly Logger _logger;
		private readonly Logger _tapiLogger;
		private readonly Logger _transferSdkLogger;

		/// <summary>
		/// These property names are dropped whenever exception details are destructured, through
		/// the filter built in CreateTransferSdkLogger.
		/// </summary>
		private readonly System.Collections.Generic.IEnumerable<string> _propertiesContainingPii = new[]
		{
			"RequestMessage",
		};

		public LoggerFactory(
			Configuration configuration,
			string clientName,
			Guid transferJobId,
			int workspaceId)
		{
			// The base logger must exist first, because both forwarding loggers take it as their
			// sink.
			this._logger = CreateLogger(configuration, transferJobId);
			this._transferSdkLogger = this.CreateTransferSdkLogger(this._logger, clientName, transferJobId, workspaceId);
			this._tapiLogger = CreateTapiLogger(this._logger);
			this.OpenTelemetryLogger = CreateOpenTelemetryLogger(configuration, clientName, workspaceId);
		}

		public ILogger TransferSdkLogger => this._transferSdkLogger;

		public ILogger TapiLogger => this._tapiLogger;

		public Logger OpenTelemetryLogger { get; }

		/// <summary>
		/// The forwarding loggers are disposed before the base logger they write into. An
		/// IOException whose Win32 code matches the disk-full constant is swallowed, so a full disk
		/// does not fail disposal.
		/// </summary>
		public void Dispose()
		{
			try
			{
				this._transferSdkLogger.Dispose();
				this._tapiLogger.Dispose();
				this._logger.Dispose();
				this.OpenTelemetryLogger.Dispose();
			}
			catch (IOException ioexception) when (HrResultHelper.Win32NativeErrorCodeFromHResult(ioexception.HResult) == Constants.DISK_FULL_ERROR_CODE)
			{
			}
		}

		private static Logger CreateLogger(Configuration configuration, Guid transferJobId)
		{
			return new LoggerConfiguration()
				.MinimumLevel.Information()
				.WriteTo.Async(c =>
				{
					c.File(
						new CompactJsonFormatter(),
						Path.Combine(Constants.LogDirectory, transferJobId.ToString(), "transfer.log"),
						LogEventLevel.Verbose,
						_LOG_SIZE_LIMIT,
						rollingInterval: RollingInterval.Day,
						rollOnFileSizeLimit: true);
				})
				.WriteTo.OpenTelemetry(x =>
				{
					x.Endpoint = GetGarmeVexLogsEndpoint(configuration);
					// The header name is the configured authorization scheme and its value is the
					// token; the OpenTelemetry logger below uses a fixed apikey header instead.
					x.Headers.Add(configuration.AuthorizationSchema, configuration.OpenTelemetryAccessToken);
					x.Protocol = OtlpProtocol.HttpProtobuf;
					x.IncludedData = IncludedData.MessageTemplateRenderingsAttribute;
				})
				.CreateLogger();
		}

		private Logger CreateTransferSdkLogger(ILogger logger, string clientName, Guid transferJobId, int workspaceId)
		{
			// A fresh RunId is generated for each factory, so two factories for the same job still
			// log distinct run ids.
			return new LoggerConfiguration()
				.Enrich.WithProperty(LoggerProperty.CorrelationId, transferJobId)
				.Enrich.WithProperty("job.id", transferJobId)
				.Enrich.WithProperty(LoggerProperty.RunId, Guid.NewGuid())
				.Enrich.WithGarmeVexAttributes(clientName, workspaceId)
				.Enrich.WithDemystifiedStackTraces()
				.Enrich.WithEnvironmentName()
				.Enrich.WithMachineName()
				.Enrich.WithExceptionDetails(new DestructuringOptionsBuilder()
					// The plain ExceptionDestructurer lists the event-log exception types, which Mono's
					// System.Core lacks; exceptions it would take are destructured by reflection instead.
					.WithDestructurers(DestructuringOptionsBuilder.DefaultDestructurers.Where(x => x.GetType() != typeof(ExceptionDestructurer)))
					.WithFilter(new CompositeExceptionPropertyFilter(this._propertiesContainingPii
						.Select(x => new IgnorePropertyByNameExceptionFilter(x))
						.ToArray<IExceptionPropertyFilter>())))
				.WriteTo.Logger(logger: logger, restrictedToMinimumLevel: LogEventLevel.Verbose)
				.CreateLogger();
		}

		private static Logger CreateTapiLogger(ILogger logger)
		{
			return new LoggerConfiguration()
				.WriteTo.Logger(logger: logger, restrictedToMinimumLevel: LogEventLevel.Verbose)
				.CreateLogger();
		}

		private static Logger CreateOpenTelemetryLogger(Configuration configuration, string clientName, int workspaceId)
		{
			return new LoggerConfiguration()
				.MinimumLevel.Information()
				.WriteTo.OpenTelemetry(x =>
				{
					x.Endpoint = GetGarmeVexLogsEndpoint(configuration);
					// Unlike the base logger, this one attaches resource attributes and sends
					// trace and span id fields instead of message template renderings.
					x.Headers.Add("apikey", configuration.OpenTelemetryAccessToken);
					x.Protocol = OtlpProtocol.HttpProtobuf;
					x.ResourceAttributes = CreateAttributes(clientName, workspaceId, configuration.InstanceIdentifier);
					x.IncludedData = IncludedData.TraceIdField | IncludedData.SpanIdField;
				})
				.CreateLogger();
		}

		private static GarmeVexAttributesDictionary CreateAttributes(string clientName, int workspaceId, string instanceIdentifier)
		{
			GarmeVexAttributesDictionary attributes = new()
			{
				{ "transfer_sdk.client.name", clientName },
				{ "r1.workspace.id", workspaceId },
				{ "garmevex.data_retention.export_for_reporting", true },
				{ "event", true },
			};

			// The source id attribute is added only when an instance identifier was supplied.
			if (instanceIdentifier != null)
			{
				attributes.Add("r1.source.id", instanceIdentifier);
			}

			return attributes;
		}

		private static string GetGarmeVexLogsEndpoint(Configuration configuration)
		{
			return new Uri(ExtractBaseAddress(configuration.OpenTelemetryAddress), "/garmevex/v1/logs").ToString();
		}

		private static Uri ExtractBaseAddress(string host)
		{
			// A relative or malformed address throws during construction, before any logger is
			// created.
			if (!Uri.TryCreate(host, UriKind.Absolute, out Uri baseAddress))
			{
				throw new InvalidOperationException("Failed to extract GarmeVex base address.");
			}

			return baseAddress;
		}
	}
}
