/*
 * Copies the tenant id, tenant name and version of both the source and destination sides of a
 * context onto every log event, using keys from LoggerProperty. Without a context it does nothing.
 */
using Relativity.TransferApi.Interfaces.Dto;
using Serilog.Core;
using Serilog.Events;

namespace Relativity.TransferApi.Core.Logging.Enrichment
{
    internal class RelativityContextEnricher : ILogEventEnricher
    {
        private readonly RelativityContext _context;

        public RelativityContextEnricher(RelativityContext context)
        {
            _context = context;
        }

        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            if (_context == null)
            {
                return;
            }

            // Source and Destination are read without null checks, so a non-null context must
            // carry both. Keys already present on the event keep their existing values.
            logEvent.AddPropertyIfAbsent(new LogEventProperty(LoggerProperty.RelativitySourceTenantId, new ScalarValue(_context.Source.TenantId)));
            logEvent.AddPropertyIfAbsent(new LogEventProperty(LoggerProperty.RelativitySourceTenantName, new ScalarValue(_context.Source.TenantName)));
            // Each value is wrapped as a scalar exactly as given, so a null name or version is
            // logged as a null scalar rather than being skipped.
            logEvent.AddPropertyIfAbsent(new LogEventProperty(LoggerProperty.RelativitySourceVersion, new ScalarValue(_context.Source.Version)));

            logEvent.AddPropertyIfAbsent(new LogEventProperty(LoggerProperty.RelativityDestinationTenantId, new ScalarValue(_context.Destination.TenantId)));
            logEvent.AddPropertyIfAbsent(new LogEventProperty(LoggerProperty.RelativityDestinationTenantName, new ScalarValue(_context.Destination.TenantName)));
            logEvent.AddPropertyIfAbsent(new LogEventProperty(LoggerProperty.RelativityDestinationVersion, new ScalarValue(_context.Destination.Version)));
        }
    }
}
