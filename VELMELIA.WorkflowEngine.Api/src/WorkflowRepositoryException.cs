using System;

namespace VELMELIA.WorkflowEngine.Api;

/// <summary>
/// Defines the Exception that is thrown when something is wrong with communicating with the backend workflow repository.
/// </summary>
public sealed class WorkflowRepositoryException : WorkflowEngineException
{
    /// <summary>
    /// <inheritdoc cref="Exception(string)"/>
    /// </summary>
    /// <param name="message"><inheritdoc cref="Exception(string)" path="/param[@name='message']"/></param>
    public WorkflowRepositoryException(string message) : base(message)
    {
    }

    /// <summary>
    /// <inheritdoc cref="Exception(string,System.Exception)"/>
    /// </summary>
    /// <param name="message"><inheritdoc cref="Exception(string,System.Exception)" path="/param[@name='message']"/></param>
    /// <param name="innerException"><inheritdoc cref="Exception(string,System.Exception)" path="/param[@name='innerException']"/></param>
    public WorkflowRepositoryException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
