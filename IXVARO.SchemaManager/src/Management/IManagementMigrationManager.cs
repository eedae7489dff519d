using VELMELIA.GenUtils.Sql;

namespace IXVARO.SchemaManager.Management
{
    /// <summary>
    /// Migration for the management database, which has both a IXVARO and an Explore part.
    /// </summary>
    internal interface IManagementMigrationManager : IMigrationManager
    {
        void Create(DbConnector connector);

        bool ExploreManagementExists(DbConnector connector);

        int GetSchemaVersion(DbConnector connector);

        int GetLatestSchemaVersion();

        bool IxvaroManagementExists(DbConnector connector);
    }
}
