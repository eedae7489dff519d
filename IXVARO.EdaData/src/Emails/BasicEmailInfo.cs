/*
 * Immutable subset of an email's header fields. Recipients and attachments are single strings
 * rather than lists, and Sent is non-nullable, unlike Email.Sent.
 */
using System;
using System.Diagnostics;

namespace IXVARO.EdaData.Emails;

[DebuggerDisplay("{ConversationIndex}: {Subject}")]
public sealed class BasicEmailInfo
{
    #region Properties

    public string Attachments { get; init; }

    public string Bcc { get; init; }

    public string Cc { get; init; }

    public string ConversationIndex { get; init; }

    public string From { get; init; }

    public DateTime Sent { get; init; }

    public string Subject { get; init; }

    public string To { get; init; }
    #endregion Properties
}
