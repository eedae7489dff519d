using VELMELIA.GenUtils.Sql;

namespace VELMELIA.WorkflowEngine.Api;

/// <summary>
/// Defines the settings written to the local WorkflowEngine configuration file.
/// </summary>
/// <param name="RepositoryConnector">The connection to the backend database that the file records.</param>
public sealed record LocalConfigurationFileInitializationSettings(DbConnector RepositoryConnector)
{
    /// <summary>
    /// Gets the connection to the backend database that the configuration file records.
    /// </summary>
    public DbConnector RepositoryConnector { get; init; } = RepositoryConnector;

    /// <summary>
    /// Gets whether an existing configuration file is written over; when false an existing file is
    /// left as it is.
    /// </summary>
    public bool OverwriteLocalConfigurationFileIfExists { get; init; }
}
