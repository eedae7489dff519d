using System;
using System.Collections.Generic;

using VELMELIA.GenUtils.Sql;
using VELMELIA.WorkflowEngine.Common;

namespace VELMELIA.WorkflowEngine.Api;

/// <summary>
/// Defines the settings needed when configuring this machine as a workflow processing server.
/// </summary>
/// <param name="RepositoryConnector">Defines the pre-initialized connection to the backend database that the workflow <see cref="VELMELIA.WorkflowEngine.Repository.IRepositoryProvider"/> instance will use to connect to SQL.</param>
public sealed record LocalServerProcessingInitializationSettings(DbConnector RepositoryConnector)
{
    /// <summary>
    /// Gets the pre-initialized connection to the backend database.
    /// </summary>
    public DbConnector RepositoryConnector { get; init; } = RepositoryConnector;

    /// <summary>
    /// Gets the optional remote connection information for reaching this server.
    /// </summary>
    public string ConnectionInfo { get; init; }

    /// <summary>
    /// Gets the versions of the agent applications installed on this server.
    /// </summary>
    public ICollection<AgentApplicationVersionId> InstalledApplicationVersions { get; init; } = new List<AgentApplicationVersionId>();

    /// <summary>
    /// Gets the server name to register; defaults to the name of the machine that creates the settings.
    /// </summary>
    public string LocalServerName { get; init; } = Environment.MachineName;

    /// <summary>
    /// Gets the number of cores the server offers; defaults to this machine's processor count.
    /// </summary>
    public int NumberOfCores { get; init; } = Environment.ProcessorCount;
}
