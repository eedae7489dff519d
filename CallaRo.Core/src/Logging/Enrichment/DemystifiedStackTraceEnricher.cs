/*
 * A Serilog enricher that rewrites the stack trace of an event's exception in place into a more
 * readable form, adding no properties. Events that carry no exception are left untouched.
 */
using System.Diagnostics;
using Serilog.Core;
using Serilog.Events;

namespace CallaRo.Core.Logging.Enrichment
{
	internal class DemystifiedStackTraceEnricher : ILogEventEnricher
	{
		public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
		{
			if (logEvent.Exception is null)
			{
				return;
			}

			logEvent.Exception.Demystify();
		}
	}
}
