/*
 * Lets a caller pick, by version number, the serialization envelope and the row serializer to use.
 */
namespace VELMELIA.WorkflowEngine.DatabaseRepository.Serializers
{
    internal interface IWorkflowDataSerializerProvider
    {
        WorkflowSerializationData CreateWorkflowSerializationData(int version);

        IWorkflowEngineDataSerializer GetDataSerializer(int version);
    }
}
