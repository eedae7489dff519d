/*
 * Sources an export can draw from: tagged, filtered or privilege items.
 */
namespace IXVARO.Eda.Models
{
    public enum ExportScopes
    {
        Tagged,
        Filtered,
        Privilege
    }
}
