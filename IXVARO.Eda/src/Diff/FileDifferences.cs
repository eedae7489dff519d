using System;

namespace IXVARO.Eda.Diff
{
    /// <summary>
    /// Difference object that contains all of the information about differences for the
    /// left and right side documents.
    /// </summary>
    public class FileDifferences
    {
        /// <summary>
        /// The total number of unique differences.
        /// </summary>
        public int TotalDiffCount
        {
            // Counts every insert and delete that survives the whitespace filter, including those
            // cut off by truncation.
            get; set;
        }

        /// <summary>
        /// Total number of unique differences that are shown in the html.
        /// </summary>
        public int VisibleDiffCount
        {
            // Lower than TotalDiffCount when the output was truncated.
            get; set;
        }

        /// <summary>
        /// The resulting HTML.
        /// </summary>
        public string Html
        {
            get; set;
        }

        /// <summary>
        /// How long it took to generate
        /// the diff.
        /// </summary>
        public TimeSpan ElapsedTime
        {
            // When set by CompareFiles, this also includes the time spent reading both files.
            get; set;
        }

        /// <summary>
        /// Indicate if the output is truncated.
        /// </summary>
        public bool IsTruncated
        {
            get; set;
        }
    }
}
