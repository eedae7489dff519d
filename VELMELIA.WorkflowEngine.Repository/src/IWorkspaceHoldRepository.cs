using System.Collections.Generic;
using System.Threading.Tasks;
using VELMELIA.WorkflowEngine.Common;

namespace VELMELIA.WorkflowEngine.Repository
{
    /// <summary>
    /// Holds are keyed by workspace name, each with a WorkspaceStatus.
    /// </summary>
    public interface IWorkspaceHoldRepository
    {
        /// <summary>
        /// The status is the task status the held workspace is given.
        /// </summary>
        void AddWorkspaceHold(string workspace, WorkspaceStatus status);

        /// <summary>
        /// Asynchronously adds a workspace hold.
        /// </summary>
        /// <param name="workspace">
        /// Workspace to hold.
        /// </param>
        /// <param name="status">
        /// Task status to give the workspace.
        /// </param>
        Task AddWorkspaceHoldAsync(string workspace, WorkspaceStatus status);

        ICollection<WorkspaceHold> GetAllHolds();

        Task<ICollection<WorkspaceHold>> GetAllHoldsAsync();

        void RemoveWorkspaceHold(string workspace);

        Task RemoveWorkspaceHoldAsync(string workspace);

        /// <summary>
        /// Marks an existing hold as applied; there is no async form.
        /// </summary>
        void SetHoldIsApplied(string workspace);
    }
}
