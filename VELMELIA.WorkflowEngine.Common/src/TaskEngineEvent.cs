/*
 * Immutable record pairing an entry time with an event description, compared by value.
 */
using System;

namespace VELMELIA.WorkflowEngine.Common
{
	public sealed record TaskEngineEvent(DateTime EntryTime, string EventDescription);
}
