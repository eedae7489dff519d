/*
 * Criteria a saved search filter can be broken down by, such as custodian, tag or date.
 */
namespace IXVARO.Eda.Data
{
    public enum SavedSearchFilterBreakdownTypes
    {
        Custodian,
        ImportSession,
        Tag,
        FolderFile,
        OtherSearch,
        StartDate,
        EndDate,
        Export
    }
}
