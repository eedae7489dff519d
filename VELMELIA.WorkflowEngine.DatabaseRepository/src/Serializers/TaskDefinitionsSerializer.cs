/*
 * Converts a task definition to and from a row of 14 '|'-separated fields through
 * SerializationHelper. Field order is the contract: DeserializeWorkflowData reads positions 0 to
 * 13 in the order SerializeWorkflowData writes them, so adding, removing or moving a field must
 * change both methods and the count of 14 together. Activity and the task library file location
 * must be non-blank; description, application name and agent wrapper path may be empty.
 */
using VELMELIA.WorkflowEngine.Common;
using System.Collections.Generic;

namespace VELMELIA.WorkflowEngine.DatabaseRepository.Serializers
{
    internal sealed class TaskDefinitionsSerializer : IWorkflowTableSerializer<TaskDefinitionData>
    {
        public TaskDefinitionData DeserializeWorkflowData(string serializedData)
        {
            SerializationHelper helper = new SerializationHelper(serializedData, nameof(TaskDefinitionData));
            IList<string> deserializedValues = helper.GetDeserializedValues(14);
            // Running index into the fields; each read advances it except the last, which reads
            // position 13.
            int ct = 0;

            TaskDefinitionId taskDefInfo = new TaskDefinitionId(helper.GetIntValue(deserializedValues[ct++]));
            string activity = helper.GetStringWithContents(deserializedValues[ct++]);
            string description = deserializedValues[ct++];
            string applicationName = deserializedValues[ct++];
            bool is32Bit = helper.GetBoolValue(deserializedValues[ct++]);
            BaseAgentLibraryPathId baseExePathId = new BaseAgentLibraryPathId(helper.GetIntValue(deserializedValues[ct++]));
            string agentWrapperExePath = deserializedValues[ct++];
            BaseAgentLibraryPathId baseLibraryPathId = new BaseAgentLibraryPathId(helper.GetIntValue(deserializedValues[ct++]));
            string taskLibraryFileLocation = helper.GetStringWithContents(deserializedValues[ct++]);
            bool queryForNumberOfInstances = helper.GetBoolValue(deserializedValues[ct++]);
            int maxNumPerWorkspace = helper.GetIntValue(deserializedValues[ct++]);
            int maxInstancesToSpawn = helper.GetIntValue(deserializedValues[ct++]);
            // Written as a byte and read as an int; the cast to FailedTaskAction accepts any
            // integer.
            FailedTaskAction failureAction = (FailedTaskAction)helper.GetIntValue(deserializedValues[ct++]);
            bool availableSlotChecksIgnoreOtherTaskTypes = helper.GetBoolValue(deserializedValues[ct]);
            TaskDefinitionData taskDef = new TaskDefinitionData(taskDefInfo, activity, description, applicationName,
                is32Bit, baseExePathId, agentWrapperExePath, baseLibraryPathId, taskLibraryFileLocation, queryForNumberOfInstances,
                maxNumPerWorkspace, maxInstancesToSpawn, failureAction, availableSlotChecksIgnoreOtherTaskTypes);
            return taskDef;
        }

        public string SerializeWorkflowData(TaskDefinitionData dataObject)
        {
            // Ids and numbers are read back with GetIntValue and flags with GetBoolValue, so their
            // ToString output must parse as an int or as "True"/"False".
            return SerializationHelper.ToSerializedString(
                dataObject.Id.ToString(),
                dataObject.Activity,
                dataObject.Description,
                dataObject.ApplicationName,
                dataObject.Is32Bit.ToString(),
                dataObject.BaseExePathId.ToString(),
                dataObject.AgentWrapperExePath,
                dataObject.BaseLibraryPathId.ToString(),
                dataObject.TaskLibraryFileLocation,
                dataObject.QueryForNumberOfInstances.ToString(),
                dataObject.MaxNumberOfInstancesPerWorkspace.ToString(),
                dataObject.MaxNumberOfNewInstancesToSpawn.ToString(),
                ((byte)dataObject.FailureAction).ToString(),
                dataObject.AvailableSlotChecksIgnoreOtherTaskTypes.ToString());
        }
    }
}
