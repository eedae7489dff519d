
namespace IXVARO.Eda.Models.ReviewProjects.Batches
{
    /// <summary>
    /// Handles updating the review status.
    /// </summary>
    internal interface IReviewStatusUpdater
    {
        /// <summary>
        /// Recomputes the review state from the given batch and returns an integer result.
        /// </summary>
        int UpdateStateByBatchId(int reviewBatchId);

        /// <summary>
        /// Edaweb Location of the instance
        /// </summary>
        string EdaWebLocation { get; set; }
    }
}
