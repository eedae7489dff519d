/*
 * Builds one query executor from a database connector and shares it with every repository it hands
 * out. The audit log repository is created at construction; the configuration and jobs
 * repositories and the administrator are created on first use and then reused. Handing out the
 * configuration or jobs repository, or a serializer, first runs a timeout check that reads the
 * DatabaseCommandTimeout general setting. That check repeats on each call until it succeeds once.
 * Availability checks test the connection and the database first, and check the schema version
 * only when both pass.
 */
using System.Threading.Tasks;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using VELMELIA.WorkflowEngine.Repository;

namespace VELMELIA.WorkflowEngine.DatabaseRepository
{
    public sealed class DatabaseRepositoryProvider : IDatabaseRepositoryProvider, IRepositoryProvider
    {
        public const int DatabaseSchemaVersion = 1;
        private readonly QueryExecutor Qex;

        private IConfigurationRepository configurationRepository;
        /// <summary>
        /// Becomes true only after the timeout setting has been read and parsed successfully. While
        /// it stays false, every access to a guarded member queries the setting again.
        /// </summary>
        private bool defaultTimeoutIsSet;
        private IJobsRepository jobsRepository;
        private IRepositoryDatabaseAdministrator repositoryAdministrator;

        public DatabaseRepositoryProvider(DbConnector dbConnector)
        {
            SqlDatabase db = new SqlDatabase(dbConnector);
            Qex = QueryStart.WithDatabase(db);

            AuditLogRepository = new AuditLogDatabaseRepository(Qex);
        }

        public IAuditLogRepository AuditLogRepository { get; }

        public IConfigurationRepository ConfigurationRepository
        {
            get
            {
                SetDefaultTimeout();
                // Built on the first call and cached in the field; the timeout check above still
                // runs on every call until it has succeeded.
                return configurationRepository ??= new ConfigurationDatabaseRepository(Qex, AuditLogRepository);
            }
        }

        public IJobsRepository JobsRepository
        {
            get
            {
                SetDefaultTimeout();
                return jobsRepository ??= new JobsDatabaseRepository(Qex, AuditLogRepository);
            }
        }

        public IRepositoryDatabaseAdministrator RepositoryAdministrator
        {
            // Receives this provider itself and does not run the timeout check, so validation can
            // work against a database whose settings table cannot be read yet.
            get { return repositoryAdministrator ??= new RepositoryDatabaseAdministrator(Qex, this); }
        }

        public IRepositorySerializer GetSerializer()
        {
            SetDefaultTimeout();
            return new Serializers.DatabaseRepositorySerializer(this, new Serializers.WorkflowDataSerializerProvider());
        }

        public RepositoryConnectionTestResult ValidateRepositoryAvailable()
        {
            // Synchronous form: the async check runs on a pool thread and its result is waited for
            // through RunSync.
            return Task.Run(() => {
                return ValidateRepositoryAvailableAsync();
            }).RunSync();
        }

        public async Task<RepositoryConnectionTestResult> ValidateRepositoryAvailableAsync()
        {
            IRepositoryDatabaseAdministrator validator = RepositoryAdministrator;
            DbConnectionTestResult testResult = await validator.ValidateRepositoryAsync().ConfigureAwait(false);

            // The version is checked only when the server is reachable and the database exists.
            // For example, a reachable server with no database skips this block and returns the
            // connection exception's message, or an empty string.
            if (testResult.CanConnect && testResult.DatabaseExists)
            {
                string databaseVersionMessage = await validator.ValidateDatabaseVersionAsync().ConfigureAwait(false);
                // Both branches carry no exception; a null or empty version message becomes "",
                // which callers can read as the version being acceptable.
                if (!string.IsNullOrEmpty(databaseVersionMessage))
                    return new RepositoryConnectionTestResult(testResult.CanConnect, testResult.DatabaseExists, databaseVersionMessage, null);
                else
                    return new RepositoryConnectionTestResult(testResult.CanConnect, testResult.DatabaseExists, "", null);
            }

            // When no exception was captured, the message becomes an empty string rather than
            // null.
            return new RepositoryConnectionTestResult(
                    testResult.CanConnect, testResult.DatabaseExists, testResult.ConnectionException?.Message ?? string.Empty,
                    testResult.ConnectionException);
        }

        /// <summary>
        /// Uses its own settings repository instance. The flag is set only if the key exists and
        /// its value parses as an int. A missing key, a non-numeric value or a database error
        /// throws, the empty catch swallows it, and the flag stays false.
        /// </summary>
        private void SetDefaultTimeout()
        {
            if (defaultTimeoutIsSet)
                return;

            GeneralSettingsDatabaseRepository settingsRepository = new GeneralSettingsDatabaseRepository(Qex, AuditLogRepository);
            try
            {
                settingsRepository.GetIntGeneralSetting("DatabaseCommandTimeout");
                defaultTimeoutIsSet = true;
            }
            catch
            {}
        }
    }
}
