/*
 * Carries per-source counters with the same names as the import set statistics, identified by
 * SourceId and ImportSetId instead of an object reference.
 */
namespace EdaIntegrationContract.Statistics
{
    public interface ISourceStatistics : IStatisticsCommon
    {
        int Duplicates { get; }
        long DuplicatesSize { get; }
        long ExportedSize { get; }
        int ExportErrors { get; }
        int FileTypeExclusions { get; }
        long FileTypeExclusionsSize { get; }
        int FilterExclusions { get; }
        long FilterExclusionsSize { get; }
        int ImportSetId { get; }
        int Nisted { get; }
        long NistedSize { get; }
        int PreFilterCount { get; }
        int PreFilterFamilyCount { get; }
        long PreFilterFamilySize { get; }
        long PreFilterSize { get; }
        int SourceId { get; }
    }
}
