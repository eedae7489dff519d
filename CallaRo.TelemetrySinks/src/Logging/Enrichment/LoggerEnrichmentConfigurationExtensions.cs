/*
 * Registers the enricher that stamps every log event with fixed system, component, version and
 * service attributes.
 */
using Serilog;
using Serilog.Configuration;

namespace CallaRo.TelemetrySinks.Logging.Enrichment
{
	internal static class LoggerEnrichmentConfigurationExtensions
	{
		public static LoggerConfiguration WithGarmeVexAttributes(this LoggerEnrichmentConfiguration enrichmentConfiguration)
		{
			return enrichmentConfiguration.With(new GarmeVexAttributeEnricher());
		}
	}
}
