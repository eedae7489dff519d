namespace IXVARO.Eda.Repositories.Objects
{
    ///<inheritdoc/>
    internal class AdminReviewInfoObject : ReviewInfoObject
    {
        /// <summary>
        /// The number of documents that have been reviewed in this <see cref="Review"/>, excluding skipped documents.
        /// </summary>
        public int DocumentsReviewed { get; internal set; }
        /// <summary>
        /// The number of documents skipped in this <see cref="Review"/>.
        /// </summary>
        public int Skipped { get; internal set; }
        /// <summary>
        /// The total time taken to review the <see cref="Review"/>.
        /// </summary>
        public long TotalDuration { get; set; }
    }
}
