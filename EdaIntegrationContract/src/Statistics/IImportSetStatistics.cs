/*
 * Adds per-import-set counters to the common statistics, each category given as an int count, most
 * with a long size, and links back to the import set itself.
 */
using EdaIntegrationContract.Import;

namespace EdaIntegrationContract.Statistics
{
    public interface IImportSetStatistics : IStatisticsCommon
    {
        int Duplicates { get; }
        long DuplicatesSize { get; }
        long ExportedSize { get; }
        int ExportErrors { get; }
        int FileTypeExclusions { get; }
        long FileTypeExclusionsSize { get; }
        int FilterExclusions { get; }
        long FilterExclusionsSize { get; }
        /// <summary>
        /// Holds the import set object, whereas ISourceStatistics holds only an ImportSetId.
        /// </summary>
        IImportSet ImportSet { get; }
        int Nisted { get; }
        long NistedSize { get; }
        int PreFilterCount { get; }
        int PreFilterFamilyCount { get; }
        long PreFilterFamilySize { get; }
        long PreFilterSize { get; }
    }
}
