using System;

using VELMELIA.GenUtils.Sql;

namespace VELMELIA.WorkflowEngine.Api;

/// <summary>
/// <para>
/// Defines the settings needed when initializing a new <see cref="Broker"/> class instance.</para>
/// </summary>
/// <param name="RepositoryConnector">Defines the pre-initialized connection to the backend database that the workflow <see cref="VELMELIA.WorkflowEngine.Repository.IRepositoryProvider"/> instance will use to connect to SQL.</param>
/// <seealso cref="RepositoryConnector"/>
public sealed record BrokerInstanceInitializationSettings(DbConnector RepositoryConnector)
{
    /// <summary>
    /// Gets the pre-initialized connection to the backend database that the workflow <see cref="VELMELIA.WorkflowEngine.Repository.IRepositoryProvider"/>
    /// instance will use to connect to SQL.
    /// </summary>
    public DbConnector RepositoryConnector { get; init; } = RepositoryConnector;

    /// <summary>
    /// Contains the default port number configured on this machine.
    /// </summary>
    private readonly string brokerPortNumber = "48301";

    /// <summary>
    /// Contains the default priority that this broker will execute at.
    /// </summary>
    private readonly int brokerPriority;

    /// <summary>
    /// Holds the configured remote connection information about where the broker map should be stored.
    /// </summary>
    private readonly string connectionInformation;

    /// <summary>
    /// Defines the Server Name for the backend database that this machine is instantiating the class with.
    /// </summary>
    private readonly string serverName = Environment.MachineName;

    /// <summary>
    /// Gets the port number, as a string or an integer, that this broker sends work items to.
    /// </summary>
    public string BrokerPortNumber
    {
        // Defaults to 48301 when not set through an initializer.
        get => brokerPortNumber;
        init => brokerPortNumber = value;
    }

    /// <summary>
    /// Gets the <see cref="Broker"/> priority, ranging from 1-10, that this Broker should receive work items from.
    /// Zero represents all priorities will be processed.
    /// </summary>
    public int BrokerPriority
    {
        // Zero is the default when not set and, per the property summary, means every priority is
        // processed; valid settings are 0 to 10.
        get => brokerPriority;
        init => brokerPriority = value;
    }

    /// <summary>
    /// Gets the optional remote connection information to use if there is no local connection available to the same machine where the service is running.
    /// </summary>
    public string ConnectionInfo
    {
        // Null when not set, since the backing field has no initializer.
        get => connectionInformation;
        init => connectionInformation = value;
    }

    /// <summary>
    /// Gets the Database Server Name to use, if it is different from the current machine's name.
    /// </summary>
    public string LocalServerName
    {
        // Defaults to the name of the machine that creates the settings, read when the record is
        // constructed.
        get => serverName;
        init => serverName = value;
    }
}
