/*
 * Counters that more than one statistics type shares. The internal setters let only this assembly
 * fill them, as SourceStatistics does in its constructor.
 */
using IXVARO.EdaData.Sources;

namespace Ixvaro.EdaIntegration.Statistics
{
    public abstract class StatisticsBase
    {
        public int AnalysisYield { get; internal set; }
        public long AnalysisYieldSize { get; internal set; }
        public int Errors { get; internal set; }
        public int Exported { get; internal set; }
        public int Failures { get; internal set; }
        public int Inventoried { get; internal set; }
        public long InventoriedSize { get; internal set; }
        public int Warnings { get; internal set; }
    }
}
