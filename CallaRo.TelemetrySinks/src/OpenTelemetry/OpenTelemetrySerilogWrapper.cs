/*
 * Wraps a Serilog logger so that attributes can be chained; each AddAttribute returns a new
 * wrapper over a ForContext child and leaves this one unchanged.
 */
using System.Diagnostics.CodeAnalysis;
using Serilog.Core;

namespace CallaRo.TelemetrySinks.OpenTelemetry
{
	internal class OpenTelemetrySerilogWrapper : IOpenTelemetrySerilogWrapper
	{
		private readonly Logger _logger;

		public OpenTelemetrySerilogWrapper(Logger logger)
		{
			_logger = logger;
		}

		[SuppressMessage("Minor Code Smell", "S1905:Redundant casts should not be used",
			Justification = "Serilog has weird contract where AddAttribute returns Logger and not ILogger.")]
		public IOpenTelemetrySerilogWrapper AddAttribute(string key, object value)
		{
			var enrichedLogger = (Logger)_logger.ForContext(key, value);

			return new OpenTelemetrySerilogWrapper(enrichedLogger);
		}

		public void SendEvent()
		{
			// The empty message means the record carries only the attached properties.
			_logger.Information(string.Empty);
		}

		public void Dispose()
		{
			_logger.Dispose();
		}
	}
}
