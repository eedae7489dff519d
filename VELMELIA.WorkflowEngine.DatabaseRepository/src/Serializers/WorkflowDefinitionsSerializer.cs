/*
 * Converts a workflow definition to and from a row of 8 '|'-separated fields through
 * SerializationHelper, reading them back in exactly the order they are written. Only the name must
 * be non-blank; description, workflow version and type configuration may be empty.
 */
using VELMELIA.WorkflowEngine.Common;
using System.Collections.Generic;

namespace VELMELIA.WorkflowEngine.DatabaseRepository.Serializers
{
    internal sealed class WorkflowDefinitionsSerializer : IWorkflowTableSerializer<WorkflowDefinitionData>
    {
        public WorkflowDefinitionData DeserializeWorkflowData(string serializedData)
        {
            SerializationHelper helper = new SerializationHelper(serializedData, nameof(WorkflowDefinitionData));
            const int expectedParts = 8;
            IList<string> deserializedValues = helper.GetDeserializedValues(expectedParts);
            int ct = 0;

            WorkflowDefinitionId wfDefInfo = new WorkflowDefinitionId(helper.GetIntValue(deserializedValues[ct++]));
            string name = helper.GetStringWithContents(deserializedValues[ct++]);
            string description = deserializedValues[ct++];
            string workflowVersion = deserializedValues[ct++];
            int maxNumWfsPerWorkspace = helper.GetIntValue(deserializedValues[ct++]);
            // Written as a byte and read as an int before the cast, so any integer is accepted
            // here.
            WorkflowType workflowType = (WorkflowType)helper.GetIntValue(deserializedValues[ct++]);
            // Kept as the raw string; the write side emits TypeConfiguration.RawConfiguration, and
            // the constructor receives this string.
            string typeConfiguration = deserializedValues[ct++];
            // Last field, position 7, so the index is not advanced.
            bool isBlocking = helper.GetBoolValue(deserializedValues[ct]);
            WorkflowDefinitionData workflowData = new WorkflowDefinitionData(wfDefInfo, name, description,
                workflowVersion, maxNumWfsPerWorkspace, workflowType, typeConfiguration, isBlocking);
            return workflowData;
        }

        public string SerializeWorkflowData(WorkflowDefinitionData dataObject)
        {
            return SerializationHelper.ToSerializedString(
                dataObject.Id.ToString(),
                dataObject.Name,
                dataObject.Description,
                dataObject.WorkflowVersion,
                dataObject.MaxNumberOfWorkflowsPerWorkspace.ToString(),
                ((byte)dataObject.TypeOfWorkflow).ToString(),
                dataObject.TypeConfiguration.RawConfiguration,
                dataObject.IsBlocking.ToString());
        }
    }
}
