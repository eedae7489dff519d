/*
 * Byte-backed task status codes, each with a display Description. Values fall into numbered
 * blocks: 1 to 5 for normal progress, 10 and 11 for failures, 15 for licensing, 20 to 22 for
 * cancelling, 30 to 32 for stopping, and 40 and 42 for killing.
 */
using System.ComponentModel;

namespace VELMELIA.WorkflowEngine.Common
{
    public enum TaskWorkStatus : byte
    {
        [Description("Queued")] Queued = 1,
        /// <summary>
        /// Unnumbered members follow the previous value, so InProgress is 2 and Paused is 5.
        /// </summary>
        [Description("In Progress")] InProgress,
        [Description("Completed")] Completed,
        [Description("Timed Out")] TimedOut,
        [Description("Paused")] Paused,

        [Description("Failed")] Failed = 10,
        [Description("End Workflow")] FailedStopWorkflow,

        [Description("Unable To Obtain License")] LicenseFailure = 15,

        [Description("Cancelled")] Cancelled = 20,
        [Description("Cancel")] Cancel,
        [Description("Pending Cancel")] PendingCancel,

        [Description("Stopped")] Stopped = 30,
        [Description("Stop")] Stop,
        [Description("Pending Stop")] PendingStop,

        [Description("Killed")] Killed = 40,
        [Description("Pending Kill")] PendingKill = 42,
    }
}
