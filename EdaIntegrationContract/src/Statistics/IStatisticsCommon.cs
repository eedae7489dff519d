/*
 * Holds the counters shared by case, import set and source statistics, with counts as int and
 * sizes as long.
 */
namespace EdaIntegrationContract.Statistics
{
    public interface IStatisticsCommon
    {
        int AnalysisYield { get; }
        long AnalysisYieldSize { get; }
        int Errors { get; }
        int Exported { get; }
        int Failures { get; }
        int Inventoried { get; }
        long InventoriedSize { get; }
        int Warnings { get; }
    }
}
