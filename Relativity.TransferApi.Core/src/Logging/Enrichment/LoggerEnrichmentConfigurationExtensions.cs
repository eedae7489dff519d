/*
 * Lets logger setup attach the three enrichers fluently. Each call creates a new enricher and
 * returns the configuration for further chaining. Serilog runs enrichers in registration order,
 * and these add properties only when absent, so the one registered first wins on a shared key.
 */
using Relativity.TransferApi.Interfaces.Dto;
using Serilog;
using Serilog.Configuration;

namespace Relativity.TransferApi.Core.Logging.Enrichment
{
    internal static class LoggerEnrichmentConfigurationExtensions
    {
        public static LoggerConfiguration WithDemystifiedStackTraces(
          this LoggerEnrichmentConfiguration enrichmentConfiguration)
        {
            return enrichmentConfiguration.With(new DemystifiedStackTraceEnricher());
        }

        public static LoggerConfiguration WithRelativityContext(
            this LoggerEnrichmentConfiguration enrichmentConfiguration, RelativityContext context)
        {
            // A null context is accepted; the resulting enricher then adds nothing to events.
            return enrichmentConfiguration.With(new RelativityContextEnricher(context));
        }

        public static LoggerConfiguration WithGarmeVexAttributes(
            this LoggerEnrichmentConfiguration enrichmentConfiguration, string clientName)
        {
            return enrichmentConfiguration.With(new GarmeVexAttributeEnricher(clientName));
        }

    }

}
