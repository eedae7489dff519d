using VELMELIA.GenUtils.Sql;
using VELMELIA.WorkflowEngine.Common;

namespace VELMELIA.WorkflowEngine.Api
{
    /// <summary>
    ///   Interface providing access to major functionality of the workflow engine.
    /// </summary>
    public interface IWorkflowEngineManager
    {
        /// <summary>
        ///   Gets the active jobs manager.
        /// </summary>
        IWorkflowActiveJobsManager GetActiveJobsManager();

        /// <summary>
        ///   Gets a manager object that allows access to wwf environment, such as workspaces.
        /// </summary>
        /// <returns>The environment manager.</returns>
        IWorkflowEnvironmentManager GetEnvironmentManager();

        /// <summary>
        ///   Gets wwf development tools interface containing classes to be used by wwf designer and wwf test tool.
        /// </summary>
        IWorkflowDeveloperTools GetDevTools();
    }
}
