/*
 * Near-native migrations with a schema presence check.
 */
using VELMELIA.GenUtils.Sql;

namespace IXVARO.SchemaManager.NearNativeImaging
{
    internal interface INearNativeMigrationManager : IMigrationManager
    {
        bool SchemaExists(DbConnector connector);
    }
}
