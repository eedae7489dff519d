/*
 * Common base for the schema managers. It combines a connection test, database existence, the
 * subclass's schema state and the migration manager's up-to-date check into one MigrationStatus.
 * It also guards operations by requiring a given status first. Subclasses supply GetSchemaState
 * and call ValidateSchemeStatus before creating; Migrate here requires MigrationRequired.
 */
using IXVARO.SchemaManager.Database;
using System;
using VELMELIA.Logging;

namespace IXVARO.SchemaManager
{
    internal abstract class SchemaManager : ISchemaManager
    {
        protected readonly VELMELIA.GenUtils.Sql.DbConnector DatabaseConnector;
        protected readonly IDatabaseManager DatabaseManager;
        private readonly IMigrationManager migrationManager;

        public SchemaManager(VELMELIA.GenUtils.Sql.DbConnector databaseConnector, IDatabaseManager databaseManager,
            IMigrationManager migrationManager)
        {
            DatabaseConnector = databaseConnector;
            DatabaseManager = databaseManager;
            this.migrationManager = migrationManager;
        }

        public MigrationStatus GetMigrationStatus()
        {
            // The checks run in order and stop at the first one that decides. An unreachable
            // server throws CannotConnectException, a missing database or a Missing schema means
            // CreateRequired, Incomplete means MigrationRequired, and NewerThanProgramVersion
            // means ProgramUpdateRequired. Only a complete schema reaches the journal check.
            if (ValidateConnection().DatabaseExists == false)
                return MigrationStatus.CreateRequired;

            var logSchemaState  = GetSchemaState();
            
            if (logSchemaState.Equals(SchemaState.Missing))
                return MigrationStatus.CreateRequired;

            if (logSchemaState.Equals(SchemaState.Incomplete))
                return MigrationStatus.MigrationRequired;

            if (logSchemaState.Equals(SchemaState.NewerThanProgramVersion))
                return MigrationStatus.ProgramUpdateRequired;

            var isUpToDate = migrationManager.IsUpToDate(DatabaseConnector);
            return isUpToDate ? MigrationStatus.UpToDate : MigrationStatus.MigrationRequired;
        }

        public void Migrate()
        {
            Log.Info($"Migrating database: {DatabaseConnector.ToLogString()}");

            ValidateSchemeStatus(MigrationStatus.MigrationRequired);

            migrationManager.Migrate(DatabaseConnector);
        }

        protected abstract SchemaState GetSchemaState();

        protected void ValidateSchemeStatus(MigrationStatus expectedStatus)
        {
            // The status is recomputed on every call, testing the connection again, so the check
            // reflects the database at this moment.
            var status = GetMigrationStatus();
            if (status.Equals(expectedStatus) == false)
                throw new InvalidSchemaStatusException(expectedStatus, status);
        }

        private ConnectionTestResult ValidateConnection()
        {
            var result = DatabaseManager.Test(DatabaseConnector);
            if (result.CanConnect == false)
                throw new CannotConnectException(DatabaseConnector, result.ConnectionException);

            return result;
        }
    }
}
