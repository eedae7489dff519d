/*
 * Serilog enricher that stamps each log event with a fixed set of identifying properties: system,
 * component, assembly version, application GUID, team id and service name. The sink factory
 * attaches it through the enrichment extension when it wraps a sink's logger.
 */
using CallaRo.Core.Interfaces.Utility;
using CallaRo.TelemetrySinks.OpenTelemetry;
using CallaRo.TelemetrySinks.Utility;
using Serilog.Core;
using Serilog.Events;
using Resources = CallaRo.Core.Properties.Resources;
using Constants = CallaRo.TelemetrySinks.OpenTelemetry.Constants;

namespace CallaRo.TelemetrySinks.Logging
{
	internal class GarmeVexAttributeEnricher : ILogEventEnricher
	{
		private const string _SYSTEM_ATTRIBUTE_VALUE = "Transfer";
		private const string _SYSTEM_ATTRIBUTE_NAME = "System";
		private const string _COMPONENT_ATTRIBUTE_NAME = "Component";
		/// <summary>
		/// Created once for the type; its version comes from this telemetry assembly's name.
		/// </summary>
		private static readonly IAssemblyInfoProvider _ASSEMBLY_INFO_PROVIDER = new TelemetrySinksAssemblyInfoProvider();

		/// <inheritdoc />
		public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
		{
			// AddPropertyIfAbsent keeps any value already on the event, so a property the caller
			// set under the same name wins over these defaults.
			logEvent.AddPropertyIfAbsent(new LogEventProperty(_SYSTEM_ATTRIBUTE_NAME,
				new ScalarValue(_SYSTEM_ATTRIBUTE_VALUE)));
			logEvent.AddPropertyIfAbsent(new LogEventProperty(_COMPONENT_ATTRIBUTE_NAME,
				new ScalarValue(Operation.TelemetrySinks)));
			logEvent.AddPropertyIfAbsent(new LogEventProperty(Constants.GarmeVex.AppVersion,
				new ScalarValue(_ASSEMBLY_INFO_PROVIDER.Version.ToString())));
			logEvent.AddPropertyIfAbsent(new LogEventProperty(Constants.GarmeVex.AppGuid,
				new ScalarValue(Constants.APP_GUID)));
			logEvent.AddPropertyIfAbsent(new LogEventProperty(Constants.GarmeVex.TeamId, new ScalarValue(Constants.Team.ID)));
			logEvent.AddPropertyIfAbsent(new LogEventProperty(
				Constants.OpenTelemetryFilterAttributes.SERVICE_NAME_KEY,
				new ScalarValue(Constants.FAMILY_NAME_TO_DISPLACE)));
		}
	}
}
