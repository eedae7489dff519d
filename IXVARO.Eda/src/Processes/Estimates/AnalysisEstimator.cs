using System;
using System.Data.Common;
using Microsoft.Data.SqlClient;
using IXVARO.Eda.Models;

namespace IXVARO.Eda.Processes.Estimates
{
    /// <summary>
    /// Calculates the size of the analysis process for all matters.
    /// </summary>
    /// <since>EDA 5.2.0418</since>
    public class AnalysisEstimator : ProcessEstimatorBase
    {
        /// <summary>
        /// Sums the inventory size of every item in the analyzer queue.
        /// </summary>
        public AnalysisEstimator(IEdaCase edaCase)
            : base(edaCase)
        {
        }

        /// <summary>
        ///     Gets the size of the currently queued analysis process, if any.
        /// </summary>
        /// <since>EDA 5.2.0418</since>
        public override long GetTotalQueueSize()
        {
            // Stays zero when there is no case or the query fails, so callers cannot tell an empty
            // queue from an unavailable one.
            var queueTotalSize = 0L; // empty queue;

            if (EdaCase != null)
            {
                // try to compute the queue size from the most accurate (live) sources first
                try
                {
                    // get the RUNNING items from the queue
                    using (var command = new SqlCommand(@"SELECT COALESCE(SUM([dbo].[InventoryItems].Size),0)
                           FROM [dbo].[AnalyzerQueueItems] WITH(NOLOCK), [dbo].[InventoryItems] WITH(NOLOCK)
                           WHERE [dbo].[AnalyzerQueueItems].InventoryId = [dbo].[InventoryItems].Id"))
                    {
                        queueTotalSize = Convert.ToInt64(ExecuteScalar(command));
                    }
                }
                catch (DbException)
                {
                    ;// running items processing has ended - it crashes when it tries to query the queue
                }

            }

            return queueTotalSize;
        }


    }
}
