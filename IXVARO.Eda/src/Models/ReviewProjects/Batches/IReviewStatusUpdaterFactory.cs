using IXVARO.Eda.Repositories;

namespace IXVARO.Eda.Models.ReviewProjects.Batches
{
    /// <summary>
    /// Builds review status updaters.
    /// </summary>
    internal interface IReviewStatusUpdaterFactory
    {
        /// <summary>
        /// Creates a review status updater.
        /// </summary>
        /// <param name="edaCaseRepositoryFactory">Repository factory.</param>
        /// <returns>A review status updater.</returns>
        IReviewStatusUpdater CreateReviewStatusUpdater(IEdaCaseRepositoryFactory edaCaseRepositoryFactory);
    }
}
