/*
 * Sealed repository exception that requires a message; it has no parameterless constructor.
 */
namespace VELMELIA.WorkflowEngine.Repository
{
    public sealed  class InvalidSerializationStringException : WorkflowRepositoryException
    {
        public InvalidSerializationStringException(string message) : base(message) { }
    }
}
