using System.Collections.Generic;

namespace IXVARO.Eda.Models.ReviewProjects
{
    /// <summary>
    /// A data structure to communicate the primary and additional tag states for a review batch item.
    /// </summary>
    public class ReviewBatchItemTagInfo
    {
        /// <summary>
        /// The states of the additional tag states.
        /// </summary>
        public IEnumerable<ReviewBatchItemTagState> AdditionalTagStates { get; internal set; }

        /// <summary>
        /// The state of the primary tag state.
        /// </summary>
        public ReviewBatchItemTagState PrimaryTagState { get; internal set; }
    }
}
