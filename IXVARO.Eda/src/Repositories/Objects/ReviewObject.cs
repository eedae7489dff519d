/*
 * Holds the stored settings of a review: its sampling, batching, document source and state values,
 * plus creation and update audit fields. New maps a Review model to a fresh record, copying the
 * sample and batch configuration and the creator. New also marks the record CreationInProgress
 * instead of the Pending default. The defaults on the enum properties apply only when an instance
 * is created without setting them.
 */
using IXVARO.Eda.Review;
using IXVARO.EdaData;
using System;

namespace IXVARO.Eda.Repositories.Objects
{
    /// <summary>
    /// Internal data object representing a database entry for a review project management database
    /// </summary>
    [Serializable]
    internal class ReviewObject
    {
        public ConfidenceIntervals? ConfidenceInterval { get; set; }

        public ConfidenceLevels? ConfidenceLevel { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreatedOn { get; set; }

        public int? DocumentCount { get; set; }

        public int? FixedDocumentCount { get; set; }

        public int Id { get; set; }

        public string Instruction { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Null for a review without a parent; New copies the parentReviewId argument as given.
        /// </summary>
        public int? ParentId { get; set; }

        /// <summary>
        /// New sets this to 0 rather than taking it from the review's sample config.
        /// </summary>
        public decimal? PercentDocuments { get; set; }

        public int SourceDocumentCount { get; set; }

        public string UpdatedBy { get; set; }

        public DateTime UpdatedOn { get; set; }

        public int MaxBatchSize { get; set; }

        public BatchSortDirection BatchSortDirection { get; set; }

        public DocumentSourceTypes DocumentSourceType { get; set; } = DocumentSourceTypes.IncludedDocuments;

        public DocumentSourceIncludeFamilyTypes DocumentSourceIncludeFamily { get; set; }

        public ReviewStates ReviewState { get; set; } = ReviewStates.Pending;

        public ReviewTypes ReviewType { get; set; } = IXVARO.Eda.Review.ReviewTypes.StandardReview;

        public SamplingTypes SamplingType { get; set; } = IXVARO.Eda.Review.SamplingTypes.AllDocuments;

        public BatchingTypes BatchMethod { get; set; } = BatchingTypes.AllDocuments;

        /// <summary>
        /// Id, CreatedOn and UpdatedOn are not assigned here, so they keep their defaults (0 and
        /// DateTime.MinValue). UpdatedBy starts as the creator, reviewItemCount goes to
        /// DocumentCount, and documentSourceCount goes to SourceDocumentCount.
        /// </summary>
        internal static ReviewObject New(Models.ReviewProjects.Review review, int documentSourceCount, int reviewItemCount, int? parentReviewId)
        {
            var reviewObject = new ReviewObject
            {
                Name = review.Name,
                SourceDocumentCount = documentSourceCount,
                DocumentCount = reviewItemCount,
                ConfidenceInterval = review.SampleConfig.ConfidenceInterval,
                ConfidenceLevel = review.SampleConfig.ConfidenceLevel,
                PercentDocuments = 0,
                FixedDocumentCount = review.SampleConfig.FixedDocumentCount,
                CreatedBy = review.Creator,
                DocumentSourceType = review.DocumentSourceType,
                Instruction = review.Instructions,
                SamplingType = review.SampleType,
                UpdatedBy = review.Creator,
                ReviewType = review.ReviewType,
                ParentId = parentReviewId,
                BatchMethod = review.BatchConfiguration.BatchType,
                MaxBatchSize = review.BatchConfiguration.MaxBatchSize,
                ReviewState = ReviewStates.CreationInProgress,
                BatchSortDirection = review.BatchConfiguration.SortDirection,
                DocumentSourceIncludeFamily = review.DocumentSourceIncludeFamily
            };
            return reviewObject;
        }
    }
}
