/*
 * Builds Review models, either from a stored ReviewObject plus related ids loaded alongside it, or
 * as a copy of another Review's settings. Both methods fill the get-only BatchConfiguration and
 * SampleConfig through nested initializers. Both also assign the given collection instances
 * themselves rather than copies of them.
 */
using System;
using System.Collections.Generic;
using IXVARO.Eda.Repositories.Objects;

namespace IXVARO.Eda.Models.ReviewProjects
{
    internal class ReviewFactory : IReviewFactory
    {
        /// <summary>
        /// The primary tag and the tag, user and source id lists come from the parameters, not from
        /// the ReviewObject. reviewId becomes the new review's Id.
        /// </summary>
        public Review CreateFromReviewObject(int reviewId, ReviewObject review, List<int> documentSourceIds, int primaryTagId, ICollection<int> additionalTags, ICollection<Guid> assignedUsers)
        {
            // SampleConfig and BatchConfiguration have no setter, so the nested "= { ... }" blocks
            // set members on the instances the new Review already holds. A plain assignment to
            // either property there would not compile.
            return new Review
            {
                /* Config */
                ReviewType = review.ReviewType,
                Creator = review.CreatedBy,
                DocumentSourceIds = documentSourceIds,
                Instructions = review.Instruction,
                DocumentSourceType = review.DocumentSourceType,
                Name = review.Name,
                PrimaryTagId = primaryTagId,
                SampleType = review.SamplingType,
                /* Sample Config */
                SampleConfig =
                {
                    ConfidenceInterval = review.ConfidenceInterval,
                    ConfidenceLevel = review.ConfidenceLevel,
                    FixedDocumentCount = review.FixedDocumentCount
                },
                /* Batch Config */
                BatchConfiguration =
                {
                    BatchType = review.BatchMethod,
                    MaxBatchSize = review.MaxBatchSize
                },
                AdditionalTags = additionalTags,
                AssignedUsers = assignedUsers,
                Id = reviewId
            };
        }

        /// <summary>
        /// Id is not set, so the copy keeps 0. Its lists are the parent's own collection instances,
        /// so adding a user to one review's AssignedUsers also changes the other's.
        /// </summary>
        public Review CreateFromReview(Review parentReview)
        {
            return new Review
            {
                /* Config */
                AdditionalTags = parentReview.AdditionalTags,
                Name = parentReview.Name,
                AssignedUsers = parentReview.AssignedUsers,
                BatchConfiguration =
                {
                    MaxBatchSize = parentReview.BatchConfiguration.MaxBatchSize,
                    BatchType = parentReview.BatchConfiguration.BatchType
                },
                Creator = parentReview.Creator,
                Instructions = parentReview.Instructions,
                DocumentSourceType = parentReview.DocumentSourceType,
                PrimaryTagId = parentReview.PrimaryTagId,
                ReviewType = parentReview.ReviewType,
                SampleType = parentReview.SampleType,
                SampleConfig =
                {
                    ConfidenceInterval = parentReview.SampleConfig.ConfidenceInterval,
                    ConfidenceLevel = parentReview.SampleConfig.ConfidenceLevel,
                    FixedDocumentCount = parentReview.SampleConfig.FixedDocumentCount
                },
                DocumentSourceIds = parentReview.DocumentSourceIds
            };
        }
    }
}
