/*
 * Persists telemetry to a JSON log file under the configured transfers data path. The adapter
 * turns each metric or event into a text line, and a private Serilog logger writes it. Writes pass
 * through the Async wrapper, so both send methods return completed tasks without waiting on disk
 * I/O. Dispose disposes that logger, which the sink owns.
 */
using Relativity.TransferApi.Core.Interfaces.Telemetry;
using Relativity.TransferApi.Core.Interfaces.Telemetry.Sinks.File;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Serilog;
using Serilog.Core;
using Serilog.Formatting.Json;
using Serilog.Sinks.File;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Relativity.TransferApi.Core.Telemetry.Sinks.File
{
	internal sealed class FileTelemetrySink : TransferApi.Interfaces.Telemetry.ITelemetrySink
	{
		/// <summary>
		/// 100 MiB is 104,857,600 bytes. When a file reaches this size, rollOnFileSizeLimit starts
		/// a new file instead of halting writes, and files also roll daily.
		/// </summary>
		private static readonly long _MAX_FILE_SIZE_IN_BYTES = (long)ByteSizeLib.ByteSize.FromMebiBytes(100).Bytes;

		private readonly IFileTelemetryAdapter _fileTelemetryAdapter;
		private readonly Logger _logger;

		public FileTelemetrySink(IFileTelemetryAdapter fileTelemetryAdapter, IConfigurationProvider configurationProvider)
		{
			_fileTelemetryAdapter = fileTelemetryAdapter;

			string filePath =  Path.Combine(configurationProvider.TransfersDataPath, "telemetry.log");
			// The Information minimum level matches the Information calls below, so every adapted
			// line passes the level filter.
			_logger = new LoggerConfiguration()
				.MinimumLevel.Information()
				.WriteTo.Async(x => x.File(new JsonFormatter(), filePath, fileSizeLimitBytes: _MAX_FILE_SIZE_IN_BYTES, rollingInterval: RollingInterval.Day, rollOnFileSizeLimit: true))
				.CreateLogger();
		}

		public Task SendMetricsAsync(IEnumerable<TransferApi.Interfaces.Telemetry.ITelemetryMetric> metrics)
		{
			// Each metric becomes its own log entry, so one batch produces as many lines as it has
			// metrics.
			foreach (TransferApi.Interfaces.Telemetry.ITelemetryMetric item in metrics)
			{
				string value = _fileTelemetryAdapter.Adapt(item);
				_logger.Information(value);
			}

			return Task.CompletedTask;
		}

		public Task SendEventAsync(TransferApi.Interfaces.Telemetry.ITelemetryEvent telemetryEvent)
		{
			string value = _fileTelemetryAdapter.Adapt(telemetryEvent);
			_logger.Information(value);

			return Task.CompletedTask;
		}

		public void Dispose() => _logger?.Dispose();
	}
}
