/*
 * Index-building options, each a power of two, so they can be OR-ed together; for example,
 * dtsAlwaysAdd | dtsIndexCacheText gives 65.
 */
namespace IXVARO.Eda.Search
{
    public enum IndexingFlagsEnum
    {
        dtsAlwaysAdd = 1,
        dtsIndexCreateCaseSensitive = 4,
        dtsIndexCreateAccentSensitive = 8,
        dtsIndexCreateRelativePaths = 16,
        dtsIndexResumeUpdate = 32,
        dtsIndexCacheText = 64,
        dtsIndexCacheOriginalFile = 128,
        dtsIndexCacheTextWithoutFields = 512,
        dtsIndexKeepExistingDocIds = 1024
    }
}
