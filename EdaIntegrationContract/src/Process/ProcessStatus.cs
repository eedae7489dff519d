/*
 * Lists the state values for sources and processing, each with display text from a Description
 * attribute where one is given. ISource exposes AnalysisStates, InventoryStates and SourceStates
 * as enums, while ISourceInfo carries them as strings.
 */
using System.ComponentModel;

namespace EdaIntegrationContract.Process
{
    /// <summary>
    /// None has no Description attribute and, as the first member, has the value 0.
    /// </summary>
    public enum AnalysisStates
    {
        None,
        [Description("Analysis Pending")] Pending,
        [Description("Analysis In Progress")] InProgress,
        [Description("Analysis Complete")] Complete
    }

    /// <summary>
    /// Display text differs from some names: Unconfigured shows as Uncommitted and Complete as
    /// Ready For Analysis.
    /// </summary>
    public enum InventoryStates
    {
        [Description("Uncommitted")]
        Unconfigured,
        [Description("Inventory Pending")]
        Pending,
        [Description("Inventory In Progress")]
        InProgress,
        [Description("Inventory Aborted")]
        Aborted,
        [Description("Ready For Analysis")]
        Complete
    }

    /// <summary>
    /// Values run 0 to 4 in declaration order.
    /// </summary>
    public enum ProcessingStatus
    {
        [Description("Working")] Working,
        [Description("Pending")] Pending,
        [Description("Complete")] Complete,
        [Description("Suspended")] Suspended,
        [Description("Blacklisted")] Blacklisted
    }

    /// <summary>
    /// Previous, Final and Updated carry no Description attribute; they follow DeleteFailed as
    /// values 6, 7 and 8.
    /// </summary>
    public enum SourceStates
    {
        [Description("Pending")]
        Pending,
        [Description("In Progress")]
        InProgress,
        [Description("Failed")]
        Failed,
        [Description("Complete")]
        Complete,
        [Description("Delete Pending")] DeletePending,
        [Description("Delete Failed")] DeleteFailed,
        Previous,
        Final,
        Updated
    }
}
