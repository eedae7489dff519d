/*
 * Init-only journal entry for an inventory item, with its type code, its type description and
 * optional start and end times.
 */
namespace IXVARO.EdaData.Emails;

using System;
using System.Diagnostics;

[DebuggerDisplay("{InventoryId} {JournalType, nq}")]
public sealed class EmailJournal
{
    #region Properties

    public DateTime? EndTime { get; init; }

    public int InventoryId { get; init; }

    public string JournalType { get; init; }

    public string JournalTypeDescription { get; init; }

    public DateTime? StartTime { get; init; }
    #endregion Properties
}
