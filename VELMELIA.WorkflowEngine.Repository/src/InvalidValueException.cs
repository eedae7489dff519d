/*
 * Sealed, serializable repository exception excluded from coverage metrics. It needs a message and
 * can carry the exception that caused it as InnerException.
 */
namespace VELMELIA.WorkflowEngine.Repository
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    [ExcludeFromCodeCoverage]
    [Serializable]
    public sealed class InvalidValueException : WorkflowRepositoryException
    {
        public InvalidValueException(string message)
            : base(message)
        {
        }

        public InvalidValueException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
