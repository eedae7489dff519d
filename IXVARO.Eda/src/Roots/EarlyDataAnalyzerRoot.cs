using VELMELIA.GenUtils;
using VELMELIA.GenUtils.Sql;
using VELMELIA.Logging;
using IXVARO.Eda.Models;
using IXVARO.Eda.Repositories;
using IXVARO.SchemaManager;
using IXVARO.SchemaManager.Management;

namespace IXVARO.Eda.Roots
{
  /// <inheritdoc />
  /// <summary>
  /// Provides access to the sub-roots and cases when provided with a connector
  /// to an EDA store. This is then used to get access to either Analysis only
  /// or Analysis/Review.
  /// </summary>
  public sealed class EarlyDataAnalyzerRoot : IEarlyDataAnalyzerRoot
  {
    /// <summary>
    /// Connects to an existing EDA environment. This expects that the store is
    /// up to date with all required migrations and that schema verification
    /// is performed prior to calling LoadEda.
    /// </summary>
    /// <param name="dbConnector">Database connection</param>
    /// <returns>A wired up environment ready to work with.</returns>
    public IEdaEnvironment ConnectToEdaEnvironment(DbConnector dbConnector)
    {
      // Validation runs before any environment is built. A store that is unreachable, missing,
      // behind on migrations or ahead of this program fails here with its own exception.
      ValidateRepository(dbConnector);
      // Default to the case factory of analyzer
      IEdaCaseFactory factory = new EdaCaseFactory();

      return new EdaEnvironmentImpl(dbConnector, factory);
    }

    /// <summary>
    /// Creates an EDA management environment, sets up EDA schemas, and initializes Eda-wide defaults.
    /// This expects that migrations are applied.
    /// This expects that schema verification has been run.
    /// </summary>
    public IEdaEnvironment CreateEarlyDataAnalyzer(DbConnector dbConnector)
    {
      // Management schema creation must come before shared defaults are initialized, because those
      // defaults are written into that schema.
      IManagementSchemaManager managementSchemaManager = GetSchemaManager(dbConnector);

      managementSchemaManager.CreateManagement();
      EdaEnvironmentImpl.InitializeEdaSharedProperties(dbConnector);

      // Connecting validates the store that was just created, so a failed create or migration
      // state surfaces here.
      return ConnectToEdaEnvironment(dbConnector);
    }

    /// <summary>
    /// Indicates whether an EDA file repository has been created.
    /// </summary>
    public bool Exists(DbConnector connector)
    {
      ISchemaManager schemaManager = GetSchemaManager(connector);

      MigrationStatus status = schemaManager.GetMigrationStatus();

      // Any status other than NoEdaEnvironment counts as existing, including states that need a
      // migration or a program update.
      return !status.Equals(MigrationStatus.CreateRequired);
    }

    /// <summary>
    /// Prepares logging for Eda related operations. This is a shared log, so it could potentially have
    /// been initialized in an environment that an Eda root doesn't use, but it will share the logging
    /// aspects with programs that used it to configure their logs. In .NET Framework, DLLs rely on
    /// a singleton for log management.
    /// </summary>
    public void InitializeLogging()
    {
      // Replaces the process-wide default logger. Every component that logs through
      // Log.Logger.Default is affected, not only this root. The level is fixed at Info.
      ILogTarget log = new NLogLogTarget();
      log.LoggingLevel = LogLevel.Info;
      Log.Logger.Default = log;
    }

    /// <summary>
    /// Applies migrations to an Eda store.
    /// </summary>
    public void Migrate(DbConnector connector)
    {
      GetSchemaManager(connector).Migrate();
    }

    /// <summary>
    /// If a migration to an Eda environment  is required.
    /// </summary>
    public bool RequiresMigration(DbConnector connector)
    {
      ISchemaManager manager = GetSchemaManager(connector);

      MigrationStatus status = manager.GetMigrationStatus();

      return status.Equals(MigrationStatus.MigrationRequired);
    }

    /// <summary>
    /// Indicates whether migrations and model updates are present such that EDA can't service requests.
    /// </summary>
    public bool RequiresProgramUpdate(DbConnector connector)
    {
      ISchemaManager manager = GetSchemaManager(connector);

      MigrationStatus status = manager.GetMigrationStatus();

      return status.Equals(MigrationStatus.ProgramUpdateRequired);
    }

    /// <summary>
    /// A new schema manager is created on each call. The status checks therefore each query the
    /// store again.
    /// </summary>
    private static IManagementSchemaManager GetSchemaManager(DbConnector connector)
    {
      return Factory.GetManagementSchemaManager(connector);
    }

    private void ValidateRepository(DbConnector dbConnector)
    {
      // The admin-level connection test runs first, so connectivity errors are rethrown as they
      // are, before any schema query is attempted.
      DbConnectionTestResult result = QueryStart.WithDatabase(dbConnector).AsAdmin()
        .TestConnection(false, -1);

      if (result.ConnectionException != null)
      {
        throw result.ConnectionException;
      }

      // The order of these checks matters. Existence is checked before migration state, so a
      // missing store reports as missing and not as needing migrations.
      if (!Exists(dbConnector))
        throw new ManagementStoreDoesNotExistException(
          $"Database does not exist at this connection: {dbConnector.ToLogString()}");

      if (RequiresMigration(dbConnector)) throw MigrationsRequiredException.ManagementMigrationsRequired();

      // This covers a store whose migrations are older than the model this program expects.
      if (RequiresProgramUpdate(dbConnector)) throw ProgramUpdateRequiredException.ManagementProgramUpdateRequired();
    }
  }
}
