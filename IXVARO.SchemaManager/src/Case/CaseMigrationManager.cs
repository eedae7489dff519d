/*
 * Creates and upgrades a case database by queuing resource script collections and code migrations
 * on a DatabaseUpdater, applying them, and then storing a schema version taken from the applied
 * result. Create builds a new database, queues the IXVARO and Explore create scripts and the
 * near-native migrations, and marks the IXVARO, Explore and code migrations as executed. Migrate
 * checks each schema through a probe table and either creates it or migrates it, marks work
 * recorded in a legacy Migrations table as executed, and queues the remaining migrations. The
 * stored version is the highest version among journalable scripts in the result; when there is
 * none, nothing is written.
 */
using VELMELIA.GenUtils.Sql;
using IXVARO.SchemaManager.Database;
using IXVARO.SchemaManager.DbUpEngine;
using IXVARO.SchemaManager.Util;
using System.Collections.Generic;
using System.Linq;

namespace IXVARO.SchemaManager.Case
{
    /// <summary>
    /// Builds and upgrades case databases, which hold the IXVARO and Explore schemas side by side plus
    /// near-native imaging and code migrations.
    /// </summary>
    internal sealed class CaseMigrationManager : ICaseMigrationManager
    {
        /// <summary>
        /// The skipping collection wraps the same provider that GetCodeMigrationsCollection uses,
        /// so Create can mark code migrations as executed without running them.
        /// </summary>
        public CaseMigrationManager(IDatabaseManager databaseManager, ICodeMigrationProvider codeMigrationProvider)
        {
            codeMigrationSkippingCollection = new NonExecutingCodeMigrationCollection(codeMigrationProvider);
            this.databaseManager = databaseManager;
            this.codeMigrationProvider = codeMigrationProvider;
        }

        private readonly ICodeMigrationProvider codeMigrationProvider;
        private readonly ScriptCollection codeMigrationSkippingCollection;
        private readonly IDatabaseManager databaseManager;

        /// <summary>
        /// Table names passed to TableExists: if the table is present, the corresponding schema is
        /// treated as existing.
        /// </summary>
        internal const string ExploreCaseSchemaValidationTable = "InventoryItems";
        internal const string IxvaroEdCaseSchemaValidationTable = "tblEdSessions";
        internal const string IxvaroScanCaseSchemaValidationTable = "tblDoc";

        internal static readonly ScriptCollection ExploreCreateCollection = new ResourceScriptCollection(
            "IXVARO.SchemaManager.Case.Scripts.Create.Explore", false);

        internal static readonly ScriptCollection ExploreMigrationCollection = new ResourceScriptCollection(
            "IXVARO.SchemaManager.Case.Scripts.Migration.Explore", true);

        /// <summary>
        /// When this table exists, Migrate reads the stored case version and uses it to mark older
        /// migrations as executed.
        /// </summary>
        internal const string LegacyCaseMigrationTableName = "Migrations";

        internal static readonly ScriptCollection IxvaroCreateCollection =
            new ResourceScriptCollection("IXVARO.SchemaManager.Case.Scripts.Create.IXVARO", false);

        internal static readonly ScriptCollection IxvaroMigrationCollection =
            new ResourceScriptCollection("IXVARO.SchemaManager.Case.Scripts.Migration.IXVARO");

        internal static readonly ScriptCollection NearNativeMigrationCollection =
            new ResourceScriptCollection("IXVARO.SchemaManager.NearNativeImaging.Scripts.Migration");

        public void Create(DbConnector connector)
        {
            var updater = new DatabaseUpdater(connector);

            // 50 is passed as the growthFactorMb argument.
            databaseManager.CreateDatabase(connector, 50);

            updater.QueueToExecute(IxvaroCreateCollection);
            updater.QueueToExecute(ExploreCreateCollection);
            // Near-native has no create collection here, so its migrations are run in full on a
            // new database.
            updater.QueueToExecute(NearNativeMigrationCollection);


            // These are marked rather than run, so a later Migrate on this database does not
            // replay them over a schema built by the create scripts.
            updater.MarkAsExecuted(IxvaroMigrationCollection);
            updater.MarkAsExecuted(ExploreMigrationCollection);
            updater.MarkAsExecuted(codeMigrationSkippingCollection);

            MigratorResult result = updater.ApplyUpdates();

            // Both calls get the same scripts and therefore the same value, so a new case starts
            // with equal initial and current versions.
            SetInitialSchemaVersion(connector, result.AllScripts());
            UpdateSchemaVersion(connector, result.AllScripts());
        }

        public bool ExploreSchemaExists(DbConnector connector)
        {
            return databaseManager.TableExists(connector, ExploreCaseSchemaValidationTable);
        }

        public int GetLatestSchemaVersion()
        {
            // Covers every migration source, so the latest version is the highest across IXVARO,
            // Explore, near-native and code migrations.
            return UpgradeEngineUtils.GetMaxVersion(IxvaroMigrationCollection.GetScripts()
                .Concat(ExploreMigrationCollection.GetScripts())
                .Concat(NearNativeMigrationCollection.GetScripts())
                .Concat(GetCodeMigrationsCollection().GetScripts()));
        }

