/*
 * Public management operations: create the schema and read its stored version.
 */
namespace IXVARO.SchemaManager.Management
{
    public interface IManagementSchemaManager : ISchemaManager
    {
        void CreateManagement();

        int GetSchemaVersion();
    }
}
