/*
 * Sends telemetry events through a Serilog-based OpenTelemetry wrapper and disposes that wrapper.
 * For each event it adds every attribute to the wrapper and then sends. Any exception is logged as
 * a warning instead of reaching the caller.
 */
using System;
using System.Linq;
using CallaRo.Core.Interfaces.Telemetry;
using Serilog;
namespace CallaRo.Core.Telemetry
{
    internal class TelemetryService : ITelemetryService, IDisposable
    {
        private readonly ILogger _logger;
        private readonly IOpenTelemetrySerilogWrapper _openTelemetrySerilogWrapper;
        private bool _disposed;

        public TelemetryService(IOpenTelemetrySerilogWrapper openTelemetrySerilogWrapper, ILogger logger)
        {
            _openTelemetrySerilogWrapper = openTelemetrySerilogWrapper;
            _logger = logger;
        }
        
        public void SendEvent(TelemetryEvent telemetryEvent)
        {
            try
            {
                GetLoggerEnrichedWithAttributesFrom(telemetryEvent).SendEvent();
            }
            catch(Exception exception) 
            {
                _logger.Warning(exception, "Failed to send {Name} telemetry event (part of {JobId})", telemetryEvent.Name, telemetryEvent.JobId);
            }
        }
        
        public void Dispose()
        {
            // Repeat calls return early, so the wrapper is disposed at most once.
            if (_disposed)
            {
                return;
            }

            _openTelemetrySerilogWrapper?.Dispose();

            _disposed = true;
        }

        private IOpenTelemetrySerilogWrapper GetLoggerEnrichedWithAttributesFrom(TelemetryEvent telemetryEvent)
        {
            // Aggregate starts from the stored wrapper and passes each AddAttribute result to the
            // next step. An event with no attributes is sent through the stored wrapper as is.
            return telemetryEvent.Attributes.Aggregate(_openTelemetrySerilogWrapper,
                (l, attribute) => l.AddAttribute(attribute.Key, attribute.Value));
        }
    }
}
