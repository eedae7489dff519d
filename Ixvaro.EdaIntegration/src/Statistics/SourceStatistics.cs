using IXVARO.EdaData.Sources;
using EdaIntegrationContract.Statistics;
using EdaIntegrationContract;

namespace Ixvaro.EdaIntegration.Statistics
{
    public class SourceStatistics : StatisticsBase, ISourceStatistics
    {
        internal SourceStatistics(Source source)
        {
            // Copied once at construction; the own properties of this class are get-only.
            SourceId = source.Id;

            // The source's import session id; StatisticsManager sorts and groups sources by it.
            ImportSetId = source.ImportSessionId;
            Inventoried = source.Inventoried;
            InventoriedSize = source.InventorySize;
            AnalysisYield = source.AnalysisYield;
            AnalysisYieldSize = source.AnalysisYieldSize;
            Failures = source.Failures;
            Errors = source.Errors;
            // The source's Exceptions count is reported as Warnings.
            Warnings = source.Exceptions;
            // Exported is inherited from StatisticsBase, while its size and error count are
            // declared on this class.
            Exported = source.Exported;
            ExportedSize = source.ExportedSize;
            ExportErrors = source.ExportErrors;

            // Exclusion counts are split into filter, file type, duplicate and Nisted categories,
            // each with a matching size.
            FilterExclusions = source.FilterExclusions;
            FilterExclusionsSize = source.FilterExclusionsSize;
            FileTypeExclusions = source.FileTypeExclusions;
            FileTypeExclusionsSize = source.FileTypeExclusionsSize;
            Duplicates = source.Duplicates;
            DuplicatesSize = source.DuplicatesSize;
            Nisted = source.Nisted;
            NistedSize = source.NistedSize;

            // Pre-filter figures are the source's raw Count, Size, FamilyCount and FamilySize.
            PreFilterCount = source.Count;
            PreFilterSize = source.Size;
            PreFilterFamilyCount = source.FamilyCount;
            PreFilterFamilySize = source.FamilySize;
        }

        public int Duplicates { get; }
        public long DuplicatesSize { get; }
        public long ExportedSize { get; }
        public int ExportErrors { get; }
        public int FileTypeExclusions { get; }
        public long FileTypeExclusionsSize { get; }
        public int FilterExclusions { get; }
        public long FilterExclusionsSize { get; }
        public int ImportSetId { get; }
        public int Nisted { get; }
        public long NistedSize { get; }
        public int PreFilterCount { get; }
        public long PreFilterSize { get; }
        public int PreFilterFamilyCount { get; }
        public long PreFilterFamilySize { get; }
        public int SourceId { get; }
    }
}
