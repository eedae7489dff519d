/*
 * Creates, opens and migrates the file-type management database behind a FileTypeManager. Each
 * operation parses the connection string into a DbConnector and gets the matching schema manager
 * from the schema-manager factory. Create builds the schema and then opens it, and the
 * parameterless Open reads the connection string from shared properties. Opening migrates the
 * schema first only when the string parses as a valid SQL connection. A string that fails that
 * check is handed to the reader unchanged, with no schema work.
 */
using VELMELIA.GenUtils.Sql;
using IXVARO.EdaCommon.SharedProperties;
using IXVARO.SchemaManager;
using IXVARO.SchemaManager.FileTypeManagement;

namespace IXVARO.IxvaroInterop.FileTypeManagement
{
    internal class FileTypeManagementManager : IFileTypeManagementManager
    {
        public FileTypeManager Create(string connectionString)
        {
            GetSchemaManager(connectionString).CreateFileTypeManagement();
            // Open checks the migration status again, so a freshly created schema that still needs
            // upgrading is migrated here.
            return Open(connectionString);
        }

        public MigrationStatus GetMigrationStatus(string connectionString)
        {
            // The schema manager's status is cast directly to this library's MigrationStatus, so
            // both enums must keep the same underlying numbers.
            return (MigrationStatus)GetSchemaManager(connectionString).GetMigrationStatus();
        }

        public void Migrate(string connectionString)
        {
            MigrateIfNeeded(connectionString);
        }

        public FileTypeManager Open()
        {
            string connectionString = new SharedPropertiesService().GetFileTypeManagementConnectionString();
            return Open(connectionString);
        }

        public FileTypeManager Open(string connectionString)
        {
            if (IsSqlConnectionString(connectionString))
            {
                MigrateIfNeeded(connectionString);
            }

            // This manager always opens the reader in FileTypeData mode.
            return new FileTypeManager(new FileTypeLookupReader(connectionString, FileTypeLookupReader.ReaderMode.FileTypeData), connectionString);
        }

        private DbConnector GetDatabaseConnector(string connectionString)
        {
            return DbConnector.Parse(connectionString);
        }

        private IFileTypeManagementSchemaManager GetSchemaManager(string connectionString)
        {
            return Factory.GetFileTypeManagementSchemaManager(GetDatabaseConnector(connectionString));
        }

        private bool IsSqlConnectionString(string connectionString)
        {
            // Blank strings and strings that throw while parsing both count as not SQL, so this
            // check never throws and Open skips migration for them.
            if (string.IsNullOrWhiteSpace(connectionString))
            {
                return false;
            }

            try
            {
                return DbConnector.Parse(connectionString).AppearsValid();
            }
            catch
            {
                return false;
            }
        }

        private void MigrateIfNeeded(string connectionString)
        {
            var manager = GetSchemaManager(connectionString);
            var status = manager.GetMigrationStatus();
            // The schema is upgraded only when the status is exactly MigrationRequired.
            if (status == SchemaManager.MigrationStatus.MigrationRequired)
            {
                manager.Migrate();
            }
        }
    }
}
