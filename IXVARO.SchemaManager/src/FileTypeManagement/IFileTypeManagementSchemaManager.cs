/*
 * Public schema manager that can also create the file type management schema.
 */
namespace IXVARO.SchemaManager.FileTypeManagement
{
    public interface IFileTypeManagementSchemaManager : ISchemaManager
    {
        void CreateFileTypeManagement();
    }
}
