/*
 * Sealed repository exception that takes a message and, optionally, the exception that caused it,
 * kept as InnerException.
 */
using System;

namespace VELMELIA.WorkflowEngine.Repository
{
    public sealed class RepositoryConnectionFailureException : WorkflowRepositoryException
    {
        public RepositoryConnectionFailureException(string message) : base(message) { }
        public RepositoryConnectionFailureException(string message, Exception innerException) : base(message, innerException) { }
    }
}
