namespace VELMELIA.WorkflowEngine.Common;

/// <summary>
/// Ordering and priority level for active workflows.
/// </summary>
public static class PriorityLevel
{
    /// <summary>Level for workflows that have been escalated.</summary>
    public const int Elevated = 100_000;

    /// <summary>Level for workflows that have a high importance.</summary>
    public const int High = 10_000;

    /// <summary>Level for workflows that have a higher importance.</summary>
    public const int Highest = 1000;

    /// <summary>Level for workflows that have a low importance.</summary>
    public const int Low = 10_000_000;

    /// <summary>Level for workflows that have the lowest priority.</summary>
    public const int Lowest = 100_000_000;

    /// <summary>Level for workflows that have normal priority.</summary>
    public const int Normal = 1_000_000;
}
