using IXVARO.Eda.Repositories;

namespace IXVARO.Eda.Models.ReviewProjects.Creation
{
    /// <summary>
    /// Builds implementations of <see cref="IReviewDataCreator" />.
    /// </summary>
    internal interface IReviewDataCreatorFactory
    {
        /// <summary>
        /// Creates the review data creator.
        /// </summary>
        /// <param name="edaCaseRepositoryFactory">The eda case repository factory.</param>
        /// <returns>Review data creator.</returns>
        IReviewDataCreator CreateReviewDataCreator(IEdaCaseRepositoryFactory edaCaseRepositoryFactory);
    }
}
