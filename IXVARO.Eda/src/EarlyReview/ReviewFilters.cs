using System.ComponentModel;

namespace IXVARO.Eda.EarlyReview
{
    /// <summary>
    /// The coding-status filter of a coding screen.
    /// </summary>
    public enum ReviewFilters : byte
    {
        [Description("All Documents")]
        All,
        [Description("Coded Docs")]
        Coded,
        [Description("Uncoded Docs")]
        Uncoded,
        /// <summary>
        /// Its Description reads Further Review even though the member is Skipped.
        /// </summary>
        [Description("Further Review")]
        Skipped
    }
}
