/*
 * Byte workflow status codes with display Descriptions. InProgress and Completed take 2 and 3
 * implicitly, Cancel follows Cancelled as 21, and 4, 6 and 8 are not defined here.
 */
using System.ComponentModel;

namespace VELMELIA.WorkflowEngine.Common
{
    public enum WorkflowStatus : byte
    {
        [Description("Queued")] Queued = 1,
        [Description("In Progress")] InProgress,
        [Description("Completed")] Completed,
        [Description("Paused")] Paused = 5,
        [Description("Unable To Dequeue Task")] UnableToDequeueTask = 7,

        [Description("Failed")] Failed = 10,

        [Description("Cancelled")] Cancelled = 20,
        [Description("Cancel")] Cancel,
        [Description("Unpause")] UnPause = 85,
    }
}
