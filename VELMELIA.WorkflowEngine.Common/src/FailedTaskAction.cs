/*
 * Byte-backed choices after a task fails: retry it, stop the workflow, or start the next task.
 */
using System.ComponentModel;

namespace VELMELIA.WorkflowEngine.Common
{
    public enum FailedTaskAction : byte
    {
        [Description("Retry")]Retry = 1,
        [Description("Stop Workflow")]StopWorkflow = 2,
        [Description("Start Next Task")]NextTask = 3
    }
}
