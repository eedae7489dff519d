using System;
using System.Collections.Generic;
using IXVARO.Eda.Review;

namespace IXVARO.Eda.Models.ReviewProjects
{
    /// <summary>
    /// Basic Review attributes with Rollup of Review Batch progress
    /// </summary>
    public class ReviewInfo
    {
        /// <summary>
        ///     The richness percentage.
        /// </summary>
        public double RichnessPercentage { get; internal set; }

        /// <summary>
        ///     Gets the created.
        /// </summary>
        public DateTime Created { get; internal set; }

        /// <summary>
        ///     Gets the document source names.
        /// </summary>
        public IEnumerable<string> DocumentSourceNames { get; internal set; }

        /// <summary>
        ///     Gets the type of the document source.
        /// </summary>
        public DocumentSourceTypes DocumentSourceType { get; internal set; }

        /// <summary>
        ///     Gets the documents per hour.
        /// </summary>
        public int DocumentsPerHour { get; internal set; }

        /// <summary>
        ///     Gets the identifier.
        /// </summary>
        public int Id { get; internal set; }

        /// <summary>
        ///     Gets the instructions.
        /// </summary>
        public string Instructions { get; internal set; }

        /// <summary>
        ///     Gets the name.
        /// </summary>
        public string Name { get; internal set; }

        /// <summary>
        ///     Gets the number of not reviewed documents.
        /// </summary>
        public int NotReviewedDocuments { get; internal set; }

        /// <summary>
        ///     Gets the primary no.
        /// </summary>
        public int PrimaryNo { get; internal set; }

        /// <summary>
        ///     Gets the primary tag identifier.
        /// </summary>
        public int PrimaryTagId { get; internal set; }

        /// <summary>
        /// Gets the name of the primary tag.
        /// </summary>
        public string PrimaryTagName { get; internal set; }

        /// <summary>
        ///     Gets the primary yes.
        /// </summary>
        public int PrimaryYes { get; internal set; }

        /// <summary>
        ///     Gets the reviewed documents.
        /// </summary>
        public int ReviewedDocuments { get; internal set; }

        /// <summary>
        ///     Gets the state of the review.
        /// </summary>
        public ReviewStates ReviewState { get; internal set; }

        /// <summary>
        ///     Gets the type of the review.
        /// </summary>
        public ReviewTypes ReviewType { get; internal set; }

        /// <summary>
        ///     Gets the skipped documents.
        /// </summary>
        public int SkippedDocuments { get; internal set; }

        /// <summary>
        ///     Gets the time remaining.
        /// </summary>
        public TimeSpan TimeRemaining { get; internal set; }

        /// <summary>
        /// Gets the total duration.
        /// </summary>
        public TimeSpan TotalDecisionTime { get; internal set; }

        /// <summary>
        ///     Gets the total documents.
        /// </summary>
        public int TotalDocuments { get; internal set; }

        /// <summary>
        ///     Gets the assigned users.
        /// </summary>
        public IEnumerable<Guid> AssignedUsers { get; internal set; }

        /// <summary>
        ///     Gets the sample configuration.
        /// </summary>
        public SampleConfigurationInfo SampleConfiguration { get; } = new SampleConfigurationInfo();
    }
}
