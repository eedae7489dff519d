/*
 * Runs the file type management scripts through a DatabaseUpdater journaled in FtmSchemaVersions.
 * Create makes the database, queues the create scripts and hands the migration set to
 * MarkAsExecuted, all in one ApplyUpdates call. Migrate queues only the migration set, and
 * IsUpToDate checks only the migration set. Each call builds a new updater, so no updater state
 * carries between calls, while both script collections are static and shared by all instances.
 */
using VELMELIA.GenUtils.Sql;
using IXVARO.SchemaManager.Database;
using IXVARO.SchemaManager.DbUpEngine;

namespace IXVARO.SchemaManager.FileTypeManagement
{
    internal sealed class FileTypeManagementMigrationManager : IFileTypeManagementMigrationManager
    {
        internal const string FileTypeManagementJournalTableName = "FtmSchemaVersions";
        internal const string FileTypeManagementSchemaValidationTable = "tblFileTypes";

        private readonly IDatabaseManager databaseManager;
        private static readonly ScriptCollection CreateCollection = new ResourceScriptCollection("IXVARO.SchemaManager.FileTypeManagement.Scripts.Create");
        private static readonly ScriptCollection MigrationCollection =
            new ResourceScriptCollection("IXVARO.SchemaManager.FileTypeManagement.Scripts.Migration", logScripts: true);


        public FileTypeManagementMigrationManager(IDatabaseManager databaseManager)
        {
            this.databaseManager = databaseManager;
        }
        public void Create(DbConnector connector)
        {
            databaseManager.CreateDatabase(connector, 50);

            var updater = GetDatabaseUpdater(connector);

            updater.QueueToExecute(CreateCollection);
            updater.MarkAsExecuted(MigrationCollection);

            updater.ApplyUpdates();
        }
        public bool IsUpToDate(DbConnector connector)
        {
            var updater = GetDatabaseUpdater(connector);

            return updater.IsUpToDate(MigrationCollection);
        }

        public void Migrate(DbConnector connector)
        {
            var updater = GetDatabaseUpdater(connector);

            updater.QueueToExecute(MigrationCollection);

            updater.ApplyUpdates();
        }

        public bool SchemaExists(DbConnector connector)
        {
            // The presence of tblFileTypes alone decides whether the schema exists.
            return databaseManager.TableExists(connector, FileTypeManagementSchemaValidationTable);
        }

        private static DatabaseUpdater GetDatabaseUpdater(DbConnector connector)
        {
            // Create, Migrate and IsUpToDate all pass FtmSchemaVersions here, so they read and
            // write the same journal table.
            return new DatabaseUpdater(connector, FileTypeManagementJournalTableName);
        }
    }
}
