/*
 * Defines the settings for building and searching the text index and the choices for how hyphens
 * are treated.
 */
namespace EdaIntegrationContract.Indexing
{
    public interface IIndexProperties
    {
        bool AccentSensitive { get; set; }
        bool AutoRecognizeDates { get; set; }
        bool CaseSensitive { get; set; }
        HyphenTreatmentType HyphenTreatment { get; set; }
        bool IndexingEnabled { get; set; }
        /// <summary>
        /// Worker limits are plain ints; the interface sets no range on them.
        /// </summary>
        int MaxIndexingWorkers { get; set; }
        int MaxSearchWorkers { get; set; }
        /// <summary>
        /// ReindexingRequired is the only member here without a setter, so callers can read it but
        /// not change it through this interface.
        /// </summary>
        bool ReindexingRequired { get; }
        bool UseLocalTempFolder { get; set; }
        bool WorkBreakCJK { get; set; }
    }

    /// <summary>
    /// Members take implicit values 0 to 3 in order, with AllThree last; inserting a member earlier
    /// shifts the numbers of all later ones.
    /// </summary>
    public enum HyphenTreatmentType
    {
        HypensAsSpaces,
        HyphensAsSearchable,
        HyphensIgnored,
        AllThree,
    }
}
