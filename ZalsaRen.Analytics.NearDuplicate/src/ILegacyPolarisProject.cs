/*
 * Exposes a project's hash method and export statistics, with settable cluster and family
 * thresholds and a fast-comparison size threshold.
 */
using System.Collections.Generic;

namespace ZalsaRen.Analytics.NearDuplicate
{
    public interface ILegacyPolarisProject
    {
        HashType HashMethod { get; }
        byte ClusterThreshold { get; set; }
        byte FamilyThreshold { get; set; }
        int FastComparisonSizeThreshold { get; set; }
        IEnumerable<ExportStat> ExportStats { get; }
    }
}
