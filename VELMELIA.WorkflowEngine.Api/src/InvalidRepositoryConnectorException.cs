using System;

namespace VELMELIA.WorkflowEngine.Api;

/// <summary>
/// Defines the exception to throw when the context for throwing <see cref="WorkflowRepositoryException"/> is for
/// creating an <see cref="VELMELIA.GenUtils.Sql.DbConnector"/>, maybe you are unable to connect to a repository?
/// </summary>
public sealed class InvalidRepositoryConnectorException : WorkflowEngineException
{
    /// <summary>
    /// Use when the connector could not be created and there is no underlying exception to wrap.
    /// </summary>
    public InvalidRepositoryConnectorException(string message) : base(message)
    {
    }

    /// <summary>
    /// Wraps the exception raised while building or opening the connector.
    /// </summary>
    public InvalidRepositoryConnectorException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
