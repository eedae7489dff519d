/*
 * Immutable value record of one audit log line: its id, the time it was written, and the event
 * text.
 */
namespace VELMELIA.WorkflowEngine.Common
{
    using System;

    public sealed record AuditLogEntry(Int32 ID, DateTime EntryTime, String EventDescription);
}
