namespace VELMELIA.WorkflowEngine.Common;

/// <summary>
/// Defines the means of retrieving workflow-relevant Engine settings.
/// </summary>
public interface IConfigurationFactory
{
    /// <summary>
    /// The parameter defaults to loading from storage.
    /// </summary>
    IWorkflowEngineSettings GetWorkflowEngineSettings(bool createFromStorage = true);
}
