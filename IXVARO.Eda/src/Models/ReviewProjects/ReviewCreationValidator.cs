/*
 * Checks a Review before it is created or updated, and throws on the first rule that is broken: a
 * ReviewCreationException, or its InvalidBatchSizeException subtype for batch size. ValidateReview
 * is the entry point. A new review is checked for required fields, review type, sample type and
 * batch size, in that order, and then for its document source. An update goes straight to the
 * document source check. Nothing is returned: a review that passes leaves the call without an
 * exception.
 */
using IXVARO.Eda.Models.Review;
using IXVARO.Eda.Review;
using System.Collections.Generic;
using System.Linq;

namespace IXVARO.Eda.Models.ReviewProjects
{
    internal class ReviewCreationValidator : IReviewCreationValidator
    {
        private readonly ISampleTypeCountGenerator _sampleTypeCountGenerator;

        public ReviewCreationValidator(ISampleTypeCountGenerator sampleTypeCountGenerator)
        {
            _sampleTypeCountGenerator = sampleTypeCountGenerator;
        }

        /// <summary>
        /// On update, the caller passes the review's current source ids in reviewDocumentSourceIds
        /// so the source check can compare the old and new lists. On create that list is ignored.
        /// </summary>
        public void ValidateReview(Review review, int numberOfDocuments, ICollection<int> reviewDocumentSourceIds = null, bool isUpdate = false)
        {
            // An update skips the name, type, sampling and batch checks, so only the source rule
            // is enforced for an existing review.
            if (!isUpdate)
            {
                ValidateRequiredFields(review);
                ValidateReviewType(review);
                ValidateSampleType(review);
                ValidateBatch(review.BatchConfiguration);
                
            }

            ValidateSourceType(review, reviewDocumentSourceIds, isUpdate);
        }

        private void ValidateBatch(BatchConfig batchConfiguration)
        {
            // Both bounds are inclusive: 50 and 500 pass, while 49 and 501 throw.
            if (batchConfiguration.MaxBatchSize < 50 || batchConfiguration.MaxBatchSize > 500)
            {
                throw new InvalidBatchSizeException($"The '{nameof(BatchConfig.MaxBatchSize)}' is limited to a range of 50-500. ");
            }
        }

        private void ValidateRequiredFields(Review review)
        {
            // Zero and negative ids are rejected. Name and Creator fail on null, empty or
            // whitespace-only text.
            if (review.PrimaryTagId <= 0)
            {
                throw new ReviewCreationException($"The {nameof(Review.PrimaryTagId)} is required and must be greater than 0");
            }

            if (string.IsNullOrWhiteSpace(review.Name))
            {
                throw new ReviewCreationException($"The {nameof(Review.Name)} property must be specified.");
            }

            if (string.IsNullOrWhiteSpace(review.Creator))
            {
                throw new ReviewCreationException($"The {nameof(Review.Creator)} property must be specified.");
            }
        }

        private void ValidateReviewType(Review review)
        {
            // Pairs each review type with the sample types it accepts. A standard review takes
            // every document, and a statistical review takes a Statistical or FixedSize sample.
            // Any other review type is rejected.
            switch (review.ReviewType)
            {
                case ReviewTypes.StandardReview:
                    if (review.SampleType != SamplingTypes.AllDocuments)
                    {
                        throw new ReviewCreationException(
                            $"The '{review.ReviewType}' project type only supports the '{SamplingTypes.AllDocuments}' sample type.");
                    }

                    break;

                case ReviewTypes.StatisticalReview:
                    if (review.SampleType != SamplingTypes.Statistical && review.SampleType != SamplingTypes.FixedSize)
                    {
                        throw new ReviewCreationException(
                            $"The '{review.ReviewType}' project type only supports the '{SamplingTypes.Statistical}' and '{SamplingTypes.FixedSize}' sample types.");
                    }

                    break;
                default:
                    throw new ReviewCreationException($"Creation of the specified review type ({review.ReviewType}) is not supported.");
            }
        }

        private void ValidateSampleType(Review review)
        {
            // On create, ValidateReviewType runs first, so only the three listed sample types
            // reach this switch; each is checked for the settings its sampling needs.
            switch (review.SampleType)
            {
                case SamplingTypes.Statistical:
                    if (review.SampleConfig.ConfidenceLevel == null || review.SampleConfig.ConfidenceInterval == null)
                    {
                        throw new ReviewCreationException($"'{nameof(review.SampleConfig.ConfidenceLevel)}' and '{nameof(review.SampleConfig.ConfidenceInterval)}' are required for {nameof(review.SampleType)} '{review.SampleType}'");
                    }
                    break;

                case SamplingTypes.FixedSize:
                    // A FixedSize sample must give a count of at least 1, so null, 0 and -5 all
                    // throw.
                    if (review.SampleConfig.FixedDocumentCount == null || review.SampleConfig.FixedDocumentCount <= 0)
                    {
                        throw new ReviewCreationException($"'{review.SampleConfig.FixedDocumentCount}' is required and must be greater than 0 for {nameof(review.SampleType)} '{review.SampleType}'");
                    }
                    break;
                // Sampling every document needs no sample settings, so any values left in
                // SampleConfig are not checked.
                case SamplingTypes.AllDocuments:
                   
                    break;

                default:
                    throw new ReviewCreationException("Specified SampleType is invalid.");
            }
        }

        private void ValidateSourceType(Review review, ICollection<int> reviewDocumentSourceIds, bool isUpdate)
        {
            switch (review.DocumentSourceType)
            {
                // These source types pick documents without an id list, so any DocumentSourceIds
                // given is an error, on both create and update.
                case DocumentSourceTypes.AllDocuments:
                case DocumentSourceTypes.IncludedDocuments:
                case DocumentSourceTypes.ExcludedDocuments:
                    if (review.DocumentSourceIds.Any())
                    {
                        throw new ReviewCreationException("No DocumentSourceIds are required for the type of " + review.DocumentSourceType);
                    }
                    break;

                case DocumentSourceTypes.Tags:
                case DocumentSourceTypes.SavedSearches:
                    // On create, a tag or saved search source needs at least one id. On update, an
                    // empty list passes this check.
                    if (!isUpdate && !review.DocumentSourceIds.Any())
                    {
                        throw new ReviewCreationException("DocumentSourceIds are required for the type of " + review.DocumentSourceType);
                    }

                    // On update, ids may be added but not dropped. With existing {3, 5} and new
                    // {3, 7}, Except yields {5} and the call throws, while new {3, 5, 7} passes. A
                    // null existing list skips the check.
                    if (isUpdate && reviewDocumentSourceIds != null && reviewDocumentSourceIds.Except(review.DocumentSourceIds).Any())
                    {
                        throw new ReviewCreationException($"Existing DocumentSourceIds are removed for the type of {review.DocumentSourceType}");
                    }
                    break;

                case DocumentSourceTypes.ExportedDocuments:
                    // Exported documents are a named source type but are always refused.
                    throw new ReviewCreationException("Reviews on exported documents are not current supported");
                default:
                    throw new ReviewCreationException("Specified DocumentSourceType is invalid.");
            }
        }
    }
}
