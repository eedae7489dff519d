/*
 * Accumulates export results across documents. The constructor copies a first status; AddStatus
 * merges later ones by ORing the flags and summing the counts. UpdateMetrics then writes only the
 * non-default values to a MetricsCollector.
 */
namespace OutsideIn
{
    public class ExportStatus : IExportStatus
    {


        public ExportStatusFlags StatusFlags { get; private set; } = 0;

        /// <summary>
        /// A value of -1 means no sub-document count has been seen yet, which is distinct from a
        /// real zero.
        /// </summary>
        public int SubDocsPassed { get; private set; } = -1;


        public int SubDocsFailed { get; private set; } = -1;


        public int PageCount { get; private set; } = 0;


        /// <summary>
        /// Copy status from latest exported document
        /// </summary>
        /// <param name="exportstatus"></param>
        internal ExportStatus(IExportStatus exportstatus)
        {
            // With a null source every property keeps its default: flags 0, both sub-document
            // counts -1 and page count 0.
            if (exportstatus != null)
            {
                StatusFlags = exportstatus.StatusFlags;
                SubDocsFailed = exportstatus.SubDocsFailed;
                SubDocsPassed = exportstatus.SubDocsPassed;
                PageCount = exportstatus.PageCount;
            }
        }

        internal void UpdateMetrics(MetricsCollector metrics)
        {
            if (metrics != null)
            {
                // Each value is written only when it is nonzero or positive, so the -1 and 0
                // defaults never reach the collector.
                if (StatusFlags != 0)
                    metrics.SetMetric(MetricKeysData.OIMetricElements.ExportStatusFlags, StatusFlags.ToString());
                if (SubDocsPassed > 0)
                    metrics.SetMetric(MetricKeysData.OIMetricElements.ExportSubdocsPassed, SubDocsPassed);
                if (SubDocsFailed > 0)
                    metrics.SetMetric(MetricKeysData.OIMetricElements.ExportSubdocsFailed, SubDocsFailed);
                if (PageCount > 0)
                    metrics.SetMetric(MetricKeysData.OIMetricElements.PageCount, PageCount);
            }
        }

        /// <summary>
        /// Add status from latest exported document
        /// </summary>
        /// <param name="exportstatus"></param>
        internal void AddStatus(IExportStatus exportstatus)
        {
            // ORing keeps flag bits already set by earlier documents while adding the new ones.
            if (exportstatus.StatusFlags != 0)
                StatusFlags |= exportstatus.StatusFlags;
            // Counts add only when positive. A count still at -1 takes the first positive value
            // as it is: -1 then 3 gives 3.
            if (exportstatus.SubDocsPassed > 0)
                SubDocsPassed = System.Math.Max(SubDocsPassed, 0) + exportstatus.SubDocsPassed;
            if (exportstatus.SubDocsFailed > 0)
                SubDocsFailed = System.Math.Max(SubDocsFailed, 0) + exportstatus.SubDocsFailed;
            // PageCount starts at 0, so plain addition is enough: adding 5 and then 2 gives 7.
            if (exportstatus.PageCount > 0)
                PageCount += exportstatus.PageCount;
        }
    }
}
