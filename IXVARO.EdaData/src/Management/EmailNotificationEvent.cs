/*
 * Pairs an event type id with an activity id and a description.
 */
using System.Diagnostics;

namespace IXVARO.EdaData.Management
{
    [DebuggerDisplay("{Id}")]
    public sealed class EmailNotificationEvent
    {
        public int ActivityId { get; init; }

        public string Description { get; init; }

        public int EventTypeId { get; init; }
    }
}
