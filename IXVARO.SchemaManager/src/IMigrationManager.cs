/*
 * Basic operations: an up-to-date check and a migration for one connection.
 */
using VELMELIA.GenUtils.Sql;

namespace IXVARO.SchemaManager
{
    internal interface IMigrationManager
    {
        bool IsUpToDate(DbConnector connector);

        void Migrate(DbConnector connector);
    }
}
