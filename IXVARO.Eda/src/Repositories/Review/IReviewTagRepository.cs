/*
 * Tags bound to a review, each with a ReviewTagType and an int order. They can be read by id, by
 * review, or by batch and tag type.
 */
using System.Collections.Generic;
using IXVARO.Eda.Repositories.Objects;

namespace IXVARO.Eda.Repositories.Review
{
    internal interface IReviewTagRepository : ICaseRepository
    {
        ReviewTagObject Create(int reviewId, int tagId, ReviewTagType reviewTagType, int order);
        ReviewTagObject Get(int id);
        ICollection<ReviewTagObject> GetForReview(int reviewId);
        IEnumerable<ReviewTagObject> GetReviewTagsForBatch(int reviewBatchId, ReviewTagType reviewTagType);

        void UpdateTag(int reviewId, IEnumerable<int> tagId);
    }
}
