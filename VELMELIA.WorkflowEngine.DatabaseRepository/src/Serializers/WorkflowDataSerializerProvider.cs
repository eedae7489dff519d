/*
 * Whatever version is passed, creates an envelope stamped with serialization version 1 and returns
 * a new WorkflowEngineDataSerializer.
 */
namespace VELMELIA.WorkflowEngine.DatabaseRepository.Serializers
{
    internal sealed class WorkflowDataSerializerProvider : IWorkflowDataSerializerProvider
    {
        public WorkflowSerializationData CreateWorkflowSerializationData(int version)
        {
            return new WorkflowSerializationData()
            {
                SerializationVersion = 1,
            };
        }

        public IWorkflowEngineDataSerializer GetDataSerializer(int version)
        {
            return new WorkflowEngineDataSerializer();
        }
    }
}
