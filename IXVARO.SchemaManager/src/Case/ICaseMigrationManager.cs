/*
 * Adds case creation, per-schema probes and the latest available version to the basic migration
 * operations.
 */
using VELMELIA.GenUtils.Sql;

namespace IXVARO.SchemaManager.Case
{
    internal interface ICaseMigrationManager : IMigrationManager
    {
        void Create(DbConnector connector);

        bool ExploreSchemaExists(DbConnector connector);

        bool IxvaroSchemaExists(DbConnector connector);

        int GetLatestSchemaVersion();
    }
}
