/*
 * Review batches: create with a name, document count and creator, delete by id or by whole review,
 * read, set state, and report progress, counts and details. GetBatchDetails pages with skip and
 * take counts and has an overload narrowed by user Guid.
 */
using System;
using System.Collections.Generic;
using IXVARO.Eda.Repositories.Objects;
using IXVARO.Eda.Review;

namespace IXVARO.Eda.Repositories.Review
{
    internal interface IReviewBatchRepository : ICaseRepository
    {
        ReviewBatchObject Create(int reviewId, string name, int documentCount, string createdBy);

        void Delete(int id);

        void DeleteByReviewId(int reviewId);

        ReviewBatchObject Get(int id);

        IEnumerable<ReviewBatchObject> GetByReviewId(int reviewId);

        ReviewBatchProgressObject GetBatchProgress(int reviewBatchId);

        int SetBatchState(int reviewBatchId, ReviewBatchState reviewBatchState);

        ReviewBatchObject GetFirstAvailableBatch(int reviewId);

        bool AllBatchesInState(int reviewId, ReviewBatchState reviewBatchState);

        ICollection<BatchDetailObject> GetBatchDetails(int reviewId, Guid userId, int skipBatches, int takeBatches);
        ICollection<BatchDetailObject> GetBatchDetails(int reviewId, int skipBatches, int takeBatches);
        int GetReviewBatchCount(int reviewId);
        /// <summary>
        /// Counts batches for one review that match a group name.
        /// </summary>
        int GetCustodianBatchCount(int reviewId, string groupName);
    }
}
