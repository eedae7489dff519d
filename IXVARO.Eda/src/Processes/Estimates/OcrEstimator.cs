/*
 * Estimates the OCR workload as the summed byte size of inventory items queued for OCR or OCR by
 * container. ProcessEstimatorBase.TimeRemaining uses this total to derive a time-remaining
 * estimate.
 */
using System;
using System.Data.Common;

using IXVARO.EdaData;
using IXVARO.Eda.Models;

namespace IXVARO.Eda.Processes.Estimates
{
    public class OcrEstimator : ProcessEstimatorBase
    {
        public OcrEstimator(IEdaCase edaCase)
            : base(edaCase)
        {
        }

        public override long GetTotalQueueSize()
        {
            long totalSize = 0;
            // With no case, or on a database error, the estimate is 0, which the base's
            // TimeRemaining reports as one second left.
            if (EdaCase != null)
            {
                try
                {
                    // NOLOCK reads may count uncommitted queue rows. COALESCE turns the NULL sum
                    // of an empty queue into 0.
                    const string sql = @"
                        SELECT  COALESCE(SUM([dbo].[InventoryItems].Size), 0)
                        FROM    [dbo].[ProcessQueueItems] WITH (NOLOCK), 
                                [dbo].[InventoryItems] WITH (NOLOCK)
                        WHERE   [dbo].[ProcessQueueItems].InventoryId = [dbo].[InventoryItems].Id
                                AND [dbo].[ProcessQueueItems].Process IN ( @OCR, @OcrByContainer )
                    ";
                    using (var cmd = new Microsoft.Data.SqlClient.SqlCommand(sql))
                    {
                        cmd.Parameters.AddWithValue("@OCR", (int)IXVARO.EdaData.Processes.OCR);
                        cmd.Parameters.AddWithValue("@OcrByContainer", (int)IXVARO.EdaData.Processes.OcrByContainer);
                        totalSize = Convert.ToInt64(ExecuteScalar(cmd));
                    }
                }
                catch (DbException)
                {
                    //don't rethrow, this is just an estimated value
                }
            }
            return totalSize;
        }
    }
}
