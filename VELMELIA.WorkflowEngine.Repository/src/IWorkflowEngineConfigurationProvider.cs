/*
 * Exposes the engine-wide WorkflowEngineConfiguration and a call that starts refreshing it.
 */
using VELMELIA.WorkflowEngine.Common;

namespace VELMELIA.WorkflowEngine.Repository
{
    public interface IWorkflowEngineConfigurationProvider
    {
        WorkflowEngineConfiguration GetWorkflowEngineConfiguration();
        void StartConfigurationRefresh();
    }
}
