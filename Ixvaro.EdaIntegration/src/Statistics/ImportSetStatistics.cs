/*
 * Per-import-set totals built by summing the statistics of its sources. A fresh instance is
 * created inside this assembly and then Accumulate is called once for each source. Both the
 * inherited common counters and the import-set-specific ones are summed, with counts as int and
 * sizes as long.
 */
using EdaIntegrationContract.Import;
using EdaIntegrationContract.Statistics;

namespace Ixvaro.EdaIntegration.Statistics
{
    public class ImportSetStatistics : StatisticsBase, IImportSetStatistics, IStatisticsCommon
    {
        /// <summary>
        /// The constructor is internal, so only this assembly creates instances; outside callers
        /// receive them through IImportSetStatistics.
        /// </summary>
        internal ImportSetStatistics()
        {
        }

        public int Duplicates { get; internal set; }
        public long DuplicatesSize { get; internal set; }
        public long ExportedSize { get; internal set; }
        public int ExportErrors { get; internal set; }
        public int FileTypeExclusions { get; internal set; }
        public long FileTypeExclusionsSize { get; internal set; }
        public int FilterExclusions { get; internal set; }

        public long FilterExclusionsSize { get; internal set; }

        /// <summary>
        /// ImportSet is assigned separately, and Accumulate never touches it.
        /// </summary>
        public IImportSet ImportSet { get; internal set; }

        public int Nisted { get; internal set; }

        public long NistedSize { get; internal set; }

        public int PreFilterCount { get; internal set; }

        public int PreFilterFamilyCount { get; internal set; }

        public long PreFilterFamilySize { get; internal set; }

        public long PreFilterSize { get; internal set; }

        /// <summary>
        /// Adds each source counter to the running total without resetting, so starting values
        /// carry over and passing the same source twice counts it twice. For example, sources with
        /// 3 and 5 Duplicates give 8.
        /// </summary>
        internal void Accumulate(SourceStatistics sourceStats)
        {
            // The first eight counters are not declared in this class and come from
            // StatisticsBase.
            Inventoried += sourceStats.Inventoried;
            InventoriedSize += sourceStats.InventoriedSize;
            AnalysisYield += sourceStats.AnalysisYield;
            AnalysisYieldSize += sourceStats.AnalysisYieldSize;
            Failures += sourceStats.Failures;
            Errors += sourceStats.Errors;
            Warnings += sourceStats.Warnings;
            Exported += sourceStats.Exported;
            ExportedSize += sourceStats.ExportedSize;
            ExportErrors += sourceStats.ExportErrors;
            FilterExclusions += sourceStats.FilterExclusions;
            FilterExclusionsSize += sourceStats.FilterExclusionsSize;
            FileTypeExclusions += sourceStats.FileTypeExclusions;
            FileTypeExclusionsSize += sourceStats.FileTypeExclusionsSize;
            Duplicates += sourceStats.Duplicates;
            DuplicatesSize += sourceStats.DuplicatesSize;
            Nisted += sourceStats.Nisted;
            NistedSize += sourceStats.NistedSize;
            PreFilterCount += sourceStats.PreFilterCount;
            PreFilterSize += sourceStats.PreFilterSize;
            PreFilterFamilyCount += sourceStats.PreFilterFamilyCount;
            PreFilterFamilySize += sourceStats.PreFilterFamilySize;
        }
    }
}
