/*
 * Notification rule mapping an event type and a scope to a string of email addresses.
 */
using System.Diagnostics;

namespace IXVARO.EdaData.Management
{
    [DebuggerDisplay("{Id}")]
    public sealed class EmailNotification
    {
        public const string AllCases = "All Cases";

        public string EmailAddresses { get; set; }

        public int EventType { get; set; }

        public int Id { get; init; }

        public string Scope { get; set; }
    }
}
