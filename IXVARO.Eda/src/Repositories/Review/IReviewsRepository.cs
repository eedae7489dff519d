/*
 * Declares the internal data-access contract for reviews: create, read, update and delete
 * ReviewObject records, filter them by state and type, and read admin and per-user summary
 * objects. Because it extends ICaseRepository, every implementation also has to satisfy that
 * contract. Several members start from a review batch id and return its review info or parent id.
 */
using System;
using System.Collections.Generic;
using IXVARO.Eda.Repositories.Objects;
using IXVARO.Eda.Review;
using ReviewObject = IXVARO.Eda.Repositories.Objects.ReviewObject;

namespace IXVARO.Eda.Repositories.Review
{
    // Do not change this interface to public or add more public methods. Update the Review Model first to add in the new public API.
    internal interface IReviewsRepository : ICaseRepository
    {
        int Create(ReviewObject review);
        void Delete(int id);
        ReviewObject Get(int id);
        AdminReviewInfoObject GetAdminReview(int reviewId);
        ICollection<AdminReviewInfoObject> GetAdminReviews();
        IEnumerable<ReviewObject> GetAll();
        IEnumerable<ReviewObject> GetByState(ReviewStates reviewState);
        IEnumerable<ReviewObject> GetByStateAndType(ReviewStates reviewState, ReviewTypes reviewType);
        IEnumerable<ReviewObject> GetByType(ReviewTypes reviewType);
        int GetReviewBatchId(int reviewId);
        UserReviewInfoObject GetUserReview(int reviewId, Guid userId);
        ICollection<UserReviewInfoObject> GetUserReviews(Guid userId);
        IEnumerable<ReviewObject> GetWithChildren(int id);
        /// <summary>
        /// excludedReviewId is nullable so a caller can check a name while leaving one review out
        /// of the match; null excludes no review.
        /// </summary>
        bool NameExists(string name, int? excludedReviewId);
        void SetReviewState(int reviewId, ReviewStates reviewState);
        void Update(ReviewObject review);
        AdminReviewInfoObject GetReviewInfoFromBatchId(int reviewBatchId);
        int GetReviewParentIdFromBatchId(int reviewBatchId);
        IEnumerable<ReviewObject> GetChildrenWithType(int reviewId, ReviewTypes reviewType);
        bool IsCompleted(int reviewId);
        ReviewStates GetChildState(int reviewId, ReviewTypes childReviewType);
        void DeleteBatchDetails(int reviewId, ICollection<int> inventoryIds, ICollection<int> documentSourceIds);
        /// <summary>
        /// userId is nullable, so the count can be requested with or without a user.
        /// </summary>
        int GetReviewBatchesCount(int reviewId, Guid? userId);
    }
}
