namespace IXVARO.EdaData.Communication;

using System;

/// <summary>
/// One row of the CommunicationItems table (a chat message, call, SMS, ... from a phone extraction).
/// </summary>
public class CommunicationItem
{
    public int InventoryId { get; init; }
    /// <summary>
    /// Strings default to empty rather than null, so an unset column reads as empty.
    /// </summary>
    public string EntryId { get; init; } = string.Empty;
    public CommunicationType CommunicationType { get; init; }
    public string Imei { get; init; } = string.Empty;
    public string DailyThreadId { get; init; } = string.Empty;
    public string MasterThreadId { get; init; } = string.Empty;
    public string Application { get; init; } = string.Empty;
    public string Subject { get; init; } = string.Empty;
    public string From { get; init; } = string.Empty;
    public string ContactFrom { get; init; } = string.Empty;
    public string To { get; init; } = string.Empty;
    public string ContactTo { get; init; } = string.Empty;
    /// <summary>
    /// Unlike the strings, which default to empty, DateSent can be null.
    /// </summary>
    public DateTime? DateSent { get; init; }
    public string CallDuration { get; init; } = string.Empty;
    public string Status { get; init; } = string.Empty;
    public bool Deleted { get; init; }
}
