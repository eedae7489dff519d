/*
 * A sealed WorkflowRepositoryException subtype that can be created with no message or with one.
 */
namespace VELMELIA.WorkflowEngine.Repository
{
    public sealed class DatabaseCreationFailureException : WorkflowRepositoryException
    {
        public DatabaseCreationFailureException() { }

        public DatabaseCreationFailureException(string message) : base(message) { }
    }
}
