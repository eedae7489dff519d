/*
 * Public schema manager that can also create the near-native imaging schema.
 */
namespace IXVARO.SchemaManager.NearNativeImaging
{
    public interface INearNativeSchemaManager : ISchemaManager
    {
        void CreateNearNativeImagingSchema();
    }
}
