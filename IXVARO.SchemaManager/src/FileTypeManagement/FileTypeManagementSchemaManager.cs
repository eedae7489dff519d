/*
 * Schema manager for the file type management tables. Creation is allowed only when the base
 * status check reports CreateRequired, and the schema state comes solely from whether the
 * validation table exists.
 */
using VELMELIA.GenUtils.Sql;
using IXVARO.SchemaManager.Database;

namespace IXVARO.SchemaManager.FileTypeManagement
{
    internal sealed class FileTypeManagementSchemaManager : SchemaManager, IFileTypeManagementSchemaManager
    {
        private readonly IFileTypeManagementMigrationManager migrationManager;

        public FileTypeManagementSchemaManager(
            DbConnector databaseConnector,
            IDatabaseManager databaseManager,
            IFileTypeManagementMigrationManager migrationManager)
            : base(databaseConnector, databaseManager, migrationManager)
        {
            this.migrationManager = migrationManager;
        }

        public void CreateFileTypeManagement()
        {
            ValidateSchemeStatus(MigrationStatus.CreateRequired);

            migrationManager.Create(DatabaseConnector);
        }

        /// <summary>
        /// Only Exists or Missing is returned, so for this manager GetMigrationStatus never reports
        /// ProgramUpdateRequired.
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
