/*
 * Abstract base of the repository exceptions. Its constructors are protected, so only subclasses
 * can be created, and catching it catches all four sealed types here.
 */
using System;

namespace VELMELIA.WorkflowEngine.Repository
{
    public abstract class WorkflowRepositoryException : Exception
    {
        protected WorkflowRepositoryException() : base() { }
        protected WorkflowRepositoryException(string message) : base(message) { }
        protected WorkflowRepositoryException(string message, Exception innerException) : base(message, innerException) { }
    }
}
