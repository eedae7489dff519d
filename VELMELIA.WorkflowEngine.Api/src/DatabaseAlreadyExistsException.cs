using System;

namespace VELMELIA.WorkflowEngine.Api;

/// <summary>
/// Defines the Exception that is thrown when a workflow tries to create a database but it already exists.
/// </summary>
public sealed class DatabaseAlreadyExistsException : WorkflowEngineException
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DatabaseAlreadyExistsException"/> class.
    /// </summary>
    public DatabaseAlreadyExistsException()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DatabaseAlreadyExistsException"/> class with a specified
    /// error message.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    public DatabaseAlreadyExistsException(string message) : base(message)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DatabaseAlreadyExistsException"/> class with a specific
    /// error message and a reference to the inner exception that is the cause of this exception.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    /// <param name="innerException">The exception that is the cause of the current exception,
    /// or a null reference (Nothing in Visual Basic) if no inner exception is specified.</param>
    public DatabaseAlreadyExistsException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
