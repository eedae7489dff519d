using VELMELIA.GenUtils.Sql;
using VELMELIA.WorkflowEngine.Common;

namespace VELMELIA.WorkflowEngine.Api
{
    /// <summary>
    /// Interface providing access to the root entity in the workflow engine that can provide access to the major
    /// components or functionality areas of the workflow engine - initializing, managing, executing, and developing workflows.
    /// </summary>
    public interface IWorkflowEngineRoot
    {
        /// <summary>
        /// Gets the portion of the engine that allows users to initialize the engine for use - generate configuration
        /// files, initialize repositories, etc.
        /// </summary>
        /// <returns>The object which provides access to engine initialization functionality.</returns>
        IWorkflowEngineInitializer GetInitializer();

        /// <summary>
        /// Gets the manager object for the workflow engine. The manager object provides access to the major functional
        /// areas of the workflow engine.
        /// </summary>
        IWorkflowEngineManager GetManager();

        /// <summary>
        /// Gets the manager object the workflow engine. The manager object provides access to the major functional
        /// areas of the workflow engine.
        /// </summary>
        /// <param name="dbConnector">The connector for repository used.</param>
        IWorkflowEngineManager GetManager(DbConnector dbConnector);
    }
}
