/*
 * Turns review summary rows from the repository into ReviewInfo objects: one shape for the admin
 * view and one for a single user's view. Both methods add tagged-yes and tagged-no to get the
 * reviewed total and convert a millisecond duration to a TimeSpan. They pass both values to the
 * progress calculator for the hourly rate and the remaining time, and get the not-reviewed count
 * from GetItemsNotReviewed. Only the admin path calls the richness calculator.
 */
using System;
using IXVARO.Eda.Repositories.Objects;
using IXVARO.Eda.Review;
using IXVARO.Eda.Models.Review;
using IXVARO.Eda.Util.Progress;

namespace IXVARO.Eda.Models.ReviewProjects
{
    internal class ReviewInfoFactory : IReviewInfoFactory
    {
        private readonly IProgressCalculator _progressCalculator;
        private readonly IRichnessCalculator _richnessCalculator;
        
        public ReviewInfoFactory(IProgressCalculator progressCalculator, IRichnessCalculator richnessCalculator)
        {
            _progressCalculator = progressCalculator;
            _richnessCalculator = richnessCalculator;
        }

        public ReviewInfo CreateAdminReviewInfo(AdminReviewInfoObject reviewInfo)
        {
            // The reviewed total counts only documents tagged yes or no. Skipped documents are
            // left out of it and subtracted separately in GetItemsNotReviewed.
            var totalReviewed = reviewInfo.TaggedYes + reviewInfo.TaggedNo;
            // TotalDuration is read as milliseconds, so 5400000 becomes 1.5 hours, which then
            // drives the per-hour rate and the time-remaining estimate.
            var totalTime = TimeSpan.FromMilliseconds(reviewInfo.TotalDuration);
            // The nested SampleConfiguration initializer sets properties on the instance that the
            // get-only property already holds; it does not assign a new object. Richness compares
            // TaggedYes with DocumentsReviewed, not with the yes-plus-no total.
            return new ReviewInfo
            {
                Id = reviewInfo.ReviewId,
                DocumentSourceType = reviewInfo.DocumentSourceType,
                ReviewType = reviewInfo.ReviewType,
                Name = reviewInfo.Name,
                Created = reviewInfo.CreatedOn,
                TotalDocuments = reviewInfo.DocumentCount,
                PrimaryYes = reviewInfo.TaggedYes,
                PrimaryNo = reviewInfo.TaggedNo,
                SkippedDocuments = reviewInfo.Skipped,
                TotalDecisionTime = TimeSpan.FromMilliseconds(reviewInfo.TotalDuration),
                ReviewState = reviewInfo.ReviewState,
                PrimaryTagId = reviewInfo.TagId,
                PrimaryTagName = reviewInfo.TagName,
                ReviewedDocuments = reviewInfo.DocumentsReviewed,
                NotReviewedDocuments = GetItemsNotReviewed(reviewInfo.DocumentCount, totalReviewed, reviewInfo.Skipped),
                DocumentsPerHour = _progressCalculator.GetItemsPerHour(totalReviewed, totalTime),
                TimeRemaining = _progressCalculator.GetTimeRemaining(totalReviewed, reviewInfo.DocumentCount, totalTime),
                SampleConfiguration =
                {
                    ConfidenceInterval = reviewInfo.ConfidenceInterval,
                    ConfidenceLevel = reviewInfo.ConfidenceLevel
                },
                Instructions = reviewInfo.Instructions,
                RichnessPercentage = _richnessCalculator.Calculate(reviewInfo.TaggedYes, reviewInfo.DocumentsReviewed)
            };
        }
        
        public UserReviewInfo CreateUserReviewInfo(UserReviewInfoObject reviewInfo)
        {
            var totalReviewed = reviewInfo.TaggedYes + reviewInfo.TaggedNo;
            // Duration, skips and ReviewedDocuments come from the user fields UserDuration,
            // UserSkipped and UserReviewed. The yes/no counts and DocumentCount are read from the
            // same TaggedYes, TaggedNo and DocumentCount fields the admin path uses.
            var totalTime = TimeSpan.FromMilliseconds(reviewInfo.UserDuration);
            // Richness is fixed at 0 here; the richness calculator is not called for this shape.
            return new UserReviewInfo
            {
                Id = reviewInfo.ReviewId,
                Instructions = reviewInfo.Instructions,
                ReviewState = reviewInfo.ReviewState,
                PrimaryTagId = reviewInfo.TagId,
                PrimaryTagName = reviewInfo.TagName,
                DocumentSourceType = reviewInfo.DocumentSourceType,
                ReviewType = reviewInfo.ReviewType,
                Name = reviewInfo.Name,
                Created = reviewInfo.CreatedOn,
                NotReviewedDocuments = GetItemsNotReviewed(reviewInfo.DocumentCount, totalReviewed, reviewInfo.UserSkipped),
                DocumentsPerHour = _progressCalculator.GetItemsPerHour(totalReviewed, totalTime),
                TimeRemaining = _progressCalculator.GetTimeRemaining(totalReviewed, reviewInfo.DocumentCount, totalTime),
                RichnessPercentage = 0,
                AvailableBatches = reviewInfo.OpenBatches,
                OpenAssignedBatches = reviewInfo.UserBatches,
                NextAvailableBatchId = reviewInfo.FirstAvailableBatch,
                FirstAssignedBatchId = reviewInfo.FirstAssignedBatch,
                ReviewedDocuments = reviewInfo.UserReviewed,
                SkippedDocuments = reviewInfo.UserSkipped,
                TotalDecisionTime = totalTime,
                PrimaryYes = reviewInfo.TaggedYes,
                PrimaryNo = reviewInfo.TaggedNo,
                TotalDocuments = reviewInfo.DocumentCount,
                SampleConfiguration =
                {
                    ConfidenceInterval = reviewInfo.ConfidenceInterval,
                    ConfidenceLevel = reviewInfo.ConfidenceLevel
                }
            };
        }

        /// <summary>
        /// Worked example: 100 documents with 30 tagged yes, 20 tagged no and 5 skipped gives 100 -
        /// (50 + 5) = 45. The result is not clamped at zero.
        /// </summary>
        private int GetItemsNotReviewed(int totalDocuments, int reviewedDocuments, int skippedDocuments)
        {
            return totalDocuments - (reviewedDocuments + skippedDocuments);
        }
    }
}
