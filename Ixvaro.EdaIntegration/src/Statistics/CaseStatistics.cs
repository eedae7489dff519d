/*
 * Case-level statistics whose counts are int and sizes long. Their internal setters mean only this
 * assembly fills them, and the shared counters come from StatisticsBase.
 */
using EdaIntegrationContract.Statistics;

namespace Ixvaro.EdaIntegration.Statistics
{
    public class CaseStatistics : StatisticsBase, ICaseStatistics, IStatisticsCommon
    {
        /// <summary>
        /// Each exclusion count pairs with a Size property for the same category, for example
        /// ExcludedDupe with ExcludedDupeSize.
        /// </summary>
        public int ExcludedDupe { get; internal set; }
        public long ExcludedDupeSize { get; internal set; }
        public int ExcludedFtm { get; internal set; }
        public long ExcludedFtmSize { get; internal set; }
        public int ExcludedNist { get; internal set; }
        public long ExcludedNistSize { get; internal set; }
        public int ExportedToIxvaro { get; internal set; }
        public int ExtractedFiles { get; internal set; }
        public int FilesToOcr { get; internal set; }
        public int NumImportSets { get; internal set; }
        public int NumSources { get; internal set; }
        public int FilesWithOcr { get; internal set; }
    }
}
