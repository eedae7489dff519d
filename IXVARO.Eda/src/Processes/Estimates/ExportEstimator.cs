using System;
using Microsoft.Data.SqlClient;
using IXVARO.Eda.Models;
using System.Data.Common;

namespace IXVARO.Eda.Processes.Estimates
{
    /// <summary>
    /// Calculates the size of the export process for all matters.
    /// </summary>
    /// <since>EDA 5.2.0418</since>
    public class ExportEstimator : ProcessEstimatorBase
    {
        /// <summary>
        /// Sums the inventory size of export items not yet exported.
        /// </summary>
        public ExportEstimator(IEdaCase edaCase)
            : base(edaCase)
        {
        }

        /// <summary>
        ///     Gets the size of the currently queued export process, if any.
        /// </summary>
        /// <since>EDA 5.2.0418</since>
        public override long GetTotalQueueSize()
        {
            // Stays zero when there is no case or the query fails, so an empty queue and an
            // unavailable one look the same.
            var queueTotalSize = 0L; // empty queue

            if (EdaCase != null)
            {
                // try to compute the queue size from the most accurate (live) sources first
                try
                {
                    // get the RUNNING items from the queue
                    using (var command = new SqlCommand(@"SELECT COALESCE(SUM([dbo].[InventoryItems].Size),0)
                           FROM [dbo].[ExportItems] WITH(NOLOCK), [dbo].[InventoryItems] WITH(NOLOCK)
                           WHERE [dbo].[ExportItems].InventoryItemId = [dbo].[InventoryItems].Id
                             AND [dbo].[ExportItems].IsExported = 0"))
                    {
                        queueTotalSize = Convert.ToInt64(ExecuteScalar(command));
                    }
                }
                catch (DbException)
                {
                    ; // running items processing has ended - it crashes when it tries to query the queue
                }
            }

            return queueTotalSize;
        }
    }
}
