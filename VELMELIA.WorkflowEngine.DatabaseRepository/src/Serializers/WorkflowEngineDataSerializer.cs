/*
 * Implements the row serializer by passing each call straight to one table serializer per row type
 * and returning its result unchanged. The five table serializers are static readonly fields,
 * created once and shared by every WorkflowEngineDataSerializer, including the new one
 * WorkflowDataSerializerProvider returns on each call. The task definition, workflow definition
 * and workflow step serializers shown keep no fields; each call builds its own
 * SerializationHelper. Any InvalidSerializationStringException from a Deserialize call passes
 * through to the caller.
 */
using VELMELIA.WorkflowEngine.Common;

namespace VELMELIA.WorkflowEngine.DatabaseRepository.Serializers
{
    internal sealed class WorkflowEngineDataSerializer : IWorkflowEngineDataSerializer
    {
        /// <summary>
        /// Shared across instances, so replacing one of these changes the row format for every
        /// caller.
        /// </summary>
        private static readonly IWorkflowTableSerializer<AgentApplicationVersionData> AgentApplicationVersionSerializer
            = new AgentApplicationVersionSerializer();
        private static readonly IWorkflowTableSerializer<BaseAgentLibraryPath> BaseAgentPathSerializer
            = new BaseAgentLibraryPathsSerializer();
        private static readonly IWorkflowTableSerializer<TaskDefinitionData> TaskDefinitionSerializer
            = new TaskDefinitionsSerializer();
        private static readonly IWorkflowTableSerializer<WorkflowDefinitionData> WorkflowDefinitionSerializer
            = new WorkflowDefinitionsSerializer();
        private static readonly IWorkflowTableSerializer<WorkflowStepsData> WorkflowStepSerializer
            = new WorkflowStepsSerializer();

        public AgentApplicationVersionData DeserializeAgentApplicationVersions(string serializedString)
        {
            return AgentApplicationVersionSerializer.DeserializeWorkflowData(serializedString);
        }

        public BaseAgentLibraryPath DeserializeBaseLibraryPath(string serializedString)
        {
            return BaseAgentPathSerializer.DeserializeWorkflowData(serializedString);
        }

        /// <summary>
        /// Expects the 14-field row that SerializeTaskDefinition produces.
        /// </summary>
        public TaskDefinitionData DeserializeTaskDefinition(string serializedString)
        {
            return TaskDefinitionSerializer.DeserializeWorkflowData(serializedString);
        }

        /// <summary>
        /// Expects the 8-field row written by SerializeWorkflowDefinition.
        /// </summary>
        public WorkflowDefinitionData DeserializeWorkflowDefinition(string serializedString)
        {
            return WorkflowDefinitionSerializer.DeserializeWorkflowData(serializedString);
        }

        /// <summary>
        /// Expects the 5-field row written by SerializeWorkflowStep.
        /// </summary>
        public WorkflowStepsData DeserializeWorkflowStep(string serializedString)
        {
            return WorkflowStepSerializer.DeserializeWorkflowData(serializedString);
        }

        public string SerializeAgentApplicationVersion(AgentApplicationVersionData agentApplicationVersion)
        {
            return AgentApplicationVersionSerializer.SerializeWorkflowData(agentApplicationVersion);
        }

        public string SerializeBaseLibraryPath(BaseAgentLibraryPath baselibraryPath)
        {
            return BaseAgentPathSerializer.SerializeWorkflowData(baselibraryPath);
        }

        public string SerializeTaskDefinition(TaskDefinitionData workflowDefinition)
        {
            return TaskDefinitionSerializer.SerializeWorkflowData(workflowDefinition);
        }

        public string SerializeWorkflowDefinition(WorkflowDefinitionData workflowDefinition)
        {
            return WorkflowDefinitionSerializer.SerializeWorkflowData(workflowDefinition);
        }

        public string SerializeWorkflowStep(WorkflowStepsData workflowStep)
        {
            return WorkflowStepSerializer.SerializeWorkflowData(workflowStep);
        }
    }
}
