using IXVARO.Eda.Models.ReviewProjects;
using IXVARO.Eda.Review;
using System;

namespace IXVARO.Eda.Repositories.Objects
{
    /// <summary>
    /// <see cref="BatchDetailObject"/> contains the data about a <see cref="ReviewBatch"/> and its assignment.
    /// <para/>Includes fields for tagging progress, batch/tag names, duration and completion, and assignee details.
    /// </summary>
    internal class BatchDetailObject
    {
        /// <summary>
        /// Column values are filled by name from query results, so renaming a property stops it
        /// being populated without any error.
        /// </summary>
        public string Name { get; internal set; }
        public bool IsBatchPaused { get; internal set; }
        public int ReviewBatchId { get; internal set; }
        public int ReviewedDocuments { get; internal set; }
        public int SkippedDocuments { get; internal set; }
        /// <summary>
        /// Counts of documents whose primary tag is No or Yes; TagId and TagName identify that
        /// primary tag.
        /// </summary>
        public int TaggedNo { get; internal set; }
        public int TaggedYes { get; internal set; }
        public int TagId { get; internal set; }
        public string TagName { get; internal set; }
        public int TotalDocuments { get; internal set; }
        /// <summary>
        /// Summed review time for the batch, stored as a long so large totals do not overflow.
        /// </summary>
        public long TotalDuration { get; internal set; }
        public ReviewBatchState ReviewBatchState { get; internal set; }
        public Guid UserId { get; internal set; }
    }
}
