namespace IXVARO.Eda.Repositories.Objects
{
    /// <summary>
    /// Review info seen by the current user, adding their batch counts and their own progress.
    /// </summary>
    internal class UserReviewInfoObject : ReviewInfoObject
    {
        /// <inheritdoc/>
        public UserReviewInfoObject() : base()
        {
        }

        /// <summary>
        /// Number of completed batches in the review
        /// </summary>
        public int CompletedBatches { get; set; }

        /// <summary>
        /// First available batch for the user who is opening the review, if any
        /// </summary>
        public int? FirstAvailableBatch { get; set; }

        /// <summary>
        /// The first batch currently assigned the current user
        /// </summary>
        public int? FirstAssignedBatch { get; set; }

        /// <summary>
        /// Number of batches that are currently not completed, but are actively assigned to a user
        /// </summary>
        public int OpenBatches { get; set; }

        /// <summary>
        /// Number of batches that are assigned to the current user
        /// </summary>
        public int UserBatches { get; set; }

        /// <summary>
        /// Total time spent reviewing documents
        /// </summary>
        public long UserDuration { get; set; }

        /// <summary>
        /// Total number of documents reviewed by the current user
        /// </summary>
        public int UserReviewed { get; set; }

        /// <summary>
        /// Total number of documents skipped by the current user
        /// </summary>
        public int UserSkipped { get; set; }
    }
}
