namespace VELMELIA.WorkflowEngine.Api
{
    /// <summary>
    /// Entry point to the development tools, which are obtained from the engine manager.
    /// </summary>
    public interface IWorkflowDeveloperTools
    {
        /// <summary>
        /// Creates a dev tools executor object from the specified workflow information.
        /// </summary>
        /// <param name="workflowInfo">The workflow information.</param>
        /// <returns>The dev tools executor.</returns>
        IActiveWorkflowDevExecutor GetWorkflowExecutor(IWorkflowInfo workflowInfo);
    }
}
