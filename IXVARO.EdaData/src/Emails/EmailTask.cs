/*
 * Init-only task record for one inventory item covering ownership, delegation, dates, priority,
 * status and progress. Every date is nullable, so unset dates stay null.
 */
namespace IXVARO.EdaData.Emails;

using System;
using System.Diagnostics;

[DebuggerDisplay("{InventoryId} {Owner}")]
public sealed class EmailTask
{
    #region Properties

    public long ActualWork { get; init; }

    public DateTime? CommonEndTime { get; init; }

    public DateTime? CommonStartTime { get; init; }

    public string Companies { get; init; }

    public DateTime? CompletedDate { get; init; }

    public string DelegationState { get; init; }

    public string Delegator { get; init; }

    public DateTime? DueDate { get; init; }

    public int InventoryId { get; init; }

    public bool IsTaskCompleted { get; init; }

    public bool IsTeamTask { get; init; }

    public string Owner { get; init; }

    public string Ownership { get; init; }

    /// <summary>
    /// PercentComplete is a double, while ActualWork and TotalWork are long values, and nothing
    /// here bounds them or ties them together.
    /// </summary>
    public double PercentComplete { get; init; }

    public string Priority { get; init; }

    public DateTime? StartDate { get; init; }

    public string Status { get; init; }

    public string TaskType { get; init; }

    public long TotalWork { get; init; }

    #endregion Properties
}
