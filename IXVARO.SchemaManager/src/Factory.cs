using IXVARO.SchemaManager.Case;
using IXVARO.SchemaManager.Database;
using IXVARO.SchemaManager.FileTypeManagement;
using IXVARO.SchemaManager.Management;
using IXVARO.SchemaManager.NearNativeImaging;
using VELMELIA.GenUtils.Sql;

namespace IXVARO.SchemaManager
{
    /// <summary>
    /// Each getter builds a fresh object graph with its own database manager; no instance is shared
    /// between calls.
    /// </summary>
    public static class Factory
    {
        /// <summary>
        ///     Returns an instance of an <see cref="ICaseSchemaManager" />.
        /// </summary>
        /// <param name="connector">Connector for target database</param>
        /// <param name="codeMigrationProvider">Code migrations to run</param>
        /// <returns>An instance of <see cref="ICaseSchemaManager" /> implementation.</returns>
        public static ICaseSchemaManager GetCaseSchemaManager(DbConnector connector,
            ICodeMigrationProvider codeMigrationProvider)
        {
            // The same database manager is handed to both the migration manager and the schema
            // manager, so both see one state.
            var sqlDatabaseManager = new SqlDatabaseManager();
            var caseMigrationManager = new CaseMigrationManager(sqlDatabaseManager, codeMigrationProvider);
            var caseSchemaManager = new CaseSchemaManager(connector, sqlDatabaseManager, caseMigrationManager);

            return caseSchemaManager;
        }

        /// <summary>
        ///     Returns an instance of an <see cref="IFileTypeManagementSchemaManager" />.
        /// </summary>
        /// <param name="connector">Connector for target database</param>
        /// <returns>An instance of <see cref="IFileTypeManagementSchemaManager" /> implementation.</returns>
        public static IFileTypeManagementSchemaManager GetFileTypeManagementSchemaManager(DbConnector connector)
        {
            // File-type management takes no code migration provider, unlike the case schema
            // manager.
            var sqlDatabaseManager = new SqlDatabaseManager();
            var fileTypeManagementMigrationManager = new FileTypeManagementMigrationManager(sqlDatabaseManager);
            var fileTypeManagementSchemaManager = new FileTypeManagementSchemaManager(connector, sqlDatabaseManager,
                fileTypeManagementMigrationManager);

            return fileTypeManagementSchemaManager;
        }

        /// <summary>
        ///     Returns an instance of an <see cref="IManagementSchemaManager" />.
        /// </summary>
        /// <param name="connector">Connector for target database</param>
        /// <returns>An instance of <see cref="IManagementSchemaManager" /> implementation.</returns>
        public static IManagementSchemaManager GetManagementSchemaManager(DbConnector connector)
        {
            // Management combines the IXVARO and Explore script sets; see ManagementMigrationManager
            // for how they are ordered.
            var sqlDatabaseManager = new SqlDatabaseManager();
            var managementMigrationManager = new ManagementMigrationManager(sqlDatabaseManager);
            var managementSchemaManager =
                new ManagementSchemaManager(connector, sqlDatabaseManager, managementMigrationManager);

            return managementSchemaManager;
        }

        /// <summary>
        ///     Returns an instance of an <see cref="INearNativeSchemaManager" />.
        /// </summary>
        /// <param name="connector">Connector for target database</param>
        /// <returns>An instance of <see cref="INearNativeSchemaManager" /> implementation.</returns>
        public static INearNativeSchemaManager GetNearNativeSchemaManager(DbConnector connector)
        {
            // Near-native imaging has no separate create step; its migration path also creates the
            // database.
            var sqlDatabaseManager = new SqlDatabaseManager();
            var nearNativeMigrationManager = new NearNativeMigrationManager(sqlDatabaseManager);
            var nearNativeSchemaManager =
                new NearNativeSchemaManager(connector, sqlDatabaseManager, nearNativeMigrationManager);

            return nearNativeSchemaManager;
        }
    }
}
