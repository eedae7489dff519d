/*
 * Provides fluent hooks so a LoggerConfiguration can chain the two custom enrichers. Each call
 * registers a new enricher instance.
 */
using Serilog;
using Serilog.Configuration;

namespace CallaRo.Core.Logging.Enrichment
{
	internal static class LoggerEnrichmentConfigurationExtensions
	{
		public static LoggerConfiguration WithDemystifiedStackTraces(this LoggerEnrichmentConfiguration enrichmentConfiguration)
		{
			return enrichmentConfiguration.With(new DemystifiedStackTraceEnricher());
		}

		public static LoggerConfiguration WithGarmeVexAttributes(this LoggerEnrichmentConfiguration enrichmentConfiguration, string clientName, int workspaceId)
		{
			return enrichmentConfiguration.With(new GarmeVexAttributeEnricher(clientName, workspaceId));
		}
	}
}
