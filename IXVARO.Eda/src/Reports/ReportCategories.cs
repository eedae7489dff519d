namespace IXVARO.Eda.Reports
{
    //Note: When updating this enum, update ReportCategoryLabels, in the angular project, accordingly 
    public enum ReportCategories
    {
        /// <summary>
        /// Members after General take their numbers in order, so inserting one shifts every value
        /// after it.
        /// </summary>
        General = 0,
        Files,
        Email,
        Containers,
        Sources,
        Filters,
        Custodians
    }
}
