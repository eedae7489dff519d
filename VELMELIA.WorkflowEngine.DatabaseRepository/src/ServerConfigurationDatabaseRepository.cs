/*
 * Stores one row per server in the ServerConfiguration table. The operations are insert, list all,
 * fetch by name, delete, refresh selected fields and stamp the last status check time. Installed
 * application versions are saved as a single comma-joined string. On read they are parsed back
 * into AgentApplicationVersionId values by one row-mapping function, which both queries share.
 * Add, update and remove write an audit entry after their query succeeds; the status stamp writes
 * none and runs synchronously. The other synchronous methods run their async counterparts through
 * Task.Run and RunSync.
 */
using System.Collections.ObjectModel;
using System.Data.Common;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using VELMELIA.WorkflowEngine.Common;
using VELMELIA.WorkflowEngine.Repository;

namespace VELMELIA.WorkflowEngine.DatabaseRepository;

/// <summary>
/// Implements database interactions for the ServerConfiguration table.
/// </summary>
internal sealed class ServerConfigurationDatabaseRepository
  : IServerConfigurationRepository
{
  private const string AuditLogPrefix = "[ServerConfiguration] ";
  /// <summary>
  /// Both SELECT statements use this column list, so ParseServerConfigurationData can read every
  /// column it asks for by name.
  /// </summary>
  private const string ServerConfigurationColumns = "[ServerName], " +
                                                    "[LastStatusCheck], " +
                                                    "[InstalledApplicationVersions], " +
                                                    "[NumberOfCores], " +
                                                    "[ConnectionInfo]";

  private readonly IAuditLogRepository AuditLog;
  private readonly QueryExecutor Qex;

  #region Constructors

  internal ServerConfigurationDatabaseRepository(
    QueryExecutor qex,
    IAuditLogRepository auditLogRepository )
  {
    Qex = qex;
    AuditLog = auditLogRepository;
  }

  #endregion

  #region Database interaction methods

  /// <inheritdoc />
  public void AddServerConfiguration( ServerConfigurationData serverConfigurationData )
    => Task.Run( ()=>AddServerConfigurationAsync( serverConfigurationData ) ).RunSync();

  /// <inheritdoc />
  public async Task AddServerConfigurationAsync( ServerConfigurationData serverConfigurationData )
  {
    // string.Join uses each element's ToString. Reading the row back requires each piece to parse
    // as an integer.
    var installedVers = GetInstalledVersionsDatabaseString( serverConfigurationData );

    var createQueryText = "\r\n" +
                          "INSERT INTO [dbo].[ServerConfiguration] ([ServerName], [LastStatusCheck], [InstalledApplicationVersions], [NumberOfCores], [ConnectionInfo]) \r\n" +
                          "VALUES (@serverName, @lastStatusCheck, @installedApplicationVersions, @numberOfCores, @connectionInfo)\r\n";
    // LastStatusCheck is set from the supplied data here. Afterwards only SendServerStatusUpdate
    // changes it.
    await Qex.ReturnsNothing()
             .WithText( createQueryText )
             .AddStringParameter( "@serverName", serverConfigurationData.ServerName )
             .AddDateTimeParameter( "@lastStatusCheck", serverConfigurationData.LastStatusCheck )
             .AddStringParameter( "@installedApplicationVersions", installedVers )
             .AddIntParameter( "@numberOfCores", serverConfigurationData.NumberOfCores )
             .AddStringNullableParameter( "@connectionInfo", serverConfigurationData.ConnectionInfo )
             .ExecuteAsync()
             .ConfigureAwait( false );

    // The entry uses the data's string form and is written only if the insert did not throw.
    await AuditLog.AddLogEntryAsync( $"{AuditLogPrefix}Added server configuration: {serverConfigurationData}" );
  }

  /// <inheritdoc />
  public ServerConfigurations GetServerConfiguration()
    => Task.Run( GetServerConfigurationAsync ).RunSync();

  /// <inheritdoc />
  public async Task<ServerConfigurations> GetServerConfigurationAsync()
  {
    // Each returned row is converted by ParseServerConfigurationData; an empty table gives an
    // empty list.
    var serverList = await Qex.ReturnsCollection<ServerConfigurationData>( ParseServerConfigurationData )
                              .WithText( $"SELECT {ServerConfigurationColumns} FROM [dbo].[ServerConfiguration]" )
                              .ExecuteAsync().ConfigureAwait(false);

    // Callers receive the rows wrapped read-only, so they cannot add or remove entries in the
    // result.
    return new ServerConfigurations( new ReadOnlyCollection<ServerConfigurationData>( serverList ) );
  }

  /// <inheritdoc />
  public ServerConfigurationData? GetServerConfigurationData( string serverName )
    => Task.Run( ()=>GetServerConfigurationDataAsync( serverName ) ).RunSync();

  /// <inheritdoc />
  public async Task<ServerConfigurationData?> GetServerConfigurationDataAsync( string serverName )
  {
    var queryText = $"SELECT {ServerConfigurationColumns} FROM [dbo].[ServerConfiguration] WHERE [ServerName] = @serverName";
    // Uses the same column list and mapper as the full listing, filtered by the server name passed
    // as a parameter.
    return await Qex.ReturnsScalar<ServerConfigurationData>( ParseServerConfigurationData )
                    .WithText( queryText )
                    .AddStringParameter( "@serverName", serverName )
                    .ExecuteAsync().ConfigureAwait(false);
  }

  /// <inheritdoc />
  public void RemoveServerConfiguration( string serverName )
    => Task.Run( ()=>RemoveServerConfigurationAsync( serverName ) ).RunSync();

  /// <inheritdoc />
  public async Task RemoveServerConfigurationAsync( string serverName )
  {
    // If no row has this name, nothing is deleted, but the audit entry below is still written.
    await Qex.ReturnsNothing()
             .WithText( $"DELETE FROM [dbo].[ServerConfiguration] WHERE [ServerName] = @serverName" )
             .AddStringParameter( "@serverName", serverName )
             .ExecuteAsync().ConfigureAwait(false);

    await AuditLog.AddLogEntryAsync( $"{AuditLogPrefix}Removed server configuration for servername: {serverName}" );
  }

  /// <inheritdoc />
  public void SendServerStatusUpdate( string serverName )
  {
    // Stamps the current UTC time on the named server's row. An unknown name updates nothing, and
    // no audit entry is made.
    Qex.ReturnsNothing()
       .WithText( $"UPDATE [dbo].[ServerConfiguration] SET [LastStatusCheck] = @currentTime WHERE [ServerName] = @serverName" )
       .AddDateTimeParameter( "@currentTime", DateTime.UtcNow )
       .AddStringParameter( "@serverName", serverName )
       .Execute();
  }

  /// <inheritdoc />
  public void UpdateServerConfiguration( ServerConfigurationData serverConfigurationData )
    => Task.Run( ()=>UpdateServerConfigurationAsync( serverConfigurationData ) ).RunSync();

  /// <inheritdoc />
  public async Task UpdateServerConfigurationAsync( ServerConfigurationData serverConfigurationData )
  {
    var installedVers = GetInstalledVersionsDatabaseString( serverConfigurationData );

    // ServerName is used only as the key, and LastStatusCheck is left unchanged. If no row
    // matches, nothing changes, but the audit entry is still written.
    var createQueryText = "\r\n" +
                          "UPDATE [dbo].[ServerConfiguration] \r\n" +
                          "SET [InstalledApplicationVersions] = @installedApplicationVersions, [NumberOfCores] = @numberOfCores, [ConnectionInfo] = @connectionInfo\r\n" +
                          "WHERE [ServerName] = @serverName\r\n";
    await Qex.ReturnsNothing()
             .WithText( createQueryText )
             .AddStringParameter( "@serverName", serverConfigurationData.ServerName )
             .AddStringParameter( "@installedApplicationVersions", installedVers )
             .AddIntParameter( "@numberOfCores", serverConfigurationData.NumberOfCores )
             .AddStringNullableParameter( "@connectionInfo", serverConfigurationData.ConnectionInfo )
             .ExecuteAsync().ConfigureAwait(false);

    await AuditLog.AddLogEntryAsync( $"{AuditLogPrefix}Updated server configuration to: {serverConfigurationData}" );
  }

  #endregion

  #region Private helper methods

  private static ServerConfigurationData ParseServerConfigurationData( DbDataReader reader )
  {
    // ConnectionInfo is read with a fallback of string.Empty, matching the nullable parameter used
    // when it is written.
    var serverName = reader.GetString("ServerName");
    var lastStatusCheck = reader.GetDateTime("LastStatusCheck");
    var installedVers = reader.GetString("InstalledApplicationVersions");
    var numCores = reader.GetInt32("NumberOfCores");
    var connStr = reader.GetString( "ConnectionInfo", string.Empty );

    // Empty pieces are dropped, so an empty stored string gives an empty list and "3,7" gives ids
    // 3 and 7. A non-numeric piece makes int.Parse throw FormatException.
    var installedVersList = installedVers.Split( new[] { ',' }, StringSplitOptions.RemoveEmptyEntries )
                                         .Select( x => new AgentApplicationVersionId( int.Parse( x ) ) )
                                         .ToList();

    return new ServerConfigurationData( serverName, numCores, lastStatusCheck, connStr, installedVersList );
  }

  /// <summary>
  /// Produces the stored form that ParseServerConfigurationData splits back on commas.
  /// </summary>
  private string GetInstalledVersionsDatabaseString( ServerConfigurationData serverConfigurationData )
  {
    return string.Join(",", serverConfigurationData.InstalledApplicationVersions);
  }
  #endregion
}
