using System;
using System.Collections.Generic;
using IXVARO.Eda.Review;
using IXVARO.EdaData;

namespace IXVARO.Eda.Models.ReviewProjects
{
    /// <summary>
    /// Manages the review and review batch creation view logic.
    /// </summary>
    public interface IReviewManagementModel : IReviewAccessModel
    {
        /// <summary>
        /// Creates a review based upon many criteria.
        /// </summary>
        /// <param name="review">The review.</param>
        /// <param name="assignedUsers">The assigned users.</param>
        int CreateReview(Review review, ICollection<Guid> assignedUsers);

        /// <summary>
        /// Gets the document source count.
        /// </summary>
        /// <param name="documentSourceType">Type of the document source.</param>
        /// <param name="documentSourceIds">The document source ids.</param>
        /// <param name="documentSourceIncludeFamily">The document source include family.</param>
        /// <returns>Document source count.</returns>
        int GetDocumentSourceCount(DocumentSourceTypes documentSourceType,
            IEnumerable<int> documentSourceIds,
            DocumentSourceIncludeFamilyTypes documentSourceIncludeFamily);

        /// <summary>
        /// Gets the sample type count.
        /// </summary>
        /// <param name="samplingType">Type of the sampling.</param>
        /// <param name="documentSourceCount">The document source count.</param>
        /// <param name="percentOfDocuments">The percent of documents.</param>
        /// <param name="confidenceInterval">The confidence interval.</param>
        /// <param name="confidenceLevel">The confidence level.</param>
        /// <param name="fixedDocumentCount">The fixed document count.</param>
        /// <returns>Sample document count.</returns>
        int GetSampleTypeCount(SamplingTypes samplingType,
            int documentSourceCount,
            decimal percentOfDocuments = 0,
            ConfidenceIntervals? confidenceInterval = null,
            ConfidenceLevels? confidenceLevel = null,
            int fixedDocumentCount = 0);

        /// <summary>
        /// Gets the review.
        /// </summary>
        /// <param name="reviewId">The review identifier.</param>
        /// <returns>Review model.</returns>
        Review Get(int reviewId);

        /// <summary>
        /// Gets the <see cref="ReviewInfo"/>.
        /// </summary>
        /// <param name="reviewId">
        /// The review identifier.
        /// </param>
        /// <returns>
        /// The <see cref="ReviewInfo"/>.
        /// </returns>
        ReviewInfo GetReviewInfo(int reviewId);

        /// <summary>
        /// Gets the user's <see cref="UserReviewInfo"/>.
        /// </summary>
        /// <param name="reviewId">
        /// The review identifier.
        /// </param>
        /// <param name="userId">
        /// The user identifier.
        /// </param>
        /// <returns>
        /// The user's review info.
        /// </returns>
        UserReviewInfo GetUserReviewInfo(int reviewId, Guid userId);

        /// <summary>
        /// Gets information on all reviews.
        /// </summary>
        /// <returns>Collection of review model info.</returns>
        IEnumerable<ReviewInfo> GetReviewInfos();

        /// <summary>
        /// Gets all user assigned reviews information.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <returns>
        /// The collection of user assigned reviews information.
        /// </returns>
        IEnumerable<UserReviewInfo> GetUserReviewInfos(Guid userId);

        /// <summary>
        /// Gets the review state by id.
        /// </summary>
        /// <param name="reviewId">The review identifier.</param>
        /// <returns>The review's state.</returns>
        ReviewStates GetReviewState(int reviewId);

        /// <summary>
        /// Gets the batch id for the given review.
        /// </summary>
        /// <param name="reviewId">The review identifier.</param>
        /// <returns>Batch identifier.</returns>
        int GetReviewBatchId(int reviewId);

        /// <summary>
        /// Gets the batch count for the specified review.  Optional parameter is the user ID associated with the review.
        /// </summary>
        /// <param name="reviewId">
        /// The review identifier.
        /// </param>
        /// <param name="userId"></param>
        /// <returns>
        /// The number of batches given a review id
        /// </returns>
        int GetReviewBatchesCount(int reviewId, Guid? userId);

        /// <summary>
        /// Deletes the specified review.
        /// </summary>
        /// <param name="id">The review identifier.</param>
        void Delete(int id);

        /// <summary>
        /// Gets the detailed information of a review.
        /// </summary>
        /// <param name="reviewId">
        /// The review identifier.
        /// </param>
        /// <param name="skipBatches">
        /// The skip batches.
        /// </param>
        /// <param name="takeBatches">
        /// The take batches.
        /// </param>
        /// <param name="skipReviewInfo">
        /// The skip review info.
        /// </param>
        /// <returns>
        /// The <see cref="ReviewDetails"/>.
        /// </returns>
        ReviewDetails GetReviewDetails(int reviewId, int skipBatches, int takeBatches, bool skipReviewInfo);

        /// <summary>
        /// Gets the detailed information of a review.
        /// </summary>
        /// <param name="reviewId">
        /// The review identifier.
        /// </param>
        /// <param name="skipBatches">
        /// The skip batches.
        /// </param>
        /// <param name="takeBatches">
        /// The take batches.
        /// </param>
        /// <param name="skipReviewInfo">
        /// The skip review info.
        /// </param>
        /// <param name="userId">
        /// The user identifier.
        /// </param>
        /// <returns>
        /// The <see cref="ReviewDetails"/>.
        /// </returns>
        ReviewDetails GetReviewDetails(int reviewId, Guid userId, int skipBatches, int takeBatches, bool skipReviewInfo);

        /// <summary>
        /// Checks whether a review name is already in use. When editing an existing review, pass
        /// its id as the excluded id so that the review's own current name does not count as a
        /// duplicate; leave it null when creating a new review. Call this before CreateReview or
        /// Update, because neither signature shows a uniqueness check of its own.
        /// </summary>
        bool NameExists(string name, int? excludedReviewId = null);

        /// <summary>
        /// Updates a review and its details.
        /// </summary>
        /// <param name="reviewId">The review identifier.</param>
        /// <param name="username">The username script.</param>
        /// <param name="name">The name.</param>
        /// <param name="instructions">The instructions.</param>
        /// <param name="assignedUsers">The assigned users.</param>
        /// <param name="selectedTags">The selected tags.</param>
        /// <param name="groupItemIds">The group item ids.</param>
        void Update(int reviewId, string username, string name, string instructions, ICollection<Guid> assignedUsers, ICollection<int> selectedTags, ICollection<int> groupItemIds, ReviewTypes reviewType);

        /// <summary>
        /// Gets the enabled review by the review types.
        /// </summary>
        /// <returns>The enabled review types.</returns>
        IEnumerable<ReviewTypes> GetEnabledReviewTypes();

        /// <summary>
        /// Gets the enabled batching types of a review.
        /// </summary>
        IEnumerable<BatchTypeInfo> GetEnabledBatchingTypes(ReviewTypes reviewType);

        /// <summary>
        /// Gets the state.
        /// </summary>
        /// <param name="reviewId">The review identifier.</param>
        /// <param name="reviewType">Type of the review.</param>
        /// <returns>The review state for the specified review type.</returns>
        ReviewStates GetStateByType(int reviewId, ReviewTypes reviewType);
    }
}
