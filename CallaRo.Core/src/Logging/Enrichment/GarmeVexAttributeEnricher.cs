/*
 * Stamps every log event with a fixed set of properties. It adds each entry from a default
 * attribute dictionary, then the client name, the workspace id and constant system and component
 * values. Because AddPropertyIfAbsent never overwrites, a property already on the event wins. A
 * default-dictionary entry also wins over a later property added here under the same key.
 */
using System.Collections.Generic;
using CallaRo.Core.Logging;
using CallaRo.Core.Telemetry;
using Serilog.Core;
using Serilog.Events;

namespace CallaRo.Core.Logging.Enrichment
{
	internal class GarmeVexAttributeEnricher : ILogEventEnricher
	{
		private readonly string _clientName;
		private readonly int _workspaceId;

		/// <summary>
		/// Each enricher instance builds its own dictionary once and reuses it for every event.
		/// </summary>
		private readonly IReadOnlyDictionary<string, object> _defaultAttributes = new GarmeVexAttributesDictionary();

		public GarmeVexAttributeEnricher(string clientName, int workspaceId)
		{
			this._workspaceId = workspaceId;
			this._clientName = clientName;
		}

		public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
		{
			foreach (KeyValuePair<string, object> defaultAttribute in this._defaultAttributes)
			{
				// Each value is wrapped as a scalar, so a complex object would be logged through
				// its plain value rather than destructured.
				logEvent.AddPropertyIfAbsent(new LogEventProperty(defaultAttribute.Key, new ScalarValue(defaultAttribute.Value)));
			}

			logEvent.AddPropertyIfAbsent(new LogEventProperty("transfer_sdk.client.name", new ScalarValue(this._clientName)));
			logEvent.AddPropertyIfAbsent(new LogEventProperty("r1.workspace.id", new ScalarValue(this._workspaceId)));
			logEvent.AddPropertyIfAbsent(new LogEventProperty(LoggerProperty.System, new ScalarValue("Transfer")));
			logEvent.AddPropertyIfAbsent(new LogEventProperty(LoggerProperty.Component, new ScalarValue("TransferSDK")));
		}
	}
}
