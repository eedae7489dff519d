namespace VELMELIA.WorkflowEngine.Common
{
    /// <summary>
    /// Workspace state; HoldApplied tells whether the status has taken effect.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{Workspace}, {Status}")] 
    public sealed class WorkspaceHold
    {
        /// <summary>
        /// Starts as not applied, stamped with the current UTC time.
        /// </summary>
        public WorkspaceHold(string workspace, WorkspaceStatus status) : this(workspace, status, false, System.DateTime.UtcNow)
        {
        }

        public WorkspaceHold(string workspace, WorkspaceStatus status, bool holdApplied, System.DateTime lastUpdate)
        {
            // No null check; Workspace may be null.
            Workspace = workspace;
            Status = status;
            HoldApplied = holdApplied;
            LastUpdate = lastUpdate;
        }

        /// <summary>
        /// Gets a value indicating whether the hold has been applied or not since the status might have changed
        /// and the consumer of this container might need to know the last time the status was applied.
        /// </summary>
        public bool HoldApplied { get; }

        /// <summary>
        /// Gets the date/time of the last update against this Workspace.
        /// </summary>
        public System.DateTime LastUpdate { get; }

        /// <summary>
        /// Gets the current status of the workspace.
        /// </summary>
        public WorkspaceStatus Status { get; }

        /// <summary>
        /// Gets the workspace name.
        /// </summary>
        public string Workspace { get; }
    }
}
