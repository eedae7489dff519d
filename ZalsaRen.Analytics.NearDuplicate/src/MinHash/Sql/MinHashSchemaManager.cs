/*
 * Sets up database schema management for the NearDupe schema by wrapping a SqlSchemaManager. The
 * constructor registers the embedded SQL scripts. Every interface member then forwards to the
 * wrapped manager unchanged, so installing, upgrading and version checks all run the scripts
 * registered here.
 */
using IXVARO.Analytics.Common.Database;
using IXVARO.Analytics.Common.ResourceManagement;

namespace ZalsaRen.Analytics.NearDuplicate.MinHash.Sql
{
    /// <summary>
    /// Installs (and upgrades) MinHash schema declarations
    /// </summary>
    public class MinHashSchemaManager : ISchemaManager
    {
        private readonly SqlSchemaManager _base;

        public MinHashSchemaManager()
        {
            // The version and schema name passed here are what CurrentSchemaVersion and the
            // install and upgrade calls work from.
            _base = new SqlSchemaManager(currentSchemaVersion: -1, schemaName: "NearDupe");

            // Each Register call adds every embedded resource with the .sql extension in one
            // folder of this assembly. The three folders supply install scripts, stored procedures
            // and upgrade scripts.
            _base.InstallScripts.Register(
                Resources.FromThisAssembly()
                    .InDirectory("ZalsaRen.Analytics.NearDuplicate.MinHash.Sql.MasterInstall")
                    .WithExtension("sql")
            );

            _base.StoredProcedures.Register(
                Resources.FromThisAssembly()
                    .InDirectory("ZalsaRen.Analytics.NearDuplicate.MinHash.Sql.Stored Procedures")
                    .WithExtension("sql")
            );

            _base.UpgradeScripts.Register(
                Resources.FromThisAssembly()
                    .InDirectory("ZalsaRen.Analytics.NearDuplicate.MinHash.Sql.Upgrade")
                    .WithExtension("sql")
            );
        }

        /// <inheritdoc />
        public int CurrentSchemaVersion => _base.CurrentSchemaVersion;

        /// <inheritdoc />
        public ScriptCollection InstallScripts => _base.InstallScripts;

        /// <inheritdoc />
        public ScriptCollection StoredProcedures => _base.StoredProcedures;

        /// <inheritdoc />
        public ScriptCollection UpgradeScripts => _base.UpgradeScripts;

        /// <inheritdoc />
        public bool IsSchemaInstalled(IDatabase database)
        {
            return _base.IsSchemaInstalled(database);
        }

        /// <inheritdoc />
        public void InstallSchema(IDatabase database)
        {
            _base.InstallSchema(database);
        }

        /// <inheritdoc />
        public int UpgradeSchema(IDatabase database)
        {
            // Returns whatever the wrapped manager reports after running the upgrade scripts.
            return _base.UpgradeSchema(database);
        }


        public int GetSchemaVersion(IDatabase database)
        {
            return _base.GetSchemaVersion(database);
        }
    }
}
