/*
 * Init-only display form of a notification rule, adding ScopeName beside the raw Scope value.
 */
using System.Diagnostics;

namespace IXVARO.EdaData.Management
{
    [DebuggerDisplay("{Id}")]
    public sealed class EmailNotificationDisplayData
    {
        public string EmailAddresses { get; init; }

        public int EventType { get; init; }

        public int Id { get; init; }

        public string Scope { get; init; }

        public string ScopeName { get; init; }
    }
}
