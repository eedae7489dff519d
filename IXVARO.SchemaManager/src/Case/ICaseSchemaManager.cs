/*
 * Public case operations: create, stored schema version, and latest available version.
 */
namespace IXVARO.SchemaManager.Case
{
    public interface ICaseSchemaManager : ISchemaManager
    {
        void CreateCase();

        int GetSchemaVersion();
        int GetLatestSchemaVersion();
    }
}
