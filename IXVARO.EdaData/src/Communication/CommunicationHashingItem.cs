/*
 * Carries one communication's fields, its custodian and inventory ids and its attachment hashes as
 * a mostly init-only record. The two thread ids and the three hash strings are the only settable
 * members, so they can be filled in after the item is built.
 */
namespace IXVARO.EdaData.Communication;

using System;
using System.Collections.Generic;

public class CommunicationHashingItem
{
    /// <summary>
    /// Starts as an empty list rather than null, and the list itself stays mutable even though the
    /// property can only be assigned at creation.
    /// </summary>
    public ICollection<string> AttachmentHashes { get; init; } = new List<string>();

    /// <summary>
    /// CallDuration is kept as text, not a TimeSpan, and every string property here starts empty
    /// rather than null.
    /// </summary>
    public string CallDuration { get; init; } = string.Empty;
    public string CompositeName { get; init; } = string.Empty;
    public CommunicationType CommunicationType { get; init; }
    public int CustodianId { get; init; }

    public string DailyThreadId { get; set; } = string.Empty;

    public DateTime? DateSent { get; init; }

    public string EntryId { get; init; } = string.Empty;

    public string From { get; init; } = string.Empty;

    public string Hash { get; set; } = string.Empty;

    public int InventoryId { get; init; }

    public string MasterThreadId { get; set; } = string.Empty;

    public string Md5Hash { get; set; } = string.Empty;

    public string Sha1Hash { get; set; } = string.Empty;

    public long Size { get; init; }

    public string Subject { get; init; } = string.Empty;

    public string Text { get; init; } = string.Empty;

    public string To { get; init; } = string.Empty;
}
