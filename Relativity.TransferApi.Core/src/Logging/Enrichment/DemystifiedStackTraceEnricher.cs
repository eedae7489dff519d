/*
 * Rewrites each logged exception's stack trace into a more readable form in place; events without
 * an exception are left alone.
 */
using System.Diagnostics;
using Serilog.Core;
using Serilog.Events;

namespace Relativity.TransferApi.Core.Logging.Enrichment
{
	internal class DemystifiedStackTraceEnricher : ILogEventEnricher
	{
		public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
		{
			logEvent.Exception?.Demystify();
		}
	}
}
