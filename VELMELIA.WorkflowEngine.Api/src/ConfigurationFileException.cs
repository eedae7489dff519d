using System;

namespace VELMELIA.WorkflowEngine.Api;

/// <summary>
/// Defines the Exception that is thrown when something is wrong with communicating with the backend workflow repository,
/// specifically in regards to the configuration file and record entries related to the settings in the file.
/// </summary>
public sealed class ConfigurationFileException : WorkflowEngineException
{
    /// <summary>
    /// <inheritdoc cref="Exception(string)"/>
    /// </summary>
    /// <param name="message"><inheritdoc cref="Exception(string)" path="/param[@name='message']"/></param>
    public ConfigurationFileException(string message) : base(message)
    {
    }

    /// <summary>
    /// <inheritdoc cref="Exception(string,Exception)"/>
    /// </summary>
    /// <param name="message"><inheritdoc cref="Exception(string,Exception)" path="/param[@name='message']"/></param>
    /// <param name="innerException"><inheritdoc cref="Exception(string,Exception)" path="/param[@name='innerException']"/></param>
    public ConfigurationFileException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
