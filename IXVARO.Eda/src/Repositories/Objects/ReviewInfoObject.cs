using IXVARO.Eda.Review;
using System;

namespace IXVARO.Eda.Repositories.Objects
{
    internal class ReviewInfoObject
    {
        /// <summary>
        /// Null when the review does not sample by confidence.
        /// </summary>
        public ConfidenceIntervals? ConfidenceInterval { get; internal set; }

        public ConfidenceLevels? ConfidenceLevel { get; internal set; }

        /// <summary>
        /// The date and time when this <see cref="Review"/> was created.
        /// </summary>
        public DateTime CreatedOn { get; internal set; }

        /// <summary>
        /// The total number of documents found in this <see cref="Review"/>.
        /// </summary>
        public int DocumentCount { get; internal set; }

        /// <summary>
        /// Determines what sort of <see cref="Evidence"/> has been used when creating this <see cref="Review"/>.
        /// </summary>
        public DocumentSourceTypes DocumentSourceType { get; internal set; }

        /// <summary>
        /// The ID of this <see cref="Review"/>.
        /// </summary>
        public int ReviewId { get; internal set; }

        /// <summary>
        /// The instructions provided to reviewers of this <see cref="Review"/>.
        /// </summary>
        public string Instructions { get; internal set; }

        /// <summary>
        /// The name of this <see cref="Review"/>.
        /// </summary>
        public string Name { get; internal set; }

        /// <summary>
        /// Current state of the review
        /// </summary>
        public ReviewStates ReviewState { get; internal set; }

        /// <summary>
        /// The <see cref="ReviewTypes"/> of this <see cref="Review"/>.
        /// </summary>
        public ReviewTypes ReviewType { get; internal set; }

        /// <summary>
        /// The number of documents currently tagged as 'No' in this <see cref="Review"/>.
        /// </summary>
        public int TaggedNo { get; internal set; }

        /// <summary>
        /// The number of documents currently tagged as 'Yes' in this <see cref="Review"/>.
        /// </summary>
        public int TaggedYes { get; internal set; }

        /// <summary>
        /// The ID of the Primary tag for this <see cref="Review"/>.
        /// </summary>
        public int TagId { get; internal set; }

        /// <summary>
        /// The name of the Primary tag for this <see cref="Review"/>.
        /// </summary>
        public string TagName { get; internal set; }
        /// <summary>
        /// Id of the parent review for reviews created from another review.
        /// </summary>
        public int ParentId { get; internal set; }
    }
}
