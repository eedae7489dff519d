/*
 * Outcome of sending a notification: success flag, recipients and reply text.
 */
using System.Diagnostics;

namespace IXVARO.EdaData.Management
{
    [DebuggerDisplay("Success:{Success}")]
    public sealed class EmailNotificationResult
    {
        public string EmailAddresses { get; init; }

        public string ReplyMessage { get; init; }

        public bool Success { get; init; }
    }
}
