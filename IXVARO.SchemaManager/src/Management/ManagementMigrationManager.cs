/*
 * Creates and migrates the management database, which holds two script sets, IXVARO and Explore,
 * each with create scripts and migration scripts. All of them run through one DatabaseUpdater
 * built without a journal table name. Create and Migrate queue the IXVARO set before the Explore
 * set, then record the highest journalable script version through the database manager. Migrate
 * checks each half separately, so a database missing only one half gets only that half's create
 * scripts. GetSchemaVersion reads the stored version, GetLatestSchemaVersion computes the newest
 * one shipped in the migration scripts, and ManagementSchemaManager compares the two.
 */
using System.Collections.Generic;
using System.Linq;
using VELMELIA.GenUtils.Sql;
using DbUp.Engine;
using IXVARO.SchemaManager.Database;
using IXVARO.SchemaManager.DbUpEngine;
using IXVARO.SchemaManager.Util;

namespace IXVARO.SchemaManager.Management
{
    internal sealed class ManagementMigrationManager : IManagementMigrationManager
    {
        internal const string IxvaroBatchControlDatabaseName = "IXVARO5_BatchControl";
        internal const string ExploreManagementSchemaValidationTable = "EdaCaseListings";

        internal static readonly ScriptCollection ExploreCreateScriptCollection =
            new ResourceScriptCollection("IXVARO.SchemaManager.Management.Scripts.Create.Explore");

        internal static readonly ScriptCollection ExploreMigrationScriptCollection =
            new ResourceScriptCollection("IXVARO.SchemaManager.Management.Scripts.Migration.Explore",
                logScripts: true);

        internal static readonly ScriptCollection IxvaroCreateScriptCollection =
            new ResourceScriptCollection("IXVARO.SchemaManager.Management.Scripts.Create.IXVARO");

        internal static readonly ScriptCollection IxvaroMigrationScriptCollection =
            new ResourceScriptCollection("IXVARO.SchemaManager.Management.Scripts.Migration.IXVARO",
                logScripts: true);
        
        /// <summary>
        /// Either of these tables counts as the IXVARO management schema existing.
        /// </summary>
        internal static IEnumerable<string> IxvaroManagementSchemaValidationTables = new[]
            {"IxvaroClients", "TblCases"};

        internal const string LegacyMgmtMigrationTableName = "EdaMigrations";
        
        private readonly IDatabaseManager databaseManager;

        public ManagementMigrationManager(IDatabaseManager databaseManager)
        {
            this.databaseManager = databaseManager;
        }

        public void Create(DbConnector connector)
        {
            // Create needs the batch control database as well; it gets the same connection
            // settings except for the database name.
            databaseManager.CreateDatabase(connector);
            EnsureBatchControlDbExists(connector);

            var upgradeEngine = new DatabaseUpdater(connector);

            upgradeEngine.QueueToExecute(IxvaroCreateScriptCollection);
            upgradeEngine.MarkAsExecuted(IxvaroMigrationScriptCollection);

            upgradeEngine.QueueToExecute(ExploreCreateScriptCollection);
            upgradeEngine.MarkAsExecuted(ExploreMigrationScriptCollection);

            var result = upgradeEngine.ApplyUpdates();

            UpdateSchemaVersion(connector, result.AllScripts());
        }

        public bool ExploreManagementExists(DbConnector connector)
        {
            return databaseManager.TableExists(connector, ExploreManagementSchemaValidationTable);
        }

        public int GetLatestSchemaVersion()
        {
            var scripts = IxvaroMigrationScriptCollection.GetScripts(null)
                .Concat(ExploreMigrationScriptCollection.GetScripts(null));

            // This takes the maximum over both migration sets; an empty combined set would make
            // Max throw InvalidOperationException.
            return UpgradeEngineUtils.GetMaxVersion(scripts);
        }

        public int GetSchemaVersion(DbConnector connector)
        {
            return databaseManager.GetManagementSchemaVersion(connector);
        }

        public bool IsUpToDate(DbConnector connector)
        {
            var updater = new DatabaseUpdater(connector);

            return updater.IsUpToDate(IxvaroMigrationScriptCollection, ExploreMigrationScriptCollection);
        }

        public bool IxvaroManagementExists(DbConnector connector)
        {
            // Either table is enough; Any stops at the first table found, so TblCases is checked
            // only when IxvaroClients is missing.
            return IxvaroManagementSchemaValidationTables.Any(table => databaseManager.TableExists(connector, table));
        }

        public void Migrate(DbConnector connector)
        {
            var upgradeEngine = new DatabaseUpdater(connector);

            // The version is read before any script runs, so the legacy filter below compares
            // against the version stored before this migration.
            var schemaVersion = databaseManager.GetManagementSchemaVersion(connector);

            if (!IxvaroManagementExists(connector))
            {
                upgradeEngine.QueueToExecute(IxvaroCreateScriptCollection);
                upgradeEngine.MarkAsExecuted(IxvaroMigrationScriptCollection);
            }

            if (!ExploreManagementExists(connector))
            {
                upgradeEngine.QueueToExecute(ExploreCreateScriptCollection);
                upgradeEngine.MarkAsExecuted(ExploreMigrationScriptCollection);
            }

            // With a stored version of 26 and Explore migrations numbered 25 to 28, the filter
            // hands 25 and 26 to MarkAsExecuted and leaves 27 and 28 only in the queued set.
            if (databaseManager.TableExists(connector, LegacyMgmtMigrationTableName))
            {
                // We need to filter migrations here, because the EDA creation scripts are not aware of the version history.
                upgradeEngine.MarkAsExecuted(
                    new AlreadyAppliedFilteredScriptCollection(ExploreMigrationScriptCollection, schemaVersion));
            }

            // Both migration sets are queued even when a half was just created above; in that case
            // the set was also passed to MarkAsExecuted.
            upgradeEngine.QueueToExecute(IxvaroMigrationScriptCollection);
            upgradeEngine.QueueToExecute(ExploreMigrationScriptCollection);

            var result = upgradeEngine.ApplyUpdates();

            UpdateSchemaVersion(connector, result.AllScripts());
        }

        private void EnsureBatchControlDbExists(DbConnector connector)
        {
            var batchControlConnection = connector.Clone();

            // Only the clone's database name changes, so the connector used for management stays
            // untouched.
            batchControlConnection.Database = IxvaroBatchControlDatabaseName;

            databaseManager.CreateDatabase(batchControlConnection);
        }

        private void UpdateSchemaVersion(DbConnector connector, IEnumerable<SqlScript> scripts)
        {
            var executedJournalableScripts =
                scripts.Where(OptionalJournalingSqlScript.IsJournalable);

            // Returning early leaves the stored version unchanged when nothing journalable ran,
            // and it avoids calling Max on an empty sequence, which throws.
            if (executedJournalableScripts.Any() == false)
                return;

            // Journalable scripts with versions 3, 12 and 7 store 12.
            var maxVersion = UpgradeEngineUtils.GetMaxVersion(executedJournalableScripts);

            databaseManager.SetManagementSchemaVersion(connector, maxVersion);
        }
    }
}
