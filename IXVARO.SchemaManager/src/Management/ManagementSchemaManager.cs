/*
 * Schema manager for the management database. Its schema state depends on both the IXVARO and
 * Explore halves, and on the stored schema version compared with the newest version this program
 * ships.
 */
using IXVARO.SchemaManager.Database;

namespace IXVARO.SchemaManager.Management
{
    internal sealed class ManagementSchemaManager : SchemaManager, IManagementSchemaManager
    {
        private readonly IManagementMigrationManager migrationManager;

        public ManagementSchemaManager(VELMELIA.GenUtils.Sql.DbConnector databaseConnector, IDatabaseManager databaseManager,
            IManagementMigrationManager migrationManager)
            : base(databaseConnector, databaseManager, migrationManager)
        {
            this.migrationManager = migrationManager;
        }

        public void CreateManagement()
        {
            ValidateSchemeStatus(MigrationStatus.CreateRequired);

            migrationManager.Create(DatabaseConnector);
        }

        public int GetSchemaVersion()
        {
            return migrationManager.GetSchemaVersion(DatabaseConnector);
        }

        public int GetLatestSchemaVersion()
        {
            return migrationManager.GetLatestSchemaVersion();
        }
        protected override SchemaState GetSchemaState()
        {
            var ixvaroManagementExists = migrationManager.IxvaroManagementExists(DatabaseConnector);
            var exploreManagementExists = migrationManager.ExploreManagementExists(DatabaseConnector);

            // With both halves present, a stored version at or below the latest counts as Exists.
            // A stored 30 against a latest 28 gives NewerThanProgramVersion, which the base class
            // maps to ProgramUpdateRequired.
            if ((exploreManagementExists && ixvaroManagementExists))
            {
                return GetSchemaVersion() <= GetLatestSchemaVersion() ? SchemaState.Exists : SchemaState.NewerThanProgramVersion;
            }

            // One half alone is Incomplete, which the base class maps to MigrationRequired;
            // Migrate then creates the missing half.
            if (exploreManagementExists || ixvaroManagementExists)
                return SchemaState.Incomplete;
            
            return SchemaState.Missing;
        }
    }
}
