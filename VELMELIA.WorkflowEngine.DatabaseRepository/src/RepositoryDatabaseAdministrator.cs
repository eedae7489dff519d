/*
 * Creates and checks the workflow repository database. Creation first tests the admin connection
 * and stops if the database already exists. It then creates the database and runs an embedded SQL
 * script, split on lines starting with GO, through a transaction executor. Next it upserts one row
 * per enum member into each lookup table and writes an audit entry. The version check compares a
 * stored general setting with the provider's expected schema version. Each synchronous method runs
 * its async counterpart through Task.Run and RunSync.
 */
using System.Reflection;
using System.Text.RegularExpressions;
using VELMELIA.GenUtils;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using VELMELIA.GenUtils.Sql.SqlServer;
using VELMELIA.WorkflowEngine.Common;
using VELMELIA.WorkflowEngine.Repository;

namespace VELMELIA.WorkflowEngine.DatabaseRepository
{
  /// <summary>
  /// Implements database administrator functions for the Database Repository.
  /// </summary>
  internal sealed class RepositoryDatabaseAdministrator
    : IRepositoryDatabaseAdministrator
  {
    private const string AuditLogPrefix = "[Admin] ";

    private readonly IAuditLogRepository AuditLog;
    private readonly IGeneralSettingsRepository GeneralSettingsRepository;
    private readonly QueryExecutor Qex;

    #region Constructors

    /// <summary>
    /// The provider's ConfigurationRepository and AuditLogRepository must already be set when this
    /// runs, because both are read here and kept for later calls.
    /// </summary>
    internal RepositoryDatabaseAdministrator(
      QueryExecutor qex,
      IDatabaseRepositoryProvider databaseRepositoryProvider )
    {
      Qex = qex;
      GeneralSettingsRepository = databaseRepositoryProvider.ConfigurationRepository.GeneralSettingsRepository;
      AuditLog = databaseRepositoryProvider.AuditLogRepository;
    }

    #endregion

    #region Database administration methods

    /// <inheritdoc />
    public void CreateDatabase()
      => Task.Run( CreateDatabaseAsync ).RunSync();

    /// <inheritdoc />
    public async Task CreateDatabaseAsync()
    {
      // first see if the database already exists, and abort if so
      var testResult = await ValidateRepositoryAsync( ).ConfigureAwait(false);

      // The check runs before any creation work, so an existing database is never re-created or
      // re-scripted.
      if ( testResult.DatabaseExists )
        throw new DatabaseCreationFailureException( "Database already exists." );

      // The database must exist before InitializeDatabaseAsync, because the script's commands run
      // against it.
      await Qex.AsAdmin().CreateDatabaseAsync( ).ConfigureAwait(false);

      // then write the database schema
      await InitializeDatabaseAsync().ConfigureAwait(false);

      // populate enumeration tables
      await UpdateEnumTableAsync<WorkspaceStatus>( "WorkspaceStatusEnum" ).ConfigureAwait(false);
      await UpdateEnumTableAsync<WorkflowStatus>( "WorkflowStatusEnum" ).ConfigureAwait(false);
      await UpdateEnumTableAsync<TaskWorkStatus>( "TaskWorkStatusEnum" ).ConfigureAwait(false);
      await UpdateEnumTableAsync<FailedTaskAction>( "FailedTaskActionEnum" ).ConfigureAwait(false);
      await UpdateEnumTableAsync<WorkflowType>( "WorkflowTypeEnum" ).ConfigureAwait(false);

      // This entry is reached only if creation, the schema script and all five enum tables
      // succeeded, since any exception above skips it.
      await AuditLog.AddLogEntryAsync( $"[Admin] Created database." );
    }

    #endregion

    #region Workflow data validation routines

    /// <inheritdoc />
    public string ValidateDatabaseVersion()
      => Task.Run( ValidateDatabaseVersionAsync ).RunSync();

    /// <summary>
    /// Returns an empty string when the versions match, otherwise a message. For example, an
    /// expected 5 and a stored 4 give "...Needed is: 5, actual is: 4".
    /// </summary>
    public async Task<string> ValidateDatabaseVersionAsync()
    {
      var retVal = string.Empty;
      var version = await GeneralSettingsRepository.GetIntGeneralSettingAsync( "WorkflowDataSchemaVersion" ).ConfigureAwait(false);
      if ( version != DatabaseRepositoryProvider.DatabaseSchemaVersion )
        retVal = $"Mismatched database schema versions.  Needed is: {DatabaseRepositoryProvider.DatabaseSchemaVersion}, actual is: {version}";

      return retVal;
    }

    /// <inheritdoc />
    public DbConnectionTestResult ValidateRepository()
      => Task.Run( ValidateRepositoryAsync ).RunSync();

    /// <summary>
    /// CreateDatabaseAsync relies on the DatabaseExists flag of this result to refuse a second
    /// creation.
    /// </summary>
    public async Task<DbConnectionTestResult> ValidateRepositoryAsync()
      => await Qex.AsAdmin().TestConnectionAsync().ConfigureAwait(false);

    #endregion

    #region Private helper methods

    private static IEnumerable<string> ParseScript( string script )
    {
      // Multiline makes ^ match at the start of every line, and IgnoreCase also accepts "go".
      // "A\nGO\nB" splits into "A\n" and "\nB", and the GO text itself is dropped.
      Regex regex = new Regex( @"^GO", RegexOptions.Multiline | RegexOptions.IgnoreCase );
      return regex.Split( script );
    }

    private async Task<string> GetDbResourceContentsAsync( )
    {
      var currentAssembly = Assembly.GetExecutingAssembly();
      const string fileName = "VELMELIA.WorkflowEngine.DatabaseRepository.Scripts.Create.WorkflowMaster.sql";

      // The name must match the embedded resource exactly. If it does not, the stream is null and
      // the StreamReader constructor throws ArgumentNullException.
      using var stream = currentAssembly.GetManifestResourceStream( fileName )!;
      using var reader = new StreamReader( stream );
      return await reader.ReadToEndAsync().ConfigureAwait(false);
    }

    private async Task InitializeDatabaseAsync( )
    {
      var dbScript = await GetDbResourceContentsAsync().ConfigureAwait(false);

      var commands = new List<string>();
      commands.AddRange( ParseScript( dbScript ) );

      if ( commands.Count <= 0 )
        return; // nothing to do

      Qex.AsSqlServerAdmin()
         .ClearAllPools();

      // Runs the chunks in script order with synchronous Execute calls on the transaction executor
      // handed in by AsTransaction.
      void ExecuteInTransaction( TransactionQueryExecutor tqex )
      {
        foreach ( var command in commands )
        {
          // Only zero-length chunks are skipped, such as the one produced when the script begins
          // with a GO line.
          if ( command.Length <= 0 )
            continue;

          tqex.ReturnsNothing()
              .WithText( command )
              .Execute();
        }
      }

      Qex.AsTransaction()
         .Execute( ExecuteInTransaction );
    }

    /// <summary>
    /// Upserts each member of T into the table, keyed by its numeric value, with its description as
    /// the label.
    /// </summary>
    private async Task UpdateEnumTableAsync<T>( string tableName )
      where T : struct, Enum
    {
      // UPDLOCK holds an update lock on the checked row until COMMIT, so the existence test and
      // the UPDATE or INSERT act on the same locked state.
      var enumUpdateQueryText = "\r\n" +
                                "BEGIN TRANSACTION\r\n" +
                                "    IF EXISTS ( SELECT * FROM dbo.[{0}] WITH (UPDLOCK) WHERE [ID] = @id )\r\n" +
                                "      UPDATE dbo.[{0}]\r\n" +
                                "      SET [Label] = @label\r\n" +
                                "      WHERE [ID] = @id;\r\n" +
                                "    ELSE \r\n" +
                                "      INSERT INTO dbo.[{0}] ( ID, Label )\r\n" +
                                "      VALUES ( @id, @label );\r\n" +
                                "COMMIT\r\n";

      // The table name is placed into the SQL text rather than passed as a parameter, so callers
      // pass fixed table names.
      enumUpdateQueryText = string.Format( enumUpdateQueryText, tableName );

      foreach ( var item in Enum.GetValues(typeof(T)) )
      {
        // @id is sent as TinyInt, so members of T must have values from 0 to 255. Each member is
        // its own round trip.
        await Qex.ReturnsNothing()
                 .WithText( enumUpdateQueryText )
                 .AddParameter( "@id", item, System.Data.SqlDbType.TinyInt )
                 .AddStringParameter( "@label", ((Enum) item).GetDescription() )
                 .ExecuteAsync().ConfigureAwait(false);
      }
    }

    #endregion
  }
}
