/*
 * Holds batching settings for a review project, defaulting to AllDocuments batching with at most
 * 100 items per batch.
 */
using System;

namespace IXVARO.Eda.Models.ReviewProjects
{
    public class BatchConfig : IEquatable<BatchConfig>
    {
        public IXVARO.EdaData.BatchSortDirection SortDirection { get; set;}

        /// <summary>
        /// Equality compares only BatchType and MaxBatchSize, so SortDirection is ignored.
        /// </summary>
        public bool Equals(BatchConfig other)
        {
            return BatchType == other.BatchType &&
                   MaxBatchSize == other.MaxBatchSize;
        }

        public IXVARO.Eda.Review.BatchingTypes BatchType { get; set; } = IXVARO.Eda.Review.BatchingTypes.AllDocuments;

        public int MaxBatchSize { get; set; } = 100;
    }
}
