/*
 * Turns each repository row type into one string and back, with one Serialize and one Deserialize
 * method per type, so a string made by one is meant to be read by its partner.
 * WorkflowEngineDataSerializer implements it by passing each call to a per-type table serializer.
 */
using VELMELIA.WorkflowEngine.Common;

namespace VELMELIA.WorkflowEngine.DatabaseRepository.Serializers
{
    internal interface IWorkflowEngineDataSerializer
    {
        AgentApplicationVersionData DeserializeAgentApplicationVersions(string serializedString);

        BaseAgentLibraryPath DeserializeBaseLibraryPath(string serializedString);

        TaskDefinitionData DeserializeTaskDefinition(string serializedString);

        WorkflowDefinitionData DeserializeWorkflowDefinition(string serializedString);

        WorkflowStepsData DeserializeWorkflowStep(string serializedString);

        string SerializeAgentApplicationVersion(AgentApplicationVersionData agentApplicationVersion);

        string SerializeBaseLibraryPath(BaseAgentLibraryPath baselibraryPath);

        string SerializeTaskDefinition(TaskDefinitionData workflowDefinition);

        string SerializeWorkflowDefinition(WorkflowDefinitionData workflowDefinition);

        string SerializeWorkflowStep(WorkflowStepsData workflowStep);
    }
}
