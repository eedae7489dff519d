/*
 * Schema manager for the near native imaging database. Creation reuses the migration manager's
 * Migrate, guarded by a CreateRequired check, because that migration set is what builds the
 * schema.
 */
using IXVARO.SchemaManager.Database;
using VELMELIA.GenUtils.Sql;

namespace IXVARO.SchemaManager.NearNativeImaging
{
    internal sealed class NearNativeSchemaManager : SchemaManager, INearNativeSchemaManager
    {
        private readonly INearNativeMigrationManager migrationManager;

        public NearNativeSchemaManager(DbConnector databaseConnector, IDatabaseManager databaseManager,
            INearNativeMigrationManager migrationManager)
            : base(databaseConnector, databaseManager, migrationManager)
        {
            this.migrationManager = migrationManager;
        }

        public void CreateNearNativeImagingSchema()
        {
            ValidateSchemeStatus(MigrationStatus.CreateRequired);

            migrationManager.Migrate(DatabaseConnector);
        }

        /// <summary>
        /// The presence of ImagingSessions alone decides the state, so only Exists or Missing
        /// occurs and ProgramUpdateRequired never arises.
        /// </summary>
        protected override SchemaState GetSchemaState()
        {
            if (migrationManager.SchemaExists(DatabaseConnector))
            {
                return SchemaState.Exists;
            }

            return SchemaState.Missing;
        }
    }
}
