/*
 * Init-only record of one email's stored properties, keyed by InventoryId, covering headers,
 * flags, receipts, conversation identifiers and folder markers. FromName is the only computed
 * member and derives a display name from From. Every other value is set once by an object
 * initializer.
 */
namespace IXVARO.EdaData.Emails;

using System;
using System.Diagnostics;

[DebuggerDisplay("{InventoryId}, {ConversationIndex}: {Subject}")]
public sealed class Email
{
    #region Properties

    public string Attach { get; init; }

    public string BCC { get; init; }

    public string Categories { get; init; }

    public string CC { get; init; }

    /// <summary>
    /// CodePage, IconIndex and Label are held as long, while FlagIcon, Importance and Sensitivity
    /// are held as byte.
    /// </summary>
    public long CodePage { get; init; }

    public string ContentHash { get; init; }

    public string ConversationID { get; init; }

    public string ConversationIndex { get; init; }

    public string ConversationTopic { get; init; }

    public bool DelivReceipt { get; init; }

    public string Domain { get; init; }

    public string EmailClient { get; init; }

    public string EntryId { get; init; }

    public DateTime? FlagDueBy { get; init; }

    public byte FlagIcon { get; init; }

    public string FlagStatus { get; init; }

    public string From { get; init; }

    /// <summary>
    /// Returns the text before the first '&lt;' when that character appears after position 0. For
    /// example, "Name &lt;addr&gt;" yields "Name " with its trailing space kept. A From value with
    /// no '&lt;', or one that starts with it, comes back unchanged.
    /// </summary>
    public string FromName
    {
        get
        {
            var fromName = this.From;

            if (this.From.IndexOf('<') > 0)
            {
                fromName = this.From.Substring(0, this.From.IndexOf('<'));
            }

            return fromName;
        }
    }

    public string Headers { get; init; }

    public long IconIndex { get; init; }

    public byte Importance { get; init; }

    public string InReplyToID { get; init; }

    public string IntMsgId { get; init; }

    public int InventoryId { get; init; }

    public bool IsEmailDescendant { get; init; }

    public bool IsInsert { get; init; }

    public bool IsPrivate { get; init; }

    public string Keywords { get; init; }

    public long Label { get; init; }

    public string LastVerbExecuted { get; init; }

    public DateTime? LastVerbExecutionTime { get; init; }

    public string MsgClass { get; init; }

    public bool ReadReceipt { get; init; }

    public DateTime? Received { get; init; }

    public byte Sensitivity { get; init; }

    public DateTime? Sent { get; init; }

    public string Subject { get; init; }

    public string SubjectPrefix { get; init; }

    public string To { get; init; }

    public bool UnRead { get; init; }

    public bool UnSent { get; init; }

    #endregion Properties
}
