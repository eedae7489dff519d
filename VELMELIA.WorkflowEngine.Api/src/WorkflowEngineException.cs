using System;

namespace VELMELIA.WorkflowEngine.Api;

/// <summary>
/// Defines an abstract base class for exceptions in the Workflow API classes.
/// </summary>
public abstract class WorkflowEngineException : Exception
{
    /// <summary>
    /// Initializes a new instance of the <see cref="WorkflowEngineException"/> class.
    /// </summary>
    protected WorkflowEngineException()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="WorkflowEngineException"/> class with a specified
    /// error message.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    protected WorkflowEngineException(string message) : base(message)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="WorkflowEngineException"/> class with a specific
    /// error message and a reference to the inner exception that is the cause of this exception.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    /// <param name="innerException">The exception that is the cause of the current exception,
    /// or a null reference (Nothing in Visual Basic) if no inner exception is specified.</param>
    protected WorkflowEngineException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
