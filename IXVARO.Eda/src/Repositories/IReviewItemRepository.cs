/*
 * Review items keyed by review or sample id: add inventory ids, count all or by state, delete, and
 * sum a long duration.
 */
using IXVARO.Eda.Review;
using System.Collections.Generic;

namespace IXVARO.Eda.Repositories
{
    public interface IReviewItemRepository
    {
        void Add(int reviewId, IEnumerable<int> inventoryIds);
        int Count(int reviewSampleId);
        int CountState(int reviewSampleId, ReviewItemStates reviewItemState);
        void DeleteReviewItems(int reviewId);
        long GetTotalDuration(int reviewSampleId);
    }
}
