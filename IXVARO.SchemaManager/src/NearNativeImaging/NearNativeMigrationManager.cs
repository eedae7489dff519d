/*
 * Runs the near native imaging scripts through a DatabaseUpdater journaled in the SchemaVersions
 * table under the dbo schema. There are no separate create scripts. Migrate first calls
 * CreateDatabase and then queues the migration set, so the same call serves both creating and
 * updating the schema.
 */
using VELMELIA.GenUtils.Sql;
using IXVARO.SchemaManager.Database;
using IXVARO.SchemaManager.DbUpEngine;

namespace IXVARO.SchemaManager.NearNativeImaging
{
    internal sealed class NearNativeMigrationManager : INearNativeMigrationManager
    {
        internal const string NearNativeJournalTableName = "SchemaVersions";
        internal const string NearNativeSchemaValidationTable = "ImagingSessions";
        
        private readonly IDatabaseManager databaseManager;

        public NearNativeMigrationManager(IDatabaseManager databaseManager)
        {
            this.databaseManager = databaseManager;
        }

        public void Migrate(DbConnector connector)
        {
            databaseManager.CreateDatabase(connector, 50);

            var updater = GetDatabaseUpdater(connector);

            updater.QueueToExecute(MigrationCollection);

            updater.ApplyUpdates();
        }

        public bool IsUpToDate(DbConnector connector)
        {
            var updater = GetDatabaseUpdater(connector);

            return updater.IsUpToDate(MigrationCollection);
        }

        public bool SchemaExists(DbConnector connector)
        {
            return databaseManager.TableExists(connector, NearNativeSchemaValidationTable);
        }

        private static DatabaseUpdater GetDatabaseUpdater(DbConnector connector)
        {
            // IsUpToDate and Migrate both go through this method, so they name the same journal
            // table and schema.
            return new DatabaseUpdater(connector, NearNativeJournalTableName, "dbo");
        }

        /// <summary>
        /// This is declared last, but as the only static field it is initialized before any
        /// instance can use it.
        /// </summary>
        private static readonly ScriptCollection MigrationCollection =
            new ResourceScriptCollection("IXVARO.SchemaManager.NearNativeImaging.Scripts.Migration", logScripts: true);
    }
}
