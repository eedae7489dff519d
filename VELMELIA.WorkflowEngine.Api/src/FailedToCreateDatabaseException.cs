using System;

namespace VELMELIA.WorkflowEngine.Api;

/// <summary>
/// Defines the Exception that is thrown when the connect fails to create the database either
/// because it doesn't exist or because it cannot connect to the <see cref="VELMELIA.GenUtils.Sql.DbConnector"/>
/// source backend communication link.
/// </summary>
/// <param name="message">Defines the message returned from the inner exception.</param>
/// <param name="innerException">The original <see cref="System.Exception"/> that SQL interaction provided as a return message value.</param>
public sealed class FailedToCreateDatabaseException(
    string message,
    Exception innerException) : WorkflowEngineException(message, innerException)
{
}
