using IXVARO.Eda.Review;
using System;

namespace IXVARO.Eda.Models.ReviewProjects
{
    /// <summary>
    /// Basic information about review screen v2
    /// </summary>
    public class ReviewBatchProgressInfo
    {
        /// <summary>
        /// The name of the review batch.
        /// </summary>
        public string ReviewBatchName { get; internal set; }

        /// <summary>
        ///     The number of document marked as not primary.
        /// </summary>
        public int PrimaryNo { get; internal set; }

        /// <summary>
        ///     The number of documents marked as primary
        /// </summary>
        public int PrimaryYes { get; internal set; }

        /// <summary>
        /// The unique identifier of the review batch.
        /// </summary>
        public int ReviewBatchId { get; internal set; }

        /// <summary>
        /// The current state of the review batch.
        /// </summary>
        public ReviewBatchState ReviewBatchState { get; internal set; }

        /// <summary>
        ///     The number of document que to be reviewed
        /// </summary>
        public int SkippedDocs { get; internal set; }

        /// <summary>
        ///     The amount of time the user spent reviewing
        /// </summary>
        public TimeSpan TotalDecisionTime { get; internal set; }

        /// <summary>
        ///     The total number of documents in this batch
        /// </summary>
        public int TotalDocuments { get; internal set; }

        /// <summary>
        /// Indicates the current state of the review
        /// </summary>
        public ReviewStates ReviewState { get; internal set; }

        /// <summary>
        /// The type of review.
        /// </summary>
        public ReviewTypes ReviewType { get; internal set; }
    }
}
