/*
 * Serializer for one row type T, whose DeserializeWorkflowData reverses SerializeWorkflowData.
 */
namespace VELMELIA.WorkflowEngine.DatabaseRepository.Serializers
{
    internal interface IWorkflowTableSerializer<T>
    {
        T DeserializeWorkflowData(string serializedData);

        string SerializeWorkflowData(T dataObject);
    }
}
