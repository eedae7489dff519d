/*
 * Adds creation and a schema presence check to the basic migration operations for file type
 * management.
 */
using VELMELIA.GenUtils.Sql;

namespace IXVARO.SchemaManager.FileTypeManagement
{
    internal interface IFileTypeManagementMigrationManager : IMigrationManager
    {
        void Create(DbConnector connector);

        bool SchemaExists(DbConnector connector);
    }
}
