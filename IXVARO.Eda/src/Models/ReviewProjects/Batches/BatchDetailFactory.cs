/*
 * Turns a raw batch row into a BatchDetail by copying its fields and deriving review counts and
 * pace. A document counts as reviewed when it is tagged yes or no. Whatever is neither reviewed
 * nor skipped counts as not reviewed. Docs per hour and time remaining come from the injected
 * progress calculator, using the reviewed count and the stored active duration.
 */
using System;
using IXVARO.Eda.Repositories.Objects;
using IXVARO.Eda.Util;
using IXVARO.Eda.Util.Progress;

namespace IXVARO.Eda.Models.ReviewProjects.Batches
{
    internal class BatchDetailFactory : IBatchDetailFactory
    {
        private readonly IProgressCalculator _progressCalculator;

        public BatchDetailFactory(IProgressCalculator progressCalculator)
        {
            _progressCalculator = progressCalculator;
        }

        public BatchDetail Create(BatchDetailObject batchDetailObject)
        {
            // Skipped documents are left out, so a batch with 30 yes and 20 no has 50 reviewed,
            // whatever its skip count.
            int reviewedDocuments = batchDetailObject.TaggedYes + batchDetailObject.TaggedNo;
            // Example: 100 total, 50 reviewed and 10 skipped give 100 - (50 + 10) = 40 not
            // reviewed.
            int notReviewedDocuments = batchDetailObject.TotalDocuments -
                                       (reviewedDocuments + batchDetailObject.SkippedDocuments);

            // TotalDuration is read as milliseconds, so 5,400,000 becomes a 1.5 hour span for the
            // rate and time-remaining figures.
            TimeSpan activeTimeSpan = TimeSpan.FromMilliseconds(batchDetailObject.TotalDuration);

            return new BatchDetail
            {
                ReviewBatchId = batchDetailObject.ReviewBatchId,
                IsBatchPaused = batchDetailObject.IsBatchPaused,
                PrimaryNo = batchDetailObject.TaggedNo,
                PrimaryYes = batchDetailObject.TaggedYes,
                TotalDocuments = batchDetailObject.TotalDocuments,
                PrimaryTagId = batchDetailObject.TagId,
                PrimaryTagName = batchDetailObject.TagName,
                Name = batchDetailObject.Name,
                NotReviewedDocuments = notReviewedDocuments,
                SkippedDocuments = batchDetailObject.SkippedDocuments,
                ReviewedDocuments = reviewedDocuments,
                DocsPerHour = _progressCalculator.GetItemsPerHour(reviewedDocuments, activeTimeSpan),
                TimeRemaining = _progressCalculator.GetTimeRemaining(reviewedDocuments,
                    batchDetailObject.TotalDocuments, activeTimeSpan),
                ReviewBatchState = batchDetailObject.ReviewBatchState,
                ReviewUserId = batchDetailObject.UserId
            };
        }
    }
}
