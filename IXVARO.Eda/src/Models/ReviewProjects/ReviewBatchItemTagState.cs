namespace IXVARO.Eda.Models.ReviewProjects
{
    /// <summary>
    /// A data structure to encapsulate the state of a selected document included in a review batch.
    /// </summary>
    public class ReviewBatchItemTagState
    {
        /// <summary>
        /// The tag identifier
        /// </summary>
        public int TagId { get; internal set; }

        /// <summary>
        /// The tag name
        /// </summary>
        public string TagName { get; internal set; }

        /// <summary>
        /// Indicates whether the tag is included in the batch
        /// </summary>
        public bool TagState { get; internal set; }
    }
}
