/*
 * How duplicates are treated on export; Update is value 0 and so the default.
 */
namespace IXVARO.Eda.Models
{
    public enum ExportDuplicateHandling
    {
        Update,
        Skip,
        Append
    }
}
