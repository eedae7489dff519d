using IXVARO.Eda.Repositories;

namespace IXVARO.Eda.Models.ReviewProjects
{
    /// <summary>
    /// Builds review setups.
    /// </summary>
    internal interface IReviewSetupFactory
    {
        /// <summary>
        /// Creates a review setup.
        /// </summary>
        /// <param name="edaCaseRepositoryFactory">Repository factory.</param>
        /// <returns>A review setup.</returns>
        IReviewSetup CreateReviewSetup(IEdaCaseRepositoryFactory edaCaseRepositoryFactory);
    }
}
