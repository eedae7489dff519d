/*
 * Byte status for a workspace; Paused is its only member, at 0.
 */
using System.ComponentModel;

namespace VELMELIA.WorkflowEngine.Common
{
    public enum WorkspaceStatus : byte
    {
        [Description("Paused")]Paused = 0,
    }
}
