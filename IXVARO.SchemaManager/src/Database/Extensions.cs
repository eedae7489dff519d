/*
 * Builds SqlDatabase handles from a connector, either for its configured database or for master.
 */
using VELMELIA.GenUtils.Sql;

namespace IXVARO.SchemaManager.Database;

internal static class Extensions
{
    public static IDatabase GetDatabaseConnection(this DbConnector databaseConnector)
    {
        var connection = new SqlDatabase(databaseConnector);
        return connection;
    }

    public static IDatabase GetServerConnection(this DbConnector databaseConnector)
    {
        // Cloned so that pointing at master leaves the caller's connector on its own database.
        var updatedConnector = databaseConnector.Clone();
        updatedConnector.Database = "master";

        var connection = new SqlDatabase(updatedConnector);
        return connection;
    }
}