        public bool IsUpToDate(DbConnector connector)
        {
            var updater = new DatabaseUpdater(connector);

            // Code migrations are included, so an unrun code migration alone means the database is
            // not up to date.
            return updater.IsUpToDate(ExploreMigrationCollection, IxvaroMigrationCollection,
                NearNativeMigrationCollection, GetCodeMigrationsCollection());
        }

        public bool IxvaroSchemaExists(DbConnector connector)
        {
            return databaseManager.TableExists(connector, IxvaroScanCaseSchemaValidationTable);
        }

        public void Migrate(DbConnector connector)
        {
            var updater = new DatabaseUpdater(connector);

            // A missing IXVARO schema is created fresh and its migrations are marked as run; an
            // existing one gets its migrations applied.
            if (!IxvaroSchemaExists(connector))
            {
                updater.QueueToExecute(IxvaroCreateCollection);
                updater.MarkAsExecuted(IxvaroMigrationCollection);
            }
            else
            {
                updater.QueueToExecute(IxvaroMigrationCollection);
            }

            // There is no else here. The Explore migrations are queued further down in either
            // case, after these marks and any legacy marks.
            if (!ExploreSchemaExists(connector))
            {
                updater.QueueToExecute(ExploreCreateCollection);
                updater.MarkAsExecuted(ExploreMigrationCollection);
            }

            // A legacy journal exists. Its stored version decides which Explore migrations count
            // as applied, and its recorded keys decide which code migrations do.
            if (databaseManager.TableExists(connector, LegacyCaseMigrationTableName))
            {
                int existingCaseSchemaVersion = databaseManager.GetCaseSchemaVersion(connector);
                updater.MarkAsExecuted(GetExecutedLegacyScriptCollection(existingCaseSchemaVersion));
                updater.MarkAsExecuted(GetExecutedCodeMigrationsCollection(connector, existingCaseSchemaVersion));
            }

            // The IXVARO migrations were already queued above, so only Explore, near-native and
            // code migrations are queued here.
            updater.QueueToExecute(ExploreMigrationCollection);
            updater.QueueToExecute(NearNativeMigrationCollection);
            updater.QueueToExecute(GetCodeMigrationsCollection());

            MigratorResult result = updater.ApplyUpdates();

            // Unlike Create, the initial version is left unchanged.
            UpdateSchemaVersion(connector, result.AllScripts());
        }

        private static ScriptCollection GetExecutedLegacyScriptCollection(int schemaVersion)
        {
            // Only Explore migrations are wrapped here. The legacy version is passed along so the
            // wrapper can select the scripts that count as already applied.
            return new AlreadyAppliedFilteredScriptCollection(ExploreMigrationCollection, schemaVersion);
        }

        private ScriptCollection GetCodeMigrationsCollection()
        {
            // Builds a new collection from the provider on each call.
            return new CodeMigrationCollection(codeMigrationProvider);
        }

        private ScriptCollection GetExecutedCodeMigrationsCollection(DbConnector connector,
            int schemaVersion)
        {
            // The keys read from the legacy store, together with the legacy version, let the
            // wrapper select the code migrations to mark as executed.
            ICollection<string> keys = databaseManager.GetLegacyCaseCodeMigration(connector);

            return new AlreadyAppliedCodeMigrationsCollection(codeMigrationProvider, keys, schemaVersion);
        }

        /// <summary>
        /// Non-journalable scripts are ignored. For example, if every script in the result is
        /// non-journalable, this returns 0 and neither setter writes.
        /// </summary>
        private int GetSchemaVersion(IEnumerable<DbUp.Engine.SqlScript> scripts)
        {
            IEnumerable<DbUp.Engine.SqlScript> journalableScripts = scripts
                .Where(OptionalJournalingSqlScript.IsJournalable);

            if (!journalableScripts.Any())
            {
                return 0;
            }

            return UpgradeEngineUtils.GetMaxVersion(journalableScripts);
        }

        private void SetInitialSchemaVersion(DbConnector connector,
    IEnumerable<DbUp.Engine.SqlScript> scripts)
        {
            int schemaVersion = GetSchemaVersion(scripts);

            // 0 means no journalable script, so the stored initial version is left as it is
            // instead of being reset to 0.
            if (schemaVersion == 0)
            {
                return;
            }

            databaseManager.SetCaseInitialSchemaVersion(connector, schemaVersion);
        }

        private void UpdateSchemaVersion(DbConnector connector,
            IEnumerable<DbUp.Engine.SqlScript> scripts)
        {
            int schemaVersion = GetSchemaVersion(scripts);

            // Skipping 0 keeps the stored version when nothing journalable was applied.
            if (schemaVersion == 0)
            {
                return;
            }

            databaseManager.SetCaseSchemaVersion(connector, schemaVersion);
        }
    }
}
