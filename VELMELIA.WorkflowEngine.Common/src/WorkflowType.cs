/*
 * Byte codes for what starts a workflow, spaced by tens. WorkflowTypeConfiguration parses a time
 * setting only for the absolute and periodic kinds.
 */
using System.ComponentModel;

namespace VELMELIA.WorkflowEngine.Common
{
    public enum WorkflowType : byte
    {
        [Description("User Initiated")]UserInitiated = 0,
        [Description("Absolute Time Initiated")]AbsoluteTimeInitiated = 10,
        [Description("Periodic Time Initiated")]PeriodicTimeInitiated = 20,
        [Description("Data Initiated")]DataInitiated = 30,
    }
}
