/*
 * Converts a workflow step to and from a row of 5 '|'-separated fields, in the order workflow
 * definition id, sequence, step definition id, blocking flag and workflow-step flag. Every field
 * is parsed as an int or a bool, so none may be blank.
 */
using VELMELIA.WorkflowEngine.Common;
using System.Collections.Generic;

namespace VELMELIA.WorkflowEngine.DatabaseRepository.Serializers
{
    internal sealed class WorkflowStepsSerializer : IWorkflowTableSerializer<WorkflowStepsData>
    {
        public WorkflowStepsData DeserializeWorkflowData(string serializedData)
        {
            SerializationHelper helper = new SerializationHelper(serializedData, nameof(WorkflowStepsData));
            // Fixed indices 0 to 4 below stand in for a running counter; a row with any other
            // field count throws before they are read.
            IList<string> deserializedValues = helper.GetDeserializedValues(5);

            WorkflowDefinitionId workflowDefinitionId = new WorkflowDefinitionId(helper.GetIntValue(deserializedValues[0]));
            StepSequence sequence = new StepSequence(helper.GetIntValue(deserializedValues[1]));
            StepDefinitionId stepDefinitionId = new StepDefinitionId(helper.GetIntValue(deserializedValues[2]));
            bool isBlocking = helper.GetBoolValue(deserializedValues[3]);
            bool isWorkflowStep = helper.GetBoolValue(deserializedValues[4]);
            WorkflowStepsData workflowData = new WorkflowStepsData(workflowDefinitionId, sequence, stepDefinitionId, isBlocking, isWorkflowStep);
            return workflowData;
        }

        public string SerializeWorkflowData(WorkflowStepsData dataObject)
        {
            // Flags write as "True" or "False", which bool.TryParse reads back.
            return SerializationHelper.ToSerializedString(
                dataObject.WorkflowDefinitionId.ToString(),
                dataObject.Sequence.ToString(),
                dataObject.StepDefinitionId.ToString(),
                dataObject.IsBlocking.ToString(),
                dataObject.IsWorkflowStep.ToString());
        }
    }
}
