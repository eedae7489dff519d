using IXVARO.Eda.Models.ReviewProjects;
using IXVARO.Eda.Review;
using System;

namespace IXVARO.Eda.Repositories.Objects
{
    /// <summary>
    /// <see cref="ReviewBatchObject"/> contains the data about a <see cref="ReviewBatch"/>.
    /// <para/>Includes <see cref="ReviewBatchState"/>, name, assignee, and review.
    /// </summary>
    [Serializable]
    internal class ReviewBatchObject
    {
        /// <summary>
        /// Marked serializable so it can be copied or cached whole; keep every member serializable.
        /// </summary>
        public string CreatedBy { get; internal set; }
        public DateTime CreatedOn { get; internal set; }
        /// <summary>
        /// Number of documents placed in this batch.
        /// </summary>
        public int DocumentCount { get; internal set; }
        public int Id { get; internal set; }
        public string Name { get; internal set; }
        public ReviewBatchState ReviewBatchState { get; internal set; }
        public int ReviewId { get; internal set; }
    }
}
