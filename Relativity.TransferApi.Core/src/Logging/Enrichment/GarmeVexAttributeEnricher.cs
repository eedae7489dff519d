/*
 * Adds a fixed set of identifying attributes to every log event: the client name given at
 * construction, the assembly version and several constant labels.
 */
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Utility;
using Serilog.Core;
using Serilog.Events;

namespace Relativity.TransferApi.Core.Logging.Enrichment
{
	internal class GarmeVexAttributeEnricher : ILogEventEnricher
    {
        /// <summary>
        /// Static, so a single provider serves every instance; the version is still read and
        /// converted to a string on each event.
        /// </summary>
        private static readonly IAssemblyInfoProvider _ASSEMBLY_INFO_PROVIDER = new CoreAssemblyInfoProvider();

        private readonly string _clientName;

        public GarmeVexAttributeEnricher(string clientName)
        {
            _clientName = clientName;
        }

        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            // AddPropertyIfAbsent keeps any value already on the event, so a log call that sets
            // one of these keys itself overrides the value supplied here.
            logEvent.AddPropertyIfAbsent(new LogEventProperty("tapi.client.name", new ScalarValue(_clientName)));
            logEvent.AddPropertyIfAbsent(new LogEventProperty("System", new ScalarValue("Transfer")));
            logEvent.AddPropertyIfAbsent(new LogEventProperty("Component", new ScalarValue(Operation.TAPI)));
            logEvent.AddPropertyIfAbsent(new LogEventProperty("application.version", new ScalarValue(_ASSEMBLY_INFO_PROVIDER.Version.ToString())));
            logEvent.AddPropertyIfAbsent(new LogEventProperty("application.guid", new ScalarValue("00000000-0000-0000-0000-000000000000")));
            logEvent.AddPropertyIfAbsent(new LogEventProperty("r1.team.id", new ScalarValue("PTCI-1615")));
            logEvent.AddPropertyIfAbsent(new LogEventProperty("service.name", new ScalarValue("transfer-api-azure")));
        }
    }
}
