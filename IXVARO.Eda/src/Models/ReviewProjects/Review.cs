using System;
using System.Collections.Generic;
using System.Linq;
using IXVARO.Eda.Review;

namespace IXVARO.Eda.Models.ReviewProjects
{
    /// <summary>
    /// The singleton details for a review configuration
    /// </summary>
    public class Review : IEquatable<Review>
    {
        /// <summary>
        ///     Unique identifier of the review
        /// </summary>
        public int Id { get; internal set; }

        /// <summary>
        /// The number of document to display per page in the Document Management screens
        /// </summary>
        public int DocumentDisplayCount { get; set; }

        /// <summary>
        ///     Source of the documents being reviewed
        /// </summary>
        public DocumentSourceTypes DocumentSourceType { get; set; }

        /// <summary>
        /// The setting for whether to include family members of the source documents
        /// </summary>
        public DocumentSourceIncludeFamilyTypes DocumentSourceIncludeFamily { get; set; }

        /// <summary>
        ///     Review instructions
        /// </summary>
        public string Instructions { get; set; }

        /// <summary>
        ///     Name of the review
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The users who are assigned to this review
        /// </summary>
        public ICollection<Guid> AssignedUsers { get; internal set; } = new List<Guid>();

        /// <summary>
        ///     The tags of documents being reviewed
        /// </summary>
        public ICollection<int> AdditionalTags { get; internal set; } = new List<int>();

        /// <summary>
        /// Ids of the tags or saved searches that feed the review; the validator requires it to be
        /// empty for the all, included and excluded source types.
        /// </summary>
        public ICollection<int> DocumentSourceIds { get; internal set; } = new List<int>();

        /// <summary>
        /// The names of the tags or searches that are the source of documents to review
        /// </summary>
        public ICollection<string> DocumentSourceNames { get; internal set; } = new List<string>();

        /// <summary>
        ///     Tag that identifies if a document is considered "Relevant"
        /// </summary>
        public int PrimaryTagId { get; set; }

        /// <summary>
        ///     The type of review being conducted
        /// </summary>
        public ReviewTypes ReviewType { get; set; }

        /// <summary>
        /// Configuration details for how batches are created for this review
        /// </summary>
        public BatchConfig BatchConfiguration { get; } = new BatchConfig();

        /// <summary>
        /// Username of the person who created the review
        /// </summary>
        public string Creator { get; set; }

        /// <summary>
        /// Configuration details for sample review creation
        /// </summary>
        public SampleConfiguration SampleConfig { get; } = new SampleConfiguration();

        /// <summary>
        ///     The type of sampling used to populate this review
        /// </summary>
        public SamplingTypes SampleType { get; set; }

        /// <summary>
        /// Each list has to hold the same items as the other review's list; duplicates and order
        /// are ignored.
        /// </summary>
        public bool Equals(Review other)
        {
            // DocumentDisplayCount, DocumentSourceIncludeFamily, DocumentSourceNames and Id are
            // left out of the comparison, so reviews differing only in those are equal; a null
            // other throws.
            return
                /* Base Config */
                DocumentSourceType == other.DocumentSourceType &&
                Instructions == other.Instructions &&
                Name == other.Name &&
                PrimaryTagId == other.PrimaryTagId &&
                ReviewType == other.ReviewType &&
                Creator == other.Creator &&
                SampleType == other.SampleType && SampleConfig.Equals(other.SampleConfig) && BatchConfiguration.Equals(other.BatchConfiguration) &&
                new HashSet<Guid>(AssignedUsers).SetEquals(other.AssignedUsers) &&
                new HashSet<int>(AdditionalTags).SetEquals(other.AdditionalTags) && new HashSet<int>(DocumentSourceIds).SetEquals(other.DocumentSourceIds);
        }

    }
}
